namespace Taltatec.Vanguard.ScanCommon.Helpers
{
    /// <summary>
    /// Resolves configuration values by key.
    /// </summary>
    public interface IValueResolver
    {
        string GetValue(string key);
    }
}
