/*
 * A busy overlay whose IsWaiting dependency property shows or hides its inner grid, and whose Text
 * property holds the message, which defaults to "Please wait...".
 */
namespace fennevia.AFM.Client
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for WaitOverlay.xaml
    /// </summary>
    public partial class WaitOverlay : UserControl
    {
        public static readonly DependencyProperty IsWaitingProperty = DependencyProperty.Register("IsWaiting",typeof(bool),typeof(WaitOverlay),new UIPropertyMetadata(false,OnIsWaitingChanged));

        public bool IsWaiting 
        {
            get { return (bool)GetValue(IsWaitingProperty);  }
            set { SetValue(IsWaitingProperty, value); }            
        }

        /// <summary>
        /// Runs only when IsWaiting actually changes, so before the first change the grid's state
        /// comes from the markup. True makes the grid visible and hit-testable. False hides it but
        /// keeps its layout space, and stops it from taking mouse input.
        /// </summary>
        private static void OnIsWaitingChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = (WaitOverlay)sender;
            
            if ((bool)e.NewValue)
            {
                control.mainGrid.Visibility = Visibility.Visible;
                control.mainGrid.IsHitTestVisible = true;
            }
            else
            {
                control.mainGrid.Visibility = Visibility.Hidden;
                control.mainGrid.IsHitTestVisible = false;
            }            
        }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(WaitOverlay), new UIPropertyMetadata("Please wait..."));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }        

        public WaitOverlay()
        {
            InitializeComponent();
        }
    }
}
