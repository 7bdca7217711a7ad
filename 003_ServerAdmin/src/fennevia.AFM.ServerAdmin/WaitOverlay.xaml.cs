/*
 * Shows or hides an overlay grid according to IsWaiting, with a Text message that defaults to
 * "Please wait...". The change callback keeps the grid's visibility and hit testing in step with
 * IsWaiting.
 */
using System.Windows;
using System.Windows.Controls;

namespace fennevia.AFM.ServerAdmin
{
    /// <summary>
    /// Interaction logic for WaitOverlay.xaml
    /// </summary>
    public partial class WaitOverlay : UserControl
    {
        public WaitOverlay()
        {
            InitializeComponent();
        }

        #region Dependency Properties

        /// <summary>
        /// Defaults to false. The callback runs only on a change, so until IsWaiting first changes,
        /// the grid looks however the XAML sets it.
        /// </summary>
        public static readonly DependencyProperty IsWaitingProperty =
            DependencyProperty.Register("IsWaiting", typeof(bool), typeof(WaitOverlay), new UIPropertyMetadata(false, OnIsWaitingChanged));

        public bool IsWaiting
        {
            get { return (bool)GetValue(IsWaitingProperty); }
            set { SetValue(IsWaitingProperty, value); }
        }

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(WaitOverlay), new UIPropertyMetadata("Please wait..."));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// When shown, the grid is hit-test visible so it catches clicks meant for the content
        /// beneath. When hidden, it becomes Hidden, which keeps its layout space, and stops taking
        /// input.
        /// </summary>
        private static void OnIsWaitingChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            WaitOverlay self = (WaitOverlay)sender;

            if ((bool)e.NewValue)
            {
                self.mainGrid.Visibility = Visibility.Visible;
                self.mainGrid.IsHitTestVisible = true;
            }
            else
            {
                self.mainGrid.Visibility = Visibility.Hidden;
                self.mainGrid.IsHitTestVisible = false;
            }
        }

        #endregion
    }
}
