/*
 * Runs one scan job in its own process. The constructor decodes the task id, scanner, settings and
 * three flags from the arguments, resolves services from the kernel and runs StartScan. Scanner
 * events put each kept page into a queue shared under the Sync lock. A background task peeks each
 * page, post-processes it, splits pages into documents by barcode, separator label or separator
 * sheet, and only then dequeues it. Finished documents go to the API as multi-page TIFFs. Timers
 * poll for cancel requests and no-paper windows until the first page arrives; when acquisition
 * ends, the queue is drained and final statuses are sent.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Serialization;
using Taltatec.Vanguard.CRS.BusinessEntities.Capturing;
using Taltatec.Vanguard.CRS.BusinessEntities.Scanning;
using Taltatec.Vanguard.Infrastructure.Logging;
using Taltatec.Vanguard.Infrastructure.ReferenceData.Enums;
using Taltatec.Vanguard.ScanCommon.ApiManager;
using Taltatec.Vanguard.ScanCommon.ExtImgDllWrapper;
using Taltatec.Vanguard.ScanCommon.Helpers;
using Taltatec.Vanguard.ScanCommon.Models;
using Taltatec.Vanguard.ScanCommon.ScanManager;
using Taltatec.Vanguard.ScanCommon.ScannerTaskManager;
using Taltatec.Vanguard.ScanCommon.SeparatorRecognizer;
using Ninject;
using Timer = System.Threading.Timer;

namespace Taltatec.Vanguard.ScanModule
{
    using System.Diagnostics;

    internal class ScanModuleContext : ApplicationContext
    {
        /// <summary>
        /// These are the positions of the six arguments. The count must match
        /// NumOfParamsPassedFromScanService in Program.
        /// </summary>
        private const int TaskId_IndexInPassedParams = 0;
        private const int Scanner_IndexInPassedParams = 1;
        private const int ScanSettings_IndexInPassedParams = 2;
        private const int IsInsertAction_IndexInPassedParams = 3;
        private const int IsAttachment_IndexInPassedParams = 4;
        private const int IsAdminSuspend_IndexInPassedParams = 5;

        private readonly IApiManager _api;
        private readonly IScanManager _scanManager;
        private readonly IImagePostProcessor _imagePostProcessor;
        private readonly ScannerConfigurationSettings _scanSettings;
        private readonly ISeparatorRecognizer _separatorRecognizer;
        private readonly IScannerTaskManager _scannerTaskManager;
        private readonly ScannerData _scanner;
        private readonly ITimersConfiguration _configurationHelper;
        private readonly INativeApi _nativeApi;
        private readonly IKernel _kernel;
        private JobModel _currentJob;
        /// <summary>
        /// This static lock guards each Enqueue, Peek, Dequeue and Clear on _compressedQueue across
        /// the scanner event thread, the processing task and its continuation.
        /// </summary>
        private static readonly object Sync = new object();
        private readonly bool _isInsertAction;
        private readonly bool _isAttachment;
        private readonly bool _isAdminSuspend;
        private ScannerCapabilities _scannerCapabilities;
        private readonly CompressedBitmapQueue _compressedQueue;
        private Timer _noPaperStopTimer;
        private Timer _noPaperRetryTimer;
        private Timer _stopScanTimer;
        private readonly WindowHelper _windowHelper;
        /// <summary>
        /// This exists only while the processing task runs. Cancelling it lets ProcessQueue stop
        /// once the queue is empty, and the task continuation disposes it and sets it to null.
        /// </summary>
        private CancellationTokenSource _tokenSource;

        /// <summary>
        /// These stay null when the configuration supplies no window list.
        /// </summary>
        public List<Window> NoPaperStopWindows {get;set;}
        public List<Window> NoPaperRetryWindows { get; set; }

        public ScanModuleContext(IList<string> args, IKernel kernel)
        {
            LegacyLogger.LogDebugMethodStart("Passed params: {0}", string.Join(",", args));

            var taskId = Convert.ToInt32(args[TaskId_IndexInPassedParams]);

            // The scanner and its settings arrive as XML text. Each is read by wrapping its UTF-8
            // bytes in a stream and deserializing with a serializer for the expected type.
            var serializer = new XmlSerializer(typeof (ScannerData));
            var stream = new MemoryStream(Encoding.UTF8.GetBytes(args[Scanner_IndexInPassedParams]));
            _scanner = (ScannerData)serializer.Deserialize(stream);

            serializer = new XmlSerializer(typeof(ScannerConfigurationSettings));
            stream = new MemoryStream(Encoding.UTF8.GetBytes(args[ScanSettings_IndexInPassedParams]));
            _scanSettings = (ScannerConfigurationSettings)serializer.Deserialize(stream);

            // The three flags are XML-serialized booleans, so one bool serializer is reused with a
            // new stream for each flag.
            serializer = new XmlSerializer(typeof (bool));
            stream = new MemoryStream(Encoding.UTF8.GetBytes(args[IsInsertAction_IndexInPassedParams]));
            _isInsertAction = (bool) serializer.Deserialize(stream); 
            stream = new MemoryStream(Encoding.UTF8.GetBytes(args[IsAttachment_IndexInPassedParams]));
            _isAttachment = (bool) serializer.Deserialize(stream);
            stream = new MemoryStream(Encoding.UTF8.GetBytes(args[IsAdminSuspend_IndexInPassedParams]));
            _isAdminSuspend = (bool) serializer.Deserialize(stream);
            var separator = _scanSettings.DocumentSeparationSettings.SeparationType;
             _kernel = kernel;

            _api = _kernel.Get<IApiManager>();
            _scanManager = _kernel.Get<IScanManager>();
            _separatorRecognizer = _kernel.Get<ISeparatorRecognizer>();
            _imagePostProcessor = _kernel.Get<IImagePostProcessor>();
            _scannerTaskManager = _kernel.Get<IScannerTaskManager>();
            _configurationHelper = _kernel.Get<ITimersConfiguration>();
            _nativeApi = _kernel.Get<INativeApi>();

            // The handlers are attached before StartScan so pages raised during Scan are handled.
            // A canceled acquisition ends through the same path as a finished one.
            _scanManager.ImageAcquired += _scanManager_ImageAcquired;
            _scanManager.AcquireFinished += _scanManager_AcquireFinished;
            _scanManager.AcquireCanceled += _scanManager_AcquireCanceled;
             _compressedQueue = new CompressedBitmapQueue();
             _windowHelper = new WindowHelper(_nativeApi);
             InitNoPaperWindowForStopFromConfig();
             InitNoPaperWindowForRetryFromConfig();
             
            // StartScan runs the whole job on this thread. After it returns, the process exits
            // with code 0 from inside the constructor.
            StartScan(taskId, separator.ToString(), _scanner.Name);
            
            LegacyLogger.LogDebugMethodEnd();
            System.Environment.Exit(0);
        }
        
        /// <summary>
        /// A cancel gets the same drain, status update and final send as a normal finish.
        /// </summary>
        void _scanManager_AcquireCanceled(object sender, EventArgs e)
        {
            LegacyLogger.LogDebugMethodStart();

            _scanManager_AcquireFinished(sender, e);

            LegacyLogger.LogDebugMethodEnd();
        }

        /// <summary>
        /// The title lists are read from configuration through the kernel. A new List copy is made
        /// only when the configuration and its Windows collection are both present.
        /// </summary>
        private void InitNoPaperWindowForStopFromConfig()
        {
            var windowTitleConfigHelper = _kernel.Get<ScannerConfigurationHelper>();
            var paperStopSettings = windowTitleConfigHelper.GetNoPaperStopWindowTitlesConfig();
            if (paperStopSettings != null && paperStopSettings.Windows != null)
            {
                this.NoPaperStopWindows = new List<Window>(paperStopSettings.Windows);
            }
        }

        private void InitNoPaperWindowForRetryFromConfig()
        {
            var windowTitleConfigHelper = _kernel.Get<ScannerConfigurationHelper>();
            var paperRetrySettings = windowTitleConfigHelper.GetNoPaperRetryWindowTitlesConfig();
            if (paperRetrySettings != null && paperRetrySettings.Windows != null)
            {
                this.NoPaperRetryWindows = new List<Window>(paperRetrySettings.Windows);
            }
        }

        /// <summary>
        /// The timers start first, so cancel and no-paper polling runs during the whole scan. The
        /// job model then takes the task id, the separator name and the scanner name.
        /// </summary>
        private void StartScan(int taskId, string separator, string scannerName)
        {
            InitNoPaperStopTimer();
            InitNoPaperRetryTimer();
            InitStopScanTimer();
            _currentJob = new JobModel 
            { 
                TaskId = taskId, 
                Separator = separator, 
                ScannerName = scannerName
            };            

            //Scan Override
            ScannerCapabilitiesOverrideSettings capabilitiesOverrideSettings =
                new ConfigurationHelper(new AppConfigValueResolver()).GetScannerCapabilitiesOverrideSettings();
            
            // The capabilities returned here decide which post-processing steps PostProcessImage
            // skips because the hardware or driver already does them.
            _scannerCapabilities = _scanManager.GetScannerCapabilities(_currentJob.ScannerName, capabilitiesOverrideSettings);

            // Before any page is read, this marks the scanner as processing, the task as waiting
            // for processing, and the batch as on hold.
            _api.UpdateScanningStatuses(_scanner.Id, ScannerStatus.ProcessingInProgress, taskId, ScannerTaskStatus.WaitingForProcessing, null, ScannerBatchStatus.OnHold);
            
            _scannerTaskManager.Initialize(_currentJob.TaskId);

            // The consumer task starts before Scan, so pages are processed while the scanner is
            // still feeding them.
            StartProcessingImages();
            _scanManager.Scan(_currentJob.TaskId, _currentJob.ScannerName, _scanSettings, capabilitiesOverrideSettings);
            // The task manager is disposed only after Scan returns.
            _scannerTaskManager.Dispose();
        }

        private void InitStopScanTimer()
        {
            // The interval is read in milliseconds. A due time of zero makes the first cancel
            // check run at once.
            var interval = TimeSpan.FromMilliseconds(_configurationHelper.GetCheckForStopScanRequestInterval());
            _stopScanTimer = new Timer(OnStopScanTimedEvent, null, TimeSpan.Zero, interval);
        }

        private void InitNoPaperStopTimer()
        {
            // This interval is read in seconds, and the first callback comes after one full
            // interval. For example, a setting of 30 fires at 30 s and then every 30 s.
            var interval = TimeSpan.FromSeconds(_configurationHelper.GetNoPaperStopInterval());
            Trace.WriteLine("INTERVAL: " + interval);
            _noPaperStopTimer = new Timer(OnNoPaperStopTimedEvent, null, interval, interval);
        }

        private void InitNoPaperRetryTimer()
        {
            var interval = TimeSpan.FromSeconds(_configurationHelper.GetNoPaperRetryInterval());
            _noPaperRetryTimer = new Timer(OnNoPaperRetryTimedEvent, null, interval, interval);
        }

        /// <summary>
        /// Each timer is stopped with Change before it is disposed, which prevents new callbacks
        /// from being scheduled. Setting the fields to null makes later calls here do nothing and
        /// makes OnNoPaperStopTimedEvent skip its work.
        /// </summary>
        private void ReleaseTimers()
        {
            if (_stopScanTimer != null)
            {
                _stopScanTimer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
                _stopScanTimer.Dispose();
                _stopScanTimer = null;
            }

            if (_noPaperStopTimer != null)
            {
                _noPaperStopTimer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
                _noPaperStopTimer.Dispose();
                _noPaperStopTimer = null;
            }

            if (_noPaperRetryTimer != null)
            {
                _noPaperRetryTimer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
                _noPaperRetryTimer.Dispose();
                _noPaperRetryTimer = null;
            }
        }

        /// <summary>
        /// This acts only while the retry timer still exists, so it stops working once
        /// ReleaseTimers runs after the first page. It pauses retry polling, handles the stop
        /// windows, and then reschedules this timer at the retry interval.
        /// </summary>
        private void OnNoPaperStopTimedEvent(object state)
        {
            if (_noPaperRetryTimer != null)
            {
                _noPaperRetryTimer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);

                CancelScanning();

                var interval = TimeSpan.FromSeconds(_configurationHelper.GetNoPaperRetryInterval());
                _noPaperStopTimer.Change(interval, interval);
            }
        }

        private void OnNoPaperRetryTimedEvent(object state)
        {
            RetryScanning();
        }

        /// <summary>
        /// The cancel request is polled until the first page arrives. After that, each acquired
        /// page checks it instead through CancelScanIfRequested.
        /// </summary>
        private void OnStopScanTimedEvent(object state)
        {
            if (IsCancelScanRequested())
            {
                CancelScanning();
            }
        }

        /// <summary>
        /// Both helpers pass their configured window list to WindowHelper, which may be null if the
        /// configuration had none.
        /// </summary>
        private void CancelScanning()
        {
            _windowHelper.CheckAndHandleNoPaperWindows(NoPaperStopWindows, true);
        }

        private void RetryScanning()
        {
            _windowHelper.CheckAndHandleNoPaperWindows(NoPaperRetryWindows, true);
        }

        /// <summary>
        /// With no document number, the page joins the current document, or starts an unnumbered
        /// one if none exists. With a number, the current document is sent, and a new document with
        /// that number receives this page as its first page.
        /// </summary>
        private void ProcessPageWithDocNumber(Bitmap image, string docNumber)
        {
            if (string.IsNullOrEmpty(docNumber))
            {
                var currentDocImage = _currentJob.GetCurrentDocImage();
                if (currentDocImage != null)
                {
                    currentDocImage.PagesCollection.Add(image);
                }
                else
                {
                    LegacyLogger.LogInfo("Barcode was expected but was not recognized on the first page.");
                    _currentJob.CreateNewDocImage(string.Empty).PagesCollection.Add(image); 
                }                                                       
            }
            else
            {
                // The previous document is sent before Reset clears the job's documents.
                SendCurrentDocument(_currentJob);
                _currentJob.Reset();
                _currentJob.CreateNewDocImage(docNumber);
                
                ProcessPage(image);
            }
        }

        /// <summary>
        /// A null image is ignored. Otherwise the page goes to the current document, which is
        /// created with an empty number if there is none.
        /// </summary>
        private void ProcessPage(Bitmap image)
        {
            LegacyLogger.LogDebugMethodStart();
            var timer = Stopwatch.StartNew();

            if (image != null)
            {
                var docImage = _currentJob.GetCurrentDocImage();
                if (docImage == null)
                {
                    docImage = _currentJob.CreateNewDocImage(string.Empty);
                }

                docImage.PagesCollection.Add(image);
            }
            timer.Stop();
            LegacyLogger.LogDebugMethodTime(timer.ElapsedMilliseconds);
        }

        /// <summary>
        /// If no document is open, nothing is sent.
        /// </summary>
        private void SendCurrentDocument(JobModel currentJob)
        {
            LegacyLogger.LogDebugMethodStart();

            var currentDocImageModel = currentJob.GetCurrentDocImage();
            if (currentDocImageModel != null)
            {
                FinalizeScannedImageAndSendToServer(currentJob.TaskId, currentDocImageModel);
            }
            
            LegacyLogger.LogDebugMethodEnd();
        }

        private void FinalizeScannedImageAndSendToServer(int taskId, DocImageModel currDocImageModel)
        {
            LegacyLogger.LogDebugMethodStart("jobId: {0}", taskId);
            // The pages are combined into a single multi-page TIFF. The page count and the
            // attachment flag from the arguments are sent with the document number.
            _api.SendFile(taskId, currDocImageModel.DocumentNumber, currDocImageModel.PagesCollection.Count, _isAttachment, TiffHelper.CreateMultiTiff(currDocImageModel.PagesCollection));
            LegacyLogger.LogDebugMethodInfo("File has been sent");
            LegacyLogger.LogDebugMethodEnd();
        }

        void _scanManager_ImageAcquired(object sender, ProcessedImageEventArgs e)
        {
            LegacyLogger.LogDebugMethodStart();
            LegacyLogger.LogDebug("Image acquired: Palette Entries = {0}, palette flags = {1}, PixelFormat = {2} ", string.Join(",", e.Image.Palette.Entries), e.Image.Palette.Flags, e.Image.PixelFormat);

            // The first acquired page stops all three timers for the rest of the job.
            ReleaseTimers();

            try
            {
                // A page is queued when blank dropping is off or the processor says to keep it.
                // The drop criterion is multiplied by 1024, so a setting of 5 becomes a threshold
                // of 5120.
                if (!_scanSettings.ScannerSettings.AreBlankPageDropped
                    || !_imagePostProcessor.SkipBlankPage(e.Image, _scanSettings.ScannerSettings.BlankPageDropCriteria * 1024))
                {
                    lock (Sync)
                    {
                        _compressedQueue.Enqueue(e.Image);
                    }
                }

                // A cancel is checked after each page once the timers are gone.
                CancelScanIfRequested();
            }
            catch (Exception ex)
            {
                LegacyLogger.LogError("Error in _scanManager_ImageAcquired event handler.", ex);
                // Any failure while handling a page ends the process with code 1.
                Environment.Exit(1);
            }

            LegacyLogger.LogDebugMethodEnd();
        }

        void _scanManager_AcquireFinished(object sender, EventArgs e)
        {
            LegacyLogger.LogDebugMethodStart();

            // Cancelling does not discard queued pages, because ProcessQueue keeps looping while
            // the queue has items.
            if (_tokenSource != null)
            {
                _tokenSource.Cancel();
            }

            // This busy-waits until the consumer has dequeued every page. Pages are dequeued only
            // after processing, so this also waits for the page currently being handled.
            while (_compressedQueue.Count > 0)
            {
            }

            // Runs only after the queue has fully drained, so the last document already holds all
            // of its pages.
            FinishQueueProcessing();

            LegacyLogger.LogDebugMethodEnd();
        }

        private void FinishQueueProcessing()
        {
            if (_scanner != null)
            {
                // The task ends as AdminSuspended when the admin-suspend flag was passed, and as
                // Completed otherwise.
                _api.UpdateScanningStatuses(_scanner.Id, ScannerStatus.ProcessingIsFinished, _currentJob.TaskId, _isAdminSuspend ? ScannerTaskStatus.AdminSuspended : ScannerTaskStatus.Completed, null, ScannerBatchStatus.OnHold);
            }

            if (_currentJob.DocImages.Any())
            {
                // The last document is sent without waiting for a closing separator.
                SendCurrentDocument(_currentJob); // Sends last document, do not wait for separator 
            }

            _api.NotifyAboutAutoStopScan(_currentJob.TaskId);  
        }

        private void StartProcessingImages()
        {
            _tokenSource = new CancellationTokenSource();
            var processingTask = new Task(ProcessQueue, _tokenSource.Token);
            // When the task ends, the continuation disposes the token source, sets it to null, and
            // clears any pages still queued under the lock.
            processingTask.ContinueWith(t =>
            {
                _tokenSource.Dispose();
                _tokenSource = null;

                lock (Sync)
                {
                    _compressedQueue.Clear();
                }
            });

            processingTask.Start();
        }

        /// <summary>
        /// The token arrives as the task state object. The loop runs while pages remain or
        /// cancellation has not been requested, so after a cancel it still drains the queue before
        /// exiting.
        /// </summary>
        private void ProcessQueue(object cancellationToken)
        {
            if (cancellationToken == null)
            {
                throw new ArgumentNullException("cancellationToken");
            }

            CancellationToken token = (CancellationToken)cancellationToken;
            while (_compressedQueue.Count > 0 || !token.IsCancellationRequested)
            {
                // While the queue is empty and cancellation has not been requested, the loop spins
                // without waiting.
                if (_compressedQueue.Count > 0)
                {
                    ImageProcessing();
                    FinishImageProcessing();
                }
            }
        }

        /// <summary>
        /// The page is peeked, not dequeued, so the queue count stays above zero until
        /// FinishImageProcessing runs. Separator handling errors end the process with code 1.
        /// </summary>
        private void ImageProcessing()
        {
            var image = PeekQueuedImage();
            image = PostProcessImage(image, _scannerCapabilities);

            try
            {
                if (_currentJob != null)
                {
                    DetectSeparatorsForImageAndSplitDoc(image);
                }
            }
            catch (Exception ex)
            {
                LegacyLogger.LogError(ex);
                LegacyLogger.LogError(ex.StackTrace);
                Environment.Exit(1);
            }
            finally
            {
                // The post-processed bitmap is disposed here whether splitting succeeds or fails.
                image.Dispose();
                LegacyLogger.LogDebugMethodEnd();
            }
        }

        private Bitmap PeekQueuedImage()
        {
            lock (Sync)
            {
                return _compressedQueue.Peek();
            }
        }

        private void FinishImageProcessing()
        {
            lock (Sync)
            {
                _compressedQueue.Dequeue();
            }
        }

        private bool IsCancelScanRequested()
        {
            // The status is read from the scanner task manager that StartScan initialized for this
            // task.
            return _scannerTaskManager.Status == ScannerTaskStatus.CancelRequested;
        }

        private void CancelScanIfRequested()
        {
            if (IsCancelScanRequested())
            {
                _scanManager.CancelScan();
            }
        }

        /// <summary>
        /// Each step runs only when its setting is on, and deskew, border removal and punch-hole
        /// removal are also skipped when the capabilities report that the hardware or driver
        /// already does them. The steps run in a fixed order and each one replaces the image.
        /// Nothing runs when the settings or the image processing settings are null.
        /// </summary>
        private Bitmap PostProcessImage(Bitmap image, ScannerCapabilities capabilities)
        {
            LegacyLogger.LogDebugMethodStart();

            if (_scanSettings != null && _scanSettings.ImageProcessingSettings != null)
            {
                LegacyLogger.LogDebug("Pixel format before Process Image = {0}", image.PixelFormat);
                if (_scanSettings.ImageProcessingSettings.Deskew && !capabilities.HardwareAutoDeskew)
                {
                    image = _imagePostProcessor.Deskew(image);
                    LegacyLogger.LogInfo("Deskew proccessed");
                }

                if (_scanSettings.ImageProcessingSettings.RemoveBlackBorder && !capabilities.HardwareRemoveBlackBorder)
                {
                    // Border removal settings are read from application configuration each time
                    // this step runs.
                    BorderRemovalSettings borderRemovalSettings = new ConfigurationHelper(new AppConfigValueResolver()).GetBorderRemovalSettings();
                    image = _imagePostProcessor.RemoveBlackBorder(image, borderRemovalSettings);
                    LegacyLogger.LogInfo("RemoveBlackBorder proccessed");
                }

                if (_scanSettings.ImageProcessingSettings.Despeckle)
                {
                    image = _imagePostProcessor.Despeckle(image);
                    LegacyLogger.LogInfo("Despeckle proccessed");
                }

                if (_scanSettings.ImageProcessingSettings.InvertImage)
                {
                    image = _imagePostProcessor.Invert(image);
                    LegacyLogger.LogInfo("InvertImage proccessed");
                }

                if (_scanSettings.ImageProcessingSettings.RemovePunchHole && !capabilities.DriverRemovePunchHole)
                {
                    image = _imagePostProcessor.RemoveHolePunch(image);
                    LegacyLogger.LogInfo("Remove punch hole processed");
                }
                LegacyLogger.LogDebug("Pixel format after Process Image = {0}", image.PixelFormat);
                LegacyLogger.LogDebugMethodEnd();
            }

            return image;
        }

        /// <summary>
        /// Splitting applies only when a separator is set and the job is not an insert action;
        /// otherwise every page joins the current document. Separator names are compared
        /// case-insensitively, so "Barcode" and "BARCODE" both select barcode mode.
        /// </summary>
        private void DetectSeparatorsForImageAndSplitDoc(Bitmap image)
        {
            if (!String.IsNullOrEmpty(_currentJob.Separator) && !_isInsertAction)
            {
                if (_currentJob.Separator.ToLower(CultureInfo.InvariantCulture).Equals("barcode"))
                {
                    LegacyLogger.LogDebug("Barcode separator");
                    var docNumber = _separatorRecognizer.DetectDocumentNumber(image);
                    ProcessPageWithDocNumber(image, docNumber);
                }
                else if (_currentJob.Separator.ToLower(CultureInfo.InvariantCulture).Equals("separationlabel"))
                {
                    LegacyLogger.LogDebug("Separator Label separator");
                    if (_separatorRecognizer.IsSeparatorLabel(image))
                    {
                        // In separation-label mode the current document is sent, and the label
                        // page then becomes the first page of a new document.
                        SendCurrentDocument(_currentJob);
                        _currentJob.Reset();

                        ProcessPage(image);
                    }
                    else
                    {
                        ProcessPage(image);
                    }
                }
                else
                {
                    LegacyLogger.LogDebug("Separator sheet separator");
                    // In separator-sheet mode, which covers any name other than the two above, a
                    // separator page closes the current document and is not kept.
                    if (_separatorRecognizer.IsSeparator(image))
                    {
                        SendCurrentDocument(_currentJob);
                        _currentJob.Reset();
                    }
                    else
                    {
                        ProcessPage(image);
                    }
                }
            }
            else
            {
                ProcessPage(image);
            }
        }
    }
}
