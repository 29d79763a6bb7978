using System.Windows.Controls;

namespace NorraTia
{
    /// <summary>
    /// A read-only text box that shows log lines. Lines may come from any thread.
    /// </summary>
    public class ConsoleTextBox : TextBox
    {
        public ConsoleTextBox()
        {
            IsReadOnly = true;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        /// <summary>
        /// Appends text as one line and scrolls to it.
        /// </summary>
        public void Add(string text)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new System.Action(() => Add(text)));
                return;
            }
            AppendText(text + System.Environment.NewLine);
            ScrollToEnd();
        }

        public string GetText()
        {
            return Text;
        }
    }
}
