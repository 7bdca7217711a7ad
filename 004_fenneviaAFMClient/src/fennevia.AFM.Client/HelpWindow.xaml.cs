using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace fennevia.AFM.Client
{
	/// <summary>
	/// Interaction logic for HelpWindow.xaml
	/// </summary>
	public partial class HelpWindow : Window
	{
		public HelpWindow()
		{
			InitializeComponent();
		}
	}
}
