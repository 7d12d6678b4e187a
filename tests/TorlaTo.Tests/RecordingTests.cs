/*
 * Checks Form1's channel handling on a board laid out by Behind.Board, one string per line:
 * recording, channel state, the channel and agent lists, and the channel lists stored on the
 * enterprise. The constructor clears the tables and adds call_status rows 0 to 7. The form updates
 * the row that GetStatusNo gives, so channel 1 of a four-line board lands in row 2. The last test
 * runs getchstate in a child process through Program, because a disconnected board ends the
 * program.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using Xunit;

namespace TorlaTo.Tests
{
    /// <summary>Recording, channel state, channel lists, agents.</summary>
    public class RecordingTests
    {
        public RecordingTests()
        {
            Behind.Clean("call_status", "tbl_telsource", "tbl_vistor", "tbl_callrecord", "tbl_enterpriseu", "tbl_user", "tbl_userlogininfo", "tbl_backupset");
            for (int i = 0; i < 8; i++)
            {
                Behind.Sql("insert into call_status(no,channel) values(" + i + "," + i + ")");
            }
        }

        [Fact]
        public void StartRecordOnALiftedLineWritesTheCallAndCreatesTheFile()
        {
            Behind.Board("0 3 0 -", "1 3 1 -", "2 3 0 -", "3 3 0 -");
            Form1 form = Behind.NewForm();
            Behind.SetCh(form, "ChState", 1, "ConState", 1);

            // Sets row 2 to status 1 with a start time within five seconds of now, names the
            // recording with a 14-digit timestamp and the channel, creates the file under vocPath
            // in a folder for today, and moves WorkState to 2.
            form.startRecord(1);

            DataRow row = Behind.Rows("select * from call_status where no=2").Rows[0];
            Assert.Equal(1, Convert.ToInt32(row["status"]));
            Assert.True(Math.Abs(Convert.ToInt64(row["start"]) - ConvertTime.To_time_t(DateTime.Now)) < 5);
            string name = row["voicename"].ToString();
            Assert.Matches(@"^\d{14}-1-0001-phone-S\.wav$", name);
            string voc = Behind.Get<string>(form, "vocPath");
            Assert.True(File.Exists(Path.Combine(voc, DateTime.Now.ToString("yyyyMMdd"), name)));
            Assert.Equal(2, Behind.Ch(form, "ChState", 1, "WorkState"));
        }

        [Fact]
        public void UpdateChannelStateFillsPhoneRegionCustomerAndLastAgent()
        {
            Behind.Board("0 3 0 -", "1 3 1 13800138000", "2 3 -1 -", "3 3 0 -");
            Behind.Sql("insert into tbl_telsource(num,city) values('1380013',@c)", new MySqlParameter("@c", MyCode.gb2312_iso8859("广东深圳")));
            Behind.Sql("insert into tbl_vistor(vistorid,name,callnum,remark,Mobilephone) values('V1',@n,3,@r,'13800138000')", new MySqlParameter("@n", MyCode.gb2312_iso8859("张三")), new MySqlParameter("@r", MyCode.gb2312_iso8859("老客户")));
            Behind.Sql("insert into tbl_callrecord(phone,Kfname,logdate) values('13800138000',@k,curdate())", new MySqlParameter("@k", MyCode.gb2312_iso8859("李四")));
            Form1 form = Behind.NewForm();
            // The area is preset to another city, so the assert proves the lookup overwrites it.
            Behind.SetCh(form, "ChState", 1, "area", "江苏南京");

            // Fills channel 1 from the 1380013 prefix, the customer with that mobile and today's
            // call record, then writes the same into row 2 with type 1.
            form.UpdateChannelState();

            Assert.Equal("13800138000", Behind.Ch(form, "ChState", 1, "phone"));
            Assert.Equal("88888888", Behind.Ch(form, "ChState", 2, "phone"));
            Assert.Equal("广东深圳", Behind.Ch(form, "ChState", 1, "area"));
            Assert.Equal("张三", Behind.Ch(form, "ChState", 1, "khname"));
            Assert.Equal("V1", Behind.Ch(form, "ChState", 1, "vistorid"));
            Assert.Equal(3, Behind.Ch(form, "ChState", 1, "callnum"));
            Assert.Equal("李四", Behind.Ch(form, "ChState", 1, "lastkfname"));
            DataRow row = Behind.Rows("select * from call_status where no=2").Rows[0];
            Assert.Equal("13800138000", row["phone"]);
            Assert.Equal("广东深圳", Behind.Gb(row["kharea"].ToString()));
            Assert.Equal("张三", Behind.Gb(row["vistorname"].ToString()));
            Assert.Equal("李四", Behind.Gb(row["lastusername"].ToString()));
            Assert.Equal(1, Convert.ToInt32(row["type"]));
        }

        [Fact]
        public void UpdateChListListsTheChannelsAndUpdatesOneRow()
        {
            Behind.Board("0 3 0 -", "1 3 1 -", "2 3 8 -", "3 2 0 -");
            Form1 form = Behind.NewForm();
            Behind.SetCh(form, "ChState", 1, "WorkState", 2);
            Behind.SetCh(form, "ChState", 1, "ConState", 2);
            Behind.SetCh(form, "ChState", 2, "WorkState", 3);
            foreach (int ch in new[] { 0, 1, 2 })
            {
                Behind.SetCh(form, "ChState", ch, "remark", "");
            }

            // Lists channels 0 to 2 only, and the fourth board line gets no row. Channel 1, with
            // WorkState and ConState 2, shows 开始录音, with 码控 in column 12 and * in column 13.
            form.UpdateChList();

            ListView list = Behind.Get<ListView>(form, "listView1");
            Assert.Equal(new[] { "0", "1", "2" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
            Assert.Equal("空闲", list.Items[0].SubItems[1].Text);
            Assert.Equal(new[] { "开始录音", "码控", "*" }, new[] { list.Items[1].SubItems[1].Text, list.Items[1].SubItems[12].Text, list.Items[1].SubItems[13].Text });
            Assert.Equal("断线", list.Items[2].SubItems[1].Text);

            Behind.SetCh(form, "ChState", 1, "phone", "13800138000");
            Behind.SetCh(form, "ChState", 1, "type", 1);
            Behind.SetCh(form, "ChState", 1, "area", "广东深圳");
            // With a channel number, the call rewrites that one row in place and leaves three
            // items: column 2 shows 来电 for type 1, followed by phone and area.
            form.UpdateChList(1);

            Assert.Equal(3, list.Items.Count);
            Assert.Equal(new[] { "来电", "13800138000", "广东深圳" }, new[] { list.Items[1].SubItems[2].Text, list.Items[1].SubItems[3].Text, list.Items[1].SubItems[4].Text });
        }

        [Fact]
        public void GetChannelTypeWritesTheChannelListsIntoTheEnterprise()
        {
            Behind.Board("0 0 0 -", "1 2 0 -", "2 3 0 -", "3 20 0 -");
            Behind.Sql("insert into tbl_enterpriseu(Acount) values('AF1')");
            Form1 form = Behind.NewForm();
            Behind.Set(form, "nVictual", 2);

            // Channel 1 goes to userchannel, 0 to trunkchannel and 3 to nosetchannel, with channel
            // 2 in none; nVictual 2 adds 4 and 5, numbered after the board's 0 to 3.
            form.getchanneltype();

            DataRow row = Behind.Rows("select * from tbl_enterpriseu").Rows[0];
            Assert.Equal(new[] { "1", "0", "3", "4,5" }, new[] { row["userchannel"], row["trunkchannel"], row["nosetchannel"], row["victualchannel"] }.Select(x => x.ToString()));
        }

        [Fact]
        public void GetChStatusMarksOfflineAndIdleLines()
        {
            Behind.Board("0 3 8 -", "1 3 0 -", "2 3 1 -", "3 3 0 -");
            Behind.Sql("update call_status set status=5");
            Form1 form = Behind.NewForm();

            // Rows 0, 2 and 4 belong to channels 0, 1 and 2: row 0 goes to 2, row 2 goes to 0, and
            // row 4 keeps the preset 5.
            form.getchstatus();

            DataTable t = Behind.Rows("select no,status from call_status order by no");
            Assert.Equal(2, Convert.ToInt32(t.Rows[0]["status"]));
            Assert.Equal(0, Convert.ToInt32(t.Rows[2]["status"]));
            Assert.Equal(5, Convert.ToInt32(t.Rows[4]["status"]));
        }

        [Fact]
        public void SetKflistListsAgentsAndLogsOutASilentOne()
        {
            Behind.Board("0 3 0 -", "1 3 1 -", "2 3 8 -", "3 3 0 -");
            Behind.Sql("insert into tbl_user(Tempid,Enterid,name,logname,state,updatetime) values('t1',1,'a','a',1,now() - interval 100 second),('t2',1,'b','b',0,now()),('t3',1,'c','c',2,now())");
            Behind.Sql("insert into tbl_userlogininfo(tempid,userid,logintime) values('t1','a',now())");
            Form1 form = Behind.NewForm();

            // There are three agents with states 1, 0 and 2, the first silent for 100 seconds with
            // a login row. The labels count one of each state as read, while the same pass sets
            // the silent agent to 0 and stamps its logouttime.
            Behind.Call(form, "setKflist");

            Assert.Equal(3, Behind.Get<ListView>(form, "listView2").Items.Count);
            Assert.Equal(new[] { "总数：3", "在线：1", "离线：1", "离开：1", "工作：1", "空闲：2" },
                new[] { "label21", "label22", "label23", "label24", "label17", "label18" }.Select(l => Behind.Get<Label>(form, l).Text));
            Assert.Equal(0, Convert.ToInt32(Behind.Rows("select state from tbl_user where logname='a'").Rows[0][0]));
            Assert.NotEqual(DBNull.Value, Behind.Rows("select logouttime from tbl_userlogininfo").Rows[0][0]);
        }

        [Fact]
        public void GetChStateOnADisconnectedBoardShowsItAndEndsTheProgram()
        {
            // Runs Program in a child process with one board line and the job getchstate. Each box
            // prints as lblStatus|text, and the missing "returned" line shows the job ended the
            // program instead of returning.
            string output = Behind.Child("\"0 3 135 -\" getchstate");
            Assert.Contains("USB断开|设备连接断开,请检查硬件连接是否正常！确认重启后重试！", output);
            Assert.DoesNotContain("returned", output);
        }
    }
}
