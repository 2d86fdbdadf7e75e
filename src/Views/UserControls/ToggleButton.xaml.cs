/*
 * Draws an on/off switch from two named elements, a background border and a dot, by swapping
 * brushes and moving the dot with a negative margin. The IsToggled dependency property drives the
 * look. Its change callback turns the switch on or off, or shows the disabled look when the
 * control is disabled. The constructor starts the switch in the off look, which matches the
 * property's default of false.
 */
using System;
using System.Windows;
using System.Windows.Media;
using IXVEVO.SupportFramework.Common.Utilities;
using System.Windows.Controls;

namespace ObvoFen.Views.UserControls
{
    /// <summary>
    /// Interaction logic for ToggleButton.xaml
    /// </summary>
    public partial class ToggleButton : UserControl
    {
        /// <summary>
        /// The two margins differ only in which side is pulled in by 80; TurnOff uses LeftSide and
        /// TurnOn uses RightSide, so the dot's position shows the state.
        /// </summary>
        private System.Windows.Thickness LeftSide = new System.Windows.Thickness(-80, 0, 0, 0);
        private System.Windows.Thickness RightSide = new System.Windows.Thickness(0, 0, -80, 0);
        private SolidColorBrush Off = new SolidColorBrush(System.Windows.Media.Color.FromRgb(102, 102, 102));
        /// <summary>
        /// Taken from the background set in the markup, so TurnOff can put it back after TurnOn or
        /// ShowDisabled has replaced it.
        /// </summary>
        private SolidColorBrush OffBackground;
        private SolidColorBrush On = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 150, 214));
        private SolidColorBrush OnDot = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255));
        private SolidColorBrush OffDisabled = new SolidColorBrush(System.Windows.Media.Color.FromRgb(222, 222, 222));
        public ToggleButton()
        {
            try
            {
                InitializeComponent();
                // Must follow InitializeComponent, which creates Back, and come before TurnOff,
                // which would otherwise set a null background. If the markup's background is not a
                // SolidColorBrush, the cast throws and the rest of the constructor is skipped.
                OffBackground = (SolidColorBrush)(Back.Background);
                TurnOff();
                if (!this.IsEnabled)
                {
                    ShowDisabled();
                }
            }
            catch (Exception ex)
            {
                if(DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in ToggleButton(): " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }

        public void ShowDisabled()
        {
            try
            {
                Back.BorderBrush = OffDisabled;
                Back.Background = OffDisabled;
                // The dot keeps its margin, so it stays on the side of the last on or off state.
                Dot.Fill = OnDot;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in ShowDisabled(): " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }

        public void TurnOn()
        {
            try
            {
                Back.BorderBrush = On;
                Back.Background = On;
                Dot.Fill = OnDot;
                Dot.Margin = RightSide;
            }
            catch (Exception ex)
            {
                if(DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in TurnOn(): " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }

        public void TurnOff()
        {
            try
            {
                Back.Background = OffBackground;
                Back.BorderBrush = Off;
                Dot.Fill = Off;
                Dot.Margin = LeftSide;
            }
            catch (Exception ex)
            {
                if(DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in TurnOff(): " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }

        /// <summary>
        /// No default is given, so the property starts as false and the callback is not called for
        /// that default.
        /// </summary>
        public static readonly DependencyProperty IsToggledProperty = DependencyProperty.Register("IsToggled", typeof(bool), typeof(ToggleButton), new FrameworkPropertyMetadata(new PropertyChangedCallback(IsToggledPropertyChanged)));
        public bool IsToggled
        {
            get { return (bool)GetValue(IsToggledProperty); }
            set { SetValue(IsToggledProperty, value); }
        }

        /// <summary>
        /// Updates the control's look when the IsToggled property changes.
        /// </summary>
        private static void IsToggledPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                ToggleButton tb = dependencyObject as ToggleButton;
                if (tb != null)
                {
                    // A change while the control is disabled only shows the disabled look,
                    // whatever the new value is.
                    if (tb.IsEnabled)
                    {
                        // For example, setting IsToggled to true on an enabled switch calls
                        // TurnOn, and setting it back to false calls TurnOff.
                        if (e.NewValue != e.OldValue)
                        {
                            if (((bool)e.NewValue))
                            {
                                tb.TurnOn();
                            }
                            else
                            {
                                tb.TurnOff();
                            }
                        }
                    }
                    else
                    {
                        tb.ShowDisabled();
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in IsToggledPropertyChanged(): " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }

    }
}
