// Stand-in for Android.Widget.TextView, Button and EditText. An EditText takes typed text as a keyboard
// gives it: input filters first, then the text watchers.
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public partial class TextView : View
    {
        private string text = string.Empty;
        private IInputFilter[] filters = new IInputFilter[0];
        private readonly List<ITextWatcher> watchers = new List<ITextWatcher>();

        public TextView(Context context) : base(context) { }

        /// <summary>Setting the text runs the input filters and the text watchers, as Android's setText does.</summary>
        public string Text
        {
            get => text;
            set => Replace(0, text.Length, value ?? string.Empty, false);
        }

        public Java.Lang.ICharSequence TextFormatted { get; private set; }

        public void SetText(Java.Lang.ICharSequence text, BufferType type)
        {
            Text = text?.ToString();
            TextFormatted = text;
        }

        public string Hint { get; set; }

        public GravityFlags Gravity { get; set; }

        public Typeface Typeface { get; private set; }

        public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = tf;

        public float TextSize { get; private set; }

        public void SetTextSize(ComplexUnitType unit, float size) => TextSize = size;

        public Color TextColor { get; private set; }

        public void SetTextColor(Color color) => TextColor = color;

        public void SetHintTextColor(Color color) { }

        public void SetTextAppearance(int resId) { }

        public void SetSingleLine() => MaxLines = 1;

        public int MaxLines { get; private set; }

        public void SetMaxLines(int maxLines) => MaxLines = maxLines;

        public void SetMaxHeight(int maxHeight) { }

        public void SetMaxWidth(int maxWidth) { }

        public int LineHeight => (int)((TextSize > 0 ? TextSize : 14) * 3);

        public TextUtils.TruncateAt Ellipsize { get; set; }

        public float LetterSpacing { get; set; }

        public void SetCursorVisible(bool visible) { }

        public InputTypes InputType { get; set; }

        public void SetFilters(IInputFilter[] filters) => this.filters = filters ?? new IInputFilter[0];

        public void AddTextChangedListener(ITextWatcher watcher) => watchers.Add(watcher);

        /// <summary>
        /// Replaces text[start, end) with the given text: the filters may change or drop it, then the watchers
        /// hear before, on and after the change. A keystroke (typed) that the filters reduce to nothing changes
        /// nothing and tells no watcher.
        /// </summary>
        internal void Replace(int start, int end, string insert, bool typed)
        {
            Java.Lang.ICharSequence source = new SpannableString(insert);
            var dest = new SpannableString(text);
            foreach (var filter in filters)
            {
                var result = typed ? filter.FilterFormatted(source, 0, source.Length(), dest, start, end)
                    : filter.FilterFormatted(source, 0, source.Length(), new SpannableString(string.Empty), 0, 0);
                if (result != null)
                {
                    source = result;
                }
            }
            insert = source.ToString();
            if (typed && start == end && insert.Length == 0)
            {
                return;
            }
            foreach (var watcher in watchers.ToArray())
            {
                watcher.BeforeTextChanged(new SpannableString(text), start, end - start, insert.Length);
            }
            text = text.Substring(0, start) + insert + text.Substring(end);
            TextFormatted = null;
            Selection = start + insert.Length;
            var editable = new SpannableStringBuilder(text);
            foreach (var watcher in watchers.ToArray())
            {
                watcher.OnTextChanged(editable, start, end - start, insert.Length);
            }
            foreach (var watcher in watchers.ToArray())
            {
                watcher.AfterTextChanged(editable);
            }
        }

        internal int Selection { get; set; }

        public enum BufferType { Normal = 0, Spannable = 1, Editable = 2 }
    }

    public partial class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public partial class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
            Focusable = true;
        }

        public void SetSelection(int index) => Selection = index;

        /// <summary>
        /// Types the text as a keyboard does, one keystroke a character; existing text is selected first, so
        /// the first keystroke replaces it (empty text just deletes it).
        /// </summary>
        internal void Type(string value)
        {
            if (Text.Length > 0)
            {
                Replace(0, Text.Length, value.Length > 0 ? value.Substring(0, 1) : string.Empty, true);
                value = value.Length > 0 ? value.Substring(1) : value;
            }
            foreach (char c in value)
            {
                int at = System.Math.Min(Selection, Text.Length);
                Replace(at, at, c.ToString(), true);
            }
        }
    }
}
