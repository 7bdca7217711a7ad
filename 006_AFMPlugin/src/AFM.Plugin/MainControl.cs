/*
 * A WinForms user control that hosts the WPF MyobSalesControl in a docked ElementHost so it can
 * sit in an ACT! tab, and passes the plugin's calls through to it. Both Show methods first check
 * the sales control's server connection. They open its window, owned by the given form's native
 * handle, only when connected. Otherwise they show a message box owned by that form.
 */
namespace fennevia.AFM.Plugin
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Forms;
    using Act.Framework.Opportunities;
    using Act.UI;
    using global::fennevia.AFM.Client;

    public class MainControl : System.Windows.Forms.UserControl
	{
        private System.Windows.Forms.Integration.ElementHost elementHost;
        private MyobSalesControl mainSalesControl;
        private System.ComponentModel.IContainer components = null;

        public MainControl()
		{
			InitializeComponent();
        }

        public void InitialiseActObjects(ActApplication actApplication)
        {
            this.mainSalesControl.InitialiseActObjects(actApplication);
        }

        public void ShowInventoryWindow(Form parentForm, IEnumerable<string> itemNumbersFilter)
        {
            // itemNumbersFilter may be null and is passed on unchanged.
            if (this.mainSalesControl.IsConnectedToServer)
                this.mainSalesControl.Control_ViewInventoryWindow(parentForm.Handle, itemNumbersFilter);
            else
                MessageBox.Show(parentForm, "Please connect to the AFM Server to view inventory.", "ACT! for MYOB");
        }

        public void ShowCustomerSelectWindow(Form parentForm, string typeName, Opportunity opportunity)
        {
            if (this.mainSalesControl.IsConnectedToServer)
                this.mainSalesControl.Control_ShowCustomerSelectWindow(parentForm.Handle, typeName, opportunity);
            else
                MessageBox.Show(parentForm, string.Format("Please connect to the AFM Server before attempting to create a new {0} using the current oppportunity.", typeName.ToLower()), "ACT! for MYOB");
        }

        protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
		{
            this.elementHost = new System.Windows.Forms.Integration.ElementHost();
            this.mainSalesControl = new MyobSalesControl();
            this.SuspendLayout();
			this.elementHost.Dock = System.Windows.Forms.DockStyle.Fill;
			this.elementHost.Location = new System.Drawing.Point(0, 0);
			this.elementHost.Name = "elementHost";
			this.elementHost.Size = new System.Drawing.Size(777, 250);
			this.elementHost.TabIndex = 0;
			this.elementHost.Text = "elementHost1";
			this.elementHost.Child = this.mainSalesControl;
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			base.Controls.Add(this.elementHost);
			base.MinimumSize = new System.Drawing.Size(777, 250);
			base.Name = "MainControl";
			base.Size = new System.Drawing.Size(777, 250);
			this.ResumeLayout(false);
        }

        #endregion
    }
}
