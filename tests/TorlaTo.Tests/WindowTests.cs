/*
 * Tests the call-record query window and the main form's tray behaviour. OpenQuery empties the
 * tables and seeds four call_status channels, one department, two agents and five call records. It
 * then opens the window through the main form's link handler and returns the last open
 * CalllistQuery. Filter tests set controls by name and invoke the query button's handler. Tray
 * tests drive a shown form through the message loop with Settle.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Media;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using Xunit;

namespace TorlaTo.Tests
{
    /// <summary>The call-record query window and the window's tray rule.</summary>
    public class WindowTests
    {
        /// <summary>
        /// Stores a record whose start is now and whose logdate is daysAgo days back; text fields
        /// are encoded as the window reads them, and deleted sets deletestatus.
        /// </summary>
        static void Record(int no, string name, string area, string phone, int type, string agent, int seconds, int evaluat, int daysAgo, int deleted = 0, string voice = "") =>
            Behind.Sql("insert into tbl_callrecord(no,khname,Kharea,phone,VoiceName,type,Kfname,start,Calltime,evaluat,logdate,deletestatus) values(" + no + ",@n,@a,@p,@v," + type + ",@k,unix_timestamp(),"
                + seconds + "," + evaluat + ",subdate(curdate(),interval " + daysAgo + " day)," + deleted + ")",
                new MySqlParameter("@n", MyCode.gb2312_iso8859(name)), new MySqlParameter("@a", MyCode.gb2312_iso8859(area)), new MySqlParameter("@p", phone),
                new MySqlParameter("@k", MyCode.gb2312_iso8859(agent)), new MySqlParameter("@v", voice));

        static CalllistQuery OpenQuery()
        {
            Behind.Clean("tbl_callrecord", "tbl_user", "tbl_dept", "call_status");
            for (int i = 0; i < 4; i++)
            {
                Behind.Sql("insert into call_status(no,channel) values(" + i + "," + i + ")");
            }
            Behind.Sql("insert into tbl_dept(id,deptname) values(1,'d')");
            Behind.Sql("insert into tbl_user(name,logname,department) values(@a,'8001',1),(@b,'8002',1)", new MySqlParameter("@a", MyCode.gb2312_iso8859("李四")), new MySqlParameter("@b", MyCode.gb2312_iso8859("赵六")));
            // Of the five records, one is three days old and one is deleted, so the window starts
            // with three rows. Their 30, 185 and 65 seconds give the 00:04:40 total.
            Record(1, "张三", "广东深圳", "13800138000", 1, "李四", 65, 1, 0, voice: "call1.wav");
            Record(2, "王五", "江苏南京", "13900139000", 2, "赵六", 185, 2, 1);
            Record(1, "孙七", "北京市", "01088886666", 3, "李四", 30, 0, 0);
            Record(3, "旧客户", "北京市", "01012345678", 1, "李四", 100, 0, 3);
            Record(3, "删除", "北京市", "01012345678", 1, "李四", 100, 0, 0, 1);
            Form1 form = Behind.NewForm();
            Behind.Call(form, "linkLabel4_LinkClicked", null, null);
            // Last picks the window just opened even if earlier tests left query windows open.
            return Application.OpenForms.OfType<CalllistQuery>().Last();
        }

        static T Control<T>(CalllistQuery q, string name) => Behind.Get<T>(q, name);

        static DataGridView Grid(CalllistQuery q) => Control<DataGridView>(q, "dataGridView1");

        /// <summary>
        /// Skips the grid's new-row placeholder, whose cells have no value.
        /// </summary>
        static string[] Column(CalllistQuery q, string name) => Grid(q).Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => r.Cells[name].Value.ToString()).ToArray();

        static string Count(CalllistQuery q) => Control<Label>(q, "callsum").Text;

        [Fact]
        public void TheQueryWindowShowsYesterdaysAndTodaysCallsWithTotals()
        {
            CalllistQuery q = OpenQuery();

            Assert.Equal("电话记录查询", q.Text);
            Assert.Equal(new[] { "1", "2", "1" }, Column(q, "channel"));
            Assert.Equal(new[] { "孙七", "王五", "张三" }, Column(q, "Khname"));
            Assert.Equal(new[] { "北京市", "江苏南京", "广东深圳" }, Column(q, "Kharea"));
            // Numbers are shown as their first three and last three digits around five stars until
            // isphonehide is set to 1. Seconds appear as hh:mm:ss, for example 185 as 00:03:05.
            Assert.Equal(new[] { "010*****666", "139*****000", "138*****000" }, Column(q, "phone"));
            Assert.Equal(new[] { "留言", "呼出", "来电" }, Column(q, "type"));
            Assert.Equal(new[] { "李四", "赵六", "李四" }, Column(q, "Kfname"));
            Assert.Equal(new[] { "00:00:30", "00:03:05", "00:01:05" }, Column(q, "Calltime"));
            Assert.Equal(new[] { "", "较好", "非常满意" }, Column(q, "evaluat"));
            Assert.Equal(DateTime.Today, Convert.ToDateTime(Column(q, "starttime")[0]).Date);
            Assert.Equal("查询结果列表：共 3 条", Count(q));
            Assert.Equal("总通话时长：00:04:40", Control<Label>(q, "label1").Text);
            q.Close();
        }

        [Fact]
        public void EachFilterNarrowsTheRowsAndTheTotals()
        {
            CalllistQuery q = OpenQuery();
            // Applies a change, reruns the query and checks that the count label and the grid
            // agree; settings carry over between steps, so each expected count depends on the
            // steps before it.
            void Query(Action set, int expected)
            {
                set();
                Behind.Call(q, "button2_Click", null, EventArgs.Empty);
                Assert.Equal("查询结果列表：共 " + expected + " 条", Count(q));
                Assert.Equal(expected, Column(q, "channel").Length);
            }
            ComboBox agents = Control<ComboBox>(q, "comboBox1"), keyword = Control<ComboBox>(q, "keyword"), channel = Control<ComboBox>(q, "comboBox5");
            TextBox text = Control<TextBox>(q, "textBox1"), minutes = Control<TextBox>(q, "textBox2");

            Assert.Equal(new[] { "全部座席", "未定座席", "李四", "赵六" }, agents.Items.Cast<object>().Select(i => i.ToString()));
            // Index 2 is the first named agent, who has two of the three visible records.
            Query(() => agents.SelectedIndex = 2, 2);
            Query(() => agents.SelectedIndex = 0, 3);
            Query(() => { keyword.SelectedIndex = 0; text.Text = "张"; }, 1);
            Query(() => { keyword.SelectedIndex = 1; text.Text = "江苏"; }, 1);
            Query(() => { keyword.SelectedIndex = 2; text.Text = "0108888"; }, 1);
            Query(() => { keyword.SelectedIndex = -1; channel.SelectedItem = channel.Items.Cast<ItemObject>().First(i => i.Text == "2"); }, 1);
            Query(() => channel.SelectedIndex = -1, 3);
            Query(() => Control<RadioButton>(q, "intype").Checked = true, 1);
            Query(() => Control<RadioButton>(q, "outype").Checked = true, 1);
            Query(() => Control<RadioButton>(q, "mestype").Checked = true, 1);
            Query(() => Control<RadioButton>(q, "alltype").Checked = true, 3);
            // Minutes are compared with call seconds. Over 1 keeps the 65 s and 185 s calls, and
            // under 1 keeps the 30 s call. Equal to 0.5 keeps only the 30 s record.
            Query(() => { minutes.Text = "1"; Control<RadioButton>(q, "greatert").Checked = true; }, 2);
            Query(() => Control<RadioButton>(q, "lesst").Checked = true, 1);
            Query(() => { minutes.Text = "0.5"; Control<RadioButton>(q, "equalt").Checked = true; }, 1);
            Assert.Equal(new[] { "010*****666" }, Column(q, "phone"));
            // Non-numeric minutes produce the digits-only message instead of a query.
            minutes.Text = "一分钟";
            Assert.Equal(new[] { "通话时长请输入数字！" }, Behind.Boxes(() => Behind.Call(q, "button2_Click", null, EventArgs.Empty)));

            q.isphonehide = 1;
            Query(() => minutes.Text = "", 3);
            Assert.Equal(new[] { "01088886666", "13900139000", "13800138000" }, Column(q, "phone"));
            q.Close();
        }

        [Fact]
        public void PlayAndStopFindTheRecordingOfTheSelectedRow()
        {
            CalllistQuery q = OpenQuery();
            // The recording is looked up under the folder named by vocname in aofaxconfig.ini, in
            // a subfolder for today's date, using the record's VoiceName.
            string voc = Behind.Folder("query-voc") + "/";
            Directory.CreateDirectory(voc + DateTime.Now.ToString("yyyyMMdd"));
            string file = voc + DateTime.Now.ToString("yyyyMMdd") + "/call1.wav";
            File.WriteAllBytes(file, Convert.FromBase64String("UklGRiQAAABXQVZFZm10IBAAAAABAAEAQB8AAIA+AAACABAAZGF0YQAAAAA="));
            File.WriteAllText("aofaxconfig.ini", "[aofaxvoc]\nvocname=" + voc + "\n");
            Grid(q).ClearSelection();

            Assert.Equal(new[] { "请选择一行电话记录进行播放！" }, Behind.Boxes(() => Behind.Call(q, "button4_Click", null, EventArgs.Empty)));

            // Row 2 holds the record with call1.wav. Music's private static player field shows
            // which file was loaded, and the stop button must leave it null.
            Grid(q).Rows[2].Selected = true;
            Behind.Call(q, "button4_Click", null, EventArgs.Empty);
            SoundPlayer player = (SoundPlayer)typeof(Music).GetField("player", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            // Backslashes are turned into slashes so both paths compare with the same separator.
            Assert.Equal(Path.GetFullPath(file), Path.GetFullPath(player.SoundLocation.Replace('\\', '/')));
            Behind.Call(q, "button3_Click", null, EventArgs.Empty);
            Assert.Null(typeof(Music).GetField("player", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null));
            q.Close();
        }

        /// <summary>Lets the window manager's answers arrive (minimise and restore go through it).</summary>
        static void Settle(Func<bool> done)
        {
            // Pumps messages up to 40 times with 50 ms pauses, about two seconds, and returns
            // early once done is true.
            for (int i = 0; i < 40 && !done(); i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }
        }

        [Fact]
        public void TheTrayHidesAndShowsTheWindowAndClosingOnlyHidesIt()
        {
            Form1 form = Behind.NewForm();
            Behind.Boxes(form.Show);

            // Minimising must hide the form, and double-clicking the tray icon must show it again
            // in the normal state.
            form.WindowState = FormWindowState.Minimized;
            Settle(() => !form.Visible);
            Assert.False(form.Visible);
            Behind.Call(form, "notifyIcon1_MouseDoubleClick", null, null);
            Settle(() => form.WindowState == FormWindowState.Normal);
            Assert.True(form.Visible);
            Assert.Equal(FormWindowState.Normal, form.WindowState);
            Behind.Call(form, "HidToolStripMenuItem_Click", null, EventArgs.Empty);
            Assert.False(form.Visible);
            Behind.Call(form, "ViewToolStripMenuItem_Click", null, EventArgs.Empty);
            Assert.True(form.Visible);

            // Closing must leave the form undisposed and hidden, so only the exit item ends the
            // program.
            form.Close();
            Assert.False(form.IsDisposed);
            Assert.False(form.Visible);
        }

        [Fact]
        public void ExitEndsTheProgramWithTheTrayIconAndTimersStopped()
        {
            // The exit handler runs in a child process because exiting ends the program. Its
            // output must contain the unauthorised-error line and end with "returned False False".
            string output = Behind.Child("\"0 3 0 -\" ExitToolStripMenuItem_Click");
            Assert.Contains("|未授权错误！", output);
            Assert.EndsWith("returned False False", output.Trim());
        }
    }
}
