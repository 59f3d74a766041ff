// Stand-in for the device's popup menus: the PopupMenus shown and not yet dismissed (lock the list to use it).
using System.Collections.Generic;

namespace Stubs
{
    public static partial class Device
    {
        public static readonly List<Android.Widget.PopupMenu> Popups = new List<Android.Widget.PopupMenu>();
    }
}
