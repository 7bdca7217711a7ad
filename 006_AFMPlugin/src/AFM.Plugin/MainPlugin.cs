/*
 * Plugs the AFM features into the ACT! client. OnLoad keeps the ActApplication, subscribes to
 * ViewLoaded and builds a MainControl inside a tab page. Each ViewLoaded first adds that tab to
 * the contact detail layout, once per plugin instance. On the opportunity detail view it then adds
 * four toolbar buttons, whose handlers read the current opportunity and call MainControl.
 */
namespace fennevia.AFM.Plugin
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using Act.Framework.Opportunities;
    using Act.Framework.Contacts;
    using Act.UI;
    using Act.UI.Core;
    using Plugin.Properties;

    public class MainPlugin : Act.UI.IPlugin
	{
        /// <summary>
        /// Set only after AddTabToCurrentLayout returns, and nothing here clears it, so the tab is
        /// added at most once while loaded.
        /// </summary>
        private bool m_tabAlreadyAdded = false;
        private MainControl m_mainControl;
        private TabPage m_mainTabPage = null;
        private ActApplication m_actApplication;

        public void OnLoad(Act.UI.ActApplication actApp)
		{
            try
			{
				// Stored first because the ViewLoaded handler and InitialiseTabPage both read it;
				// any exception, including the wrapped one from InitialiseTabPage, ends in the
				// message box below.
				this.m_actApplication = actApp;
                this.m_actApplication.ViewLoaded += new Act.UI.ViewEventHandler(actApp_ViewLoaded);
				this.InitialiseTabPage();
			}
			catch (Exception ex)
			{
                MessageBox.Show(string.Format("An error occurred while trying to load the AFM tab into ACT!\n\n{0}", ex.ToString()), "AFM Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
        }

        public void OnUnLoad()
		{
			try
			{
			}
			catch
			{
			}
        }

        void actApp_ViewLoaded(object sender, ViewEventArgs e)
		{
			try
			{
                // If this throws, the catch below is reached and no toolbar buttons are added for
                // this view.
                this.LoadTabIntoAct();

                // Exact name match; since this runs on every load of the view, AddMenuIcon must
                // tolerate buttons that already exist.
                if (m_actApplication.CurrentViewName == "Act.UI.IOpportunityDetailView")
                {
                    AddMenuIcon("AFMShowInventory", "Inventory", "Show MYOB Inventory filtered using the current opportunity products", new CommandHandler(Control_ShowInventory), Resources.book_24);
                    AddMenuIcon("AFMCreateNewQuote", "Quote", "Create new MYOB Quote from the current opportunity", new CommandHandler(Control_CreateNewItem), Resources.calculator_24);
                    AddMenuIcon("AFMCreateNewOrder", "Order", "Create new MYOB Order from the current opportunity", new CommandHandler(Control_CreateNewItem), Resources.script_24);
                    AddMenuIcon("AFMCreateNewSale", "Sale", "Create new MYOB Sale from the current opportunity", new CommandHandler(Control_CreateNewItem), Resources.sign_dollar_24);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred while trying to load the AFM tab into ACT!\n\n" + ex.ToString(), "AFM Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Builds an image-only button, registers the handler under commandName and adds the button
        /// to the built-in opportunity detail toolbar; exceptions from any stage are discarded,
        /// leaving the button missing with no message.
        /// </summary>
        private void AddMenuIcon(string commandName, string text, string toolTip, CommandHandler commandHandler, Bitmap image)
        {
            try
            {
                CommandBarButton commandBarButton = new CommandBarButton(text, toolTip, null, commandName, image, image);
                commandBarButton.DisplayStyle = CommandBarControl.ItemDisplayStyle.Image;
                commandBarButton.Text = text;
                this.m_actApplication.RegisterCommand(commandName, commandHandler, Act.UI.RegisterType.Unique);
                try
                {
                    for (int i = 0; i <= this.m_actApplication.Explorer.CommandBarCollection.Count - 1; i++)
                    {
                        CommandBar tempBar = this.m_actApplication.Explorer.CommandBarCollection[i];

                        // Determine if the current toolbar is one that we can add the menu item to.
                        if (tempBar.Type == CommandBarType.Toolbar && !tempBar.CustomBar && tempBar.Name == "Opportunity Detail Toolbar")
                        {
                            // Skipping a toolbar that already holds the command stops repeated
                            // view loads from stacking duplicate buttons, though the command is
                            // still re-registered on each call.
                            if (!this.m_actApplication.Explorer.CommandBarCollection[i].ControlCollection.Contains(commandBarButton.Command))
                            {
                                this.m_actApplication.Explorer.CommandBarCollection[i].ControlCollection.Add(commandBarButton);
                                commandBarButton.IsVisible = false;
                                commandBarButton.IsVisible = true;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            catch (Exception)
            {
            }
        }

		private void Control_ShowInventory(string commandId)
		{
			try
			{
                if (m_mainControl != null)
                {
                    IEnumerable<string> itemNumbersFilter = null;
                    Opportunity opportunity = this.m_actApplication.ApplicationState.CurrentOpportunity;
                    if (opportunity != null)
                        itemNumbersFilter = opportunity.GetProducts(null).Where(product => !string.IsNullOrEmpty(product.ItemNumber)).Select(product => product.ItemNumber).Distinct();

                    // m_actApplication is passed as the parent form, so it owns the inventory
                    // window or the not-connected message.
                    m_mainControl.ShowInventoryWindow(m_actApplication, itemNumbersFilter);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred while trying to show the inventory window\n\n" + ex.ToString(), "AFM Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

		/// <summary>
		/// Needs a current opportunity with at least one contact, otherwise returns silently;
		/// unlike Control_ShowInventory it has no catch of its own.
		/// </summary>
		private void Control_CreateNewItem(string commandId)
		{
            if (m_mainControl != null)
            {
                Opportunity opportunity = this.m_actApplication.ApplicationState.CurrentOpportunity;
                if (opportunity != null)
                {
                    ContactList contacts = opportunity.GetContacts(null);
                    if (contacts != null && contacts.Count > 0)
                    {
                        var typeName = "Quote";
                        // commandId is the name the button was registered under; an unknown name
                        // falls back to Quote, e.g. AFMCreateNewOrder gives Order.
                        switch (commandId)
                        {
                            case "AFMCreateNewQuote":
                                typeName = "Quote";
                                break;
                            case "AFMCreateNewOrder":
                                typeName = "Order";
                                break;
                            case "AFMCreateNewSale":
                                typeName = "Sale";
                                break;
                            default:
                                typeName = "Quote";
                                break;
                        }
                        m_mainControl.ShowCustomerSelectWindow(m_actApplication, typeName, opportunity);
                    }
                }
            }
        }

        /// <summary>
        /// Failures are rethrown with the original as InnerException, and OnLoad shows them.
        /// </summary>
        private void InitialiseTabPage()
		{
			try
			{
                this.m_mainControl = new MainControl();
                this.m_mainControl.InitialiseActObjects(this.m_actApplication);

                this.m_mainControl.Dock = DockStyle.Fill;
                this.m_mainControl.Padding = new Padding(0);
				this.m_mainTabPage = new TabPage();

                this.m_mainTabPage.SuspendLayout();
				this.m_mainTabPage.TabIndex = 0;
                this.m_mainTabPage.Text = "ACT! Link for MYOB";
                this.m_mainTabPage.Controls.Add(this.m_mainControl);

                this.m_mainTabPage.ResumeLayout(false);
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to initialise the AFM tab page.\n\n" + ex.ToString(), ex);
			}
        }

        /// <summary>
        /// Acts only while the contact detail view is current and the tab has not been added,
        /// replacing a disposed control or page with a fresh one set up as in InitialiseTabPage.
        /// </summary>
        private void LoadTabIntoAct()
		{
			try
			{
                if (!this.m_tabAlreadyAdded && this.m_actApplication.CurrentView is IContactDetailView)
                {
                    if (this.m_mainControl.IsDisposed)
                    {
                        this.m_mainControl = new MainControl();
                        this.m_mainControl.InitialiseActObjects(this.m_actApplication);

                        this.m_mainControl.Dock = DockStyle.Fill;
                        this.m_mainControl.Padding = new Padding(0);
                    }

                    if (this.m_mainTabPage.IsDisposed)
                    {
                        this.m_mainTabPage = new TabPage();

                        this.m_mainTabPage.SuspendLayout();
                        this.m_mainTabPage.TabIndex = 0;
                        this.m_mainTabPage.Text = "ACT! Link for MYOB";
                        this.m_mainTabPage.Controls.Add(this.m_mainControl);

                        this.m_mainTabPage.ResumeLayout(false);
                    }

                    this.m_actApplication.UILayoutDesignerManager.AddTabToCurrentLayout(this.m_mainTabPage);

                    // Set after the call so that if AddTabToCurrentLayout throws, the next contact
                    // detail view load tries again.
                    this.m_tabAlreadyAdded = true;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to load the AFM tab into ACT!\n\n" + ex.ToString(), ex);
            }
        }
    }
}
