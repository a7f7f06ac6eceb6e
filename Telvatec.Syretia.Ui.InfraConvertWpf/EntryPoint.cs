/*
 * Starts the program in one of two modes. After the IoC kernel and XAML localization are set up,
 * the /project= and /parameter= values from the command line go to the start parameter processor.
 * When a project path results and the settings hold export targets, a licensed export runs without
 * UI; otherwise a splash screen is shown and the WPF App is run. Failures in the window start are
 * shown in a message box with version, inner exception and stack trace, then rethrown.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Telvatec.Syretia.Cad.Contract;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.Infrastructure;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.Exporter.Contract;
using Telvatec.Syretia.Logic.LicenseChecker.Contract;
using Telvatec.Syretia.Logic.StartParameterProcessor.Contract;
using Telvatec.Syretia.Ui.ViewModels;
using Ninject;
using System.Management;
using System.Linq;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Infrastructure.DiMappings;
using WPFLocalizeExtension.Engine;

namespace Telvatec.Syretia.Ui.InfraConvertWpf
{
    public class EntryPoint
    {
        private static Splashscreen _splashScreen;
        private static Mutex _drwLock;

        /// <summary>
        /// Sets up the kernel, then runs the batch export when the command line names a project and
        /// a parameter file with export targets, else opens the main window.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // Must come first, because every later IocKernel.Get in this class depends on these
            // mappings.
            IocKernel.Initialize(Mappings.Mapping);
            var logger = IocKernel.GetWithConstructorArgument<ILogging>("className", typeof(EntryPoint).FullName);

            // Localized XAML texts follow the program's culture.
            var localization = IocKernel.Get<ILocalization>();
            LocalizeDictionary.Instance.Culture = localization.CurrentCulture;
            localization.SubscribeCultureChangedEvent((s, e) => LocalizeDictionary.Instance.Culture = e.Culture);

            var parameters = IocKernel.Get<IStartParameterProcessor>();
            // An argument that is absent arrives as an empty string, as ParseArgs returns.
            parameters.PreWorkParameter(ParseArgs(args, "/project="), ParseArgs(args, "/parameter="));

            // The == true comparison sends a null setting or a null target list to the window
            // path, the same as an empty list.
            if (parameters.ProjectFilePath != "" && IocKernel.Get<ISettingsManager>().StartParameter?.Targets?.Any() == true)
            {
                // Blocks the STA main thread until the export ends. GetResult rethrows a failure,
                // such as the missing-licence exception, directly rather than wrapped in an
                // AggregateException, so it leaves Main.
                StartApplicationAsBatchWorker(parameters).GetAwaiter().GetResult();
            }
            else
            {
                StartApplicationWithWindow(logger, parameters);
            }
        }

        private static string ParseArgs(string[] args, string identifier)
        {
            // The first matching argument wins and later ones with the same prefix are ignored;
            // the prefix match is case-sensitive.
            foreach (var arg in args)
            {
                // Matches a prefix, e.g. "/project=" in "/project=a.syretia" returns "a.syretia"; an
                // argument equal to the prefix alone is skipped.
                if (arg.StartsWith(identifier) && arg.Length > identifier.Length)
                {
                    return arg
                        .Substring(identifier.Length, arg.Length - identifier.Length)
                        .Trim();
                }
            }

            return "";
        }

        private static async Task StartApplicationAsBatchWorker(IStartParameterProcessor startParameterProcessor)
        {
            var licenseChecker = IocKernel.Get<ILicenseChecker>();

            if (await licenseChecker.UseLicenseAsync())
            {
                try
                {
                    var parameters = startParameterProcessor.WorkParameter();
                    var targetExporter = IocKernel.Get<ITargetExporter>();

                    var projectLogic = IocKernel.Get<IProjectLogic>();
                    var project = projectLogic.GetActive();

                    // The inspection plan version entity is passed as null when the processed
                    // parameters or their version are null.
                    targetExporter.Export(project, parameters?.InspectionPlanVersion?.InspectionPlanVersionEntity, true, false);

                    // Save and close run only after a successful export; an exception skips both
                    // but still reaches the finally block.
                    startParameterProcessor.Save();
                    projectLogic.Close();
                }
                finally
                {
                    // Freed also when export or save throws.
                    await licenseChecker.FreeLicenseAsync();
                }
            }
            else
            {
                throw new Exception("No license found");
            }
        }

        /// <summary>
        /// Does nothing when no splash screen has been created.
        /// </summary>
        public static void CloseSplashScreen()
        {
            _splashScreen?.Close();
        }

        private static void StartApplicationWithWindow(ILogging logger, IStartParameterProcessor parameters)
        {
            try
            {
                // Shown before the App object exists, so it is visible during the logging and
                // licence work below.
                _splashScreen = new Splashscreen(IocKernel.Get<ILocalization>());
                _splashScreen.Show();

                LogRenderCapabilities(logger);

                // The licence is taken as in the batch run; without one the program runs with its
                // licensed parts closed and the info bar shows the status. App.OnExit frees it.
                IocKernel.Get<ILicenseChecker>().UseLicense();

                IocKernel.Get<Workspace>().StartParameters = parameters;

                var app = new App();
                // Runs the dispatcher loop and returns only when the application shuts down.
                app.Run();
            }
            catch (Exception e)
            {
                // Shows the error details, then rethrows so the process still ends with the
                // original exception.
                DisplayException(e, "Fatal error");
                throw;
            }
        }

        private static void LogRenderCapabilities(ILogging logger)
        {
            try
            {
                // Log video controllers
                var searcher = new ManagementObjectSearcher("select * from Win32_VideoController");
                // A WMI failure ends only this block: the catch below logs a warning and startup
                // goes on.
                var collection = searcher.Get();

                logger.Debug($"Found {collection.Count} video controllers");

                foreach (var item in collection)
                {
                    logger.Info(string.Format("{0}; RAM {1}; Driver version {2} ",
                        item["Name"],
                        item["AdapterRAM"],
                        item["DriverVersion"]));
                }
            }
            catch (Exception e)
            {
                logger.Warn(e, "Infos about video controllers could not be retrieved from WMI");
            }

            // Log RenderTier
            logger.Info("RenderCapability: {0:X}", RenderCapability.Tier);

            // Tier holds the rendering tier in its high word, so {0:X} logs tier 2 as 20000. This
            // handler stays attached for the process lifetime and logs each change the same way.
            RenderCapability.TierChanged += (object s, EventArgs e) =>
            {
                logger.Info("RenderCapability changed: {0:X}", RenderCapability.Tier);
            };
        }

        /// <summary>
        /// Builds a sectioned report from the title, the exception message, the entry assembly's
        /// file version, the message of the first inner exception only, and the stack trace when
        /// present. Each section header is followed by a "---" line. The text is shown in an error
        /// message box and returned to the caller.
        /// </summary>
        public static string DisplayException(Exception e, string title)
        {
            string message = title + ":\r\n" + "---" + "\r\n" + e.Message + "\r\n";
            string programVersion = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).FileVersion.ToString();
            message += "\r\n" + "Version:" + "\r\n" + "---" + "\r\n" + programVersion + "\r\n";
            if (e.InnerException != null)
            {
                message += "\r\n" + "Inner Exception:" + "\r\n" + "---" + "\r\n" + e.InnerException.Message + "\r\n";
            }
            if (e.StackTrace != null)
            {
                message += "\r\n" + "Stack Trace:" + "\r\n" + "---" + "\r\n" + e.StackTrace + "\r\n";
            }
            MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Hand);
            return message;
        }
    }
}
