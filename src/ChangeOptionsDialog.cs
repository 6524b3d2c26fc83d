/*
 * Modal dialog that shows the options XML in the hosted control and hands back the edited XML. The
 * constructor pushes the input XML into the control. OK reads the control's value back into the
 * field, while Cancel leaves the field at its input value, so GetOptionXml returns the original
 * text after a cancel.
 */
using System;
using System.ComponentModel;
using System.Security.Permissions;
using System.Windows.Forms;

namespace SystemBuilder
{
    public class ChangeOptionsDialog : Form
    {
        /// <summary>
        /// Holds the caller's XML until OK replaces it with the control's current value.
        /// </summary>
        private string _systemOptionsXml;

        private IContainer components = null;
        private Button buttonOK;
        private Button buttonCancel;
        private AxUiSystemOptionsBrowser axUiSystemOptionsBrowser1;
        private FlowLayoutPanel flowLayoutPanel1;

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        public ChangeOptionsDialog(string systemXml)
        {
            InitializeComponent();
            _systemOptionsXml = systemXml;
            axUiSystemOptionsBrowser1.SystemOptionsXML = _systemOptionsXml;
        }

        public void GetOptionXml(out string modifiedSystemXML)
        {
            modifiedSystemXML = _systemOptionsXml;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // Read before Close, while the control still exists.
            _systemOptionsXml = axUiSystemOptionsBrowser1.SystemOptionsXML;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ChangeOptionsDialog));
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.axUiSystemOptionsBrowser1 = new AxUiSystemOptionsBrowser();
            this.flowLayoutPanel1 = new FlowLayoutPanel();
            ((ISupportInitialize)(this.axUiSystemOptionsBrowser1)).BeginInit();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.DialogResult = DialogResult.Cancel;
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            // 
            // axUiSystemOptionsBrowser1
            // 
            resources.ApplyResources(this.axUiSystemOptionsBrowser1, "axUiSystemOptionsBrowser1");
            this.axUiSystemOptionsBrowser1.Name = "axUiSystemOptionsBrowser1";
            this.axUiSystemOptionsBrowser1.OcxState = ((AxHost.State)(resources.GetObject("axUiSystemOptionsBrowser1.OcxState")));
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Controls.Add(this.buttonCancel);
            this.flowLayoutPanel1.Controls.Add(this.buttonOK);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // ChangeOptionsDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.axUiSystemOptionsBrowser1);
            this.Name = "ChangeOptionsDialog";
            this.ShowInTaskbar = false;
            ((ISupportInitialize)(this.axUiSystemOptionsBrowser1)).EndInit();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
