using System;
using System.Data;
using System.IO;
using System.Linq;
using MySql.Data.MySqlClient;
using Xunit;

namespace TorlaTo.Tests
{
    public class Senders : StandIns
    {
        /// <summary>
        /// Starts the modem on com10, then the platform script on port 8090. Its arguments include
        /// the user name and password that the test constructor writes to tbl_enterpriseu, and the
        /// file PlatformSent reads.
        /// </summary>
        public Senders()
        {
            Modem();
            Node("sms-platform.js", 8090, "aofax aofax123 platform-sent.txt platform-replies.txt");
        }
    }

    /// <summary>Which SMS a call gets, grouped by the method that decides it.</summary>
    public class SmsRulesTests : IClassFixture<Senders>
    {
        const string Mobile = "13800138000";

        /// <summary>
        /// xUnit builds a new instance for every test, so this reset runs before each one while the
        /// fixture's processes stay up.
        /// </summary>
        public SmsRulesTests()
        {
            Behind.Clean("tbl_sendsms", "tbl_setsms", "tbl_blacklist", "tbl_callrecord", "tbl_user", "call_status", "tbl_enterpriseu");
            Behind.Sql("insert into tbl_enterpriseu(Acount,SMSUserName,SMSPassword) values('AF1','aofax','aofax123')");
            File.WriteAllText("platform-sent.txt", "");
            File.WriteAllText("outbox.txt", "");
            File.WriteAllText("inbox.txt", "");
        }

        /// <summary>
        /// Fills channel 1 with a call of callType from Mobile, with customer, area and agent set
        /// and calltime left empty; smsSetting goes into the private sendsmssetting field and
        /// UserID 8001 matches the agent row that User writes.
        /// </summary>
        static Form1 CallForm(int smsSetting, int callType = 1)
        {
            Form1 form = Behind.NewForm();
            Behind.Set(form, "sendsmssetting", smsSetting);
            Behind.Get<System.Windows.Forms.Label>(form, "label8").Text = "89860012345678901234";
            Behind.SetCh(form, "ChState", 1, "type", callType);
            Behind.SetCh(form, "ChState", 1, "phone", Mobile);
            Behind.SetCh(form, "ChState", 1, "area", "广东深圳");
            Behind.SetCh(form, "ChState", 1, "khname", "张三");
            Behind.SetCh(form, "ChState", 1, "lastkfname", "李四");
            Behind.SetCh(form, "ChState", 1, "calltime", "");
            Behind.SetCh(form, "ChInfo", 1, "UserID", "8001");
            Behind.SetCh(form, "ChInfo", 1, "movetoother", "");
            return form;
        }

        /// <summary>
        /// Every settings row belongs to enterprise 1; columns and values are pasted into the SQL,
        /// so values must be literals or names of the given parameters.
        /// </summary>
        static void SetSms(string columns, string values, params MySqlParameter[] p) => Behind.Sql("insert into tbl_setsms(EnterID," + columns + ") values(1," + values + ")", p);

        /// <summary>
        /// Logs a call of the given type daysAgo days before today, with the agent name encoded the
        /// way the form stores it, so history-based rules can be tested.
        /// </summary>
        static void Call(string phone, int type, int daysAgo, string agent = "李四") =>
            Behind.Sql("insert into tbl_callrecord(phone,type,Kfname,logdate) values(@p," + type + ",@k,subdate(curdate(),interval " + daysAgo + " day))", new MySqlParameter("@p", phone), new MySqlParameter("@k", MyCode.gb2312_iso8859(agent)));

        static string[] PlatformSent() => File.ReadAllLines("platform-sent.txt");

        static string[] Outbox() => File.ReadAllLines("outbox.txt");

        [Fact]
        public void SendShortMessageSendsTheRecordSystemContentUnlessBlackListedOrFixedLine()
        {
            // Record-system sending is on with call type 0 and time choice 0; the content goes
            // through ConvertBaseStr, which the assertion reverses with ConverStrByBaseStr.
            SetSms("ifOpenRecordSystemSend,sendCallType,sendTimeChoose,sendContent", "1,0,0,@c", new MySqlParameter("@c", MyCode.ConvertBaseStr("感谢您的来电")));
            Form1 form = CallForm(1);

            form.sendShortMessage(1, Mobile, 3, "8001", "张三", "广东深圳", 1);
            // The fixed-line number gets no SMS. After the blacklist switch is turned on and the
            // mobile is listed, it gets none either. So exactly one platform line and one
            // tbl_sendsms row remain.
            form.sendShortMessage(1, "075512345678", 3, "8001", "张三", "广东深圳", 1);
            Behind.Sql("update tbl_setsms set IfOpenblacklist=1");
            Behind.Sql("insert into tbl_blacklist(EnterID,phone) values(1,'" + Mobile + "')");
            form.sendShortMessage(1, Mobile, 3, "8001", "张三", "广东深圳", 1);

            Assert.Equal(new[] { Mobile + "\t感谢您的来电" }, PlatformSent());
            DataRow r = Behind.Rows("select * from tbl_sendsms").Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { Mobile, "感谢您的来电", 1, "张三", "8001" }, new object[] { r["phone"], MyCode.ConverStrByBaseStr(r["content"].ToString()), Convert.ToInt32(r["state"]), Behind.Gb(r["khname"].ToString()), r["adduserid"] });
        }

        [Fact]
        public void SendShortMessageOnATripCallSendsACallReminderWithTheNameCutToTheArea()
        {
            SetSms("IfOpenTrip", "1");
            Form1 form = CallForm(0);
            // Sent before IsTrip is set, so it must produce nothing: three sends yield the two
            // messages asserted below.
            form.sendShortMessage(1, Mobile, 1, "8001", "张三", "广东深圳", 1);
            Behind.SetCh(form, "ChInfo", 1, "IsTrip", 1);

            // The long name is cut to its first three characters plus an ellipsis while the long
            // area is kept whole; the empty name in the next call becomes the new-customer label.
            form.sendShortMessage(1, Mobile, 1, "8001", "欧阳上官长名字", "一二三四五六七八九十甲乙", 1);
            form.sendShortMessage(1, Mobile, 1, "8001", "", "广东深圳", 1);

            // Splitting on the number followed by a tab separates the modem's messages in the
            // order they were sent.
            string[] sent = File.ReadAllText("outbox.txt").Split(new[] { Mobile + "\t" }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, sent.Length);
            Assert.StartsWith("来电提醒\r\n号码：" + Mobile + "\r\n姓名：欧阳上…\r\n区域：一二三四五六七八九十甲乙\r\n时间：" + DateTime.Now.ToString("MM-dd"), sent[0]);
            Assert.Contains("姓名：新客户", sent[1]);
        }

        /// <summary>
        /// Invokes the private sendSmsRightByUser for channel 1 and Mobile; iright selects the
        /// period rule and allcalltype whether calls of both directions count.
        /// </summary>
        bool RightByUser(Form1 form, string callType, int iright, int allcalltype = 0) =>
            (bool)Behind.Call(form, "sendSmsRightByUser", 1, "", callType, Mobile, iright, allcalltype);

        [Fact]
        public void SendSmsRightByUserCountsTheFirstCallInItsPeriod()
        {
            Form1 form = CallForm(1);
            // With no history iright 0 allows and iright 1 refuses; one call today then counts as
            // the first call for iright 1.
            Assert.True(RightByUser(form, "1", 0));
            Assert.False(RightByUser(form, "1", 1));

            Call(Mobile, 1, 0);
            Assert.True(RightByUser(form, "1", 1));
            // Once a call 20 days old exists, iright 1 still allows but 2 and 3 refuse. Moving it
            // to 60 days back lets 2 allow, and to 100 days back lets 3 allow, so each higher
            // iright needs the earlier call to lie further back.
            Call(Mobile, 1, 20);
            Assert.True(RightByUser(form, "1", 1));
            Assert.False(RightByUser(form, "1", 2));
            Assert.False(RightByUser(form, "1", 3));

            Behind.Sql("update tbl_callrecord set logdate=subdate(curdate(),interval 60 day) where logdate<>curdate()");
            Assert.True(RightByUser(form, "1", 2));
            Assert.False(RightByUser(form, "1", 3));
            Behind.Sql("update tbl_callrecord set logdate=subdate(curdate(),interval 100 day) where logdate<>curdate()");
            Assert.True(RightByUser(form, "1", 3));
        }

        [Fact]
        public void SendSmsRightByUserLetsARobotsEarlierCallAndTheOtherDirectionCount()
        {
            Form1 form = CallForm(1);
            // Calls logged under the robot name and the undetermined-agent name do not count
            // against the rule: with them present iright 1 and 2 still allow.
            Call(Mobile, 1, 0, "机器人");
            Call(Mobile, 1, 0);
            Assert.True(RightByUser(form, "1", 1));
            Call(Mobile, 1, 0, "未定坐席");
            Assert.True(RightByUser(form, "1", 2));

            // An outgoing call leaves the default rule allowing, but with allcalltype 1 calls of
            // both directions count and it refuses.
            Call(Mobile, 2, 0);
            Assert.True(RightByUser(form, "1", 1));
            Assert.False(RightByUser(form, "1", 1, 1));

            // With a type 2 row for channel 1 in call_status, callType "0" refuses under
            // allcalltype 1; once the incoming calls are deleted, callType "0" allows again.
            Behind.Sql("insert into call_status(no,channel,type) values(1,1,2)");
            Assert.False(RightByUser(form, "0", 1, 1));
            Behind.Sql("delete from tbl_callrecord where type=1");
            Assert.True(RightByUser(form, "0", 1));
        }

        /// <summary>
        /// Invokes the private sendSmsRight for channel 1, agent 8001 and Mobile, which depends on
        /// the agent's smsright bits and smswitch in tbl_user.
        /// </summary>
        bool Right(Form1 form, string callType) => (bool)Behind.Call(form, "sendSmsRight", 1, "8001", callType, Mobile, "0");

        /// <summary>
        /// Replaces the single agent row each time, so only the latest smsright and smswitch apply.
        /// </summary>
        static void User(int smsright, int smswitch = 0) =>
            Behind.Sql("delete from tbl_user; insert into tbl_user(Enterid,name,logname,smsright,smswitch) values(1,'a','8001'," + smsright + "," + smswitch + ")");

        [Fact]
        public void SendSmsRightReadsTheAgentsBits()
        {
            Form1 form = CallForm(1);
            // No agent row refuses. Bit 1 allows incoming calls only, and smswitch 2 turns sending
            // off again.
            Assert.False(Right(form, "1"));
            User(1);
            Assert.True(Right(form, "1"));
            Assert.False(Right(form, "2"));
            User(1, 2);
            Assert.False(Right(form, "1"));

            // With a call 40 days old, bit 8 allows and bit 4 refuses. After a call today, bit 4
            // allows. Bit 2 allows until a call 10 days old is added.
            Call(Mobile, 1, 40);
            User(8);
            Assert.True(Right(form, "1"));
            User(4);
            Assert.False(Right(form, "1"));
            Call(Mobile, 1, 0);
            Assert.True(Right(form, "1"));
            User(2);
            Assert.True(Right(form, "1"));
            Call(Mobile, 1, 10);
            Assert.False(Right(form, "1"));

            // Bits 16, 64 and 128 allow outgoing calls (callType 2); once a call 5 days old
            // exists, 128 and 32 refuse.
            User(16);
            Assert.True(Right(form, "2"));
            Call(Mobile, 2, 0);
            User(64);
            Assert.True(Right(form, "2"));
            User(128);
            Assert.True(Right(form, "2"));
            Call(Mobile, 2, 5);
            Assert.False(Right(form, "2"));
            User(32);
            Assert.False(Right(form, "2"));

            // Bit 512 depends on SelectKey in call_status and on the channel's nLinkToCh: -1
            // refuses, 3 allows.
            User(512);
            Behind.Sql("insert into call_status(no,channel,SelectKey) values(1,1,'1')");
            Behind.SetCh(form, "ChInfo", 1, "nLinkToCh", -1);
            Assert.False(Right(form, "2"));
            Behind.SetCh(form, "ChInfo", 1, "nLinkToCh", 3);
            Assert.True(Right(form, "2"));
        }

        [Fact]
        public void SendsmsSendsTheContentOfTheCallsDirectionWithTheAgentsNumber()
        {
            // The agent may send for both directions (bits 1 and 16); the dialled number carries a
            // leading 9 that the sent number lacks.
            User(1 | 16);
            Form1 form = CallForm(0);
            Behind.Set(form, "currphone", "9" + Mobile);
            // The signal timer must still be enabled after sendsms runs with no settings row.
            System.Timers.Timer signal = Behind.Get<System.Timers.Timer>(form, "Signaltimer");
            signal.Start();
            Behind.Call(form, "sendsms", 1);
            Assert.True(signal.Enabled);
            signal.Stop();
            // fromsuffix 1 appends the agent's number to incoming content while tosuffix 0 leaves
            // outgoing content plain, as the outbox assertion shows.
            SetSms("fromcontent,tocontent,fromsuffix,tosuffix", "@f,@t,1,0", new MySqlParameter("@f", MyCode.gb2312_iso8859("来电感谢")), new MySqlParameter("@t", MyCode.gb2312_iso8859("去电感谢")));

            Behind.Call(form, "sendsms", 1);
            Behind.SetCh(form, "ChState", 1, "type", 2);
            Behind.SetCh(form, "ChState", 1, "phone", "9" + Mobile);
            Behind.Call(form, "sendsms", 1);
            // smswitch 2 stops the fourth send, so two messages and two tbl_sendsms rows result.
            User(1, 2);
            Behind.Call(form, "sendsms", 1);

            Assert.Equal(new[] { Mobile + "\t来电感谢-工号8001", Mobile + "\t去电感谢" }, Outbox());
            Assert.Equal(2, Behind.Rows("select * from tbl_sendsms").Rows.Count);
        }

        [Fact]
        public void TripDialSendsTheTripContentWhenItsFlagIsOnAndTheAgentMaySend()
        {
            // The placeholders in tripcontent are replaced by the calling number, the customer
            // name and the area, as the expected outbox line shows.
            SetSms("tripcontent", "@c", new MySqlParameter("@c", MyCode.gb2312_iso8859("BBB来电，CCC，AAA")));
            User(0);
            Form1 form = CallForm(0);
            // wxShowPhone "1,0" sends, "0,1" does not, and smswitch 2 blocks the third call. The
            // one tbl_sendsms row stores the caller, not the dialled number.
            Behind.Set(form, "wxShowPhone", "1,0");
            Behind.Call(form, "TripDial", 1, "13900139000");
            Behind.Set(form, "wxShowPhone", "0,1");
            Behind.Call(form, "TripDial", 1, "13900139000");
            User(0, 2);
            Behind.Call(form, "TripDial", 1, "13900139000");

            Assert.Equal(new[] { "13900139000\t" + Mobile + "来电，张三，广东深圳" }, Outbox());
            Assert.Equal(Mobile, Behind.Rows("select phone from tbl_sendsms").Rows[0][0]);
        }
    }
}
