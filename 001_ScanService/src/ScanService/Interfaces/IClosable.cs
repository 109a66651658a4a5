using System;

namespace Taltatec.Vanguard.ScanService.Interfaces
{
    /// <summary>
    /// A view model that asks its view to close.
    /// </summary>
    public interface IClosable
    {
        event EventHandler CloseRequest;
    }
}
