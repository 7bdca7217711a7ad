/*
 * Shows a reminder message with a "don't show again" checkbox. When the user ticks the checkbox
 * and presses OK, it pushes a next-show date for the message's code into ClientConfig. The code
 * passed to the constructor sets both the checkbox wording and which date is written on OK: one
 * month from today for code 1, seven days for code 2. Any other code hides the checkbox. A second
 * button opens a web page and reports any failure through ClientLogging.
 */
#region Imports

using System;
using System.Windows;
using fennevia.AFM.Shared;

#endregion

namespace fennevia.AFM.Client
{
    /// <summary>
    /// The main dialog for the connector.
    /// </summary>
    public partial class ReminderDialog : Window
    {
        /// <summary>
        /// Set once from the constructor so okButton_Click knows which ClientConfig date to move.
        /// </summary>
        private int Code { get; set; }
        public bool IsMessageSuppressed { get; private set; }

        public ReminderDialog(string message, string title, int code)
        {
            InitializeComponent();

            Code = code;

			Title = title;
            messageTextBlock.Text = message;

            switch (code)
            {
                case 1: 
                    {
                        messageCheckBoxTextBlock.Text = "Don't show this message for another month"; 
                        break;
                    }
                case 2:
                    {
                        messageCheckBoxTextBlock.Text = "Don't show this message for another week";
                        break;     
                    }
                case 3:
                    {
                        // Hidden, not Collapsed, so the checkbox keeps its layout space. Code 3
                        // and every unknown code cannot be suppressed.
                        messageCheckBox.Visibility = Visibility.Hidden;
                        break;
                    }
                default:
                    {
                        messageCheckBox.Visibility = Visibility.Hidden;
                        break;
                    }
            } //end switch
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A checkbox with no checked state counts as not suppressed.
                IsMessageSuppressed = messageCheckBox.IsChecked.GetValueOrDefault();
                if (IsMessageSuppressed)
                {
                    switch (Code)
                    {
                        case 1:
                            {
                                ClientConfig.Code1NextDate = DateTime.Today.AddMonths(1);
                                break;
                            }
                        case 2:
                            {
                                ClientConfig.Code2NextDate = DateTime.Today.AddDays(7);
                                break;
                            }
                    } //end switch
                }
                // Setting DialogResult closes a dialog shown with ShowDialog. If anything above
                // throws, the error is only logged and the dialog stays open.
                DialogResult = true;
            }
            catch (Exception exception)
            {
                ClientLogging.Log("Failed to close the reminder dialog", exception);
            }
        }

        private void estoreButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("https://shop.example/addons/accounting-link");
            }
            catch (Exception exception)
            {
                ClientLogging.HandleException(exception, true);
            }
        }
    }
}
