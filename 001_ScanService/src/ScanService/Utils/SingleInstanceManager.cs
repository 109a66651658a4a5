using Microsoft.VisualBasic.ApplicationServices;

namespace Taltatec.Vanguard.ScanService.Utils
{
    /// <summary>
    /// Runs the application once; a second start activates the first one, unless it is forced.
    /// </summary>
    public class SingleInstanceManager : WindowsFormsApplicationBase
    {
        private App _app;

        public SingleInstanceManager(bool forceRun)
        {
            IsSingleInstance = !forceRun;
        }

        protected override bool OnStartup(StartupEventArgs eventArgs)
        {
            _app = new App();
            _app.Run();
            return false;
        }

        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
            _app.Activate();
        }
    }
}
