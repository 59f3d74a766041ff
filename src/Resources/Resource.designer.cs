// The Resource class a Xamarin.Android build generates from Resources/, written by hand: the ids
// of the attributes, drawables and styles the code names.
namespace Ghost.Droid
{
    public partial class Resource
    {
        public partial class Attribute
        {
            public const int actionBarSize = 0x7f010000;
        }

        public partial class Drawable
        {
            public const int add = 0x7f020000;
            public const int arrow_down = 0x7f020001;
            public const int audio = 0x7f020002;
            public const int backward = 0x7f020003;
            public const int Bottom_Arrow = 0x7f020004;
            public const int close = 0x7f020005;
            public const int close_button = 0x7f020006;
            public const int dialog_background = 0x7f020007;
            public const int dialog_bottom_left = 0x7f020008;
            public const int dialog_bottom_right = 0x7f020009;
            public const int edit_text_bottom_border = 0x7f02000a;
            public const int file = 0x7f02000b;
            public const int forward = 0x7f02000c;
            public const int ic_doc = 0x7f02000d;
            public const int ic_gallery_arrow = 0x7f02000e;
            public const int ic_icons8_file_50 = 0x7f02000f;
            public const int ic_icons8_rec_50 = 0x7f020010;
            public const int ic_icons8_remove_50 = 0x7f020011;
            public const int ic_icons8_sent_50 = 0x7f020012;
            public const int ic_image_progress_0 = 0x7f020013;
            public const int ic_image_progress_1 = 0x7f020014;
            public const int ic_image_progress_2 = 0x7f020015;
            public const int ic_image_progress_3 = 0x7f020016;
            public const int ic_image_progress_4 = 0x7f020017;
            public const int ic_image_progress_5 = 0x7f020018;
            public const int ic_image_progress_6 = 0x7f020019;
            public const int ic_image_progress_7 = 0x7f02001a;
            public const int ic_loader = 0x7f02001b;
            public const int ic_nothing = 0x7f02001c;
            public const int ic_play = 0x7f02001d;
            public const int icon = 0x7f02001e;
            public const int logo = 0x7f02001f;
            public const int more = 0x7f020020;
            public const int no_image = 0x7f020021;
            public const int offline = 0x7f020022;
            public const int Panel = 0x7f020023;
            public const int pause = 0x7f020024;
            public const int picker = 0x7f020025;
            public const int play = 0x7f020026;
            public const int profile_dialog_background = 0x7f020027;
            public const int progress = 0x7f020028;
            public const int scroll_bottom_background = 0x7f020029;
            public const int seek_progress = 0x7f02002a;
            public const int seek_thumb = 0x7f02002b;
            public const int sendMessage = 0x7f02002c;
            public const int share_button = 0x7f02002d;
            public const int Split_Close = 0x7f02002e;
            public const int Split_Copy = 0x7f02002f;
            public const int Split_Open = 0x7f020030;
            public const int Split_Remove = 0x7f020031;
            public const int Split_Resume = 0x7f020032;
            public const int start_button = 0x7f020033;
            public const int stop = 0x7f020034;
            public const int take = 0x7f020035;
            public const int text = 0x7f020036;
            public const int thumb = 0x7f020037;
            public const int tool_download = 0x7f020038;
            public const int tool_upload = 0x7f020039;
            public const int Top_Arrow = 0x7f02003a;
            public const int video = 0x7f02003b;
            public const int video_play_icon = 0x7f02003c;
        }

        public partial class Style
        {
            public const int DefaultTheme = 0x7f0b0000;
            public const int GalleryTheme = 0x7f0b0001;
            public const int TransparentPopupMenu = 0x7f0b0002;
        }
    }
}
