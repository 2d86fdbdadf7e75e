/*
 * Serves as the main window's view model, deciding which page fills the main content area and
 * which overlay is shown above it, and wiring toolbar commands to their handlers. The constructor
 * registers this instance in CommonUtils and subscribes to the static Navigator events. From then
 * on, page changes come back through HandleNavigationEvent into AppContent, and overlay changes
 * come back through the two overlay handlers. Button handlers record a tracking entry on
 * CommonUtils.ReportingAgent, then either navigate, open an overlay or start an outside process.
 * Closing the app can first offer a feedback prompt and always ends in
 * Application.Current.Shutdown(0).
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using IXVEVO.SupportFramework.UI.ViewModel;
using IXVEVO.SupportFramework.UI.Navigation;
using ObvoFen.Models;

namespace ObvoFen.ViewModels
{
    public class MainWindowVM : ViewModelBase
    {
        #region Properties

        private ICommand m_RecheckCommand;
        public ICommand RecheckCommand
        {
            get { return m_RecheckCommand; }
            set { m_RecheckCommand = value; }
        }

        private ICommand _PSDrLauncherCommand;
        public ICommand PSDrLauncherCommand
        {
            get { return _PSDrLauncherCommand; }
            set { _PSDrLauncherCommand = value; }
        }

        /// <summary>
        /// Backs IsOverlayVisible. The constructor writes it directly, without a change
        /// notification, so that the first read of AppContent can decide whether to start a test or
        /// wait behind the welcome overlay.
        /// </summary>
        private Visibility _overlayvisible;
        public Visibility IsOverlayVisible
        {
            get { return _overlayvisible; }
            set
            {
                _overlayvisible = value;
                OnPropertyChanged("IsOverlayVisible");
            }
        }

        private Visibility _dockPanelVisibility = Visibility.Collapsed;
        public Visibility DockPanelVisibility
        {
            get { return _dockPanelVisibility; }
            set
            {
                _dockPanelVisibility = value;
                OnPropertyChanged("DockPanelVisibility");
            }
        }

        private Visibility _psdrButtonVisibility = Visibility.Collapsed;
        public Visibility PSDrButtonVisibility
        {
            get { return _psdrButtonVisibility; }
            set
            {
                _psdrButtonVisibility = value;
                OnPropertyChanged("PSDrButtonVisibility");
            }
        }

        /// <summary>
        /// A read-only value derived from CommonUtils.PreviousPage. The AppContent setter raises
        /// its change notification, because every page change can change whether a previous page
        /// exists.
        /// </summary>
        public bool BackNavigatable
        {
            get { return CommonUtils.PreviousPage != null; }
        }

        /// <summary>
        /// True only when the current page is the same instance as one of the two shared running
        /// pages in CommonUtils. Like BackNavigatable, it is refreshed from the AppContent setter.
        /// </summary>
        public bool IsTestRunning
        {
            get { return _currentusercontrol == CommonUtils.TestRunningPage || _currentusercontrol == CommonUtils.DiagnosticRunningPage; }
        }

        private UserControl _currentusercontrol;
        public UserControl AppContent
        {
            get
            {
                // The first read with no page chooses the start page. The getter does not assign
                // the field itself. If Navigator raises NavigationUpdated during the call,
                // HandleNavigationEvent sets the field before it is returned. Otherwise null is
                // returned and the next read tries again.
                if (_currentusercontrol == null)
                {
                    // sets the first Page
                    try
                    {
                        // In the XAML designer the offline info page is shown for preview, and no
                        // test starts.
                        if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
                        {
                            Navigator.NavigateToUserControl(CommonUtils.GetPrinterOfflineInfoPage());
                        }
                        else
                        {
                            // Don't directly run, wait for welcome message
                            if (_overlayvisible == Visibility.Collapsed)
                            {
                                // With the welcome overlay collapsed, for example because
                                // IsHideWelcome was true in the constructor, the test page is
                                // opened at once. While the welcome overlay is visible, nothing is
                                // navigated and null is returned.
                                Navigator.NavigateToUserControl(CommonUtils.GetTestRunningPage());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Unlike the other handlers, which only write to the debug log, a failure
                        // here is shown to the user together with its stack trace.
                        System.Windows.MessageBox.Show(ex.Message + "\r\n\r\n" + ex.StackTrace);
                    }
                }
                return _currentusercontrol;
            }
            set
            {
                // Setting the page also notifies the two derived properties, so bindings on
                // IsTestRunning and BackNavigatable update in the same step.
                _currentusercontrol = value;
                OnPropertyChanged("AppContent");
                OnPropertyChanged("IsTestRunning");
                OnPropertyChanged("BackNavigatable");
            }
        }

        private UserControl _currentoverlaycontrol;
        public UserControl OverlayContent
        {
            get
            {
                // The welcome overlay is created lazily on the first read and kept afterwards. Its
                // visibility is governed separately, by IsOverlayVisible.
                if (_currentoverlaycontrol == null)
                {
                    _currentoverlaycontrol = new ObvoFen.Views.Overlays.WelcomeOverlay();
                }
                return _currentoverlaycontrol;
            }
            set
            {
                _currentoverlaycontrol = value;
                // Assigning any overlay also makes the overlay layer visible, so callers such as
                // ShowMessageOverlay do not need to set visibility themselves.
                this.IsOverlayVisible = Visibility.Visible;
                this.OnPropertyChanged("OverlayContent");
            }
        }


        private ICommand m_CloseApp;

        public ICommand CloseApp
        {
            get { return m_CloseApp; }
            set { m_CloseApp = value; }
        }

        private ICommand m_DispAboutCommand;
        public ICommand DispAboutCommand
        {
            get { return m_DispAboutCommand; }
            set { m_DispAboutCommand = value; }
        }

        private ICommand m_FeedbackCommand;
        public ICommand FeedbackCommand
        {
            get { return m_FeedbackCommand; }
            set { m_FeedbackCommand = value; }
        }

        /// <summary>
        /// Makes sure a registry key for this application exists under HKEY_LOCAL_MACHINE. The key
        /// path joins "SOFTWARE\", the Set64BitPath result, GetHPPath and a fixed resource suffix.
        /// </summary>
        private void CreateRegistryEntry()
        {
            try
            {
                string keyName = @"SOFTWARE\" + IXVEVO.SupportFramework.Common.Utilities.HPSACommon.Set64BitPath() + CommonUtils.GetHPPath() + @"\HPActiveSupport\Resources\ObvoFen";
                // The key is opened with write access only to test whether it exists. The using
                // block disposes it in both cases.
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyName, true))
                {
                    if (key == null)
                    {
                        // CreateSubKey returns an open key. It is closed at once because only the
                        // key's existence matters, and the null-conditional skips Close when
                        // nothing is returned.
                        Microsoft.Win32.Registry.LocalMachine.CreateSubKey(keyName)?.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as lacking permission to write under HKEY_LOCAL_MACHINE, is
                // logged only in debug mode. Startup continues without the key.
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in CreateRegistryEntry(): " + ex.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
            }
        }

        #endregion

        #region Constructor

        public MainWindowVM()
        {
            try
            {
                // The reporting agent is created first, because every button handler calls
                // AddTracking on it.
                CommonUtils.ReportingAgent = new ObvoFen.Models.DataReporting();

                // The welcome setting decides the overlay's initial visibility before any binding
                // reads AppContent, so the first AppContent read knows whether to start a test.
                _overlayvisible = new WelcomeVM().IsHideWelcome ? Visibility.Collapsed : Visibility.Visible;
                CloseApp = new RelayCommand(HandleAppExit);
                DispAboutCommand = new RelayCommand(HandleAboutCommand);
                FeedbackCommand = new RelayCommand(HandleFeedbackCommand);
                RecheckCommand = new RelayCommand(HandleRecheckButton);
                PSDrLauncherCommand = new RelayCommand(HandlePSDrLauncherCommand);
                // Navigator event updates AppContent and sub-pages
                Navigator.NavigationUpdated += HandleNavigationEvent;
                // Overlay events pass their payload as the sender. A bool means visibility and a
                // UserControl means new overlay content; see the two handlers below.
                Navigator.OverlayVisibilityChanged += HandleOverlayVisibilityChanged;
                Navigator.OverlayContentChanged += HandleOverlayContentChanged;

                // Registers this instance globally so that other code can reach it, for example to
                // call ShowMessageOverlay or RunSilentMode.
                CommonUtils.MainVMInstance = this;
                CreateRegistryEntry();
                CreateStateDataHandler();
            }
            catch (Exception ex)
            {
                // The whole constructor shares one try block. An exception in any step skips every
                // later step, such as creating commands or subscribing to events, and is only
                // logged.
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in MainWindowVM(): " + ex.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
            }
        }

        private void CreateStateDataHandler()
        {
        }

        /// <summary>
        /// Starts the test page directly, without checking whether the welcome overlay is visible.
        /// </summary>
        internal void RunSilentMode()
        {
            try
            {
                Navigator.NavigateToUserControl(CommonUtils.GetTestRunningPage());
            }
            catch (Exception ex)
            {
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in RunSilentMode(): " + ex.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
            }
        }

        /// <summary>
        /// Builds a message overlay around innerContent. The MessageOverlay's Content must be an
        /// OverlayWindow whose DataContext is a MessageOverlayVM. If either cast yields null, the
        /// next member access throws, the exception is logged, and the current overlay stays as it
        /// was.
        /// </summary>
        public void ShowMessageOverlay(UserControl innerContent, String headerText, String errorMessage1, String errorMessage2)
        {
            try
            {
                ObvoFen.Views.Overlays.MessageOverlay messageOverlay = new ObvoFen.Views.Overlays.MessageOverlay();
                IXVEVO.SupportFramework.UI.Controls.OverlayWindow ow = messageOverlay.Content as IXVEVO.SupportFramework.UI.Controls.OverlayWindow;
                ObvoFen.ViewModels.MessageOverlayVM mVM = ow.DataContext as ObvoFen.ViewModels.MessageOverlayVM;
                mVM.OverlayHeaderText = headerText;
                mVM.OverlayFirstErrorMessageText = errorMessage1;
                mVM.OverlaySecondErrorMessageText = errorMessage2;
                ow.OverlayContent = innerContent;
                // Assigned last, so that the overlay is fully filled in before the OverlayContent
                // setter makes it visible.
                this.OverlayContent = messageOverlay;
            }
            catch (Exception ex)
            {
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in ShowMessageOverlay(): " + ex.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
            }
        }

        /// <summary>
        /// Follows the same pattern as ShowMessageOverlay, using the running overlay and its view
        /// model, and sets only a header.
        /// </summary>
        public void ShowPSDrRunningOverlay(UserControl innerContent, String headerText)
        {
            try
            {
                // Add PSDR launcher button click tracking 
                ObvoFen.Models.CommonUtils.ReportingAgent.AddTracking(ObvoFen.Models.DataReportingTrack.PSDrButton, true);

                // The tracking entry above is recorded here rather than in the command handler, so
                // every caller of this method records it, even when building the overlay then
                // fails.
                ObvoFen.Views.Overlays.PSDrRunningOverlay psdrOverlay = new ObvoFen.Views.Overlays.PSDrRunningOverlay();
                IXVEVO.SupportFramework.UI.Controls.OverlayWindow ow = psdrOverlay.Content as IXVEVO.SupportFramework.UI.Controls.OverlayWindow;
                ObvoFen.ViewModels.PSDrRunningOverlayVM pso = ow.DataContext as ObvoFen.ViewModels.PSDrRunningOverlayVM;
                pso.OverlayHeaderText = headerText;
                ow.OverlayContent = innerContent;
                this.OverlayContent = psdrOverlay;
            }
            catch (Exception ex)
            {
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in ShowPSDrRunningOverlay(): " + ex.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
            }
        }

        /// <summary>
        /// The command entry point. It creates new running content and passes it, with a translated
        /// header, to ShowPSDrRunningOverlay.
        /// </summary>
        public void HandlePSDrLauncherCommand(Object param)
        {
            try
            {
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("PSDr launcher button clicked", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);

                ObvoFen.Views.UserControls.PSDrRunningContent psdrControl = new ObvoFen.Views.UserControls.PSDrRunningContent();
                ShowPSDrRunningOverlay(psdrControl, CommonUtils.GetTranslationFor("POC_Running_PSDr"));
            }
            catch (Exception ex)
            {
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in HandlePSDrLauncherCommand(): " + ex.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
            }
        }

        void HandleOverlayContentChanged(object sender, EventArgs args)
        {
            // Any sender that is not a UserControl is ignored.
            if (sender is UserControl)
            {
                OverlayContent = (UserControl)sender;
            }
        }

        void HandleOverlayVisibilityChanged(object sender, EventArgs args)
        {
            // The sender carries the new visibility as a boxed bool. For example, true gives
            // Visible and false gives Collapsed. Any other sender type leaves visibility
            // unchanged.
            if (sender is bool)
            {
                if (Convert.ToBoolean(sender))
                {
                    IsOverlayVisible = Visibility.Visible;
                }
                else
                {
                    IsOverlayVisible = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Opens the help pages in the framework's viewer. The arguments are a fixed resource name,
        /// the locale's HTML folder, the application name and the version. For example, with
        /// AppPath "C:\App" and locale "en-US", the folder argument becomes
        /// "C:\App\Resources\HTML\en-US", wrapped in quotes so that a path containing spaces stays
        /// a single argument.
        /// </summary>
        public void HandleAboutCommand(object sender)
        {
            try
            {
                // Add about button click tracking 
                ObvoFen.Models.CommonUtils.ReportingAgent.AddTracking(ObvoFen.Models.DataReportingTrack.AboutButton, true);

                string viewerPath = IXVEVO.SupportFramework.Common.Utilities.HPSACommon.HPSFViewerPath;
                // Get the current locale
                string currentLocale = ObvoFen.Models.CommonUtils.CurrentLocale;
                // Launching FAQ by using viewer
                string arguments = "ObvoFen_FAQ " + "\"" + CommonUtils.AppPath + "\\Resources\\HTML\\" + currentLocale + "\"" + " ResourceName=" + CommonUtils.AppName + " version=" + CommonUtils.AppVersion;

                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Launching xml viewer: " + viewerPath + " " + arguments, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);

                // Starting the viewer does not wait for it to exit. A missing viewer path surfaces
                // as an exception, which is caught below and logged.
                System.Diagnostics.Process.Start(viewerPath, arguments);
            }
            catch (Exception ex)
            {
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception when click About :" + Environment.NewLine + ex.ToString(), IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
            }
        }

        public void HandleFeedbackCommand(object sender)
        {
            try
            {
                // Add feedback button click tracking 
                ObvoFen.Models.CommonUtils.ReportingAgent.AddTracking(ObvoFen.Models.DataReportingTrack.FeedbackButton, true);

                // An empty path means no feedback executable was found, and the click then does
                // nothing beyond the tracking entry.
                string feedbackPath = RetrieveCustomerFeedbackPath();
                if (!string.IsNullOrEmpty(feedbackPath))
                {
                    string applicationArg = System.Reflection.Assembly.GetEntryAssembly().GetName().Name + "_" + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
                    if (!string.IsNullOrEmpty(applicationArg))
                    {
                        // Launch customer feedback
                        string arguments = @"HPTCE 2 HPSF SysConfig " + applicationArg + " " + FeedbackContext.ToString();
                        LaunchCustomerFeedbackExecutable(feedbackPath, arguments);
                    }
                }
            }
            catch (Exception ex)
            {
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception when click Feedback :" + Environment.NewLine + ex.ToString(), IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
            }
        }

        /// <summary>
        /// Launch Customer Feedback executable
        /// </summary>
        /// <param name="path">Exe path</param>
        /// <param name="arguments">Arguments to be passed to customer feedback</param>
        private void LaunchCustomerFeedbackExecutable(string path, string arguments)
        {
            // The executable is started only after its signature check succeeds. A null result is
            // treated the same as false, and the method returns without starting anything.
            bool? verifyHpSignature = ObvoFen.Models.CommonUtils.InvokeHPFrameworkCommon<bool?>("Security.Validation", "VerifyHPSignature", path, null);
            if (verifyHpSignature==null ||  verifyHpSignature == false)
            {
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("LaunchCustomerFeedbackExecutable(): Couldn't verify HPSignature", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                return;
            }
            // Create an instance of the Process  
            try
            {
                var startInfo = new System.Diagnostics.ProcessStartInfo { FileName = path, Arguments = arguments };
                System.Diagnostics.Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in LaunchCustomerFeedbackExecutable(): " + ex.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
            }
        }
        /// <summary>
        /// Retrieve Customer Feedback launcher path
        /// </summary>
        /// <returns>returns cft launcher path</returns>
        internal string RetrieveCustomerFeedbackPath()
        {
            string programFilesLocation = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);
            string programFilesX86Location = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86);
            // The leading backslash lets each candidate be formed by plain concatenation onto a
            // folder path that has no trailing separator.
            string hpPath = "\\" + ObvoFen.Models.CommonUtils.GetHPPath();

            string cftFeedbackPath = hpPath + @"\HP Customer Feedback\HPCF.exe";
            string newFeedbackPath = hpPath + @"\HP Support Framework\Resources\HPCF.exe";

            if (System.IO.File.Exists(programFilesX86Location + newFeedbackPath))
            {
                return programFilesX86Location + newFeedbackPath;
            }
            else if (System.IO.File.Exists(programFilesLocation + newFeedbackPath))
            {
                return programFilesLocation + newFeedbackPath;
            }
            else if (System.IO.File.Exists(programFilesX86Location + cftFeedbackPath))
            {
                return programFilesX86Location + cftFeedbackPath;
            }
            else if (System.IO.File.Exists(programFilesLocation + cftFeedbackPath))
            {
                return programFilesLocation + cftFeedbackPath;
            }
            return string.Empty;
        }
        /// <summary>
        /// An integer passed to both feedback launch paths. Its setter notifies bindings.
        /// </summary>
        public int FeedbackContext
        {
            get
            {
                return m_FeedbackContext;
            }
            set
            {
                m_FeedbackContext = value;
                OnPropertyChanged("FeedbackContext");
            }
        }

        /// <summary>
        /// Set just before the feedback prompt is shown, so the prompt appears at most once per
        /// run.
        /// </summary>
        bool feedbackGiven;
        int m_FeedbackContext;

        /// <summary>
        /// Prompt Feedback and exit Offline application.
        /// </summary>
        /// <param name="sender">Command parameter</param>
        private void HandleAppExit(Object sender)
        {
            try
            {
                if (!feedbackGiven)
                {
                    IXVEVO.SupportFramework.CustomerFeedback customerFeedback = new IXVEVO.SupportFramework.CustomerFeedback();
                    if (customerFeedback.ShowFeedbackPrompt(ObvoFen.Models.CommonUtils.AppName))
                    {
                        if (_currentusercontrol != null && _currentusercontrol != ObvoFen.Models.CommonUtils.TestRunningPage)
                        {
                            feedbackGiven = true;
                            IXVEVO.SupportFramework.UI.Utilities.MessageBox.Show(IXVEVO.SupportFramework.Localization.Translations.Instance.GetTranslationFromKey(@"GLB_FeedbackPrompt"),
                            IXVEVO.SupportFramework.Localization.Translations.Instance.GetTranslationFromKey(@"OSC_AppTitle"), MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Asterisk,
                                                                                   new Action<Object>((Object sender2) => { LaunchCustomerFeedback(); }), null, null,
                                                                                   new Action<Object>((Object senderOut) => { HandleAppExit(senderOut); }),
                                                                                   IXVEVO.SupportFramework.Localization.Translations.Instance.GetTranslationFromKey(@"GLB_FeedbackProvideFeedback"), "",
                                                                                   "",
                                                                                   IXVEVO.SupportFramework.Localization.Translations.Instance.GetTranslationFromKey(@"GLB_FeedbackNoThanks"));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in HandleAppExit(): " + ex.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
            }
            // Shutting down the app
            Application.Current.Shutdown(0);
        }

        /// <summary>
        /// Uses the framework's feedback component with the current FeedbackContext. The app shuts
        /// down afterwards whether or not the launch succeeded.
        /// </summary>
        private void LaunchCustomerFeedback()
        {
            try
            {
                IXVEVO.SupportFramework.CustomerFeedback customerFeedback = new IXVEVO.SupportFramework.CustomerFeedback();
                customerFeedback.LaunchCustomerFeedback(FeedbackContext);
            }
            catch (Exception ex)
            {
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in LaunchCustomerFeedback(): " + ex.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
            }
            // Shutting down the app
            Application.Current.Shutdown(0);
        }

        /// <summary>
        /// Records the click, then navigates to the test page again. The page comes back through
        /// HandleNavigationEvent, which refreshes AppContent.
        /// </summary>
        private void HandleRecheckButton(Object sender)
        {
            try
            {
                // Add recheck button click tracking 
                ObvoFen.Models.CommonUtils.ReportingAgent.AddTracking(ObvoFen.Models.DataReportingTrack.RecheckButton, true);

                Navigator.NavigateToUserControl(CommonUtils.GetTestRunningPage());
            }
            catch (Exception ex)
            {
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in HandleRecheckButton(): " + ex.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
            }
        }

        /// <summary>
        /// The Navigator passes the new page as the sender. The direct cast throws
        /// InvalidCastException for any sender that is not a UserControl. Assigning AppContent
        /// raises the three page-related change notifications.
        /// </summary>
        public void HandleNavigationEvent(object sender, EventArgs args)
        {
            AppContent = (UserControl)sender;
        }
        #endregion
    }
}
