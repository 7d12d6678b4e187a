/*
 * Starts the TorlaTo application and keeps its monitoring screen current. Main stops if another
 * copy is already running. It then reads login settings from an INI file and either checks the
 * saved user with the web service or shows a Login dialog before running Form1. While the form
 * runs, timer_Elapsed calls GetHeartbeat to check the user and machine with the service, then
 * SetText to show the result. setKflist refreshes agent and line counts from the database and the
 * SsmGet* calls, UpdateChList rebuilds or patches the channel list from the shared ChState array,
 * and UpdateChannelState fills ChState with caller data and writes it to call_status, using
 * GetStatusNo to map channel numbers. Shared fields such as sStatus, sTime, nIdle, nBusy and
 * nOutline carry values between these methods.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Management;
using System.Text;
using System.Windows.Forms;
using System.IO;
using MySql.Data.MySqlClient;

namespace TorlaTo
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Entry point. The current process is also named TorlaTo, so a count above one means
        /// another copy is already running, and Main returns without showing anything.
        /// </summary>
        [STAThread]
        static void Main()
        {
            int processCount = 0;
            Process[] pro = Process.GetProcesses();//获取那些应用程序的实例；  
            foreach (Process p in pro)
            {
                if (p.ProcessName == "TorlaTo")
                {
                    processCount = processCount + 1;
                }
            }
            if (processCount > 1)
            {
                return;
            }
            // The INI path is relative, so it resolves against the current working directory.
            // Check and roaming are compared with "1" exactly, so any other value, including an
            // empty one, takes the other branch.
            IniUtility.FilePath = "aofaxconfig.ini";
            string check = IniUtility.GetIniKeyValue("Login", "Check");//获取是否需要进行验证工号密码
            string roaming = IniUtility.GetIniKeyValue("Login", "roaming");//获取是否已经漫游
            if (check == "1")//需要验证工号，进入程序前进行验证
            {
                try
                {
                    // When Check is "1" but roaming is not "1", the form opens with no further
                    // check. Only the roaming case calls the service.
                    if (roaming == "1")//已漫游验证是否已更改保修机器
                    {
                        Service164.Service1Client cl = null;
                        cl = new Service164.Service1Client();
                        string ps = IniUtility.GetIniKeyValue("Login", "Password");
                        // The stored User value is decrypted before it is sent, while Password is
                        // sent exactly as it is stored in the INI file.
                        string us = ToolsForm.Decrypt(IniUtility.GetIniKeyValue("Login", "User"), "<decrypt-key>");//解密工号
                        // Only the reply "Y" opens the form directly. Any other reply shows the
                        // Login dialog for switching machines, and the form runs only if that
                        // dialog leaves Value as "Y".
                        string result = cl.CheckUser(us, ps);
                        if (result == "Y")
                        {
                            Application.Run(new Form1());
                        }
                        else
                        {
                            Login loginNew = new Login();//转换机器
                            loginNew.ShowDialog();
                            if (loginNew.Value == "Y")
                            {
                                Application.Run(new Form1());
                            }
                        }
                        cl = null;
                    }
                    else//正常情况验证
                    {
                        Application.Run(new Form1());
                    }
                }
                catch (Exception es)
                {
                    // Any exception in this block shows only its message, and Main then returns,
                    // so the program ends. This includes a failed service call and anything thrown
                    // while the form is running.
                    MessageBox.Show(es.Message);
                }
            }
            else//不需要验证，直接操作
            {
                // When Check is not "1", the Login dialog always appears. The form runs only if
                // the dialog leaves Value as "Y"; closing it any other way ends the program.
                Login loginnew = new Login();
                loginnew.ShowDialog();
                if (loginnew.Value == "Y")
                {
                    Application.Run(new Form1());
                }
            }
        }

        #region 定时监控功能
        /// <summary>
        /// 显示服务器状态更新
        /// </summary>
        #region 设置坐席列表
        private void setKflist()
        {
            // Refreshes the agent counts, line counts, disk label and agent list. A call from
            // another thread re-invokes this method on the UI thread through the Setkf delegate,
            // and only the UI-thread branch does the work.
            if (listView2.InvokeRequired)
            {
                try
                {
                    Setkf CL = new Setkf(setKflist);
                    this.Invoke(CL);//通过委托来实现非本线程开启的程序更新
                }
                catch (Exception ae)
                {
                    ToolsForm.writeLogo("设置在线座席列表异常了", ae.Message);
                }
            }
            else
            {
                // The list is cleared before the try block, so if any query below throws, the list
                // stays empty until the next successful refresh.
                listView2.Items.Clear();//先清空的listview
                try
                {
                    #region 更新
                    // The counters are reset on every refresh. nOutline is also increased by
                    // UpdateChList, which never resets it, so its count restarts only here.
                    nIdle = 0;
                    nBusy = 0;
                    nOutline = 0;
                    // Agents with state above 0 whose updatetime is more than 70 seconds old are
                    // treated as dropped. Each one's login records get a logout time, and then all
                    // of them are set to state 0. For example, an agent last updated 90 seconds
                    // ago is logged out, while one updated 30 seconds ago is left alone. The count
                    // check only skips the select and updates when no row matches.
                    if (MyEnum.DBDB.GetCount("tbl_user", "state >0 and enterid=" + Enterid.ToString() + " and UNIX_TIMESTAMP()-UNIX_TIMESTAMP(updatetime)>70") > 0)//判断已登录的坐席
                    {
                        ds4 = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select tempid,logname from tbl_user where state >0 and enterid=" + Enterid.ToString() + " and UNIX_TIMESTAMP()-UNIX_TIMESTAMP(updatetime)>70");
                        foreach (DataRow dr in ds4.Tables[0].Rows)
                        {
                            // Records are matched on tempid and on logname used as userid. Every
                            // login row with that pair gets now() as its logout time, not only the
                            // latest one.
                            MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, "update TBL_UserLoginInfo set logouttime = now() where tempid=@tempid and userid=@userid", new MySqlParameter[] { new MySqlParameter("@tempid", dr["tempid"]?.ToString()), new MySqlParameter("@userid", dr["logname"]?.ToString()) });
                        }
                        MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, "update tbl_user set state = 0 where state >0 and enterid=" + Enterid.ToString() + " and UNIX_TIMESTAMP()-UNIX_TIMESTAMP(updatetime)>70");
                    }
                    // This is the reverse step: agents at state 0 updated less than 70 seconds ago
                    // go back to state 1. An age of exactly 70 seconds matches neither query, so
                    // that row keeps its state.
                    MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, "update tbl_user set state=1 where enterid=" + Enterid.ToString() + " and state =0 and UNIX_TIMESTAMP()-UNIX_TIMESTAMP(updatetime)<70");
                    // The query turns state and logintype into display text. A state outside 0–2
                    // becomes NULL, so that row counts in the total below but in none of the 在线,
                    // 离线 or 离开 labels.
                    ds = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select name,(case when state=1 then '在线' when state=2 then '离开' when state=0 then '离线' end) as state,(case when logintype=0 then '本地' when logintype=1 then '漫游' end) as logintype,LoginTime,LogOutTime from tbl_user where enterid=" + Enterid.ToString());
                    label16.Text = "总数：" + nLine.ToString();
                    // Only channels of type 3 are counted. Standby channels count as idle, any
                    // other state except offline counts as busy, and offline channels fall in
                    // neither count.
                    for (int i = 0; i < X1; i = i + X2)
                    {


                        if (SsmGetChType(i) == 3)
                        {
                            if (SsmGetChState(i) == (int)TRUNK_STATUS.S_CALL_STANDBY)
                            {
                                nIdle++;
                            }
                            else if (SsmGetChState(i) != (int)TRUNK_STATUS.S_CALL_OFFLINE)
                            {
                                nBusy++;
                            }
                        }
                    }
                    label17.Text = "工作：" + nBusy.ToString();
                    label18.Text = "空闲：" + nIdle.ToString();

                    if (ds != null)
                    {
                        label21.Text = "总数：" + ds.Tables[0].Rows.Count.ToString();
                        // DataTable.Select matches the translated text, so these filters depend on
                        // the exact strings the query above produces.
                        label22.Text = "在线：" + ds.Tables[0].Select("state='在线'").Length.ToString();
                        label23.Text = "离线：" + ds.Tables[0].Select("state='离线'").Length.ToString();
                        label24.Text = "离开：" + ds.Tables[0].Select("state='离开'").Length.ToString();
                    }

                    // Shows the free space of the second drive GetDrives returns as a whole
                    // percentage; for example, 120 GB free out of 480 GB prints "25%". With only
                    // one drive, or if the second drive is not ready, the label keeps its old
                    // text.
                    if (System.IO.DriveInfo.GetDrives().Length > 1 && System.IO.DriveInfo.GetDrives()[1].IsReady)
                        label2.Text = "磁盘剩余容量：" + ((Convert.ToDouble(System.IO.DriveInfo.GetDrives()[1].TotalFreeSpace)) / (Convert.ToDouble(System.IO.DriveInfo.GetDrives()[1].TotalSize))).ToString("0%");
                    // web_vistor is cleared only by a refresh that runs while the clock reads
                    // 23:59:59 or 00:00:00, so the clear can happen in each of those two seconds.
                    if (DateTime.Now.ToString("HH:mm:ss") == "23:59:59" || DateTime.Now.ToString("HH:mm:ss") == "00:00:00")
                    {
                        MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, "delete from web_vistor");
                        ToolsForm.writeLogo("定时清理时间：", DateTime.Now.ToString("HH:mm:ss"));
                    }
                    #endregion
                    if (ds != null)
                    {
                        // Rows are added in query order, and the first column holds the row index
                        // starting at 0. The name goes through MyCode.iso8859_gb2312 before
                        // display, while the other columns are shown as returned.
                        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)//更新进入listview
                        {
                            ListViewItem item = new ListViewItem();
                            item.Text = i.ToString();
                            ListViewItem.ListViewSubItem subitem = new ListViewItem.ListViewSubItem();
                            subitem.Text = MyCode.iso8859_gb2312(ds.Tables[0].Rows[i]["name"].ToString());
                            item.SubItems.Add(subitem);           //座席姓名
                            subitem = new ListViewItem.ListViewSubItem();
                            // The status column joins both translated values, for example 在线(本地).
                            subitem.Text = ds.Tables[0].Rows[i]["state"].ToString() + "(" + ds.Tables[0].Rows[i]["logintype"].ToString() + ")";
                            item.SubItems.Add(subitem);           //状态
                            subitem = new ListViewItem.ListViewSubItem();
                            subitem.Text = ds.Tables[0].Rows[i]["LoginTime"].ToString();
                            item.SubItems.Add(subitem);           //登陆时间                                                                            
                            subitem = new ListViewItem.ListViewSubItem();
                            subitem.Text = ds.Tables[0].Rows[i]["LogOutTime"].ToString();
                            item.SubItems.Add(subitem);           //退出时间

                            listView2.Items.Add(item);
                        }
                    }
                }
                catch (Exception es)
                {
                    ToolsForm.writeLogo("设置在线座席列表失败了", es.Message);
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs on a System.Timers thread. It marks that thread as background, fills sStatus and
        /// sTime through GetHeartbeat, then passes them to SetText, which moves the label updates
        /// to the UI thread.
        /// </summary>
        private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            System.Threading.Thread.CurrentThread.IsBackground = true;


            GetHeartbeat();
            SetText(sTime, sStatus);
        }

        /// <summary>
        /// Finds the service host, builds a client and calls CheckCustomer with the decrypted user,
        /// the id from GetCPUMAC.GetCpuID and Enterid. The returned code sets sStatus and sTime for
        /// the caller to display.
        /// </summary>
        private void GetHeartbeat()
        {
            Service164.Service1Client cl = null;
            // This lookup runs before the try block, so an exception from httpgetjson leaves this
            // method uncaught. A null reply would make the Length check below throw, and the catch
            // would report it as a connection failure.
            string wsip = httpgetjson("http://resolve.example/", "utf-8");
            try
            {
                cl = new Service164.Service1Client();
                if (wsip.Length > 0)
                {
                    cl = new Service164.Service1Client("WSHttpBinding_IService1", "http://" + wsip + "/WcfClass/Service1");
                }
                else
                {
                    cl = new Service164.Service1Client();
                }

                IniUtility.FilePath = "aofaxconfig.ini";
                string user = ToolsForm.Decrypt(IniUtility.GetIniKeyValue("Login", "User"), "<decrypt-key>");//解密工号
                string MACAddress = GetCPUMAC.GetCpuID();

                // Result codes: 1 marks the account expired and clears the date; 2 asks whether to
                // move to this computer; 100 and 101 report failure. Every other value, including
                // 0, counts as success and stamps today's date.
                int result = cl.CheckCustomer(user, MACAddress, Enterid.ToString() ?? "");
                // The InputBox is created on every heartbeat but shown only in case 2.
                InputBox inPutBox = new InputBox();
                switch (result)
                {
                    case 1: sStatus = "已过期"; sTime = ""; break;
                    case 2:
                        // Disabling the timer stops new Elapsed calls while the dialogs are open.
                        // Both answers to the question turn it back on.
                        timer.Enabled = false;
                        if (MessageBox.Show("是否更改为在此新电脑上运行AOFAX-TIS?", "确认消息", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                        {
                            inPutBox.ShowDialog();
                            // Only a Value of "1" counts as success and sets today's date. "2",
                            // "3" and anything else report failure and leave sTime unchanged.
                            if (inPutBox.Value == ("1"))
                            {
                                sTime = DateTime.Now.ToString("yyyy-MM-dd");
                                sStatus = "同步成功";
                            }
                            else if (inPutBox.Value == ("2"))
                            {
                                sStatus = "同步失败";
                            }
                            else if (inPutBox.Value == ("3"))
                            {
                                sStatus = "同步失败";
                            }
                            else
                            {
                                sStatus = "同步失败";
                            }
                            timer.Enabled = true;
                        }
                        else
                        {
                            sStatus = "同步失败";
                            timer.Enabled = true;
                        }

                        break;
                    case 100: sStatus = "同步失败"; break;
                    case 101: sStatus = "同步失败"; break;
                    default:
                        sTime = DateTime.Now.ToString("yyyy-MM-dd");
                        sStatus = "同步成功";
                        break;
                }
            }
            catch
            {
                // Any failure, including building the client or CheckCustomer throwing, reports a
                // connection failure and leaves sTime as it was.
                sStatus = "连接服务器失败";
            }
            finally
            {
                cl = null;
            }

        }

        private void SetText(string time, string status)
        {
            // Writes time to lblLastTime and status to lblStatus. From a worker thread, each
            // InvokeRequired check re-invokes the whole method on the UI thread.
            if (lblLastTime.InvokeRequired)
            {
                SetTextCallback d = new SetTextCallback(SetText);
                this.Invoke(d, new object[] { time, status });
            }
            else
            {
                lblLastTime.Text = time;
            }
            if (lblStatus.InvokeRequired)
            {
                SetTextCallback d = new SetTextCallback(SetText);
                this.Invoke(d, new object[] { time, status });
            }
            else
            {
                // The colour comes from the shared sStatus field, not from the status argument.
                // The label turns blue only when sStatus is 同步成功 and red for every other value.
                if (sStatus == "同步成功")
                {
                    lblStatus.ForeColor = System.Drawing.Color.Blue;
                }
                else
                {
                    lblStatus.ForeColor = System.Drawing.Color.Red;
                }
                lblStatus.Text = status;
            }
        }
        #endregion
        #region UpdateChList()
        /// <summary>
        /// 刷新通道状态
        /// 循环获取柜子内线路状态
        /// </summary>
        public void UpdateChList()

        {
            // Rebuilds listView1 from scratch, with one row for each channel from 0 to nLine-1
            // whose type is 3, then runs checkalarm. Type -1 channels are skipped. Column order: 0
            // channel, 1 work state, 2 direction, 3 phone, 4 area, 5 customer, 6 last agent, 7
            // call count, 8 start, 9 end, 10 remark, 11 visitor id, 12 control mode, 13 mark.
            // UpdateChList(int) writes to these same positions.
            int chType;
            String tmp = "";
            listView1.Items.Clear();
            for (int i = 0; i < nLine; i++)
            {
                chType = SsmGetChType(i);

                if (chType == -1)
                    continue;
                if (chType == 3)
                {
                    ListViewItem item = new ListViewItem();
                    item.Text = i.ToString();
                    tmp = "";
                    // WorkState values outside 0–4 leave the column blank. State 3 also adds to
                    // nOutline, which only setKflist resets.
                    switch (ChState[i].WorkState)     //工作状态
                    {
                        case 0: tmp = "空闲"; break;
                        case 1: tmp = "摘机"; break;
                        case 4: tmp = "振铃"; break;
                        case 2: tmp = "开始录音"; break;
                        case 3: tmp = "断线"; nOutline++; break;
                    }
                    ListViewItem.ListViewSubItem subitem = new ListViewItem.ListViewSubItem();
                    subitem.Text = tmp;
                    item.SubItems.Add(subitem);
                    subitem = new ListViewItem.ListViewSubItem();
                    string typestr = "";
                    // Type 1 shows 来电, type 2 shows 呼出, and any other value leaves the column
                    // blank.
                    if (ChState[i].type == 1)
                    {
                        typestr = "来电";
                    }
                    else if (ChState[i].type == 2)
                    {
                        typestr = "呼出";
                    }
                    else
                    {
                        typestr = "";
                    }
                    subitem.Text = typestr;
                    item.SubItems.Add(subitem);
                    subitem = new ListViewItem.ListViewSubItem();
                    subitem.Text = ChState[i].phone;
                    item.SubItems.Add(subitem);
                    subitem = new ListViewItem.ListViewSubItem();
                    subitem.Text = ChState[i].area;
                    item.SubItems.Add(subitem);
                    subitem = new ListViewItem.ListViewSubItem();
                    subitem.Text = ChState[i].khname;
                    item.SubItems.Add(subitem);
                    subitem = new ListViewItem.ListViewSubItem();
                    subitem.Text = ChState[i].lastkfname;
                    item.SubItems.Add(subitem);
                    subitem = new ListViewItem.ListViewSubItem();
                    subitem.Text = ChState[i].callnum.ToString();
                    item.SubItems.Add(subitem);
                    subitem = new ListViewItem.ListViewSubItem();
                    subitem.Text = ChState[i].starttime;
                    item.SubItems.Add(subitem);
                    subitem = new ListViewItem.ListViewSubItem();
                    subitem.Text = ChState[i].endtime;
                    item.SubItems.Add(subitem);
                    subitem = new ListViewItem.ListViewSubItem();
                    subitem.Text = ChState[i].remark.ToString();
                    item.SubItems.Add(subitem);
                    subitem = new ListViewItem.ListViewSubItem();
                    subitem.Text = ChState[i].vistorid;
                    item.SubItems.Add(subitem);
                    tmp = "";
                    // ConState values outside 0–3 leave the control-mode column blank.
                    switch (ChState[i].ConState)
                    {
                        case 2: tmp = "码控"; break;
                        case 0: tmp = "声控"; break;
                        case 1: tmp = "压控"; break;
                        case 3: tmp = "极性反转"; break;
                    }
                    subitem = new ListViewItem.ListViewSubItem();
                    subitem.Text = tmp;
                    item.SubItems.Add(subitem);
                    subitem = new ListViewItem.ListViewSubItem();
                    // The last column shows * for channels whose ConState equals consum.maodu.
                    if (ChState[i].ConState == (int)consum.maodu)
                    {
                        subitem.Text = "*";
                    }
                    else
                    {
                        subitem.Text = "";
                    }
                    item.SubItems.Add(subitem);
                    listView1.Items.Add(item);
                    // The broken-line label is rewritten for every row added, so it ends up
                    // showing the running nOutline total.
                    label19.Text = "断线：" + nOutline.ToString();

                }
            }
            // checkalarm runs after every rebuild, even when no rows were added.
            checkalarm();
        }
        #endregion
        #region UpdateChList(int nCh)
        /// <summary>
        /// 刷新指定通道状态
        /// 循环获取柜子内线路状态
        /// </summary>
        public void UpdateChList(int nCh)
        {
            // Scans the first X1 rows for the one whose first column parses to nCh, overwrites its
            // columns from ChState[nCh], and then stops. A row index past the end, or a first
            // column that is not a number, throws. The catch logs it, and rows not yet reached
            // stay as they were.
            try
            {
                string tmp = "";
                String chType = "";
                for (int i = 0; i < X1; i++)
                {
                    if (nCh == Convert.ToInt32(listView1.Items[i].SubItems[0].Text.ToString().Trim()))
                    {
                        switch (ChState[nCh].WorkState)     //工作状态
                        {
                            case 0: tmp = "空闲"; break;
                            case 1: tmp = "摘机"; break;
                            case 4: tmp = "振铃"; break;
                            case 2: tmp = "开始录音"; break;
                            case 3: tmp = "断线"; break;
                        }
                        listView1.Items[i].SubItems[1].Text = tmp;
                        // Unlike the full rebuild, a type other than 1 or 2 leaves the direction
                        // column unchanged instead of blanking it. nOutline is not touched here.
                        if (ChState[nCh].type == 1)
                        {
                            listView1.Items[i].SubItems[2].Text = "来电";
                        }
                        else if (ChState[nCh].type == 2)
                        {
                            listView1.Items[i].SubItems[2].Text = "呼出";
                        }
                        listView1.Items[i].SubItems[3].Text = ChState[nCh].phone;
                        listView1.Items[i].SubItems[4].Text = ChState[nCh].area.ToString();
                        listView1.Items[i].SubItems[5].Text = ChState[nCh].khname;
                        listView1.Items[i].SubItems[6].Text = ChState[nCh].lastkfname;
                        listView1.Items[i].SubItems[7].Text = ChState[nCh].callnum.ToString();
                        listView1.Items[i].SubItems[8].Text = ChState[nCh].starttime;
                        listView1.Items[i].SubItems[9].Text = ChState[nCh].endtime;
                        listView1.Items[i].SubItems[10].Text = ChState[nCh].remark.ToString();
                        listView1.Items[i].SubItems[11].Text = ChState[nCh].vistorid;
                        chType = "";
                        switch (ChState[nCh].ConState)
                        {
                            case 2: chType = "码控"; break;
                            case 0: chType = "声控"; break;
                            case 1: chType = "压控"; break;
                            case 3: chType = "极性反转"; break;

                        }
                        // The control-mode text goes to the column indexed by E_CHG_RcvDTMF, while
                        // the mark column uses the fixed index 13.
                        listView1.Items[i].SubItems[E_CHG_RcvDTMF].Text = chType;
                        if (ChState[nCh].ConState == (int)consum.maodu)
                        {
                            listView1.Items[i].SubItems[13].Text = "*";
                        }
                        else
                        {
                            listView1.Items[i].SubItems[13].Text = "";
                        }
                        break;
                    }
                }

            }
            catch (Exception es)
            {
                ToolsForm.writeLogo("更新电话通道列表=", es.Message);
            }
        }
        #endregion
        #region
        /// <summary>
        /// 获取来电号码并更新通道状态
        /// </summary>
        public void UpdateChannelState()
        {
            // One 100-byte buffer is reused for every channel and is cleared only when
            // SsmGetCallerId returns -1. The number is taken as ASCII up to the first NUL byte.
            // Channels are walked from 0 to X1 in steps of X2, and only type 3 is handled.
            byte[] pCaller = new byte[100];
            for (int nCh = 0; nCh < X1; nCh = nCh + X2)
            {
                if (SsmGetChType(nCh) == 3)
                {
                    try
                    {
                        if (SsmGetCallerId(nCh, pCaller) == -1)
                        {
                            ToolsForm.writeLogo("获取来电号码失败", "通道号：" + nCh.ToString());
                            Array.Clear(pCaller, 0, pCaller.Length);
                        }
                        string num = Encoding.ASCII.GetString(pCaller).Split(new char[] { '\0' })[0];
                        ToolsForm.writeLogo("获取来电号码1", "通道号：" + nCh.ToString() + "--号码" + num);
                        // An empty number is replaced with 88888888, so every later step has eight
                        // digits to work with.
                        if (num == "" || num == null)
                        {
                            num = "88888888";
                        }
                        ChState[nCh].phone = num;
                        // Channels with no call_status row numbered nCh only get their phone
                        // stored. The existence check always uses nCh, even when the update below
                        // targets GetStatusNo(nCh).
                        if (MyEnum.DBDB.ExecuteScalar(CommandType.Text, "select no from call_status where no=" + nCh.ToString()) != null)
                        {

                            // The region is looked up by prefixes of growing length. First the
                            // first three digits; a result is kept only if it is non-empty. If the
                            // region is still blank or 未知区域, five digits are tried when the number
                            // has over four digits, then eight digits when it has over seven. A
                            // longer prefix wins only if its answer is not 未知区域. Numbers of two
                            // digits or fewer get 未知区域 directly.
                            if (ChState[nCh].phone.Split(new char[] { '\0' })[0].ToString().Length > 2)
                            {
                                ChState[nCh].area = "";
                                if (ToolsForm.GetPhoneRegion(ipcode, ChState[nCh].phone.Split(new char[] { '\0' })[0].ToString().Substring(0, 3)) != "")
                                {
                                    ChState[nCh].area = ToolsForm.GetPhoneRegion(ipcode, ChState[nCh].phone.Split(new char[] { '\0' })[0].ToString().Substring(0, 3));
                                }
                                if ((ChState[nCh].area == "" || ChState[nCh].area == "未知区域") && ChState[nCh].phone.Split(new char[] { '\0' })[0].ToString().Length > 4)
                                {
                                    if(ToolsForm.GetPhoneRegion(ipcode, ChState[nCh].phone.Split(new char[] { '\0' })[0].ToString().Substring(0, 5)) != "未知区域")
                                    {
                                        ChState[nCh].area = ToolsForm.GetPhoneRegion(ipcode, ChState[nCh].phone.Split(new char[] { '\0' })[0].ToString().Substring(0, 5));
                                    }
                                    
                                }
                                if ((ChState[nCh].area == "" || ChState[nCh].area == "未知区域") && ChState[nCh].phone.Split(new char[] { '\0' })[0].ToString().Length > 7)
                                {
                                    if (ToolsForm.GetPhoneRegion(ipcode, ChState[nCh].phone.Split(new char[] { '\0' })[0].ToString().Substring(0, 8)) != "未知区域")
                                    {
                                        ChState[nCh].area = ToolsForm.GetPhoneRegion(ipcode, ChState[nCh].phone.Split(new char[] { '\0' })[0].ToString().Substring(0, 8));
                                    }
                                    
                                }
                            }
                            else
                            {
                                ChState[nCh].area = "未知区域";
                            }
                            // A 本地号码 result is replaced with the source field.
                            if (ChState[nCh].area == "本地号码")
                            {
                                ChState[nCh].area = source;
                            }
                            // Customer lookup runs only for numbers over six digits, after
                            // ToolsForm.outphone with ipcode. The reply is '|'-separated, and "||"
                            // means no match. If the first field is "0", the second holds id*name;
                            // for example, "0|15*abc|3|vip" gives vistorid 15, khname abc, callnum
                            // 3, remark vip. Otherwise the second field is the id alone and the
                            // name is blank. The third field must parse as an integer.
                            if (ChState[nCh].phone.Split(new char[] { '\0' })[0].ToString().Length > 6)
                            {
                                string ckh = ToolsForm.GetKhNameNum(ToolsForm.outphone(ipcode, ChState[nCh].phone.Split(new char[] { '\0' })[0].ToString()));
                                if (ckh != "||")
                                {
                                    if (ckh.Split(new char[] { '|' })[0] == "0")
                                    {
                                        ChState[nCh].khname = ckh.Split(new char[] { '|' })[1].Split(new char[] { '*' })[1];
                                        ChState[nCh].vistorid = ckh.Split(new char[] { '|' })[1].Split(new char[] { '*' })[0];
                                    }
                                    else
                                    {
                                        ChState[nCh].khname = "";
                                        ChState[nCh].vistorid = ckh.Split(new char[] { '|' })[1];
                                    }
                                    ChState[nCh].callnum = Convert.ToInt32(ckh.Split(new char[] { '|' })[2]);
                                    ChState[nCh].remark = ckh.Split(new char[] { '|' })[3];
                                }
                                else
                                {
                                    // The reset used for no match and for short numbers is the
                                    // same: no calls, empty remark and name, and visitor id "0".
                                    ChState[nCh].callnum = 0;
                                    ChState[nCh].remark = "";
                                    ChState[nCh].khname = "";
                                    ChState[nCh].vistorid = "0";
                                }
                            }
                            else
                            {
                                ChState[nCh].callnum = 0;
                                ChState[nCh].remark = "";
                                ChState[nCh].khname = "";
                                ChState[nCh].vistorid = "0";
                            }
                            if (ChState[nCh].phone.Split(new char[] { '\0' })[0].ToString().Length > 6)
                            {
                                // The last agent name is looked up only for numbers over six
                                // digits. An empty reply and a short number both leave lastkfname
                                // blank.
                                string kkf = ToolsForm.GetLastKfName(ToolsForm.outphone(ipcode, ChState[nCh].phone.Split(new char[] { '\0' })[0].ToString()));
                                if (kkf != "")
                                {
                                    ChState[nCh].lastkfname = kkf;
                                }
                                else
                                {
                                    ChState[nCh].lastkfname = "";
                                }
                            }
                            else
                            {
                                ChState[nCh].lastkfname = "";
                            }
                            // With two or four lines, the row written is GetStatusNo(nCh);
                            // otherwise it is nCh itself. Text fields go through
                            // MyCode.gb2312_iso8859 before writing, the phone is stored in its
                            // outphone form, and callnum is put into the SQL text as a number.
                            if (nLine == 2 || nLine == 4)
                            {
                                MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, "update call_status set status=1,type=1,phone=@phone,kharea=@kharea,callnum=" + ChState[nCh].callnum.ToString() + ",remark=@remark,vistorname=@vistorname,lastusername=@lastusername,vistorid=@vistorid where no = " + GetStatusNo(nCh).ToString(), new MySqlParameter[] { new MySqlParameter("@phone", ToolsForm.outphone(ipcode, ChState[nCh].phone.Split(new char[] { '\0' })[0])), new MySqlParameter("@kharea", MyCode.gb2312_iso8859(ChState[nCh].area)), new MySqlParameter("@remark", MyCode.gb2312_iso8859(ChState[nCh].remark)), new MySqlParameter("@vistorname", MyCode.gb2312_iso8859(ChState[nCh].khname)), new MySqlParameter("@lastusername", MyCode.gb2312_iso8859(ChState[nCh].lastkfname)), new MySqlParameter("@vistorid", ChState[nCh].vistorid) });
                            }
                            else
                            {
                                MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, "update call_status set status=1,type=1,phone=@phone,kharea=@kharea,callnum=" + ChState[nCh].callnum.ToString() + ",remark=@remark,vistorname=@vistorname,lastusername=@lastusername,vistorid=@vistorid where no = " + nCh.ToString(), new MySqlParameter[] { new MySqlParameter("@phone", ToolsForm.outphone(ipcode, ChState[nCh].phone.Split(new char[] { '\0' })[0])), new MySqlParameter("@kharea", MyCode.gb2312_iso8859(ChState[nCh].area)), new MySqlParameter("@remark", MyCode.gb2312_iso8859(ChState[nCh].remark)), new MySqlParameter("@vistorname", MyCode.gb2312_iso8859(ChState[nCh].khname)), new MySqlParameter("@lastusername", MyCode.gb2312_iso8859(ChState[nCh].lastkfname)), new MySqlParameter("@vistorid", ChState[nCh].vistorid) });
                            }
                        }
                    }
                    catch (Exception es)
                    {
                        // An exception on one channel is logged and the loop goes on to the next
                        // channel.
                        ToolsForm.writeLogo("线程产生来电显示发生异常", es.Message);
                    }

                }
            }
        }

        #endregion

        /// <summary>
        /// Maps a channel index to a call_status row number in two- or four-line setups. Channel 1
        /// gives 2; with four lines, 2 gives 4 and 3 gives 6. Any other channel gives 0, and any
        /// other line count gives -1. For example, with nLine 2, channel 2 gives 0.
        /// </summary>
        public int GetStatusNo(int i)
        {
            int no = -1;
            if (nLine == 2)
            {
                if (i == 1)
                {
                    no = 2;
                }
                else
                    no = 0;
            }
            else if (nLine == 4)
            {
                if (i == 1)
                {
                    no = 2;
                }
                else if (i == 2)
                {
                    no = 4;
                }
                else if (i == 3)
                {
                    no = 6;
                }
                else
                    no = 0;
            }
            return no;
        }
    }
}
