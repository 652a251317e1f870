// Stands in for the Coding4Fun toolkit's prompts: each prints what it would show.
using System.Windows;

namespace Coding4Fun.Toolkit.Controls
{
    public class MessagePrompt
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public double Opacity { get; set; }

        public void Show()
        {
            System.Console.WriteLine("[prompt] " + Title + ": " + Message);
        }
    }

    public class ToastPrompt
    {
        public string Title { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// These two are only stored here; the toolkit's toast applies them when shown.
        /// </summary>
        public bool IsAppBarVisible { get; set; }
        public TextWrapping TextWrapping { get; set; }

        public void Show()
        {
            System.Console.WriteLine("[toast] " + Title + ": " + Message);
        }
    }
}
