using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace IXVEVO.SupportFramework.UI.Controls
{
    /// <summary>
    /// The frame of an overlay: it dims the page below and centres its content, which shows the
    /// control set in OverlayContent.
    /// </summary>
    public class OverlayWindow : UserControl
    {
        public static readonly DependencyProperty OverlayContentProperty = DependencyProperty.Register("OverlayContent", typeof(UserControl), typeof(OverlayWindow));

        public UserControl OverlayContent
        {
            get { return (UserControl)GetValue(OverlayContentProperty); }
            set { SetValue(OverlayContentProperty, value); }
        }

        public OverlayWindow()
        {
            Background = new SolidColorBrush(Color.FromArgb(0x99, 0, 0, 0));
            HorizontalContentAlignment = HorizontalAlignment.Center;
            VerticalContentAlignment = VerticalAlignment.Center;
        }
    }
}
