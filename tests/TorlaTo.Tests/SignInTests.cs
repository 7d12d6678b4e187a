/*
 * Tests the sign-in dialogs and the update check against a licence server that refuses every
 * request. Attempts to reach the server are counted by matching two failure messages in
 * Behind.Log(). Dialog fills a dialog's text boxes by control name. A test then invokes the OK
 * handler through Behind.Call and compares the count from before and after the click, which tells
 * whether the server was asked.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace TorlaTo.Tests
{
    /// <summary>Sign-in and the licence server, which refuses every check here.</summary>
    public class SignInTests
    {
        /// <summary>
        /// Counts matches over the whole log, so tests compare values taken before and after a
        /// click rather than absolute counts; one refused Login adds exactly one.
        /// </summary>
        static int ServerCalls() => Regex.Matches(Behind.Log(), "登录验证失败|更换电脑验证失败").Count;

        /// <summary>
        /// A null user leaves txtUser untouched, which InputBox relies on, while an empty string
        /// still writes an empty user name.
        /// </summary>
        static Form Dialog(Form dialog, string password, string user = null)
        {
            if (user != null)
            {
                Behind.Get<TextBox>(dialog, "txtUser").Text = user;
            }
            Behind.Get<TextBox>(dialog, "txtPassword").Text = password;
            return dialog;
        }

        [Fact]
        public void LoginRefusesAnEmptyFieldWithoutAskingTheServer()
        {
            int calls = ServerCalls();
            // Two cases are checked: an empty user with a password, and a user with an empty
            // password. Both must give the same single message and leave Value empty.
            foreach (Login login in new[] { (Login)Dialog(new Login(), "secret", ""), (Login)Dialog(new Login(), "", "AF1001") })
            {
                Assert.Equal(new[] { "傲发号和密码不能为空！" }, Behind.Boxes(() => Behind.Call(login, "btnOK_Click", null, EventArgs.Empty)));
                Assert.Equal("", login.Value);
            }
            Assert.Equal(calls, ServerCalls());
        }

        [Fact]
        public void LoginShowsTheServersRefusal()
        {
            int calls = ServerCalls();
            Login login = (Login)Dialog(new Login(), "secret", "AF1001");

            string box = Behind.Boxes(() => Behind.Call(login, "btnOK_Click", null, EventArgs.Empty)).Single();

            Assert.StartsWith("连接服务器失败：", box);
            Assert.Equal("", login.Value);
            Assert.Equal(calls + 1, ServerCalls());
        }

        [Fact]
        public void InputBoxAnswersThreeWhenTheServerGivesNoAnswer()
        {
            // Only the password is filled in; with the server unreachable the dialog's Value must
            // still end as "3".
            InputBox box = (InputBox)Dialog(new InputBox(), "secret");
            Behind.Call(box, "btnOK_Click", null, EventArgs.Empty);
            Assert.Equal("3", box.Value);
        }

        [Fact]
        public void CheckForUpdatesShowsTheHeartbeatsFailureInRed()
        {
            Form1 form = Behind.NewForm();

            Behind.Call(form, "linkLabel2_LinkClicked", null, null);

            // The update link's failure is read from the status label's text and colour rather
            // than from a message box.
            Label status = Behind.Get<Label>(form, "lblStatus");
            Assert.Equal("连接服务器失败", status.Text);
            Assert.Equal(Color.Red, status.ForeColor);
        }
    }
}
