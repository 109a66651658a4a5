namespace Taltatec.Vanguard.ScanService.Presentation
{
    /// <summary>
    /// A message shown to the user.
    /// </summary>
    public interface IMessageViewModel
    {
    }
}
