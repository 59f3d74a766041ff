using System;

namespace Ghost.Droid.Dialog {

    /// <summary>
    /// One tappable line of a dialog list: its text and what a tap does.
    /// </summary>
    public class DialogItem {

        private readonly string text;
        private readonly Action click;

        public DialogItem(string text, Action click) {
            this.text = text;
            this.click = click;
        }

        public string GetText() {
            return text;
        }

        public void Click() {
            click?.Invoke();
        }
    }
}
