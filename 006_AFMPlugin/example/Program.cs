// Example: does ACT!'s part for the AFM plug-in and no more, with the stand-in ACT! SDK (stubs/Act):
// logs on to the database, creates the ActApplication, calls MainPlugin.OnLoad, then shows the contact detail view
// (the plug-in adds its tab) and the opportunity detail view (the plug-in adds its four toolbar buttons).
// Usage: AFMPluginExample.exe <copy of stubs/Act/sample/AFM-sample.pad>   (WinForms: needs a display, e.g. xvfb-run -a mono ...)
using System;
using System.Linq;
using System.Windows.Forms;
using Act.Framework;
using Act.Framework.Contacts;
using Act.Framework.Opportunities;
using Act.UI;

namespace fennevia.AFM.Plugin.Example
{
    /// <summary>
    /// Plays the host's part for the plug-in: log on, create the application, load the plug-in,
    /// then open the two views it extends.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            ActFramework framework = new ActFramework();
            // args[0] must be the path of the sample PAD file. Running with no argument throws.
            framework.LogOn(args[0], "Admin", "admin");
            ActApplication actApplication = new ActApplication(framework);

            // The user's part, so that the example runs unattended (e.g. under xvfb-run): answers each dialog the plug-in shows with OK.
            Timer answerDialogs = new Timer { Interval = 500 };
            // The modal forms are copied to a list before any is answered. Setting DialogResult
            // closes a modal form and changes Application.OpenForms while it is being read.
            answerDialogs.Tick += (sender, e) =>
            {
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(form => form.Modal).ToList())
                {
                    Console.WriteLine("Dialog \"{0}\" shown by the plug-in, answered OK", dialog.Text);
                    dialog.DialogResult = DialogResult.OK;
                }
            };
            // Started before OnLoad. This Windows Forms timer ticks on the UI message loop, which
            // keeps running inside a modal dialog, so dialogs shown during loading are answered
            // too.
            answerDialogs.Start();

            new MainPlugin().OnLoad(actApplication);

            // First throws if no contact in the sample database has an opportunity.
            Contact contact = framework.Contacts.GetContacts(null).First(c => framework.Opportunities.GetOpportunitiesByContact(c.ID, null, null).Count > 0);
            actApplication.ShowContact(contact);
            // Single expects the contact view to hold exactly one TabControl.
            TabControl contactTabs = actApplication.Controls.OfType<TabControl>().Single();
            Console.WriteLine("Contact detail view ({0}), tabs: [{1}]", contact, string.Join(", ", contactTabs.TabPages.Cast<TabPage>().Select(p => p.Text)));

            Opportunity opportunity = framework.Opportunities.GetOpportunitiesByContact(contact.ID, null, null)[0];
            actApplication.UIOpportunityManager.ShowOpportunity(opportunity);
            var toolbar = Enumerable.Range(0, actApplication.Explorer.CommandBarCollection.Count).Select(i => actApplication.Explorer.CommandBarCollection[i])
                                    .Single(bar => bar.Name == "Opportunity Detail Toolbar");
            string[] commands = { "AFMShowInventory", "AFMCreateNewQuote", "AFMCreateNewOrder", "AFMCreateNewSale" };
            // Only those of the four commands actually found on the toolbar are listed.
            Console.WriteLine("Opportunity detail view ({0}), AFM toolbar buttons: [{1}]", opportunity.Name, string.Join(", ", commands.Where(toolbar.ControlCollection.Contains)));
        }
    }
}
