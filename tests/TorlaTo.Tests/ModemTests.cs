/*
 * Checks Form1's and GSMModem's SMS handling against a modem on com10. Tests write incoming
 * messages to inbox.txt, call Form1 handlers and timers by name through Behind, and read sent
 * messages from outbox.txt and stored ones from tbl_sendsms. ModemTests shares one Modem fixture
 * through IClassFixture, and its constructor runs before each test to empty the tables and both
 * files. ModemFaultTests has no fixture: it unplugs the modem by deleting com10, or starts its own
 * through StandIns, and checks that timers keep running and the port is let go.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using SMS.AppCode;
using Xunit;

namespace TorlaTo.Tests
{
    public class Modem : StandIns
    {
        public Modem()
        {
            // Calls the Modem method inherited from StandIns, then has Node start pdu-decoder.js
            // on port 8091 for the test that goes through the PDU decoder.
            Modem();
            Node("pdu-decoder.js", 8091);
        }
    }

    /// <summary>SMS through the GSM modem stand-in on com10.</summary>
    public class ModemTests : IClassFixture<Modem>
    {
        const string Iccid = "89860012345678901234";
        /// <summary>
        /// 73 characters, more than the 70 that one UCS-2 message holds, so it travels in two parts
        /// that must come back joined.
        /// </summary>
        const string Long = "尊敬的客户您好，感谢您致电本公司客服中心，您反映的问题我们已经记录并转交相关部门处理，处理结果将在三个工作日内通过短信告知您，祝您生活愉快，谢谢！";

        public ModemTests()
        {
            Behind.Clean("tbl_sendsms", "tbl_setsms", "tbl_vistor", "tbl_telsource");
            File.WriteAllText("inbox.txt", "");
            File.WriteAllText("outbox.txt", "");
        }

        /// <summary>
        /// Puts Iccid into label8 without the linkLabel7 round trip, because the send paths check
        /// label8 and refuse when it reads 无sim卡.
        /// </summary>
        static Form1 ModemForm()
        {
            Form1 form = Behind.NewForm();
            Behind.Get<Label>(form, "label8").Text = Iccid;
            return form;
        }

        static Label Label(Form1 form, string name) => Behind.Get<Label>(form, name);

        static string[] Outbox() => File.ReadAllLines("outbox.txt");

        [Fact]
        public void SimIdSignalAndResetThroughTheLinks()
        {
            Form1 form = Behind.NewForm();

            Behind.Call(form, "linkLabel7_LinkClicked", null, null);
            Assert.Equal(Iccid, Label(form, "label8").Text);

            Assert.Equal(new[] { "短信猫信号：+CSQ: 24,99" }, Behind.Boxes(() => Behind.Call(form, "linkLabel5_LinkClicked", null, null)));
            Assert.Equal(Color.Green, Label(form, "label7").BackColor);

            // linkLabel6 starts a reset: label6 turns yellow, and until the countdown ends both
            // SIM id reads and resends are refused with a box, while label8 keeps its marker x.
            Behind.Call(form, "linkLabel6_LinkClicked", null, null);
            Assert.Equal(Color.Yellow, Label(form, "label6").BackColor);
            Label(form, "label8").Text = "x";
            Assert.Equal(new[] { "短信猫重启中，静止获取SIM标识操作！" }, Behind.Boxes(() => Behind.Call(form, "linkLabel7_LinkClicked", null, null)));
            Assert.Equal(new[] { "短信猫重启中，禁止发送短信操作！" }, Behind.Boxes(() => Behind.Call(form, "linkLabel8_LinkClicked", null, null)));
            Assert.Equal("x", Label(form, "label8").Text);

            // Runs the countdown by hand, one Reducetimer_Elapsed per tick, until resetSecond
            // reaches zero; only then does linkLabel7 read the SIM id again.
            while (Behind.Get<int>(form, "resetSecond") > 0)
            {
                Behind.Call(form, "Reducetimer_Elapsed", null, null);
            }
            Behind.Call(form, "linkLabel7_LinkClicked", null, null);
            Assert.Equal(Iccid, Label(form, "label8").Text);
        }

        /// <summary>
        /// Seeds what a received message is matched against: receiving switched on for enterprise
        /// 1, the prefix 1390013 mapped to a city, and a customer with mobile 13900139000, all text
        /// going in through gb2312_iso8859.
        /// </summary>
        static void Customer()
        {
            Behind.Sql("insert into tbl_setsms(EnterID,ifOpenReceiveSMS) values(1,1)");
            Behind.Sql("insert into tbl_telsource(num,city) values('1390013',@c)", new MySqlParameter("@c", MyCode.gb2312_iso8859("江苏南京")));
            Behind.Sql("insert into tbl_vistor(vistorid,name,Mobilephone) values('V9',@n,'13900139000')", new MySqlParameter("@n", MyCode.gb2312_iso8859("王五")));
        }

        /// <summary>
        /// Expects one type 5 row with today's logdate, the phone without +86 whatever the inbox
        /// line carried, and area and name taken from the Customer rows.
        /// </summary>
        static void AssertStored(string text)
        {
            DataTable t = Behind.Rows("select * from tbl_sendsms");
            Assert.Equal(1, t.Rows.Count);
            DataRow r = t.Rows[0];
            Assert.Equal(5, Convert.ToInt32(r["type"]));
            Assert.Equal("13900139000", r["phone"]);
            Assert.Equal(text, MyCode.ConverStrByBaseStr(r["content"].ToString()));
            Assert.Equal("江苏南京", Behind.Gb(r["kharea"].ToString()));
            Assert.Equal("王五", Behind.Gb(r["khname"].ToString()));
            Assert.Equal(DateTime.Today, Convert.ToDateTime(r["logdate"]));
        }

        [Fact]
        public void SignaltimerStoresEachInboxMessageOnce()
        {
            Customer();
            File.WriteAllText("inbox.txt", "+8613900139000 您好，收到请回复\n");
            Form1 form = ModemForm();

            // The second tick over the same inbox must add nothing, since AssertStored demands a
            // single row.
            Behind.Call(form, "Signaltimer_Elapsed", null, null);
            Behind.Call(form, "Signaltimer_Elapsed", null, null);

            AssertStored("您好，收到请回复");
        }

        [Fact]
        public void SignaltimerThroughThePduDecoderStoresATwoPartMessageOnceJoined()
        {
            Customer();
            File.WriteAllText("inbox.txt", "13900139000 " + Long + "\n");
            Form1 form = ModemForm();
            // A value of 1 routes decoding through the PDU decoder, and the finally puts 0 back
            // even if the tick throws.
            Behind.Setting("DecodeCatPDUType", "1");
            try
            {
                Behind.Call(form, "Signaltimer_Elapsed", null, null);
            }
            finally
            {
                Behind.Setting("DecodeCatPDUType", "0");
            }

            AssertStored(Long);
        }

        [Fact]
        public void SendsmsatSendsChineseTextWhole()
        {
            // Success answers 1, and the outbox line (number, tab, text) shows the Chinese text
            // arrived whole.
            Assert.Equal(1, Behind.Call(ModemForm(), "sendsmsat", "13800138000", "您好，测试短信"));
            Assert.Equal(new[] { "13800138000\t您好，测试短信" }, Outbox());
        }

        [Fact]
        public void SendSmsResendsTodaysLatestFailedSms()
        {
            Form1 form = ModemForm();
            Assert.Equal(new[] { "无发送失败的短信记录！" }, Behind.Boxes(() => Behind.Call(form, "linkLabel8_LinkClicked", null, null)));

            // A failed (state 2) row from today is what linkLabel8 resends; success sets state 1
            // and resendnum 1.
            Behind.Sql("insert into tbl_sendsms(phone,content,state,logdate) values('13800138000',@c,2,curdate())", new MySqlParameter("@c", MyCode.gb2312_iso8859("重发内容")));
            Assert.Equal(new[] { "已经将号码为13800138000的失败短信记录重新发送成功！" }, Behind.Boxes(() => Behind.Call(form, "linkLabel8_LinkClicked", null, null)));
            DataRow r = Behind.Rows("select state,resendnum from tbl_sendsms").Rows[0];
            Assert.Equal(new[] { 1, 1 }, new[] { Convert.ToInt32(r["state"]), Convert.ToInt32(r["resendnum"]) });
            Assert.Equal(new[] { "13800138000\t重发内容" }, Outbox());

            Label(form, "label8").Text = "无sim卡";
            Assert.Equal(new[] { "无sim卡，禁止发送短信操作！" }, Behind.Boxes(() => Behind.Call(form, "linkLabel8_LinkClicked", null, null)));
        }

        [Fact]
        public void ReceiveSMSInfoByCatLogsEachMessageThenDeletesThem()
        {
            File.WriteAllText("inbox.txt", "+8613900139000 第一条\n+8613900139000 第二条\n");

            ModemForm().ReceiveSMSInfoByCat();

            // Each message is logged under its index, with fields ending in the sender without +,
            // a 14-digit time and the text.
            Assert.Matches("短信列表0=.*,8613900139000,\\d{14},第一条", Behind.Log());
            Assert.Matches("短信列表1=.*,8613900139000,\\d{14},第二条", Behind.Log());
            // AT+CMGL=4 lists all stored messages in PDU mode, so an answer without +CMGL shows
            // both messages were deleted.
            GSMModem modem = new GSMModem("com10", 9600);
            modem.Open();
            Assert.DoesNotContain("+CMGL", (string)Behind.Call(modem, "SendAT", "AT+CMGL=4\r", 3000));
            modem.Close();
        }

        [Fact]
        public void GSMModemDecodesUcs2SevenBitAndTwoPartMessages()
        {
            // Three kinds of message: Chinese as UCS-2, a GSM 7-bit text where @ is code zero and
            // {, }, [, ] and € each take an escape, and Long in two parts, which come back as one
            // of three.
            File.WriteAllText("inbox.txt", "+8613900139000 中文短信\n13900139000 Hello @home {ok} [1] 5€\n+8613900139000 " + Long + "\n");
            GSMModem modem = new GSMModem("com10", 9600);
            modem.Open();

            string[] msgs = modem.GetAllCatMsg("").Cast<string>().ToArray();

            modem.Close();
            Assert.Equal(3, msgs.Length);
            Assert.Equal(new[] { "8613900139000", "中文短信" }, new[] { msgs[0].Split(',')[2], msgs[0].Split(',')[4] });
            Assert.Equal(new[] { "13900139000", "Hello @home {ok} [1] 5€" }, new[] { msgs[1].Split(',')[2], msgs[1].Split(',')[4] });
            // The sender is at field 2, the time at field 3 and the text at field 4; splitting
            // into at most five fields keeps any comma inside the text.
            Assert.Equal(Long, msgs[2].Split(new[] { ',' }, 5)[4]);
            Assert.StartsWith(DateTime.Now.ToString("yyyyMMdd"), msgs[0].Split(',')[3]);
        }

        [Fact]
        public void GSMModemEncodesUcs2InOneAndTwoParts()
        {
            GSMModem modem = new GSMModem("com10", 9600);
            modem.Open();

            Assert.Equal(1, modem.SendMsg("13800138000", "短信"));
            Assert.Equal(1, modem.SendMsg("+8613800138000", Long));

            modem.Close();
            // The + is dropped from the number, and Long, though sent in two parts, shows as one
            // line.
            Assert.Equal(new[] { "13800138000\t短信", "8613800138000\t" + Long }, Outbox());
        }
    }

    /// <summary>A modem that is unplugged, answers short or meets a failing database.</summary>
    public class ModemFaultTests
    {
        public ModemFaultTests()
        {
            Directory.SetCurrentDirectory(Behind.Work);
            Behind.Clean("tbl_sendsms", "tbl_setsms");
            // com10 is the link to the modem's pseudo-terminal; without it the form has no modem
            // to open.
            File.Delete("com10");
        }

        [DllImport("libc")]
        static extern int readlink(string path, byte[] buf, int size);

        /// <summary>
        /// readlink gives the byte count with no closing zero, or -1 on failure, which becomes an
        /// empty string; targets over 256 bytes are cut short.
        /// </summary>
        static string Link(string path)
        {
            byte[] b = new byte[256];
            int n = readlink(path, b, b.Length);
            return n < 0 ? "" : Encoding.ASCII.GetString(b, 0, n);
        }

        /// <summary>Whether this process still holds the modem's pseudo-terminal open.</summary>
        static bool PortHeld(string pty) => Directory.GetFiles("/proc/self/fd").Any(f => Link(f) == pty);

        static System.Timers.Timer Started(Form1 form, string timer)
        {
            System.Timers.Timer t = Behind.Get<System.Timers.Timer>(form, timer);
            t.Start();
            return t;
        }

        [Fact]
        public void AnUnpluggedModemCountsTheResendAsFailedAndKeepsTheTimersRunning()
        {
            Behind.Sql("insert into tbl_sendsms(phone,content,state,logdate) values('13800138000','x',2,curdate())");
            Form1 form = Behind.NewForm();
            Behind.Get<Label>(form, "label8").Text = "89860012345678901234";
            System.Timers.Timer signal = Started(form, "Signaltimer"), resend = Started(form, "Smsfailresendtimer");

            Behind.Call(form, "linkLabel8_LinkClicked", null, null);
            Assert.True(signal.Enabled);
            Behind.Call(form, "Smsfailresendtimer_Elapsed", null, null);
            Assert.True(resend.Enabled);
            signal.Stop();
            resend.Stop();

            // The click and the timer tick each counted a resend, so state stays 2 and resendnum
            // is 2.
            DataRow r = Behind.Rows("select state,resendnum from tbl_sendsms").Rows[0];
            Assert.Equal(new[] { 2, 2 }, new[] { Convert.ToInt32(r["state"]), Convert.ToInt32(r["resendnum"]) });
        }

        [Fact]
        public void TheModemIsClosedWhenItsSimIdIsShortOrTheDatabaseFails()
        {
            // Set only while modem.Modem() runs, so just this modem reports the short id 8986.
            Environment.SetEnvironmentVariable("MODEM_ICCID", "8986");
            using (StandIns modem = new StandIns())
            {
                modem.Modem();
                Environment.SetEnvironmentVariable("MODEM_ICCID", null);
                string pty = Link("com10");
                Form1 form = Behind.NewForm();
                Behind.Get<Label>(form, "label8").Text = "x";

                Behind.Call(form, "linkLabel7_LinkClicked", null, null);
                Assert.Equal("x", Behind.Get<Label>(form, "label8").Text);
                // The short id leaves label8 at x, and the port must be closed again, checked
                // against the path read before the form opened it.
                Assert.False(PortHeld(pty));

                // Port 1 on the local host makes the tick meet a failing database; the real
                // connection string goes back right after.
                MyEnum.DBDB.ConnectionString = "server=127.0.0.1;port=1;database=RENROVELTalk;uid=RENROVEL;pwd=x;";
                Behind.Call(form, "Signaltimer_Elapsed", null, null);
                MyEnum.DBDB.ConnectionString = Behind.ConnectionString;
                Assert.False(PortHeld(pty));
            }
        }
    }
}
