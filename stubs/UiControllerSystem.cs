// Stand-in for the administration UI library Interop.UiControllerSystem (a COM library that cannot
// be had here). Its dialogs are not rebuilt: each launch shows one plain modal form whose title
// names the dialog, listing what it was given, with the media pool that the host stores.
using System;
using System.Windows.Forms;

namespace Interop.UiControllerSystem
{
    public interface IUiSystemAdministrationHost
    {
        void GetLoginInfo(uint netscanId, out string userName, out string password, out string alias, out string location, out int uid);
        string GetAppLanguage(int countryCode);
        string GetOption(string section, string key);
        void SetOption(string section, string key, string value);
    }

    /// <summary>The ActiveX options browser's interface; nothing can host the control under Mono.</summary>
    public interface IUiSystemOptionsBrowser
    {
        string SystemOptionsXML { get; set; }
    }

    public interface IUiSystemAdministration
    {
        void ShowVKGen(bool show);
        void IsInternalLic(bool isInternal);
        void SetHost(IUiSystemAdministrationHost host);
        void LaunchSystemWizard(string mode, string systemPool, string systemName);
        void LaunchSystemWizard_New();
        void LaunchSystemAdmToolMainDialog(AppDomain domain);
        void LaunchImportSystemOptionDialog();
    }

    public class UiSystemAdministrationClass : IUiSystemAdministration
    {
        private bool _showVKGen;
        private bool _internalLic;
        private IUiSystemAdministrationHost _host;

        public void ShowVKGen(bool show)
        {
            _showVKGen = show;
        }

        public void IsInternalLic(bool isInternal)
        {
            _internalLic = isInternal;
        }

        public void SetHost(IUiSystemAdministrationHost host)
        {
            _host = host;
        }

        public void LaunchSystemWizard(string mode, string systemPool, string systemName)
        {
            ShowDialog("System wizard (" + mode + ")", systemPool, systemName);
        }

        public void LaunchSystemWizard_New()
        {
            ShowDialog("System wizard (NEW)", "", "");
        }

        public void LaunchSystemAdmToolMainDialog(AppDomain domain)
        {
            ShowDialog("System administration", "", "");
        }

        public void LaunchImportSystemOptionDialog()
        {
            ShowDialog("Import system options", "", "");
        }

        private void ShowDialog(string title, string systemPool, string systemName)
        {
            using (Form form = new Form { Text = title, Width = 480, Height = 260 })
            {
                Label info = new Label { Dock = DockStyle.Top, Height = 100 };
                info.Text = "System pool: " + systemPool + "\nSystem name: " + systemName
                    + "\nVirtual key generator: " + (_showVKGen ? "on" : "off") + "\nInternal licence: " + (_internalLic ? "on" : "off")
                    + "\nLanguage: " + _host.GetAppLanguage(0) + "\nMedia pool:";
                TextBox mediaPool = new TextBox { Dock = DockStyle.Top, Text = _host.GetOption("SystemBuilder", "MediaPool") };
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
                buttons.Controls.AddRange(new Control[] { cancel, ok });
                form.Controls.AddRange(new Control[] { mediaPool, info, buttons });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                if (form.ShowDialog() == DialogResult.OK)
                {
                    _host.SetOption("SystemBuilder", "MediaPool", mediaPool.Text);
                }
            }
        }
    }
}
