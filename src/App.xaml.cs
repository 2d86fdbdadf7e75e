using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using IXVEVO.SupportFramework.Common.Utilities;
using ObvoFen.Models;
using ObvoFen.ViewModels;

namespace ObvoFen
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Calls into the suite's assemblies resolve them from the app's own folder, whatever
            // folder the link was opened from.
            Directory.SetCurrentDirectory(CommonUtils.AppPath);
            // Parses the command line; a link or switches it can't take end the app at once.
            CustomProtocolManager protocolManager = new CustomProtocolManager();
            if (protocolManager.ParsingError)
            {
                Shutdown();
                return;
            }
            DebugLog.IsDebug = CommandLineParser.IsVerboseMode;

            if (CommandLineParser.Register || CommandLineParser.Unregister)
            {
                // Each call does its work only when its own switch was given.
                protocolManager.RegisteringActionRequested();
                protocolManager.UnregisteringActionRequested();
                Shutdown();
                return;
            }

            MainWindowVM mainVM = new MainWindowVM();
            if (CommandLineParser.IsSilentMode)
            {
                // Started before the window binds to the view model, so the check runs once. The
                // window stays hidden; the result pages end the app once the check is done.
                mainVM.RunSilentMode();
            }
            MainWindow window = new MainWindow { DataContext = mainVM };
            if (!CommandLineParser.IsSilentMode)
            {
                window.Show();
            }
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            CommonUtils.onBeforeExitTasks();
        }
    }
}
