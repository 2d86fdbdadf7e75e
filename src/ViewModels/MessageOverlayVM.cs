/*
 * Backs the message overlay with a header text, two error message texts for binding, and a close
 * command that hides the overlay through the navigator. The two error texts live in static fields,
 * so every instance shares them, while each instance has its own header.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SupportFramework.UI.Navigation;
using System;
using System.Windows.Input;
using UI = IXVEVO.SupportFramework.UI.ViewModel;

namespace ObvoFen.ViewModels
{
    /// <summary>
    /// View Model class for Message Overlay
    /// </summary>
    class MessageOverlayVM : UI.ViewModelBase
    {
        private ICommand m_CloseCommand;

        private string _OverlayHeaderText;
        /// <summary>
        /// Static, so a value set through any instance is seen by all of them; only the instance
        /// whose setter ran raises a change notification.
        /// </summary>
        private static string _OverlayFirstErrorMessageText;
        private static string _OverlaySecondErrorMessageText;

        #region Public Properties
        public ICommand CloseCommand { get { return m_CloseCommand; } set { m_CloseCommand = value; } }        

        //Constructor
        public MessageOverlayVM()
        {
            // The command is created once per instance; HandleCloseCommand ignores its parameter.
            CloseCommand = new UI.RelayCommand(HandleCloseCommand);            
        }

        public string OverlayHeaderText
        {
            get { return _OverlayHeaderText; }
            set
            {
                _OverlayHeaderText = value;
                OnPropertyChanged("OverlayHeaderText");
            }
        }

        public string OverlayFirstErrorMessageText
        {
            get { return _OverlayFirstErrorMessageText; }
            set
            {
                _OverlayFirstErrorMessageText = value;
                OnPropertyChanged("OverlayFirstErrorMessageText");
            }
        }

        public string OverlaySecondErrorMessageText
        {
            get { return _OverlaySecondErrorMessageText; }
            set
            {
                _OverlaySecondErrorMessageText = value;
                OnPropertyChanged("OverlaySecondErrorMessageText");
            }
        }
        #endregion
        /// <summary>
        /// Raises change notifications for both shared error texts, so bindings on this instance
        /// pick up values that were set through another instance.
        /// </summary>
        public void RefreshErrorMessagesProperties()
        {
            try
            {
                OnPropertyChanged("OverlayFirstErrorMessageText");
                OnPropertyChanged("OverlaySecondErrorMessageText");
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in RefreshErrorMessagesProperties(): " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }
        // <summary>
        // Called when Close is clicked
        // </summary>
        private void HandleCloseCommand(object sender)
        {
            try
            {
                // Only hides the overlay; the message texts keep their values.
                Navigator.SetOverlayVisibility(false);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in HandleCloseCommand(): " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }
    }
}
