/*
 * Code-behind of the message view; the constructor only loads its XAML markup.
 */
namespace Taltatec.Vanguard.ScanService.Presentation
{
    public partial class MessageView
    {
        public MessageView()
        {
            InitializeComponent();
        }
    }
}
