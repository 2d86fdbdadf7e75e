using ObvoFen.Models;

namespace IXVEVO.SupportFramework
{
    /// <summary>
    /// The suite's customer feedback program, found and started as the main window's feedback
    /// command does.
    /// </summary>
    public class CustomerFeedback
    {
        /// <summary>
        /// Feedback is asked for only where the feedback program is installed.
        /// </summary>
        public bool ShowFeedbackPrompt(string appName)
        {
            return !string.IsNullOrEmpty(CommonUtils.MainVMInstance.RetrieveCustomerFeedbackPath());
        }

        public void LaunchCustomerFeedback(int context)
        {
            CommonUtils.MainVMInstance.FeedbackContext = context;
            CommonUtils.MainVMInstance.HandleFeedbackCommand(null);
        }
    }
}
