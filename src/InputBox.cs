/*
 * Dialog that checks the stored account again with a freshly typed password. On OK it reads and
 * decrypts the saved user from the config file, encrypts the password and asks the remote
 * CheckUser service. The outcome is left in Value for the caller to read after the dialog closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TorlaTo
{
    /// <summary>
    /// 更换电脑运行时验证傲发号密码：Value 1同步成功，2验证失败，3服务器无应答
    /// </summary>
    public class InputBox : Form
    {
        /// <summary>
        /// Stays "" until OK is clicked. It becomes "1" when the service answers "Y", "2" for any
        /// other answer, and "3" when an exception is thrown. Closing the dialog another way leaves
        /// it "".
        /// </summary>
        public string Value = "";

        private TextBox txtPassword;
        private Button btnOK;

        public InputBox()
        {
            Label label1 = new Label { Text = "请输入傲发号密码：", Location = new Point(20, 20), AutoSize = true };
            txtPassword = new TextBox { Name = "txtPassword", Location = new Point(20, 45), Size = new Size(220, 21), PasswordChar = '*' };
            btnOK = new Button { Name = "btnOK", Text = "确定", Location = new Point(165, 78) };
            btnOK.Click += btnOK_Click;
            Controls.AddRange(new Control[] { label1, txtPassword, btnOK });
            // Pressing Enter triggers the same handler as clicking OK.
            AcceptButton = btnOK;
            ClientSize = new Size(265, 115);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "更换电脑验证";
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                // This changes the shared IniUtility.FilePath for every later IniUtility call as
                // well.
                IniUtility.FilePath = "aofaxconfig.ini";
                string user = ToolsForm.Decrypt(IniUtility.GetIniKeyValue("Login", "User"), "<decrypt-key>");
                Service164.Service1Client cl = new Service164.Service1Client();
                // The password is encrypted with the same call and key string as in Login, so it
                // is compared in the form the service received there.
                Value = cl.CheckUser(user, ToolsForm.Encrypt(txtPassword.Text, "<decrypt-key>")) == "Y" ? "1" : "2";
            }
            catch (Exception ex)
            {
                ToolsForm.writeLogo("更换电脑验证失败", ex.ToString());
                Value = "3";
            }
            // Runs after both the success and the failure path, so every click closes the dialog.
            Close();
        }
    }
}
