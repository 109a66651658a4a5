namespace Taltatec.Vanguard.ScanCommon.Models
{
    /// <summary>
    /// A driver window to handle: its title and the caption of the button to press.
    /// </summary>
    public class Window
    {
        public string Title { get; set; }

        public string ButtonCaption { get; set; }
    }
}
