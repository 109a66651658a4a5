/*
 * Code-behind of the scanner registration view; the constructor only loads its XAML markup.
 */
namespace Taltatec.Vanguard.ScanService.Presentation
{
    public partial class RegistrationScannerView
    {
        public RegistrationScannerView()
        {
            InitializeComponent();
        }
    }
}
