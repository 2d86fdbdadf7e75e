/*
 * Loads the welcome overlay's markup. Once the overlay is loaded, it sets the flow direction and
 * makes the next button the focused element of the main window. Errors in that handler are logged
 * in debug mode only.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ObvoFen.Views.Overlays
{

    /// <summary>
    /// Interaction logic for Welcome Overlay
    /// </summary>
    public partial class WelcomeOverlay : UserControl
    {
        #region Public Remote command methods
        /// <summary>
        /// Constructor
        /// </summary>
        public WelcomeOverlay()
        {
            InitializeComponent();
            this.Loaded += WelcomeOverlay_Loaded;
        }

        /// <summary>
        /// Event handler for Loaded event
        /// Sets the flow direction as per OS settings
        /// </summary>
        private void WelcomeOverlay_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ObvoFen.Models.CommonUtils.SetFlowDirection(this);
                // Focus is set only when both the application and its main window exist; otherwise
                // only the flow direction is applied.
                if(Application.Current != null && Application.Current.MainWindow != null)
                {
                    // Sets logical focus in the main window's focus scope, so btnNext becomes the
                    // focused element there.
                    FocusManager.SetFocusedElement(Application.Current.MainWindow, btnNext);
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in WelcomeOverlay_Loaded(): " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }
        #endregion //End of Public Remote command methods
    }
}
