/*
 * Loads the markup for a running-test page and sets its flow direction through the shared utility
 * once the control is loaded. Any error there is only logged, and only in debug mode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IXVEVO.SupportFramework.Common.Utilities;

namespace ObvoFen.Views.Controls
{
    /// <summary>
    /// Interaction logic for TestRunning.xaml
    /// </summary>
    public partial class TestRunning : UserControl
    {
        #region Public Remote command methods
        /// <summary>
        /// Constructor
        /// </summary>
        public TestRunning()
        {
            InitializeComponent();
            // Flow direction is applied on Loaded, after InitializeComponent has built the
            // content.
            this.Loaded += TestRunning_Loaded;
        }

        private void TestRunning_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ObvoFen.Models.CommonUtils.SetFlowDirection(this);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in TestRunning_Loaded(): " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }
        #endregion //End of Public Remote command methods
    }
}
