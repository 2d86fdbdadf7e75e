using IXVEVO.SupportFramework.Common.Utilities;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ObvoFen.Views.Overlays
{
    /// <summary>
    /// Interaction logic for PSDr Running Overlay
    /// </summary>
    public partial class PSDrRunningOverlay : UserControl
    {
        #region Public Remote command methods
        /// <summary>
        /// Constructor
        /// </summary>
        public PSDrRunningOverlay()
        {
            InitializeComponent();
            this.Loaded += OverlayWindow_Loaded;
        }
        /// <summary>
        /// Event handler for Loaded event
        /// Sets the flow direction as per OS settings
        /// </summary>
        private void OverlayWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the flow direction is set here; no element takes focus when this overlay
                // opens.
                ObvoFen.Models.CommonUtils.SetFlowDirection(this);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in OverlayWindow_Loaded(): " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }
        #endregion //End of Public Remote command methods
    }
}
