using System;
using System.Drawing;
using System.Windows.Forms;

namespace TalriTor.Catalogues.Forms
{
    /// <summary>
    /// Asks for the user name and password of the proxy at the given address, when the core's
    /// download needs proxy credentials. Remember asks to keep them in the user settings.
    /// </summary>
    public class ProxyLoginForm : Form
    {
        private TextBox txtUsername;
        private TextBox txtPassword;
        private CheckBox chbRemember;

        /// <summary>
        /// These read the controls as they stand and don't check how the dialog closed; callers
        /// check for DialogResult.OK.
        /// </summary>
        public string Username { get { return txtUsername.Text; } }
        public string Password { get { return txtPassword.Text; } }
        public bool Remember { get { return chbRemember.Checked; } }

        public ProxyLoginForm(string address)
        {
            // Comes before the controls are built, since the Cancel text is read from
            // LocalizedStrings.
            App.SetCurrentThreadCulture();

            this.Text = "Proxy";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.ClientSize = new Size(320, 170);

            // 296 wide is the client width 320 less a 12 margin on each side.
            var lblAddress = new Label { Text = address, Location = new Point(12, 12), Size = new Size(296, 20) };
            var lblUsername = new Label { Text = "User name", Location = new Point(12, 42), Size = new Size(90, 20) };
            txtUsername = new TextBox { Location = new Point(108, 40), Size = new Size(200, 20) };
            var lblPassword = new Label { Text = "Password", Location = new Point(12, 72), Size = new Size(90, 20) };
            txtPassword = new TextBox { Location = new Point(108, 70), Size = new Size(200, 20), UseSystemPasswordChar = true };
            chbRemember = new CheckBox { Text = "Remember", Location = new Point(108, 98), Size = new Size(200, 20) };
            // DialogResult on the buttons closes the modal dialog without a click handler;
            // AcceptButton and CancelButton below bind Enter and Esc to them.
            var btnOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(152, 132), Size = new Size(75, 25) };
            var btnCancel = new Button { Text = LocalizedStrings.BtnCancel, DialogResult = DialogResult.Cancel, Location = new Point(233, 132), Size = new Size(75, 25) };

            this.Controls.AddRange(new Control[] { lblAddress, lblUsername, txtUsername, lblPassword, txtPassword, chbRemember, btnOk, btnCancel });
            this.AcceptButton = btnOk;
            this.CancelButton = btnCancel;
        }
    }
}
