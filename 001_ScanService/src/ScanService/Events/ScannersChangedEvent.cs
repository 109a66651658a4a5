namespace Taltatec.Vanguard.ScanService.Events
{
    /// <summary>
    /// Describes Scanners Changed event.
    /// </summary>
    public class ScannersChangedEvent
    {
    }
}
