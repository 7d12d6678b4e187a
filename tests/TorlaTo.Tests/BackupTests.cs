using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using Xunit;

namespace TorlaTo.Tests
{
    /// <summary>Recording backup, disk alarm and line alarms.</summary>
    public class BackupTests
    {
        readonly Form1 form;
        readonly string voc;
        readonly string back = Behind.Folder("back");

        public BackupTests()
        {
            Behind.Clean("tbl_backupset", "tbl_emailsetting", "tbl_emaillist", "tbl_sendsms");
            form = Behind.NewForm();
            voc = Behind.Get<string>(form, "vocPath");
        }

        static void Settings(string columns, string values) => Behind.Sql("insert into tbl_backupset(" + columns + ") values(" + values + ")", new MySqlParameter("@now", DateTime.Now.ToString("HH:mm")));

        string Day(int daysAgo, string file)
        {
            string dir = Path.Combine(voc, DateTime.Now.AddDays(-daysAgo).ToString("yyyyMMdd"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, file), "voice");
            return Path.GetFileName(dir);
        }

        void Tick() => Behind.Call(form, "BackUptimer_Elapsed", null, null);

        void WaitForTheCopy()
        {
            for (int i = 0; i < 300 && Behind.Get<int>(form, "pencent") < 30; i++)
            {
                Thread.Sleep(100);
            }
        }

        Label Label(string name) => Behind.Get<Label>(form, name);

        [Fact]
        public void BackupAtItsTimeCopiesTheLast31DaysAndShowsItsProgress()
        {
            string today = Day(0, "a.wav"), first = Day(30, "b.wav"), older = Day(31, "c.wav");
            Settings("IsBack,Starttime,BackPath,RetryQty", "1,@now,'" + back + "',0");

            Tick();
            Assert.Equal("还未备份", Label("label5").Text);
            WaitForTheCopy();

            Assert.True(File.Exists(Path.Combine(back, today, "a.wav")));
            Assert.True(File.Exists(Path.Combine(back, first, "b.wav")));
            Assert.False(Directory.Exists(Path.Combine(back, older)));
            Behind.Sql("update tbl_backupset set Starttime=''");
            Behind.Set(form, "pencent", 10);
            Tick();
            Assert.Equal("备份进度：33%", Label("label5").Text);
            Behind.Set(form, "pencent", 30);
            Tick();
            Assert.StartsWith("备份完成:" + DateTime.Now.ToString("MM-dd"), Label("label5").Text);
        }

        [Fact]
        public void BackupOutsideItsTimeIsRetriedUpToRetryQtyTimes()
        {
            string today = Day(0, "a.wav");
            Behind.Sql("insert into tbl_backupset(IsBack,Starttime,BackPath,RetryQty) values(1,@t,@p,2)", new MySqlParameter("@t", DateTime.Now.AddHours(2).ToString("HH:mm")), new MySqlParameter("@p", back));

            Tick();
            Tick();
            Tick();
            WaitForTheCopy();

            Assert.Equal(2, Behind.Get<int>(form, "BackupQty"));
            Assert.True(File.Exists(Path.Combine(back, today, "a.wav")));
        }

        [Fact]
        public void DiskAlarmTurnsTheFreeSpaceRedAndWarnsThenBlackAgain()
        {
            Settings("IsAlarm,AlarmShreshold", "1,'101'");

            Assert.Equal(new[] { "磁盘容量不足，请及时清理！" }, Behind.Boxes(Tick));
            Assert.Matches(@"^磁盘剩余容量：\d+%$", Label("label2").Text);
            Assert.Equal(Color.Red, Label("label2").ForeColor);

            Behind.Sql("update tbl_backupset set AlarmShreshold='0'");
            Assert.Empty(Behind.Boxes(Tick));
            Assert.Equal(Color.Black, Label("label2").ForeColor);
        }

        [Fact]
        public void DiskCleanUpDeletesTheOldestDayFolder()
        {
            string oldest = Day(3, "a.wav");
            Thread.Sleep(50);
            string next = Day(2, "b.wav");
            Settings("IsDelete,DelShreshold", "1,'101'");

            Tick();

            Assert.False(Directory.Exists(Path.Combine(voc, oldest)));
            Assert.True(Directory.Exists(Path.Combine(voc, next)));
        }

        void Alarms()
        {
            Settings("logname,isofflineenable,offlinechannel,isemailalarm,ismessagealarm,isvoicealarm,restartnum,interva,emailaddress,phone,voicename,voiceLength",
                "'admin',1,'2,5',1,1,1,2,5,'ops@example.com','13900139000','alarm.wav',0");
            Behind.Sql("insert into tbl_emailsetting(logname,status,emailadress) values('admin',1,'pbx@example.com')");
            form.checkalarm();
        }

        [Fact]
        public void CheckalarmReadsTheSettingsAndIsalarmchannelTheOfflineList()
        {
            Assert.Equal(0, form.isalarmchannel(2));
            Alarms();

            Assert.Equal(new[] { 2, 5 }, Behind.Get<int[]>(form, "offchannel"));
            Assert.Equal(new object[] { 1, 2, "ops@example.com", "13900139000", "pbx@example.com" },
                new[] { "isofflineenable", "restartnum", "alarmemailaddress", "alarmphone", "sendaddress" }.Select(f => Behind.Get<object>(form, f)));
            Assert.Equal(new[] { 0, 1, 0, 1 }, new[] { 1, 2, 3, 5 }.Select(form.isalarmchannel));
        }

        [Fact]
        public void EmailtoalarmWritesTheMailAndItsFolderAtMostRestartnumTimes()
        {
            Alarms();
            for (int i = 0; i < 3; i++)
            {
                form.emailtoalarm(1);
            }

            DataTable t = Behind.Rows("select * from tbl_emaillist");
            Assert.Equal(2, t.Rows.Count);
            DataRow r = t.Rows[0];
            Assert.Equal(new object[] { "断线报警", "pbx@example.com", "ops@example.com", "通道号1断线，请检查线路！" },
                new object[] { Behind.Gb(r["subject"].ToString()), r["sendadress"], r["reciveadress"], Behind.Gb(r["content"].ToString()) });
            Assert.True(Directory.Exists(Path.Combine("AOFAX-ChatWeb", "upFiles", "email", t.Rows[1]["id"].ToString())));
        }

        [Fact]
        public void MessagetoalarmWritesTheAlarmSmsAtMostRestartnumTimes()
        {
            Alarms();
            for (int i = 0; i < 3; i++)
            {
                form.messagetoalarm(1);
            }

            DataTable t = Behind.Rows("select * from tbl_sendsms");
            Assert.Equal(2, t.Rows.Count);
            Assert.Equal(new object[] { "13900139000", "通道号1断线，请检查线路！", 2 },
                new object[] { t.Rows[0]["phone"], Behind.Gb(t.Rows[0]["content"].ToString()), Convert.ToInt32(t.Rows[0]["state"]) });
        }

        [Fact]
        public void VoicetoalarmPlaysTheConfiguredSound()
        {
            Alarms();
            string dir = Path.Combine("AOFAX-ChatWeb", "upFiles", "pbx_voc");
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, "alarm.wav"), Convert.FromBase64String("UklGRiQAAABXQVZFZm10IBAAAAABAAEAQB8AAIA+AAACABAAZGF0YQAAAAA="));
            int failures = Regex.Matches(Behind.Log(), "报警播放音乐异常").Count;

            form.voicetoalarm(1);

            Assert.Equal(1, Behind.Ch(form, "ChInfo", 1, "voicealarmnum"));
            Assert.True(DateTime.Now - (DateTime)Behind.Ch(form, "ChInfo", 1, "breakPlayVoiceStartTime") < TimeSpan.FromSeconds(5));
            Assert.Equal(failures, Regex.Matches(Behind.Log(), "报警播放音乐异常").Count);
        }
    }
}
