/*
 * Tells the user that a customer or supplier card with the same name already exists and records
 * their choice. Update and Link close with a true dialog result, while Cancel closes with false.
 * Callers read CardResult to tell Update from Link.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using fennevia.AFM.Shared;

namespace fennevia.AFM.Client
{
	/// <summary>
	/// Interaction logic for ExistingCardDialog.xaml
	/// </summary>
	public partial class ExistingCardDialog : Window
	{
		public ExistingCardDialog(MyobCard existingCard)
		{
			InitializeComponent();
			// Starting at Cancel means that closing the window any other way still reports Cancel.
			this.CardResult = ExistingCardResult.Cancel;
			this.ExistingCard = existingCard;

			string cardName;

			// Individuals show as "last, first", for example "Smith, Jo", while companies show
			// only the CoLastName field.
			if (existingCard.DesignationType == MyobDesignationType.Individual)
			{
				cardName = string.Format("{0}, {1}", existingCard.CoLastName, existingCard.FirstName);
			}
			else
			{
				cardName = existingCard.CoLastName;
			}

			if (existingCard.CardType == MyobCardType.SupplierCard)
			{
				this.headerTextBlock.Text = "A supplier card with the same name already exists in MYOB AccountRight.";
				this.infoTextBlock.Text = string.Format("Supplier: {0}", cardName);
			}
			else
			{
				this.headerTextBlock.Text = "A customer card with the same name already exists in MYOB AccountRight.";
				this.infoTextBlock.Text = string.Format("Customer: {0}", cardName);
			}
		}


		public MyobCard ExistingCard { get; set; }
		public ExistingCardResult CardResult { get; set; }


		private void cancelButton_Click(object sender, RoutedEventArgs e)
		{
			this.CardResult = ExistingCardResult.Cancel;
			this.DialogResult = false;
		}

		private void updateButton_Click(object sender, RoutedEventArgs e)
		{
			this.CardResult = ExistingCardResult.Update;
			this.DialogResult = true;
		}

		private void linkButton_Click(object sender, RoutedEventArgs e)
		{
			this.CardResult = ExistingCardResult.Link;
			this.DialogResult = true;
		}

	}
}
