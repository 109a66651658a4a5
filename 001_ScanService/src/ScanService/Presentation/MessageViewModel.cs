/*
 * Caliburn.Micro screen that holds a window title and a message text; the parameterless
 * constructor sets the title to "Warning" and leaves the message null.
 */
using Caliburn.Micro;

namespace Taltatec.Vanguard.ScanService.Presentation
{
    public sealed class MessageViewModel : Screen, IMessageViewModel
    {
        public MessageViewModel()
        {
            DisplayName = "Warning";
        }

        public MessageViewModel(string header, string message)
        {
            DisplayName = header;
            Message = message;
        }

        public string Message { get; set; }
    }
}
