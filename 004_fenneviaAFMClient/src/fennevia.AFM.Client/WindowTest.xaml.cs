namespace fennevia.AFM.Client
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for WindowTest.xaml
    /// </summary>
    public partial class WindowTest : Window
    {
        public WindowTest()
        {
            // Loads the window's content from its XAML.
            this.InitializeComponent();
        }
    }
}
