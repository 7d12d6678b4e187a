/*
 * Checks Form1's sends, bulk sends, reply reading and failed-message resends through an SMS
 * platform on port 8090. The Platform fixture starts sms-platform.js with an account, a password
 * and two files: platform-sent.txt, where sent messages show up as number, tab, text, and
 * platform-replies.txt, which tests fill with replies. Before each test the constructor empties
 * both files and the tables, then inserts one tbl_enterpriseu row with the same account and
 * password, so changing the password makes the platform refuse.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using MySql.Data.MySqlClient;
using Xunit;

namespace TorlaTo.Tests
{
    public class Platform : StandIns
    {
        public Platform()
        {
            Node("sms-platform.js", 8090, "aofax aofax123 platform-sent.txt platform-replies.txt");
        }
    }

    /// <summary>SMS through the web platform stand-in.</summary>
    public class PlatformTests : IClassFixture<Platform>
    {
        public PlatformTests()
        {
            Behind.Clean("tbl_sendsms", "tbl_enterpriseu", "tbl_telsource", "tbl_vistor");
            File.WriteAllText("platform-sent.txt", "");
            File.WriteAllText("platform-replies.txt", "");
            Behind.Sql("insert into tbl_enterpriseu(Acount,SMSUserName,SMSPassword) values('AF1','aofax','aofax123')");
        }

        /// <summary>
        /// Every form here gets sendsmssetting 1, which these tests rely on to reach the platform.
        /// </summary>
        static Form1 PlatformForm()
        {
            Form1 form = Behind.NewForm();
            Behind.Set(form, "sendsmssetting", 1);
            return form;
        }

        /// <summary>
        /// There is no where clause, so it changes the only enterprise row.
        /// </summary>
        static void Password(string password) => Behind.Sql("update tbl_enterpriseu set SMSPassword=@p", new MySqlParameter("@p", password));

        [Fact]
        public void SendSMSInfoSendsChineseIntactAndAnswersTwoWhenRefused()
        {
            Form1 form = PlatformForm();
            // The space, the & and the Chinese must arrive intact in the sent file, and success
            // answers 1.
            Assert.Equal(1, form.SendSMSInfo("13800138000", "您好，中文 短信&1"));
            Assert.Equal(new[] { "13800138000\t您好，中文 短信&1" }, File.ReadAllLines("platform-sent.txt"));

            Password("wrong");
            Assert.Equal(2, form.SendSMSInfo("13800138000", "x"));

            // An empty user name answers 2 like a wrong password and also logs 您没有短信平台使用权限！ after
            // 短信发送失败提示：, and only the first send ever reached the platform.
            Behind.Sql("update tbl_enterpriseu set SMSUserName=''");
            Assert.Equal(2, form.SendSMSInfo("13800138000", "x"));
            Assert.Contains("短信发送失败提示：", Behind.Log().Split('\n').Last(l => l.Contains("短信发送失败提示：")));
            Assert.Contains("您没有短信平台使用权限！", Behind.Log().Split('\n').Last(l => l.Contains("短信发送失败提示：")));
            Assert.Single(File.ReadAllLines("platform-sent.txt"));
        }

        [Fact]
        public void SendSMSInfo2AnswersOneOrTwo()
        {
            Form1 form = PlatformForm();
            Assert.Equal(1, form.SendSMSInfo2("13800138000", "漫游追呼"));
            Password("wrong");
            Assert.Equal(2, form.SendSMSInfo2("13800138000", "漫游追呼"));
            Assert.Equal(new[] { "13800138000\t漫游追呼" }, File.ReadAllLines("platform-sent.txt"));
        }

        [Fact]
        public void BulkSendWritesARowPerNumberWithItsCity()
        {
            Behind.Sql("insert into tbl_telsource(num,city) values('1380013',@a),('1390013',@b)", new MySqlParameter("@a", MyCode.gb2312_iso8859("广东深圳")), new MySqlParameter("@b", MyCode.gb2312_iso8859("江苏南京")));
            Form1 form = PlatformForm();

            // One call for three comma-joined numbers makes one platform line but one tbl_sendsms
            // row each, with state 1 on success and 2 when refused; 13700137000 has no
            // tbl_telsource prefix, so its kharea is empty.
            Assert.Equal(1, form.SendSMSInfo("13800138000,13700137000,13900139000", "群发", "admin"));
            Password("wrong");
            Assert.Equal(2, form.SendSMSInfo("13800138000,13900139000", "群发", "admin"));

            DataTable t = Behind.Rows("select phone,kharea,state,adduserid from tbl_sendsms order by id");
            Assert.Equal(new[] { "13800138000 广东深圳 1", "13700137000  1", "13900139000 江苏南京 1", "13800138000 广东深圳 2", "13900139000 江苏南京 2" },
                t.Rows.Cast<DataRow>().Select(r => r["phone"] + " " + Behind.Gb(r["kharea"].ToString()) + " " + r["state"]));
            Assert.Equal(new[] { "13800138000,13700137000,13900139000\t群发" }, File.ReadAllLines("platform-sent.txt"));
        }

        [Fact]
        public void ReceiveSMSInfoStoresEachWaitingReply()
        {
            Behind.Sql("insert into tbl_vistor(vistorid,name,Mobilephone) values('V9',@n,'13900139000')", new MySqlParameter("@n", MyCode.gb2312_iso8859("王五")));
            Form1 form = PlatformForm();

            // With no replies waiting, the tick stores nothing.
            Behind.Call(form, "ReceiveSMStimer_Elapsed", null, null);
            Assert.Equal(0, Behind.Rows("select * from tbl_sendsms").Rows.Count);

            File.WriteAllText("platform-replies.txt", "13900139000 好的，谢谢\n13800138000 退订\n");
            Behind.Call(form, "ReceiveSMStimer_Elapsed", null, null);

            DataTable t = Behind.Rows("select * from tbl_sendsms order by id");
            Assert.Equal(2, t.Rows.Count);
            DataRow r = t.Rows[0];
            // A reply from a known customer gets that name, type 5, a messageid and a positive xh,
            // and the reply from an unknown number is stored too.
            Assert.Equal(new object[] { "13900139000", "好的，谢谢", "王五", 5, true, true },
                new object[] { r["phone"], MyCode.ConverStrByBaseStr(r["content"].ToString()), Behind.Gb(r["khname"].ToString()), Convert.ToInt32(r["type"]), r["messageid"].ToString() != "", Convert.ToInt32(r["xh"]) > 0 });
            Assert.Equal("退订", MyCode.ConverStrByBaseStr(t.Rows[1]["content"].ToString()));
        }

        [Fact]
        public void SendSmsAndTheResendTimerResendTheLatestFailedSmsThroughThePlatform()
        {
            Form1 form = PlatformForm();
            // Two failed rows from today, with states 2 and 3: the click sends 13900139000's first
            // and the timer tick sends the other, and both end with state 1 and one resend.
            Behind.Sql("insert into tbl_sendsms(phone,content,state,logdate) values('13800138000',@c,2,curdate()),('13900139000',@d,3,curdate())",
                new MySqlParameter("@c", MyCode.gb2312_iso8859("第一条")), new MySqlParameter("@d", MyCode.gb2312_iso8859("第二条")));

            Behind.Call(form, "linkLabel8_LinkClicked", null, null);
            Behind.Call(form, "Smsfailresendtimer_Elapsed", null, null);

            Assert.Equal(new[] { "13900139000\t第二条", "13800138000\t第一条" }, File.ReadAllLines("platform-sent.txt"));
            Assert.Equal(new[] { "1 1", "1 1" }, Behind.Rows("select state,resendnum from tbl_sendsms order by id").Rows.Cast<DataRow>().Select(r => r[0] + " " + r[1]));
        }
    }
}
