/*
 * Starts the background process. It prepares TLS, UI culture and file logging, then exits early if
 * another copy already runs in the same user session. Otherwise it builds the cloud config client,
 * registers services in the shared container, and opens two event channels between core and UI
 * plus the config poller. It then starts the UI on its own STA thread and blocks the main thread
 * in a dispatcher loop until shutdown, when the using blocks dispose everything in reverse order.
 */
using System;
using System.Windows.Threading;
using Autodesk.C4R.PAC.Core;
using Autodesk.C4R.SingleSignOn.Middleware;
using System.Configuration;
using Autodesk.Bcg;
using Autodesk.Bcg.Configuration;
using Autodesk.Bcg.Diagnostics;
using RevitAccelerator.UiInterop;
using System.IO;
using Autodesk.Bcg.Diagnostics.Serilog;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Autodesk.C4R.PAC.Core.Application;
using RevitAccelerator.UiInterop.Eventing;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using Autodesk.C4R.PAC.Core.HelpingSystem;
using Autodesk.C4R.PAC.Core.Settings;
using Autodesk.C4R.PAC.Core.FilesystemUtils;
using System.Diagnostics;
using System.Linq;

namespace Autodesk.C4R.PAC
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            // Any failure during startup or while the dispatcher runs ends up in the catch below
            // and is logged, not rethrown.
            try
            {
                // All singletons used in the sample are retrieved from this context.
                var context = ApplicationServices.Context;

#pragma warning disable CA5364, CA5402
				EnsureTls12Supported();
#pragma warning restore CA5364, CA5402

				// Logs and the settings manager both live under this per-user folder inside local
				// application data.
				var rootCachePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Autodesk", "Revit", "PacCache");

                // Runs before the UI thread exists, so that thread picks up the same default UI
                // culture.
                InitLocalization();
                // Logging is set up before the instance check and everything after it, because all
                // of those steps log.
                InitLogging(rootCachePath);
                var logger = context.GetLogger();
                logger.Info("Successfully initialized PAC logging.");

                // Returning here happens before the cloud client, event channels or poller are
                // created, so a duplicate copy leaves nothing to dispose.
                if (PACIsRunning())
                {
                    logger.Info("PAC shutting down, only one instance allowed per user session.");
                    return;
                }

                var cloudConfigClient = new CloudConfigClient();
                // The URI may be null when the ServiceConfigLocation setting is present; see
                // GetCloudFrontUri.
                cloudConfigClient.Init(GetCloudFrontUri());
                // Registered as an instance so the settings manager, help links provider and
                // poller all share this one client.
                context.Container.RegisterInstance<ICloudConfigClient>(cloudConfigClient);

                // This must come after the registrations above, because its constructors ask the
                // container for ICloudConfigClient and ILog.
                RegisterDependencies(context, rootCachePath);

                // The channel names differ only in direction: one carries UI-to-core events, the
                // other core-to-UI.
                using (PacEventManager uiToCoreEventManager = new PacEventManager("UI-Core-Channel", logger))
                using (PacEventManager coreToUiEventManager = new PacEventManager("Core-UI-Channel", logger))
                using (new CloudConfigPoller(cloudConfigClient, logger))
                {
                    //Auth init
                    var ssoMiddleware = context.Container.Resolve<ISSOMiddleware>();
                    var pacAuth = context.Container.Resolve<IPacAuth>();
                    var pacApplicationParams = new Dictionary<string, object>()
                    {
                        {"IsFedRampEnvironment", ssoMiddleware.IsFedRampEnvironment()}
                    };
                    // The FedRAMP flag read from the SSO middleware is handed to the application
                    // as a startup parameter.
                    ApplicationServices.Instance.RegisterApplication<PacApplication>(pacApplicationParams);
                    var cache = context.Container.Resolve<ICacheManager>();
                    var helpLinksProvider = context.Container.Resolve<IHelpLinksProvider>();
                    // The cache is initialised before it is connected to the UI channels.
                    cache.Init();
                    cache.SetupCommunicationWithUI(uiToCoreEventManager, coreToUiEventManager, helpLinksProvider);

                    // Single STA thread for the whole WPF stuff.
                    System.Windows.Forms.Application.EnableVisualStyles();
                    // Windows Forms requires this call before the first window is created, which
                    // is why it comes before the UI thread starts.
                    System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
                    // The UI thread builds the UI app, connects it to both channels, shows the
                    // tray icon and then runs its own dispatcher loop. As a background thread it
                    // does not keep the process alive once Main returns.
                    Thread wpfSingleThread = new Thread(() =>
                    {
                        var pacUiApp = new RevitAccelerator.UI.PacUIApp();
                        pacUiApp.SetupCommunicationWithCore(uiToCoreEventManager, coreToUiEventManager);
                        pacUiApp.DisplaySystemTray();
                        Dispatcher.Run(); // Setup currrent thread dispatcher.
                    })
                    { IsBackground = true };

                    // The apartment state must be set before Start, otherwise the runtime throws.
                    wpfSingleThread.SetApartmentState(ApartmentState.STA);
                    wpfSingleThread.Start();

                    //Activity Listener
                    var activityManager = context.Container.Resolve<IActivityManager>();
                    // The listener stays alive only while the main dispatcher loop runs and is
                    // disposed before the channels and poller.
                    using (new ActivityListener(context, context.GetLogger(), activityManager, cache))
                    {
                        // The SSO description is logged only when a login is already valid.
                        if (pacAuth.IsValidLogin())
                        {
                            logger.Info(pacAuth.GetSSOMiddlewareDescription());
                        }

                        // Setup main thread dispatcher.
                        Dispatcher.Run();
                    }
                }
            }
            catch (Exception exc)
            {
                // The logger is fetched again here because the variable from the try block is out
                // of scope and may never have been assigned.
                var logger = ApplicationServices.Context.GetLogger();
                logger.Error(exc);
            }
        }

        /// <summary>
        /// Picks the config URI in priority order. A non-blank ServiceConfigLocation setting yields
        /// null; next comes a "ServiceConfig" endpoint from the settings file; otherwise the
        /// built-in default is used. Example: with neither configured, the result is the https
        /// address ending in config.json with the scheme's default port.
        /// </summary>
        private static Uri GetCloudFrontUri()
        {
            // Assuming that if this app setting is not empty, there's a PAC server for development purpose, so return null.
            // And it's PAC's job to read this app setting again and set the env address based on the value.
            var configLocation = ConfigurationManager.AppSettings[AwsEnvironment.ServiceConfigLocationKey];
            if (!string.IsNullOrWhiteSpace(configLocation))
            {
                return null;
            }

            var endpoint = Settings.EndpointSettings.Endpoints.GetEndpoint("ServiceConfig");
            if (endpoint == null)
            {
                return AwsEnvironment.CloudFrontUri;
            }

            var builder = new UriBuilder(endpoint.Scheme, endpoint.Host, endpoint.Port, endpoint.Path);

            return builder.Uri;
        }

        private static bool PACIsRunning()
        {
            var me = Process.GetCurrentProcess();
            var allMatchedProcesses = Process.GetProcessesByName(me.ProcessName);
            // The count includes the current process, so a value of 2 means one other copy already
            // runs in this session. Copies in other sessions are counted in the total only.
            var instancesUnderCurrentSession = allMatchedProcesses.Count(x => x.SessionId == me.SessionId);
            ApplicationServices.Context.GetLogger().Info($"{instancesUnderCurrentSession} of {allMatchedProcesses.Length} instance(s) of PAC are running under session id {me.SessionId}.");
            return instancesUnderCurrentSession > 1;
        }

        private static void InitLocalization()
        {
            CultureInfo ci = CultureInfo.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = ci;
            // This sets both the current thread and the default for threads that have not set
            // their own UI culture.
            CultureInfo.DefaultThreadCurrentUICulture = ci;
        }

        private static void InitLogging(string rootCachePath)
        {
            try
            {
                var pacLogPath = Path.Combine(rootCachePath, "Logs");
                if (!Directory.Exists(pacLogPath)) Directory.CreateDirectory(pacLogPath);
                var logConfigs = new Dictionary<string, object>
                {
                    {"diagnostics.LogPath", pacLogPath},
                    {"diagnostics.LogFile", "pac.log"}
                };
                var context = ApplicationServices.Context;
                // The formatter type is registered before the Serilog application is registered
                // with the log path and file name.
                context.Container.RegisterType<ILogFormatter, PacLogFormatter>();
                ApplicationServices.Instance.RegisterApplication<SerilogApplication>(logConfigs); // Using Serilog for file logging.
                var logger = context.GetLogger();
                // Registering the logger instance lets later constructor injections resolve ILog
                // to this same object.
                context.Container.RegisterInstance(logger);
            }
            catch (Exception)
            {
                // Because logging cannot be setup properly, the logging calls to logging interface will be ignored.
            }
        }

        private static void RegisterDependencies(IExecutionContext context, string rootCachePath)
        {
            // Every registration here uses ContainerControlledLifetimeManager, so each interface
            // resolves to one shared instance.
            context.Container.RegisterType<System.IO.Abstractions.IFileSystem, System.IO.Abstractions.FileSystem>(new ContainerControlledLifetimeManager());
            // The cache root path is passed as a fixed constructor argument, while the other three
            // arguments are resolved from the container.
            context.Container.RegisterType<ISettingsManager, SettingsManager>(new ContainerControlledLifetimeManager(), new InjectionConstructor(
                new ResolvedParameter<ICloudConfigClient>(),
                new ResolvedParameter<ILog>(),
                new ResolvedParameter<System.IO.Abstractions.IFileSystem>(),
                rootCachePath
                ));
            context.Container.RegisterType<IDiskCacheSpaceCalculator, DiskCacheSpaceCalculator>(new ContainerControlledLifetimeManager());
            context.Container.RegisterType<IRegistryAccessWrapper, RegistryAccessWrapper>(new ContainerControlledLifetimeManager());
            context.Container.RegisterType<IInstalledRevitDetector, InstalledRevitRegistryDetector>(new ContainerControlledLifetimeManager());
            // The culture argument is the main thread's CurrentCulture, captured when this line
            // runs, not the UI culture.
            context.Container.RegisterType<IHelpLinksProvider, HelpLinksProvider>(new ContainerControlledLifetimeManager(), 
                new InjectionConstructor(
                    new ResolvedParameter<ICloudConfigClient>(),
                    new ResolvedParameter<ILog>(),
                    new ResolvedParameter<IInstalledRevitDetector>(),
                    Thread.CurrentThread.CurrentCulture
                ));
            RegisterAuth();
        }

        private static void RegisterAuth()
        {
            const string key = "SSOMiddlewareOption";
            // A missing, blank or unmatched value falls back to DynamicSwitch. TryParse also
            // accepts numbers: "1" selects IDSDK, while a number outside 0 to 2 parses, matches no
            // case below and leaves middleware null.
            if (!Enum.TryParse(ConfigurationManager.AppSettings[key], out SSOMiddlewareOption ssoMiddlewareOption))
            {
                ssoMiddlewareOption = SSOMiddlewareOption.DynamicSwitch;
            }

            var log = ApplicationServices.Context.GetLogger();
            SSOMiddleware middleware = null;
            switch (ssoMiddlewareOption)
            {
                case SSOMiddlewareOption.AdSSO:
                    middleware = log.CreateAdSSOMiddleware();
                    break;
                case SSOMiddlewareOption.IDSDK:
                    middleware = log.CreateIDSDKMiddleware();
                    break;
                case SSOMiddlewareOption.DynamicSwitch:
                    middleware = log.CreateIDSDKAndAdSSOMiddleware();
                    break;
            }

            var context = ApplicationServices.Context;
            context.Container.RegisterInstance<ISSOMiddleware>(middleware);
            // PacAuth is a singleton, so it is built once on first resolve, after the middleware
            // instance above is registered.
            context.Container.RegisterType<IPacAuth, PacAuth>(new ContainerControlledLifetimeManager());
        }

        public enum SSOMiddlewareOption
        {
            AdSSO = 0,
            IDSDK,
            DynamicSwitch
        }

        private static void EnsureTls12Supported()
        {
            // Only change value for OS earlier than Win8
            if (Environment.OSVersion.Version < new Version(6, 2))
            {
                // The |= adds TLS 1.2 while keeping the protocols already enabled.
                System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;
            }
        }
    }
}
