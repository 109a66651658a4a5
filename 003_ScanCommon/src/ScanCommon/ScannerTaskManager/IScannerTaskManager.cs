using System;
using Taltatec.Vanguard.Infrastructure.ReferenceData.Enums;

namespace Taltatec.Vanguard.ScanCommon.ScannerTaskManager
{
    /// <summary>
    /// Follows the status of one scan task on the CRS.
    /// </summary>
    public interface IScannerTaskManager : IDisposable
    {
        /// <summary>The last status read.</summary>
        ScannerTaskStatus Status { get; }

        void Initialize(int taskId);
    }
}
