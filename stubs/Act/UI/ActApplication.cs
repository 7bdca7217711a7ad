// Stand-in for the ACT! SDK (Act.UI): ACT! is a host program these machines lack. Only the members AFM calls, and the
// host's part (the constructor, ShowContact) with which a program plays ACT! for the plug-in:
// it logs an ActFramework on, creates the ActApplication, calls IPlugin.OnLoad, then shows contacts and opportunities.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Act.Framework;
using Act.Framework.Contacts;
using Act.Framework.Opportunities;
using Act.UI.Core;

namespace Act.UI
{
    public delegate void ViewEventHandler(object sender, ViewEventArgs e);

    public delegate void CommandHandler(string commandId);

    public class ViewEventArgs : EventArgs
    {
    }

    public enum RegisterType
    {
        Unique
    }

    public interface IPlugin
    {
        void OnLoad(ActApplication actApplication);
        void OnUnLoad();
    }

    public interface IContactDetailView
    {
    }

    public class ActApplication : Form
    {
        readonly TabControl contactDetailTabs = new TabControl { Dock = DockStyle.Fill };

        // The host's part: ACT! hands its logged-on framework to the application window.
        public ActApplication(ActFramework framework)
        {
            ActFramework = framework;
            Text = "ACT!";
            Controls.Add(contactDetailTabs);
            ApplicationState = new ApplicationState { CurrentContactList = framework.Contacts.GetContacts(null) };
            UILookupManager = new UILookupManager(this);
            UIOpportunityManager = new UIOpportunityManager(this);
            UILayoutDesignerManager = new UILayoutDesignerManager(contactDetailTabs);
            Explorer = new Explorer();
        }

        public ActFramework ActFramework { get; private set; }

        // The ACT! version (the stand-in's assembly version); 12 and later have the opportunities module.
        public new string ProductVersion { get { return typeof(ActApplication).Assembly.GetName().Version.ToString(); } }

        public ApplicationState ApplicationState { get; private set; }
        public UILookupManager UILookupManager { get; private set; }
        public UIOpportunityManager UIOpportunityManager { get; private set; }
        public UILayoutDesignerManager UILayoutDesignerManager { get; private set; }
        public Explorer Explorer { get; private set; }

        public event ViewEventHandler ViewLoaded;

        // e.g. "Act.UI.IContactDetailView", "Act.UI.IOpportunityDetailView"
        public string CurrentViewName { get; private set; }
        public object CurrentView { get; private set; }

        // A command runs when the user clicks its button in ACT!; nothing clicks here.
        public void RegisterCommand(string commandName, CommandHandler handler, RegisterType registerType)
        {
        }

        // The host's part: the user opens a contact in the contact detail view.
        public void ShowContact(Contact contact)
        {
            ApplicationState.CurrentContact = contact;
            LoadView("Act.UI.IContactDetailView", new ContactDetailView());
        }

        internal void LoadView(string viewName, object view)
        {
            CurrentViewName = viewName;
            CurrentView = view;
            if (ViewLoaded != null)
                ViewLoaded(this, new ViewEventArgs());
        }

        class ContactDetailView : IContactDetailView
        {
        }
    }

    public class ApplicationState
    {
        internal ApplicationState()
        {
        }

        // the contact open in the contact detail view
        public Contact CurrentContact { get; internal set; }

        // the current lookup: the contacts the user is browsing
        public ContactList CurrentContactList { get; internal set; }

        // the opportunity open in the opportunity detail view
        public Opportunity CurrentOpportunity { get; internal set; }
    }

    public class UILookupManager
    {
        readonly ActApplication application;

        internal UILookupManager(ActApplication application)
        {
            this.application = application;
        }

        // Makes the list the current lookup.
        public void LookupContacts(ContactList contacts)
        {
            application.ApplicationState.CurrentContactList = contacts;
        }
    }

    public class UIOpportunityManager
    {
        readonly ActApplication application;

        internal UIOpportunityManager(ActApplication application)
        {
            this.application = application;
        }

        // Opens the opportunity in the opportunity detail view.
        public void ShowOpportunity(Opportunity opportunity)
        {
            application.ApplicationState.CurrentOpportunity = opportunity;
            application.LoadView("Act.UI.IOpportunityDetailView", opportunity);
        }
    }

    public class UILayoutDesignerManager
    {
        readonly TabControl contactDetailTabs;

        internal UILayoutDesignerManager(TabControl contactDetailTabs)
        {
            this.contactDetailTabs = contactDetailTabs;
        }

        // Adds the tab to the tabs of the contact detail layout.
        public void AddTabToCurrentLayout(TabPage page)
        {
            contactDetailTabs.TabPages.Add(page);
        }
    }

    public class Explorer
    {
        internal Explorer()
        {
            CommandBarCollection = new CommandBarCollection(new[]
            {
                new CommandBar("Contact Detail Toolbar", CommandBarType.Toolbar, false),
                new CommandBar("Opportunity Detail Toolbar", CommandBarType.Toolbar, false)
            });
        }

        public CommandBarCollection CommandBarCollection { get; private set; }
    }

    public class CommandBarCollection
    {
        readonly CommandBar[] bars;

        internal CommandBarCollection(CommandBar[] bars)
        {
            this.bars = bars;
        }

        public int Count { get { return bars.Length; } }

        public CommandBar this[int index] { get { return bars[index]; } }
    }
}

namespace Act.UI.Core
{
    public enum CommandBarType
    {
        Toolbar
    }

    public class CommandBarControl
    {
        public enum ItemDisplayStyle
        {
            Image
        }
    }

    public class CommandBarButton : CommandBarControl
    {
        public CommandBarButton(string text, string toolTip, object owner, string command, System.Drawing.Image image, System.Drawing.Image largeImage)
        {
            Text = text;
            Command = command;
        }

        public ItemDisplayStyle DisplayStyle { get; set; }
        public string Text { get; set; }
        public string Command { get; private set; }
        public bool IsVisible { get; set; }
    }

    public class CommandBar
    {
        internal CommandBar(string name, CommandBarType type, bool customBar)
        {
            Name = name;
            Type = type;
            CustomBar = customBar;
            ControlCollection = new CommandBarControlCollection();
        }

        public string Name { get; private set; }
        public CommandBarType Type { get; private set; }
        public bool CustomBar { get; private set; }
        public CommandBarControlCollection ControlCollection { get; private set; }
    }

    public class CommandBarControlCollection
    {
        readonly List<CommandBarButton> buttons = new List<CommandBarButton>();

        internal CommandBarControlCollection()
        {
        }

        public bool Contains(string command)
        {
            return buttons.Exists(b => b.Command == command);
        }

        public void Add(CommandBarButton button)
        {
            buttons.Add(button);
        }
    }
}
