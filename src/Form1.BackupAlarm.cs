/*
 * Runs the form's periodic housekeeping. It reads backup settings from tbl_backupSet and shows
 * backup progress and free disk space on labels. At the configured minute, or as a limited retry,
 * it starts a background copy of dated voice folders to the backup path. It raises a disk-space
 * dialog and sound, and removes the oldest voice folder when free space drops to the delete
 * threshold. Other methods load offline-alarm settings into fields, insert email and SMS rows and
 * play sounds per channel, record channel types and states in database tables, check and repair
 * listed tables, and end the process when channel 0 reports disconnect. BackUpVoc runs on the UI
 * thread, BackUpVoc1 runs off it, and the two share BackDS and pencent.
 */
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Media;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Web;
using System.Web.UI;
using System.Windows.Forms;
using static TorlaTo.Form1;
using Timer = System.Timers.Timer;

namespace TorlaTo
{
    public partial class Form1 : Form
    {
        #region 进度提示
        /// <summary>
        /// 跨线程调用委托
        /// </summary>
        public delegate void Setkf();

        /// <summary>
        /// 备份语音文件及磁盘容量监控
        /// </summary>
        private void BackUpVoc()
        {
            // When called from another thread, the method re-invokes itself through Invoke, which
            // waits until it has run. Every label update and the dialog below therefore run on the
            // thread that owns the controls. The calling thread then does nothing further.
            if (this.label2.InvokeRequired)
            {
                // Setkf takes no arguments and returns nothing, so BackUpVoc itself can be the
                // delegate target.
                Setkf setkf = new Setkf(BackUpVoc);
                this.Invoke(setkf);
            }
            else
            {
                //查询备份设置
                sql = "select IsBack,Starttime,BackPath,RetryQty from tbl_backupSet";
                try
                {
                    // Only the first settings row is used. If the query returns no rows or throws,
                    // Backuptime and BackupLimitQty keep their earlier values, because the
                    // exception is only logged. An empty or non-numeric RetryQty throws after
                    // Backuptime has already been updated.
                    BackDS = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sql);
                    if (BackDS != null && BackDS.Tables.Count > 0 && BackDS.Tables[0].Rows.Count > 0)
                    {
                        Backuptime = BackDS.Tables[0].Rows[0]["Starttime"].ToString();
                        BackupLimitQty = Convert.ToInt32(BackDS.Tables[0].Rows[0]["RetryQty"].ToString());
                    }
                }
                catch (Exception ex) { ToolsForm.writeLogo("BackUpVoc", ex.ToString()); }


                //pencent为备份完成百分比后续显示备份进度
                if (pencent == 0)
                {
                    label5.Text = "还未备份";
                }
                else if (pencent > 0 && pencent < 30)
                {
                    // The day index is scaled to a percentage. For example, pencent 15 shows about
                    // 49.5% and pencent 29 shows about 95.7%.
                    label5.Text = "备份进度：" + (pencent * 3.3).ToString() + "%";
                }
                else if (pencent > 29)
                {
                    // Any value from 30 up counts as done. The time shown is the current time at
                    // each refresh, formatted "MM-dd hh-mm" with 12-hour hours, so it changes on
                    // every call.
                    label5.Text = "备份完成:" + DateTime.Now.ToString("MM-dd hh-mm");
                }


                //备份语音文件
                if (Backuptime != "")
                {
                    // The comparison works at minute resolution on a 24-hour "HH:mm" string, so
                    // Starttime must be stored exactly in that form, such as "02:30". Every call
                    // made during that minute takes this branch.
                    if (DateTime.Now.ToString("HH:mm") == Backuptime)
                    {
                        // Settings are read again so that the IsBack and BackPath checks below use
                        // the latest row. BackDS is also where BackUpVoc1 reads the destination
                        // path.
                        sql = "select IsBack,Starttime,BackPath,RetryQty from tbl_backupSet";
                        try
                        {
                            BackDS = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sql);
                            if (BackDS != null && BackDS.Tables.Count > 0 && BackDS.Tables[0].Rows.Count > 0)
                            {
                                Backuptime = BackDS.Tables[0].Rows[0]["Starttime"].ToString();
                                BackupLimitQty = Convert.ToInt32(BackDS.Tables[0].Rows[0]["RetryQty"].ToString());
                            }
                        }
                        catch (Exception ex) { ToolsForm.writeLogo("BackUpVoc", ex.ToString()); }
                        // A copy starts only when IsBack is "1" and BackPath is not empty. If the
                        // query just above failed, BackDS still holds the earlier result.
                        if (BackDS != null && BackDS.Tables.Count > 0 && BackDS.Tables[0].Rows.Count > 0 && BackDS.Tables[0].Rows[0]["IsBack"].ToString() == "1" && BackDS.Tables[0].Rows[0]["BackPath"].ToString() != "")
                        {
                            //启用新线程备份语音文件
                            Task back = new Task(() =>
                            {
                                // The copy runs as a task, so the 31 xcopy calls do not block the
                                // UI thread this method runs on.
                                this.BackUpVoc1();
                            }
                            );
                            back.Start();
                        }
                    }
                    else
                    {
                        // Outside the scheduled minute, each call while BackupFlag is false starts
                        // another attempt, counted by BackupQty. Once BackupQty reaches
                        // BackupLimitQty, this branch is skipped. For example, with RetryQty 3 and
                        // BackupQty starting at 0, the fourth call onward does nothing here.
                        if (!BackupFlag && BackupQty < BackupLimitQty)
                        {
                            // The attempt is counted before the settings are checked, so an
                            // attempt that finds backup disabled still uses up one retry.
                            BackupQty++;

                            sql = "select IsBack,Starttime,BackPath,RetryQty from tbl_backupSet";
                            try
                            {
                                BackDS = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sql);
                                if (BackDS != null && BackDS.Tables.Count > 0 && BackDS.Tables[0].Rows.Count > 0)
                                {
                                    Backuptime = BackDS.Tables[0].Rows[0]["Starttime"].ToString();
                                    BackupLimitQty = Convert.ToInt32(BackDS.Tables[0].Rows[0]["RetryQty"].ToString());
                                }
                            }
                            catch (Exception ex) { ToolsForm.writeLogo("BackUpVoc", ex.ToString()); }
                            if (BackDS != null && BackDS.Tables.Count > 0 && BackDS.Tables[0].Rows.Count > 0 && BackDS.Tables[0].Rows[0]["IsBack"].ToString() == "1" && BackDS.Tables[0].Rows[0]["BackPath"].ToString() != "")
                            {
                                //启动新线程备份语音文件
                                Thread thr = new Thread(BackUpVoc1);
                                thr.Start();
                            }
                        }

                    }
                }

                //磁盘容量监控
                string curdisk = "";
                // The first character of vocPath, lower-cased, is taken as the drive letter. A
                // vocPath of two characters or fewer leaves curdisk empty, so no drive matches and
                // diskpernt keeps its previous value.
                if (vocPath.Length > 2)
                {
                    curdisk = vocPath.Substring(0, 1).ToLower();
                }

                DriveInfo[] dirs = DriveInfo.GetDrives();
                # region
                foreach (System.IO.DriveInfo dir in dirs)
                {
                    // DriveInfo.Name looks like "C:\", so only its first character is compared.
                    // For example, a vocPath of "D:\voc\" is matched against "d".
                    if (dir.Name.Substring(0, 1).ToLower() == curdisk)
                    {
                        // diskpernt is a free fraction, not a percent. For example, 50 GB free of
                        // 200 GB gives 0.25, which the "0%" format below shows as "25%".
                        diskpernt = Convert.ToDouble(dir.TotalFreeSpace) / Convert.ToDouble(dir.TotalSize);
                    }


                }
                #endregion
                //  diskpernt 是剩余可用量
                label2.Text = "磁盘剩余容量：" + diskpernt.ToString("0%");

                sql = "select IsAlarm,AlarmShreshold,IsDelete,DelShreshold,isvoicealarm,voicename from tbl_backupSet";
                // The alarm and delete thresholds come from the same table as the backup settings.
                // Both are percentages and are compared with diskpernt * 100.
                DataSet dsresult = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sql);
                if (dsresult != null && dsresult.Tables.Count > 0 && dsresult.Tables[0].Rows.Count > 0)
                {
                    if (dsresult.Tables[0].Rows[0]["IsAlarm"].ToString() == "1")
                    {
                        //磁盘容量报警
                        if (dsresult.Tables[0].Rows[0]["AlarmShreshold"].ToString() != "")
                        {
                            // For example, with AlarmShreshold 10 and 8% free, 8 <= 10, so the
                            // alarm path runs. It also runs at exactly 10% free.
                            if (diskpernt * 100 <= Convert.ToDouble(dsresult.Tables[0].Rows[0]["AlarmShreshold"].ToString()))
                            {
                                //提示报警后  10分钟不再提示
                                showReportToPoliceRimindState = 1;
                                label2.ForeColor = System.Drawing.Color.Red;
                                // The dialog may show when nothing has been acknowledged yet, or
                                // when the last acknowledgement is more than 10 minutes old. The
                                // unset case is the default DateTime, matched here by its string
                                // form, which depends on the current culture's date format.
                                if (PoliceRimindTime.ToString() == "0001/1/1 0:00:00" || (PoliceRimindTime.ToString() != "0001/1/1 0:00:00" && (DateTime.Now - PoliceRimindTime).TotalMinutes > 10))
                                {
                                    // This flag stops a second dialog while one is showing.
                                    // MessageBox.Show blocks this call, and within this method the
                                    // flag returns to 0 only when OK is pressed. Pressing Cancel
                                    // leaves it at 1, so this path shows no further dialog.
                                    if (showRimindState == 0)
                                    {
                                        showRimindState = 1;

                                        // Before the new dialog appears, WM_CLOSE is posted to any
                                        // top-level window titled "MessageBox".
                                        IntPtr ptr = FindWindow(null, "MessageBox");
                                        if (ptr != IntPtr.Zero)
                                        {
                                            int WM_CLOSE = 0x0010;
                                            PostMessage(ptr, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                                        }
                                        if (MessageBox.Show("磁盘容量不足，请及时清理！", "磁盘报警提醒", MessageBoxButtons.OKCancel) == DialogResult.OK)
                                        {
                                            // Pressing OK records the acknowledgement time. This
                                            // starts the 10-minute quiet period and clears the
                                            // guard flag.
                                            PoliceRimindTime = DateTime.Now;
                                            showRimindState = 0;
                                        }
                                    }
                                }
                                //播放报警声音 每6s播放一次
                                if ((DateTime.Now - playRimindTime).TotalSeconds > 6)
                                {
                                    playRimindTime = DateTime.Now;
                                    try
                                    {
                                        // This relative path is resolved against the process's
                                        // current directory.
                                        SoundPlayer m_SoundPlayer = new SoundPlayer(@".\AOFAX-ChatWeb\upFiles\pbx_voc\alamp.wav");
                                        m_SoundPlayer.Play();
                                    }
                                    catch (System.Exception exy)
                                    {
                                        ToolsForm.writeLogo("报警播放音乐异常", exy.ToString());
                                    }
                                }

                            }
                            else
                            {
                                // Once free space is above the threshold, the label returns to
                                // black and the acknowledgement time is cleared. The next
                                // low-space check can then show the dialog at once.
                                lblIdleDiskColorReset();
                                showReportToPoliceRimindState = 1;
                                //预警时间区域清空
                                if(PoliceRimindTime != new DateTime())
                                {
                                    PoliceRimindTime = new DateTime();
                                }

                                //每次进来都要重置
                                playRimindState = 0;
                            }
                        }
                    }


                    // Deletion does not depend on IsAlarm. Each call made while the free percent
                    // is at or below DelShreshold removes one folder.
                    if (dsresult.Tables[0].Rows[0]["IsDelete"].ToString() == "1")
                    {
                        if (dsresult.Tables[0].Rows[0]["DelShreshold"].ToString() != "")
                        {
                            if (diskpernt * 100 <= Convert.ToDouble(dsresult.Tables[0].Rows[0]["DelShreshold"].ToString()))
                            {
                                //进行磁盘空间监控

                                string path = vocPath.TrimEnd('\\');
                                DirectoryInfo theFolder = new DirectoryInfo(path);
                                // Only the direct subfolders of vocPath are listed. A vocPath that
                                // does not exist makes GetDirectories throw.
                                DirectoryInfo[] dirInfo = theFolder.GetDirectories();

                                // After sorting, index 0 is the folder with the oldest creation
                                // time. Only that folder goes on each call, so space is freed one
                                // folder per refresh until free space rises above DelShreshold.
                                SortAsFolderCreationTime(ref dirInfo);
                                // "rd /s/q" removes the folder and everything in it without
                                // prompting. The finished command string is passed to Tool.DelVoc.
                                string s1 = "rd /s/q ";

                                //最先删除文件
                                if (dirInfo.Length != 0)
                                {

                                    // Quoting keeps a path with spaces as a single argument.
                                    // QuoteCommandPath throws ArgumentException if the path
                                    // contains a double quote.
                                    s1 = s1 + QuoteCommandPath(path + "\\" + dirInfo[0].Name);
                                    Tool.DelVoc(s1);

                                }
                            }
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Wraps a path in double quotes for a cmd command line. For example, D:\voc\old becomes
        /// "D:\voc\old". A path that already contains a double quote is rejected with
        /// ArgumentException instead of being embedded.
        /// </summary>
        private static string QuoteCommandPath(string path)
        {
            if (path.IndexOf('"') >= 0)
            {
                throw new ArgumentException("路径包含非法字符", "path");
            }
            return "\"" + path + "\"";
        }
        private void lblIdleDiskColorReset()
        {
            label2.ForeColor = System.Drawing.Color.Black;
        }
        /// <summary>
        /// Uses the same progress thresholds as BackUpVoc but writes to label9. It has no Invoke
        /// check, so it has to be called on the UI thread.
        /// </summary>
        public void backuppencent()
        {
            //pencent为备份完成百分比后续显示备份进度
            if (pencent == 0)
            {
                label9.Text = "还未备份";
            }
            else if (pencent > 0 && pencent < 30)
            {     
                label9.Text = "备份进度：" + (pencent * 3.3).ToString() + "%";
            }
            else if (pencent > 29)
            {   
                label9.Text = "备份完成:" + DateTime.Now.ToString("MM-dd hh-mm");
            }
        }
        /// <summary>
        /// Walks 31 dated folders, from 30 days ago through today. For each, it creates
        /// BackPath\yyyyMMdd if missing and copies the matching vocPath folder into it with xcopy.
        /// BackPath is read from the shared BackDS at each use, so it reflects whatever settings
        /// BackUpVoc loaded last. Any exception stops the remaining days and is logged.
        /// </summary>
        private void BackUpVoc1()
        {


            #region MyRegion

            string s = "";
            try
            {
                //copy 三十天数据
                for (int i = 0; i <= 30; i++)
                {
                    // For example, i = 0 gives d = −30 (thirty days ago) and i = 30 gives d = 0
                    // (today). Source folders must be named in yyyyMMdd form to be found.
                    int d = -30 + i;
                    DateTime date = System.DateTime.Now;
                    date = date.AddDays(d);
                    string m = date.ToString("yyyyMMdd");
                    //判断文件存不存在
                    if (!Directory.Exists(MyCode.iso8859_gb2312(BackDS.Tables[0].Rows[0]["BackPath"].ToString()) + "\\" + m))
                    {
                        // Every use of BackPath in this loop first passes it through
                        // MyCode.iso8859_gb2312, so the directory that is created matches the
                        // xcopy destination.
                        Directory.CreateDirectory(MyCode.iso8859_gb2312(BackDS.Tables[0].Rows[0]["BackPath"].ToString()) + "\\" + m);
                    }

                    // /s copies subdirectories that are not empty, /Y overwrites without
                    // prompting, and /d copies only files that are newer than the destination copy
                    // or missing from it. Running the backup again therefore mainly copies new
                    // recordings.
                    s = "xcopy " + QuoteCommandPath(vocPath.TrimEnd('\\') + "\\" + m) + " " + QuoteCommandPath(MyCode.iso8859_gb2312(BackDS.Tables[0].Rows[0]["BackPath"].ToString()) + "\\" + m) + " /s/Y/d";
                    string str = Tool.BackUpVoc(s.ToString());
                    // The string Tool.BackUpVoc returns for each day is written to the log. This
                    // includes output for days whose source folder is missing.
                    ToolsForm.writeLogo("BackUpVoc345", str.ToString());

                    // Progress is set after each day's copy. Because i starts at 0, pencent is
                    // still 0 after the first day, and the labels show "not yet backed up" until
                    // the second day finishes.
                    pencent = i;
                }
            }
            catch (Exception eec)
            {
                
                ToolsForm.writeLogo("BackUpVoc555", eec.ToString());
            }
            #endregion
        }
        //排序创始时间升序
        public void SortAsFolderCreationTime(ref DirectoryInfo[] dirs)
        {
            //使用 Comparison委托进行文件夹创始时间的测试并排序
            Array.Sort(dirs, delegate (DirectoryInfo x, DirectoryInfo y) { return x.CreationTime.CompareTo(y.CreationTime); });
        }
        #endregion

        #region httpgetjson
        /// <summary>
        /// Sends a GET request to url and decodes the body using the named encoding. Any failure
        /// returns an empty string, so callers cannot tell an empty body from an error. Failures
        /// include network errors, non-success statuses (which HttpWebRequest raises as
        /// WebException) and an unknown encoding name.
        /// </summary>
        public string httpgetjson(string url, string encode)
        {
            try
            {
                System.Net.HttpWebRequest httpRequest = (System.Net.HttpWebRequest)System.Net.HttpWebRequest.Create(url);
                System.Net.HttpWebResponse httpResponse = (System.Net.HttpWebResponse)httpRequest.GetResponse();
                System.IO.Stream responseStream = httpResponse.GetResponseStream();
                Encoding enc = System.Text.Encoding.GetEncoding(encode);
                System.IO.StreamReader streamReader = new System.IO.StreamReader(responseStream, enc);

                return streamReader.ReadToEnd();
            }
            catch
            {
                return "";
            }
        }
        #endregion

        #region 修复数据表
        /// <summary>
        /// 自动修复所需数据表
        /// </summary>
        public void AutoRepairDataTable()
        {
            try
            {
                string[] arrTables = new string[] { "call_status", "tbl_autodialtask", "tbl_autodialtaskdetail"
                    , "tbl_autodialuser",  "tbl_autodialkey", "tbl_apidata", "tbl_user", "tbl_enterpriseu", "tbl_sendsms"
                , "tbl_channelbind"};//需要修复表
                // Tables are checked one at a time in array order.
                for (int i = 0; i < arrTables.Length; i++)
                {
                    string sql = string.Format("check table {0} ", arrTables[i]);
                    DataSet dsResult = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sql);
                    if (dsResult != null && dsResult.Tables.Count > 0 && dsResult.Tables[0].Rows.Count > 0)
                    {
                        // Msg_text is read as a byte array and decoded with Encoding.Default. Only
                        // the first result row is inspected, and any text other than "ok"
                        // (ignoring case) triggers REPAIR TABLE for that table.
                        string strMsg = Encoding.Default.GetString((byte[])dsResult.Tables[0].Rows[0]["Msg_text"]).ToLower();
                        if (!strMsg.Equals("ok"))
                        {
                            sql = "";
                            sql = string.Format(@"repair table {0} ", arrTables[i]);
                            // The first Msg_text of the repair result is logged together with the
                            // table name. An exception anywhere ends the loop for all remaining
                            // tables and is swallowed without logging.
                            DataSet ds = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sql);
                            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                ToolsForm.writeLogo("修复表格：", string.Format("表格{0}修复{1}", arrTables[i], Encoding.Default.GetString((byte[])ds.Tables[0].Rows[0]["Msg_text"])));
                            }
                        }
                    }
                }

            }
            catch (Exception)
            {

            }
        }

        #endregion

        #region 获取通道类型，通道状态
        /// <summary>
        /// Sorts each channel from 0 to MAX_CH−1 into a comma list by its SsmGetChType code: 0 goes
        /// to s1, 2 to str, 3 to s4 and 20 to s2. Channels with these codes are counted, and any
        /// other code is neither listed nor counted. The lists are logged, and all of them except
        /// s4 are written to tbl_enterpriseu.
        /// </summary>
        public void getchanneltype()
        {
            string str = "";   //座席通道
            string s1 = "";    //外线通道
            string s2 = "";    //未插模块通道
            string s3 = "";    //虚拟坐席通道
            string s4 = "";    //录音通道
            #region 获取通道类型
            try
            {
                int channelqty = 0;
                //获取通道类型
                for (int i = 0; i < Form1.MAX_CH; i++)
                {
                    if (SsmGetChType(i) == 0)
                    {
                        s1 = s1 + i.ToString() + ",";
                        channelqty++;
                    }
                    if (SsmGetChType(i) == 2)
                    {
                        str = str + i.ToString() + ",";
                        channelqty++;

                    }
                    if (SsmGetChType(i) == 3)
                    {
                        s4 = s4 + i.ToString() + ",";
                        channelqty++;
                    }
                    if (SsmGetChType(i) == 20)
                    {
                        s2 = s2 + i.ToString() + ",";
                        channelqty++;
                    }
                }
                // Virtual channel numbers continue after the counted hardware channels. For
                // example, with 8 counted channels and nVictual 4, s3 becomes "8,9,10,11".
                for (int i = channelqty; i < channelqty + nVictual; i++)
                {
                    s3 = s3 + i.ToString() + ",";
                }
                // Each list is built with a trailing comma, which Trim removes. A list with no
                // channels stays "".
                s4 = s4.Trim(',');
                str = str.Trim(',');
                s1 = s1.Trim(',');
                s2 = s2.Trim(',');
                s3 = s3.Trim(',');

                ToolsForm.writeLogo("获取座席通道号" + str + "--外线通道号" + s1 + "未插模块通道号" + s2 + "录音通道" + s4 + "虚拟坐席通道" + s3, "成功");
                // The update has no WHERE clause, so it sets every row of tbl_enterpriseu. Success
                // is logged only when exactly one row was affected. The lists hold only digits and
                // commas built above.
                string sqllog = "update tbl_enterpriseu set userchannel='" + str + "',trunkchannel='" + s1 + "',nosetchannel='" + s2 + "',victualchannel='" + s3 + "'";
                int result = MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, sqllog);
                if (result == 1)
                {
                    ToolsForm.writeLogo("修改座席通道号，外线通道号，未插模块通道号", "成功");
                }
            }
            catch (Exception ex)
            {
                ToolsForm.writeLogo("修改座席通道号，外线通道号，未插模块通道号异常", ex.ToString());
            }
            #endregion
        }

        /// <summary>
        /// For channels 0 to nLine−1, writes status 2 for offline and 0 for standby into
        /// call_status. Any other state is only logged. When nLine is 2 or 4, the call_status row
        /// number comes from GetStatusNo(i); otherwise it is the channel index itself.
        /// </summary>
        public void getchstatus()
        {
            for (int i = 0; i < nLine; i++)
            {
                ///得到通道状态
                int chstatus = Form1.SsmGetChState(i);
                if (chstatus == (int)TRUNK_STATUS.S_CALL_OFFLINE)
                {
                    if (nLine == 2 || nLine == 4)
                    {
                        MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, "update call_status set status=2 where no=" + this.GetStatusNo(i).ToString());
                    }
                    else
                    {
                        MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, "update call_status set status=2 where no=" + i.ToString());
                    }
                }
                 else if (chstatus == (int)TRUNK_STATUS.S_CALL_STANDBY)
                {
                    if (nLine == 2 || nLine == 4)
                    {
                        MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, "update call_status set status=0 where no=" + this.GetStatusNo(i).ToString());
                    }
                    else
                    {
                        MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, "update call_status set status=0 where no=" + i.ToString());
                    }
                }
                else
                {
                    ToolsForm.writeLogo("通道号=" + i.ToString(), "状态=" + chstatus.ToString());
                }
            }
        }
        #endregion

        #region 掉线报警
        /// <summary>
        /// Loads the first tbl_backupset row, joined with the active (status=1) email setting that
        /// has the same logname. Because of the left join, the backup row comes back even without
        /// an email setting; emailadress is then DBNull, whose ToString gives "". An empty numeric
        /// column makes Convert.ToInt32 throw, so fields assigned before it take the new values and
        /// later ones keep the old. The alarm methods below read these fields, so this has to run
        /// first.
        /// </summary>
        public void checkalarm()
        {
            try
            {
                //报警设置获取
                string sqlalarm = "select b.*,s.password,s.emailadress,s.reciveserver,s.sendserver from tbl_backupset b left join tbl_emailsetting s on b.logname=s.logname and s.status=1";
                DataSet dsalarmset = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sqlalarm);
                ToolsForm.writeLogo("报警设置读取","---sql="+ sqlalarm);
                if (dsalarmset != null && dsalarmset.Tables.Count > 0 && dsalarmset.Tables[0].Rows.Count > 0)
                {
                    isofflineenable = Convert.ToInt32(dsalarmset.Tables[0].Rows[0]["isofflineenable"].ToString());
                    offlinechannel = dsalarmset.Tables[0].Rows[0]["offlinechannel"].ToString();
                    emailalarm = Convert.ToInt32(dsalarmset.Tables[0].Rows[0]["isemailalarm"].ToString());
                    messagealarm = Convert.ToInt32(dsalarmset.Tables[0].Rows[0]["ismessagealarm"].ToString());
                    voicealarm = Convert.ToInt32(dsalarmset.Tables[0].Rows[0]["isvoicealarm"].ToString());

                    restartnum = Convert.ToInt32(dsalarmset.Tables[0].Rows[0]["restartnum"].ToString());
                    interva = Convert.ToInt32(dsalarmset.Tables[0].Rows[0]["interva"].ToString());
                    alarmemailaddress = dsalarmset.Tables[0].Rows[0]["emailaddress"].ToString();
                    alarmphone = dsalarmset.Tables[0].Rows[0]["phone"].ToString();
                    alarmvoicename = dsalarmset.Tables[0].Rows[0]["voicename"].ToString();
                    alarmvoiceLength = dsalarmset.Tables[0].Rows[0]["voiceLength"].ToString();
                    sendaddress = dsalarmset.Tables[0].Rows[0]["emailadress"].ToString();

                    ToolsForm.writeLogo("--isofflineenable=" + isofflineenable.ToString() + "--offlinechannel=" + offlinechannel + "--emailalarm=" + emailalarm.ToString() + "--messagealarm=" + messagealarm.ToString(), "--restartnum=" + restartnum.ToString() + "--interva=" + interva.ToString() + "--sendaddress=" + sendaddress);


                    //取得断线报警哪些通道不存在的通道
                    if (offlinechannel != "")
                    {
                        // For example, "3,5,7" gives [3,5,7]. The array is assigned before the
                        // entries are parsed, so a bad entry in "3,,5" throws and leaves
                        // offchannel as [3,0,0]. When offlinechannel is empty, offchannel keeps
                        // its previous value.
                        string[] str = offlinechannel.Split(',');
                        offchannel = new int[str.Length];
                        for (int i = 0; i < str.Length; i++)
                        {
                            offchannel[i] = Convert.ToInt32(str[i]);
                        }
                    }

                }
            }
            catch (Exception exx)
            {
                ToolsForm.writeLogo("报警设置读取异常", exx.Message);
            }
        }

        //发送邮件
        public void emailtoalarm(int ch)
        {
            // Sends nothing unless email alarms are enabled (emailalarm is 1).
            if (emailalarm == 1)
            {
                try
                {
                    // Each channel's email count is capped by restartnum. The counter rises only
                    // after a successful insert, so restartnum 3 allows at most three email rows
                    // while the counter is not lowered. A channel outside the range of ChState
                    // throws, and the exception is logged below.
                    if (ChState[ch].emailalarmnum < restartnum)
                    {
                        // The addresses go in as parameters, and @sendaddress fills two columns.
                        // sendtime is set one minute after logdate. The whole SQL text, as well as
                        // each parameter value, passes through MyCode.gb2312_iso8859 before
                        // execution.
                        string sql = "insert into tbl_emaillist(enterid,subject,sendman,sendadress,reciveman,reciveadress,ccman,content,filename,filename1,logdate,emailtype,isread,mark,sendstate,sendtime) values('" + this.Enterid.ToString() + "','断线报警',@sendaddress,@sendaddress,@alarmemailaddress,@alarmemailaddress,'','通道号" + ch.ToString() + "断线，请检查线路！','','','" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "',2,0,0,0,'" + DateTime.Now.AddMinutes(1).ToString("yyyy-MM-dd HH:mm:ss") + "')";
                        MySqlParameter[] parameters = new MySqlParameter[]
                        {
                            new MySqlParameter("@sendaddress", MyCode.gb2312_iso8859(sendaddress ?? "")),
                            new MySqlParameter("@alarmemailaddress", MyCode.gb2312_iso8859(alarmemailaddress ?? ""))
                        };
                        int result = MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, MyCode.gb2312_iso8859(sql), parameters);
                        ToolsForm.writeLogo(ch, "断线邮件报警sql=" + sql, "---alarmresult=" + result.ToString() );
                        if (result > 0)
                        {
                            // The folder created is named after the highest id in tbl_emaillist,
                            // read just after the insert.
                            string maxid = MyEnum.DBDB.ExecuteScalar(CommandType.Text, "select max(id) from tbl_emaillist").ToString();
                            if (!Directory.Exists(@".\AOFAX-ChatWeb\upFiles\email\" + maxid))
                            {
                                Directory.CreateDirectory(@".\AOFAX-ChatWeb\upFiles\email\" + maxid);
                            }
                            ChState[ch].emailalarmnum++;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ToolsForm.writeLogo(ch, "断线邮件报警异常", ex.Message);
                }
            }
        }

        //发送短信
        public void messagetoalarm(int ch)
        {
            // Works like the email alarm: it inserts into tbl_sendsms only while this channel's
            // messagealarmnum is below restartnum, and increments the count only when a row was
            // inserted.
            if (messagealarm == 1)
            {
                try
                {
                    if (ChState[ch].messagealarmnum < restartnum)
                    {
                        // sendtime and logdate both get the current time. The phone number is the
                        // only value bound as a parameter.
                        string sql = "insert into tbl_sendsms(enterid,content,phone,khname,kharea,sendtime,state,resendnum,type,deletestatus,logdate,adduserid,messageid,xh) values('" + this.Enterid.ToString() + "','通道号" + ch.ToString() + "断线，请检查线路！',@alarmphone,'','','" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "',2,0,1,0,'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "','','',null)";
                        MySqlParameter[] parameters = new MySqlParameter[]
                        {
                            new MySqlParameter("@alarmphone", MyCode.gb2312_iso8859(alarmphone ?? ""))
                        };
                        int result = MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, MyCode.gb2312_iso8859(sql), parameters);
                        ToolsForm.writeLogo(ch, "断线短信报警sql=" + sql, "---alarmresult=" + result.ToString() );
                        if (result > 0)
                        {


                            ChState[ch].messagealarmnum++;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ToolsForm.writeLogo(ch, "断线短信报警异常", ex.Message);
                }
            }
        }

        //播放声音
        public void voicetoalarm(int ch)
        {

            // Sound alarms are limited by time, not by restartnum. A channel replays the sound
            // only after more than alarmvoiceLength seconds since its last play; with "15", that
            // is at most once every 15 seconds.
            if (voicealarm == 1)
            {
                try
                {
                    // A non-numeric alarmvoiceLength throws at Convert and is logged by the outer
                    // catch, so that channel plays no sound at all.
                    if ((DateTime.Now - ChInfo[ch].breakPlayVoiceStartTime).TotalSeconds > Convert.ToInt32(alarmvoiceLength))
                    {
                        // The timestamp is updated before playback, so even a file that fails to
                        // play waits the full interval before the next try.
                        ChInfo[ch].breakPlayVoiceStartTime = DateTime.Now;
                        try
                        {
                            SoundPlayer m_SoundPlayer = new SoundPlayer(@".\AOFAX-ChatWeb\upFiles\pbx_voc\" + alarmvoicename);
                            m_SoundPlayer.Play();
                        }
                        catch (System.Exception exy)
                        {
                            ToolsForm.writeLogo("报警播放音乐异常", exy.ToString());
                        }
                        // voicealarmnum is only counted here and does not limit playback.
                        ChInfo[ch].voicealarmnum++;
                    }
                }
                catch (Exception ex)
                {
                    ToolsForm.writeLogo(ch, "断线声音报警异常", ex.Message);
                }
            }
        }

        //判断是否是第几个通道
        public int isalarmchannel(int ch)
        {
            // Returns 1 when ch appears in offchannel and 0 otherwise. It also returns 0 when
            // offchannel has not been loaded (null) and when an exception is logged.
            try
            {
                if (offchannel != null)
                {
                    for (int i = 0; i < offchannel.Length; i++)
                    {
                        //是其中的一个
                        if (ch == offchannel[i]) return 1;
                    }

                    //不是报警通道
                    return 0;
            }
            else
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                ToolsForm.writeLogo(ch, "判断是否是不预警通道异常", ex.Message);
                return 0;
            }
        }
        #endregion

        #region 获取K锋通道状态
        public void getchstate()
        {
            // Only channel 0 is examined.
            int chstatus = SsmGetChState(0);
            if (chstatus == S_CALL_DISCONECT)
            {
                // The timer is stopped first, so its ticks do not keep running while the modal
                // message below is showing.
                kftimer.Stop();
                lblStatus.Text = "USB断开";
                // The message box blocks until it is dismissed. After that, Kill ends the process
                // at once, so form closing handlers and Dispose do not run. lblStatus is set
                // directly, so this method has to be called on the UI thread.
                MessageBox.Show("设备连接断开,请检查硬件连接是否正常！确认重启后重试！");
                //进程结束
                Process.GetCurrentProcess().Kill();
            }
        }
        #endregion

        #region 释放资源

        /// <summary>
        /// 释放所有使用中的资源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
