// Stand-in for the device's screen as the host sees it: prints a view tree (visible views only, indented by
// depth) numbering the views that take a tap, a hold or text, and acts on a numbered view as a finger or a
// keyboard does. Everything runs on the main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.OS;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace Stubs
{
    public static partial class Screen
    {
        // What each number stands for: a View, or a (PopupMenu, IMenuItem) pair.
        private static readonly List<object> targets = new List<object>();
        private static Dictionary<int, string> drawables;

        /// <summary>Starts a new listing: the numbers start again at 1.</summary>
        public static void Clear() => Looper.MainLooper.Run(() => targets.Clear());

        /// <summary>
        /// The visible tree under the view, one line a view, indented two spaces a level. With numbered false
        /// (say, an activity under a dialog) no view gets a number.
        /// </summary>
        public static string Tree(View root, int depth = 0, bool numbered = true) => Looper.MainLooper.Run(() =>
        {
            var text = new StringBuilder();
            Print(root, depth, numbered, text);
            return text.ToString();
        });

        /// <summary>The window's content (an activity's or a dialog's), without the decor view itself.</summary>
        public static string Tree(Window window, int depth = 0, bool numbered = true) => Looper.MainLooper.Run(() =>
        {
            var text = new StringBuilder();
            PrintChildren(window.DecorView, depth, numbered, text);
            return text.ToString();
        });

        /// <summary>A shown popup menu: its name, then a numbered line for each item.</summary>
        public static string Tree(PopupMenu popup, int depth = 0) => Looper.MainLooper.Run(() =>
        {
            var text = new StringBuilder();
            text.Append(' ', depth * 2).AppendLine("PopupMenu");
            for (int i = 0; i < popup.Menu.Size(); i++)
            {
                targets.Add((popup, popup.Menu.GetItem(i)));
                text.Append(' ', depth * 2 + 2).AppendLine("[" + targets.Count + "] \"" + popup.Menu.GetItem(i).Title + "\"");
            }
            return text.ToString();
        });

        /// <summary>The view numbered n by the last listing, or null.</summary>
        public static View Find(int n) => n >= 1 && n <= targets.Count ? targets[n - 1] as View : null;

        /// <summary>A tap: the touch goes down and up on the view (which clicks it), or a menu item is chosen.</summary>
        public static bool Tap(int n) => Looper.MainLooper.Run(() => Act(n, false));

        /// <summary>A long press: the view's long click; one that nobody handles ends as a tap.</summary>
        public static bool Hold(int n) => Looper.MainLooper.Run(() => Act(n, true));

        /// <summary>
        /// Types into view n as a keyboard does (EditText: a keystroke a character through the input filters,
        /// then the text watchers). A number drags a SeekBar to that progress, scrolls a RecyclerView to show
        /// that position first, or swipes a ViewPager to that page.
        /// </summary>
        public static bool Type(int n, string text) => Looper.MainLooper.Run(() =>
        {
            var view = Find(n);
            if (view is EditText edit)
            {
                edit.Type(text ?? string.Empty);
                return true;
            }
            if (!int.TryParse(text, out int value))
            {
                return false;
            }
            switch (view)
            {
                case SeekBar seekBar:
                    seekBar.Drag(value);
                    return true;
                case RecyclerView recycler:
                    recycler.Scroll(value, RecyclerView.ScrollStateDragging);
                    return true;
                case ViewPager pager:
                    pager.SetCurrentItem(value, true);
                    return true;
            }
            return false;
        });

        private static bool Act(int n, bool hold)
        {
            if (n < 1 || n > targets.Count)
            {
                return false;
            }
            if (targets[n - 1] is ValueTuple<PopupMenu, IMenuItem> menu)
            {
                menu.Item1.Tap(menu.Item2);
                return true;
            }
            var view = (View)targets[n - 1];
            if (!view.Enabled)
            {
                return false;
            }
            if (hold && view.PerformLongClick())
            {
                return true;
            }
            long now = System.Environment.TickCount64;
            view.DispatchTouchEvent(MotionEvent.Obtain(now, now, MotionEventActions.Down, 0, 0, 0));
            view.DispatchTouchEvent(MotionEvent.Obtain(now, now, MotionEventActions.Up, 0, 0, 0));
            return true;
        }

        private static void Print(View view, int depth, bool reachable, StringBuilder text)
        {
            if (view.Visibility != ViewStates.Visible)
            {
                return;
            }
            text.Append(' ', depth * 2);
            bool target = view is EditText || view is SeekBar || view is RecyclerView || view is ViewPager || view.HasClickHandlers;
            if (target && reachable && view.Enabled)
            {
                targets.Add(view);
                text.Append("[" + targets.Count + "] ");
            }
            text.Append(view.GetType().Name);
            switch (view)
            {
                case EditText edit when edit.Text.Length == 0 && !string.IsNullOrEmpty(edit.Hint):
                    text.Append(" hint " + Quote(edit.Hint));
                    break;
                case TextView textView when textView.Text.Length > 0:
                    text.Append(" " + Quote(textView.Text));
                    break;
                case Toolbar toolbar when !string.IsNullOrEmpty(toolbar.Title):
                    text.Append(" " + Quote(toolbar.Title));
                    break;
                case ImageView image when image.ImageResource != 0:
                    text.Append(" @" + DrawableName(image.ImageResource));
                    break;
                case ImageView image when image.ImageBitmap != null:
                    text.Append(" @bitmap");
                    break;
                case ImageView image when image.Drawable != null:
                    text.Append(" @" + image.Drawable.GetType().Name);
                    break;
                case ProgressBar progress:
                    text.Append(" " + progress.Progress + "/" + progress.Max);
                    break;
                case ViewPager pager when pager.Adapter != null:
                    text.Append(" page " + pager.CurrentItem + " of " + pager.Adapter.Count);
                    break;
            }
            if (view.BackgroundResource != 0)
            {
                text.Append(" bg@" + DrawableName(view.BackgroundResource));
            }
            if (view.ScaleX != 1)
            {
                text.Append(" zoom " + view.ScaleX.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            if (!view.Enabled)
            {
                text.Append(" (disabled)");
            }
            text.AppendLine();
            if (view is ViewGroup group)
            {
                PrintChildren(group, depth + 1, reachable, text);
            }
        }

        private static void PrintChildren(ViewGroup group, int depth, bool reachable, StringBuilder text)
        {
            var children = group.Children.ToList();
            if (group is RecyclerView recycler && recycler.GetLayoutManager() is LinearLayoutManager manager && manager.ReverseLayout)
            {
                children.Reverse();
            }
            for (int i = 0; i < children.Count; i++)
            {
                // In a frame, a later full-size child that takes touches covers the ones before it.
                bool covered = group is FrameLayout && children.Skip(i + 1).Any(Covers);
                Print(children[i], depth, reachable && !covered, text);
            }
        }

        private static bool Covers(View view)
        {
            var p = view.LayoutParameters;
            return view.Visibility == ViewStates.Visible && p != null && p.Width == ViewGroup.LayoutParams.MatchParent && p.Height == ViewGroup.LayoutParams.MatchParent
                && (view.Clickable || view.HasClickHandlers || view.GetType().GetMethod("OnTouchEvent", new[] { typeof(MotionEvent) }).DeclaringType != typeof(View));
        }

        private static string Quote(string s) => "\"" + s.Replace("\n", "\\n") + "\"";

        /// <summary>The drawable's name in the app's Resource.Drawable class (found by reflection), else its id.</summary>
        private static string DrawableName(int id)
        {
            if (drawables == null || drawables.Count == 0)
            {
                drawables = new Dictionary<int, string>();
                var type = AppDomain.CurrentDomain.GetAssemblies().Where(a => a != typeof(Screen).Assembly && !a.IsDynamic)
                    .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                    .FirstOrDefault(t => t.FullName.EndsWith("Resource+Drawable"));
                foreach (var field in type?.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral && f.FieldType == typeof(int)) ?? new FieldInfo[0])
                {
                    drawables[(int)field.GetValue(null)] = field.Name;
                }
            }
            return drawables.TryGetValue(id, out var name) ? name : "0x" + id.ToString("x");
        }
    }
}
