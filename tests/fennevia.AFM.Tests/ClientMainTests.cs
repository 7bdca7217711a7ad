using System;
using System.IO;
using fennevia.AFM.Client;
using fennevia.AFM.Shared;
using Xunit;

namespace fennevia.AFM.Tests
{
    /// <summary>
    /// The rules outside WPF that the client's main tab (MyobSalesControl) rests on: when a login reminder is shown again (C2)
    /// and the aged receivables days of the contact's sales (C3, chosen in the options, C9).
    /// The connect/login sequence itself lives in the WPF control and is followed by reading only.
    /// </summary>
    [Collection("Client settings")]
    public class ClientMainTests
    {
        static ClientMainTests()
        {
            // ClientConfig keeps its file under the user's application data: point that at a folder of this run
            string appData = Path.Combine(Path.GetTempPath(), "afm-client-main-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(appData);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
            Environment.SetEnvironmentVariable("APPDATA", appData);
        }

        [Fact]
        public void LoginReminderStaysHiddenUntilTheDateTheDialogSet()
        {
            ClientConfig.Code1NextDate = null;
            ClientConfig.Code2NextDate = null;
            Assert.False(ClientConfig.IsReminderSuppressed(2));

            // "Don't show this message for another week" (code 2, licence expiring) hides only code 2, until that day
            ClientConfig.Code2NextDate = DateTime.Today.AddDays(7);
            Assert.True(ClientConfig.IsReminderSuppressed(2));
            Assert.False(ClientConfig.IsReminderSuppressed(1));
            ClientConfig.Code2NextDate = DateTime.Today;
            Assert.False(ClientConfig.IsReminderSuppressed(2));

            // "another month" (code 1) reads its own date; the trial reminder (code 3) has no checkbox and always shows
            ClientConfig.Code1NextDate = DateTime.Today.AddMonths(1);
            Assert.True(ClientConfig.IsReminderSuppressed(1));
            Assert.False(ClientConfig.IsReminderSuppressed(3));
        }

        [Fact]
        public void AgedDaysOfOpenSalesFollowTheTermsOption()
        {
            DateTime today = new DateTime(2026, 3, 31);
            var open = new SaleViewModel(new MyobCacheSale { InvoiceStatusID = "O", SaleDate = new DateTime(2026, 2, 19, 15, 0, 0), OutstandingBalance = 110 });
            var closed = new SaleViewModel(new MyobCacheSale { InvoiceStatusID = "C", SaleDate = new DateTime(2026, 2, 19) });

            open.SetAgedDays(false, 30, today);
            Assert.Equal(40, open.AgedDays);
            open.SetAgedDays(true, 30, today);
            Assert.Equal(10, open.AgedDays);
            closed.SetAgedDays(false, 30, today);
            Assert.Null(closed.AgedDays);
        }
    }
}
