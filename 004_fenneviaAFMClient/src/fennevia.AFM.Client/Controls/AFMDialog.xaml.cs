/*
 * Shows modal message text owned either by a native window handle or by the window that holds a
 * visual. ShowDialog returns true after OK and false after Cancel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace fennevia.AFM.Client
{
	/// <summary>
	/// Interaction logic for AFMDialog.xaml
	/// </summary>
	public partial class AFMDialog : Window
	{
		public AFMDialog()
		{
			InitializeComponent();
		}


		public static bool? Show(IntPtr ownerHandle, string message, bool showCancel)
		{
			AFMDialog dialog = new AFMDialog();

			// The interop helper sets an owner known only by its handle, which keeps the dialog
			// above that window.
			new System.Windows.Interop.WindowInteropHelper(dialog).Owner = ownerHandle;

			dialog.messageText.Text = message;

			return dialog.ShowDialog();
		}


		public static bool? Show(Visual ownerVisual, string message, bool showCancel)
		{
			AFMDialog dialog = new AFMDialog();

			UIHelper.SetWindowOwner(ownerVisual, dialog);

			dialog.messageText.Text = message;

			return dialog.ShowDialog();
		}


		private void okButton_Click(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult closes the modal dialog and becomes ShowDialog's return value.
			this.DialogResult = true;
		}


		private void cancelButton_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}
	}
}
