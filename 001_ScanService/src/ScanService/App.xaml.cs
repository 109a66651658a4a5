namespace Taltatec.Vanguard.ScanService
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Threading;
    using Infrastructure.Logging;
    using Utils;

    /// <summary> Interaction logic for App.xaml.</summary>
    public partial class App
    {
        /// <summary> The force run argument.</summary>
        private const string ForceRunArgument = "ForceRun";

        /// <summary>Initializes a new instance of the <see cref="App"/> class.</summary>
        public App()
        {
            LegacyLogger.LogDebug("{0} started.", Assembly.GetExecutingAssembly().GetName().FullName);
            InitializeComponent();
        }

        /// <summary> Activate service.</summary>
        public void Activate()
        {
            // This only logs an error. It brings no window forward and does not act on any
            // arguments.
            LegacyLogger.LogError("Only one instance of the ScanService can be running at one time.");
        }

        /// <summary> The main entry point for the application.</summary>
        /// <param name="args">The arguments.</param>
        [STAThread]
        public static void Main(string[] args)
        {
            // The flag is true only when an argument equals "ForceRun" exactly; the match is
            // case-sensitive, so "/ForceRun" or "forcerun" do not count.
            var instanceManager = new SingleInstanceManager(args.Contains(ForceRunArgument));
            instanceManager.Run(args);
        }
    }
}
