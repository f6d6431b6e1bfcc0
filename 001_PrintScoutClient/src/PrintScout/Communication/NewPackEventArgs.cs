using System;

namespace PrintScout.Communication
{
    /// <summary>
    /// A pack received by a communicator; Text is the text of its first message, or "" when it
    /// has none.
    /// </summary>
    public class NewPackEventArgs : EventArgs
    {
        private string text;

        public string Text
        {
            get { return text; }
        }

        public NewPackEventArgs(string text)
        {
            this.text = text;
        }
    }
}
