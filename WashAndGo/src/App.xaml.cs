using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using AbWpfRegistration;

namespace WashAndGo
{
    /// <summary>
    /// The start of the program: sets up logging, the background cleaner and the main window.
    /// </summary>
    public partial class App : Application
    {
        public const string APPLICATION_NAME = "WashAndGo";

        /// <summary>
        /// Shared by every search, so only one of them shreds at a time.
        /// </summary>
        public static readonly object SHREDDER_LOCK = new object();

        /// <summary>
        /// Created by MainWindow.
        /// </summary>
        public static System.Windows.Forms.NotifyIcon TrayIcon { get; set; }

        /// <summary>
        /// Shown at start; MainWindow closes it once it has loaded.
        /// </summary>
        public static SplashScreen StartupScreen { get; private set; }

        /// <summary>
        /// Always created, so the automation page can start and stop it; it runs in background mode.
        /// </summary>
        public static BackgroundCleaner BackgroundCleaner { get; private set; }

        /// <summary>
        /// This is the affiliate edition: the registration dialog and the trial check of MainWindow
        /// apply to it.
        /// </summary>
        public static LicenseKeyType LicenseType
        {
            get { return LicenseKeyType.Affiliate; }
        }

        /// <summary>
        /// Automation without the upgrade offer needs a registered licence, which no licence
        /// service here grants.
        /// </summary>
        public static bool UseAutomation
        {
            get { return false; }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            StartupScreen = new SplashScreen("Images/splash.png");
            StartupScreen.Show(false);

            // Before anything uses Log.ErrorHandler (the static constructor of Forms.Cleaner.Main).
            Log.InitLogging(typeof(App));
            Api.Backup.DefaultBackupFolder = Settings.BackupFolder;

            // Started by MainWindow once its licence checks have passed.
            BackgroundCleaner = new BackgroundCleaner();

            new MainWindow().Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (TrayIcon != null)
            {
                TrayIcon.Dispose();
            }
            base.OnExit(e);
        }

        /// <summary>
        /// The folder of the program, ending with a separator.
        /// </summary>
        public static string GetAppPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        public static Version GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        public static void SetForegroundWindow(Window window)
        {
            SetForegroundWindow(new WindowInteropHelper(window).Handle);
        }

        /// <summary>
        /// No update server can be reached, so every check finds no update. True means the check
        /// is done (false would retry it in 10 minutes).
        /// </summary>
        public static bool CheckForUpdates(Dispatcher dispatcher)
        {
            bool updateAvailable;
            return CheckForUpdates(dispatcher, out updateAvailable);
        }

        public static bool CheckForUpdates(Dispatcher dispatcher, out bool updateAvailable)
        {
            updateAvailable = false;
            return true;
        }

        /// <summary>
        /// Opens the Windows "all tasks" folder (god mode).
        /// </summary>
        public static void OpenGodeMode()
        {
            Process.Start("explorer.exe", "shell:::{ED7BA470-8E54-465E-825C-99712043E01C}");
        }
    }
}
