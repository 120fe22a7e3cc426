using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Hardcodet.Wpf.TaskbarNotification;
using log4net;
using log4net.Config;
using log4net.Repository.Hierarchy;
using Telratro.Core;
using Telratro.Core.Business;
using Telratro.Core.Communication;
using Telratro.Logging;
using Telratro.UiServices;
using Telratro.Utils;
using Telratro.ViewModel;
using Telratro.ViewModel.UiServices;

namespace Telratro
{
    /// <summary>
    /// The program's start: one instance per user, the services registered in the
    /// <see cref="ServiceLocator"/>, the main window and the tray icon, then the first screens.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Held while the program runs; the AutoPlay handler (ImportMediaHandler) starts the program
        /// when nobody holds it.
        /// </summary>
        private const string AppMutexName = "19586f4e-6e3d-4345-a3e0-bb3089aecd2c";

        private TaskbarIcon _trayIcon;

        [STAThread]
        public static void Main()
        {
            bool createdNew;
            using (new Mutex(true, AppMutexName, out createdNew))
            {
                if (!createdNew)
                    return;

                // The appenders are in App.config; exceptions are written with their Data.
                XmlConfigurator.Configure();
                ((Hierarchy)LogManager.GetRepository()).RendererMap.Put(typeof(Exception), new ExceptionRenderer());

                Bootstrapper.RegisterServices();
                if (ServiceLocator.Instance.GetService<ISettingsProvider>().Settings.EnableDebugLogs)
                    LogManager.GetRepository().EnableDebugLogs();

                var app = new App();
                app.InitializeComponent();
                app.Run();
            }
        }

        /// <summary>
        /// Runs on the UI thread once its synchronization context exists. The UI services come
        /// before any view model, which reads them (IconManager as soon as its type is used).
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var locator = ServiceLocator.Instance;
            locator.Register<IDispatcherService>(new DispatcherService(Dispatcher, TaskScheduler.FromCurrentSynchronizationContext()));
            locator.Register<IDialogService>(new DialogService());
            locator.Register<IClipboardService>(new ClipboardService());
            var cultureService = new CultureService();
            locator.Register<ICultureService>(cultureService);
            cultureService.CurrentCulture = cultureService.PreferredCulture;
            _trayIcon = (TaskbarIcon)FindResource("TrayIcon");
            locator.Register<INotificationService>(new NotificationService(_trayIcon));
            locator.Register<IOAuthUIHandler>(new OAuthUIHandler());

            var viewModel = new MainWindowViewModel();
            locator.Register<INavigationService>(viewModel);
            // Set before any dialog opens, which WPF would otherwise take as the main window.
            MainWindow = new View.MainWindow { DataContext = viewModel };
            locator.Register<IWindowService>(new WindowService(MainWindow));
            _trayIcon.DataContext = viewModel;
            // The icon lives in the resources, outside any window, so it is created here.
            _trayIcon.ForceCreate(false);

            viewModel.Initialize();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _trayIcon.Dispose();
            (ServiceLocator.Instance.GetService<ISyncService>() as IDisposable)?.Dispose();
            base.OnExit(e);
        }
    }
}
