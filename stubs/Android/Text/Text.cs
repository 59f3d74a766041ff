// Stand-in for Android.Text: char sequences with spans, input filters, text watchers and their enums.
using System.Collections.Generic;

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence { }

    public interface ISpannable : ISpanned
    {
        void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags);
    }

    public interface IEditable : ISpannable { }

    public interface IInputFilter
    {
        Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend);
    }

    public interface ITextWatcher
    {
        void AfterTextChanged(IEditable s);

        void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after);

        void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count);
    }

    public enum SpanTypes { InclusiveExclusive = 17, InclusiveInclusive = 18, ExclusiveExclusive = 33, ExclusiveInclusive = 34 }

    [System.Flags]
    public enum InputTypes { Null = 0, ClassText = 1, TextFlagMultiLine = 0x20000, TextFlagNoSuggestions = 0x80000 }

    public partial class TextUtils
    {
        public enum TruncateAt { Start, Middle, End, Marquee }
    }

    /// <summary>Text with spans; the spans are kept but nothing reads them.</summary>
    public partial class SpannableString : Java.Lang.Object, ISpannable
    {
        private readonly string text;
        private readonly List<Java.Lang.Object> spans = new List<Java.Lang.Object>();

        public SpannableString(string text)
        {
            this.text = text ?? string.Empty;
        }

        /// <summary>
        /// Start, end and flags are ignored here, while Android records each span's range and
        /// flags.
        /// </summary>
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) => spans.Add(what);

        public char CharAt(int index) => text[index];

        public int Length() => text.Length;

        public override string ToString() => text;
    }

    /// <summary>Editable text as the watchers see it after a change.</summary>
    public partial class SpannableStringBuilder : SpannableString, IEditable
    {
        public SpannableStringBuilder(string text) : base(text) { }
    }

    public partial class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        private readonly int max;

        public InputFilterLengthFilter(int max)
        {
            this.max = max;
        }

        /// <summary>Keeps as much of the source as fits in max characters; null keeps all of it.</summary>
        public Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
        {
            int keep = max - (dest.Length() - (dend - dstart));
            if (keep <= 0)
            {
                return new SpannableString(string.Empty);
            }
            if (keep >= end - start)
            {
                return null;
            }
            // Unlike Android's LengthFilter, this cut never steps back to avoid splitting a
            // surrogate pair, and the result is built from the plain string, so the source's spans
            // are lost.
            return new SpannableString(source.ToString().Substring(start, keep));
        }
    }
}
