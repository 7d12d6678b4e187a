/*
 * Login dialog that checks an account and password against the remote CheckUser service. The
 * password is encrypted before it is sent. On the answer "Y", the encrypted user, the password and
 * Check=1 are written to the Login section of the config file, and Value becomes "Y". After a
 * non-empty input every outcome closes the dialog, so the caller reads Value once it returns.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TorlaTo
{
    /// <summary>
    /// 傲发号登录验证
    /// </summary>
    public class Login : Form
    {
        /// <summary>
        /// Stays "" after a rejection, a connection failure, or when the dialog is closed without
        /// logging in.
        /// </summary>
        public string Value = "";

        private TextBox txtUser;
        private TextBox txtPassword;
        private Button btnOK;

        public Login()
        {
            Label label1 = new Label { Text = "傲发号：", Location = new Point(20, 23), AutoSize = true };
            Label label2 = new Label { Text = "密  码：", Location = new Point(20, 56), AutoSize = true };
            txtUser = new TextBox { Name = "txtUser", Location = new Point(80, 20), Size = new Size(160, 21) };
            txtPassword = new TextBox { Name = "txtPassword", Location = new Point(80, 53), Size = new Size(160, 21), PasswordChar = '*' };
            btnOK = new Button { Name = "btnOK", Text = "登录", Location = new Point(165, 88) };
            btnOK.Click += btnOK_Click;
            Controls.AddRange(new Control[] { label1, label2, txtUser, txtPassword, btnOK });
            AcceptButton = btnOK;
            ClientSize = new Size(270, 125);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "AOFAX登录验证";
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Only the user is trimmed; spaces in the password are kept and sent.
            string user = txtUser.Text.Trim();
            // Empty input only shows a message and keeps the dialog open for another try.
            if (user == "" || txtPassword.Text == "")
            {
                MessageBox.Show("傲发号和密码不能为空！", "提示");
                return;
            }
            // Encrypted once and used both for the service call and for the stored Password entry,
            // so the saved value is the one the service accepted.
            string password = ToolsForm.Encrypt(txtPassword.Text, "<decrypt-key>");
            try
            {
                Service164.Service1Client cl = new Service164.Service1Client();
                string result = cl.CheckUser(user, password);
                if (result == "Y")
                {
                    // Sets the shared IniUtility path before writing; the relative name resolves
                    // against the current directory.
                    IniUtility.FilePath = "aofaxconfig.ini";
                    // The user is stored encrypted, and InputBox later decrypts it with the same
                    // key string.
                    IniUtility.WriteIniKey("Login", "User", ToolsForm.Encrypt(user, "<decrypt-key>"));
                    IniUtility.WriteIniKey("Login", "Password", password);
                    IniUtility.WriteIniKey("Login", "Check", "1");
                    Value = "Y";
                    Close();
                }
                else
                {
                    // Any answer other than exactly "Y" counts as a failure, and the service's
                    // answer is shown to the user.
                    MessageBox.Show("傲发号或密码验证失败：" + result, "提示");
                    Close();
                }
            }
            catch (Exception ex)
            {
                // Failures in creating the client or in the call end up here; the error is logged,
                // shown, and the dialog closes.
                ToolsForm.writeLogo("登录验证失败", ex.ToString());
                MessageBox.Show("连接服务器失败：" + ex.Message, "提示");
                Close();
            }
        }
    }
}
