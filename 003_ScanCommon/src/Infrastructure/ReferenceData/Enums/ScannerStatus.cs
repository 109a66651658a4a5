/*
 * Status values reported to the CRS for scanners, tasks and batches. Request bodies serialize them
 * by member name, so renaming a member changes what is sent.
 */
namespace Taltatec.Vanguard.Infrastructure.ReferenceData.Enums
{
    public enum ScannerStatus
    {
        Enabled,
        Disabled,
        Ready,
        Processing,
        ProcessingInProgress,
        ProcessingIsFinished
    }

    public enum ScannerTaskStatus
    {
        WaitingForProcessing,
        CancelRequested,
        Completed,
        AdminSuspended
    }

    public enum ScannerBatchStatus
    {
        Complete,
        OnHold
    }
}
