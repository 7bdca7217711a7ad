/*
 * A fixed-size, centred dialog form that fills itself with a WPF InventoryControl through an
 * ElementHost and reports OK when that control raises ControlCompleted. InitializeComponent wires
 * ChildChanged before assigning Child, so the handler sees the new control and attaches the
 * completion hook.
 */
namespace fennevia.AFM.Plugin
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows;
    using System.Windows.Forms;
    using System.Windows.Forms.Integration;
    using global::fennevia.AFM.Client;

    public class InventoryWindow : System.Windows.Forms.Form
	{
        private System.Windows.Forms.Integration.ElementHost elementHost1;
        private InventoryControl inventoryControl1;
        private System.ComponentModel.IContainer components = null;

        public InventoryWindow()
		{
			InitializeComponent();
        }


        private void elementHost1_ChildChanged(object sender, System.Windows.Forms.Integration.ChildChangedEventArgs e)
		{
            if ((this.elementHost1.Child is InventoryControl))
				((this.elementHost1.Child as InventoryControl)).ControlCompleted += new System.Windows.RoutedEventHandler(InventoryWindow_ControlCompleted);
        }
        /// <summary>
        /// When the form was opened with ShowDialog, assigning DialogResult closes it and makes
        /// ShowDialog return OK.
        /// </summary>
        private void InventoryWindow_ControlCompleted(object sender, System.Windows.RoutedEventArgs e)
		{
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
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
			System.ComponentModel.ComponentResourceManager resources = new ComponentResourceManager(typeof(InventoryWindow));
			this.elementHost1 = new ElementHost();
            this.inventoryControl1 = new InventoryControl();
			base.SuspendLayout();
			this.elementHost1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.elementHost1.Location = new System.Drawing.Point(0, 0);
			this.elementHost1.Name = "elementHost1";
			this.elementHost1.Size = new System.Drawing.Size(714, 361);
			this.elementHost1.TabIndex = 0;
			this.elementHost1.Text = "elementHost1";
			this.elementHost1.ChildChanged += new System.EventHandler<ChildChangedEventArgs>(this.elementHost1_ChildChanged);
			this.elementHost1.Child = this.inventoryControl1;
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			base.ClientSize = new System.Drawing.Size(714, 361);
			base.Controls.Add(this.elementHost1);
			base.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "InventoryWindow";
			base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Inventory";
			base.ResumeLayout(false);
        }

        #endregion
    }
}
