/*
 * Starts the call-recording front end and records picked-up lines. At load, mainpageload builds
 * both list views and starts the board driver. It works out from the licence and board model how
 * many channels to scan, then resets each channel's ChState entry. Next it prepares the MySQL
 * connection, the call_status rows, the account rows and the channel bindings. Recording for lines
 * already off-hook is started only at the end, because startRecord writes to call_status and needs
 * the connection string set earlier. A timer handler later refreshes channel and agent state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.ServiceProcess;
using MySql.Data.MySqlClient;

namespace TorlaTo
{
    public partial class Form1 : Form
    {
        #region 加载自动程序
        /// <summary>
        /// Strips ONLY_FULL_GROUP_BY from the sql-mode key in the [mysqld] section of my.ini. It
        /// then restarts every running service whose display name contains "MySQL" or "mysql", so
        /// the server picks up the new mode. Nothing is written or restarted when the mode lacks
        /// the upper-case token. Any exception is logged and swallowed, so a missing ini file or a
        /// denied service stop never stops the load.
        /// </summary>
        private void toHandMysqlSet()
        {
            try
            {
                // getmysqlpath's result is joined directly to "my.ini", so it must already end
                // with a path separator.
                string inipath = getmysqlpath() + "my.ini";
                string mode = IniUtility.GetIniKeyValueByPath("mysqld", "sql-mode", "1024", WM_USER, inipath);
                if (mode.Contains("ONLY_FULL_GROUP_BY"))
                {
                    // Worked example: "ONLY_FULL_GROUP_BY,STRICT_TRANS_TABLES" becomes
                    // ",STRICT_TRANS_TABLES" after the replace, and Trim(',') gives
                    // "STRICT_TRANS_TABLES". A value in the middle leaves ",,", which the ",,"
                    // replace collapses to one comma.
                    mode = mode.Replace("ONLY_FULL_GROUP_BY", "").Replace("only_full_group_by", "").Replace(",,", ",").Trim(',');
                    IniUtility.WriteIniKeyByPath("mysqld", "sql-mode", mode, inipath);

                    // The name match is case-sensitive on two spellings only, so a service named
                    // "Mysql" would not be restarted.
                    var services = ServiceController.GetServices().Where(x => x.DisplayName.Contains("MySQL") || x.DisplayName.Contains("mysql")).ToList();

                    for (int i = 0; i < services.Count; i++)
                    {
                        ServiceController sc = services[i];
                        // Stopped services are left alone; they read the edited ini on their next
                        // start anyway.
                        if (!sc.Status.Equals(ServiceControllerStatus.Stopped))
                        {
                            sc.Stop();
                            // WaitForStatus is called without a timeout, so the load blocks until
                            // each service has fully stopped and then fully started.
                            sc.WaitForStatus(ServiceControllerStatus.Stopped);
                            sc.Start();
                            sc.WaitForStatus(ServiceControllerStatus.Running);
                        }

                    }
                }




            }
            catch (Exception E)
            {

                ToolsForm.writeLogo("toHandMysqlSet()启动PBX检测Mysql配置，是否配置了ONLY_FULL_GROUP_BY SQL 模式异常", E.ToString());
            }



        }

        /// <summary>
        /// Runs the whole start-up sequence in order: list-view columns, the driver start and
        /// licence check, the channel count, the per-channel state reset, database preparation,
        /// account lookup, channel bindings and the SIM id read. It ends by starting recording on
        /// channels found off-hook. An unauthorised licence or an unknown board model returns
        /// early, so nothing after that point runs.
        /// </summary>
        private void mainpageload()
        {

            // listView2 gets five columns for agent rows; the status column is also given the Name
            // "state" so it can be found by key.
            ColumnHeader lvlistcon = new ColumnHeader();
            lvlistcon.Text = "序号";
            lvlistcon.Width = 40;
            listView2.Columns.Add(lvlistcon);

            lvlistcon = new ColumnHeader();
            lvlistcon.Text = "座席";
            lvlistcon.Width = 50;
            listView2.Columns.Add(lvlistcon);

            lvlistcon = new ColumnHeader();
            lvlistcon.Text = "状态";
            lvlistcon.Name = "state";
            lvlistcon.Width = 40;
            listView2.Columns.Add(lvlistcon);

            lvlistcon = new ColumnHeader();
            lvlistcon.Text = "上线时间";
            lvlistcon.Width = 100;
            listView2.Columns.Add(lvlistcon);

            lvlistcon = new ColumnHeader();
            lvlistcon.Text = "离线时间";
            lvlistcon.Width = 100;
            listView2.Columns.Add(lvlistcon);


            // listView1 gets fourteen columns, one per channel field shown in the channel list.
            ColumnHeader lvlistcon2 = new ColumnHeader();
            lvlistcon2.Text = "通道";
            lvlistcon2.Width = 40;
            listView1.Columns.Add(lvlistcon2);
            lvlistcon2 = new ColumnHeader();
            lvlistcon2.Text = "状态";
            lvlistcon2.Width = 40;
            listView1.Columns.Add(lvlistcon2);
            lvlistcon2 = new ColumnHeader();
            lvlistcon2.Text = "类型";
            lvlistcon2.Width = 40;
            listView1.Columns.Add(lvlistcon2);
            lvlistcon2 = new ColumnHeader();
            lvlistcon2.Text = "号码";
            lvlistcon2.Width = 100;
            listView1.Columns.Add(lvlistcon2);
            lvlistcon2 = new ColumnHeader();
            lvlistcon2.Text = "区域";
            lvlistcon2.Width = 40;
            listView1.Columns.Add(lvlistcon2);
            lvlistcon2 = new ColumnHeader();
            lvlistcon2.Text = "客户姓名";
            lvlistcon2.Width = 40;
            listView1.Columns.Add(lvlistcon2);
            lvlistcon2 = new ColumnHeader();
            lvlistcon2.Text = "座席";
            lvlistcon2.Width = 40;
            listView1.Columns.Add(lvlistcon2);
            lvlistcon2 = new ColumnHeader();
            lvlistcon2.Text = "次数";
            lvlistcon2.Width = 40;
            listView1.Columns.Add(lvlistcon2);
            lvlistcon2 = new ColumnHeader();
            lvlistcon2.Text = "开始时间";
            lvlistcon2.Width = 100;
            listView1.Columns.Add(lvlistcon2);
            lvlistcon2 = new ColumnHeader();
            lvlistcon2.Text = "结束时间";
            lvlistcon2.Width = 100;
            listView1.Columns.Add(lvlistcon2);
            lvlistcon2 = new ColumnHeader();
            lvlistcon2.Text = "备注";
            lvlistcon2.Width = 40;
            listView1.Columns.Add(lvlistcon2);
            lvlistcon2 = new ColumnHeader();
            lvlistcon2.Text = "客户ID";
            lvlistcon2.Width = 40;
            listView1.Columns.Add(lvlistcon2);
            lvlistcon2 = new ColumnHeader();
            lvlistcon2.Text = "工作方式";
            lvlistcon2.Width = 60;
            listView1.Columns.Add(lvlistcon2);
            lvlistcon2 = new ColumnHeader();
            lvlistcon2.Text = "启动键";
            lvlistcon2.Width = 52;
            listView1.Columns.Add(lvlistcon2);




            int SsmCfrErrorcode = 0;

            String ssmCfgFile;
            String ssmIdxFile;
            // Both driver configuration files are looked up in the folder returned by
            // ToolsForm.ReadRegcti().
            ssmCfgFile = ToolsForm.ReadRegcti() + "ShConfig.ini";
            ssmIdxFile = ToolsForm.ReadRegcti() + "ShIndex.ini";
            // A failed driver start only shows a warning; the load carries on, and later driver
            // calls return whatever the driver gives without a board.
            if (SsmStartCti(ssmCfgFile, ssmIdxFile) == -1)
            {
                MessageBox.Show("没有搜索到AOFAX录音板卡设备，录音功能不可以正常使用！");
            }

            nMaxCh = SsmGetMaxCh();

            nLine = ToolsForm.GetLine(SsmGetPciSerialNo(0).ToString(), out nLine);

            // The licence is checked against the PCI serial number of board 0; besides nLine it
            // also fills the error code, nVictual and nEmptySeat.
            nLine = ToolsForm.GetLine(SsmGetPciSerialNo(0).ToString(), out nLine, out SsmCfrErrorcode, out nVictual, out nEmptySeat);




            // When nLine is -1 the message is shown and the else block is skipped, so the rest of
            // the load never runs.
            if (nLine == -1)
            {
                MessageBox.Show("未授权错误！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                // A zero licence count stops the load only when the driver reports channels; with
                // no channels it continues with X1 and X2 unassigned here.
                if (nLine == 0)
                {
                    if (nMaxCh > 0)
                    {

                        MessageBox.Show("未授权错误！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Error);

                        return;
                    }
                }
                else
                {

                    // The board model selects the scan range: X1 is the channel upper bound and X2
                    // the step, which is 1 in every branch shown.
                    if (SsmGetBoardModel(0) == 95)
                    {
                        X1 = nLine;
                        X2 = 1;
                    }
                    else if (SsmGetBoardModel(0) == 96)
                    {
                        X1 = nLine;
                        X2 = 1;
                    }
                    else if (SsmGetBoardModel(0) == 10 || SsmGetBoardModel(0) == 38)
                    {

                        // For models 10 and 38 a small licence count is doubled, e.g. nLine 4
                        // gives X1 = 8 and channels 0 to 7 are scanned, while nLine 8 also gives
                        // X1 = 8.
                        if (nLine < 5)
                        {
                            X1 = nLine * 2;
                            X2 = 1;
                        }
                        else
                        {
                            X1 = nLine;
                            X2 = 1;
                        }
                    }
                    else if (SsmGetBoardModel(0) == 36)
                    {
                        // For model 36 with nLine of 8 or less, X1 and X2 are not assigned here.
                        if (nLine > 8)
                        {
                            X1 = nLine;
                            X2 = 1;
                        }

                    }else
                    {
                        // Any other board model shows the message and returns before events are
                        // registered or the database is touched.
                        MessageBox.Show("未授权的区域！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;

                    }



                }


                //加载AOFAX DLL 事件回调函数的实现
                EventSet.dwWorkMode = 3; //IMPS_HANG_WND 用HWND Mode

                // The form's window handle is passed as the handler parameter, so driver events
                // are delivered to this window in the HWND mode set above.
                EventSet.lpHandlerParam = Handle;

                // A failed event registration is only logged; the load continues without driver
                // events.
                if (SsmSetEvent(-1, -1, true, ref EventSet) == -1)
                {
                    ToolsForm.writeLogo("注册事件回调失败", "SsmSetEvent");
                }

                // Sets IniUtility.FilePath before the path-less GetIniKeyValue and WriteIniKey
                // calls below.
                IniUtility.FilePath = "aofaxconfig.ini";
                vocPath = IniUtility.GetIniKeyValue("aofaxvoc", "vocname");
                // An empty recording folder gets a default, which is written back so the next run
                // reads the same value.
                if (vocPath == "")
                {
                    vocPath = @"d:\voc\";
                    IniUtility.WriteIniKey("aofaxvoc", "vocname", vocPath);
                }
                // Default MySQL settings are written only when Host is empty; they match the
                // fallback connection string built further down.
                if (IniUtility.GetIniKeyValue("MySQL", "Host") == "")
                {
                    IniUtility.WriteIniKey("MySQL", "Host", "localhost");
                    IniUtility.WriteIniKey("MySQL", "Port", "3306");
                    IniUtility.WriteIniKey("MySQL", "User", "RENROVEL");
                    IniUtility.WriteIniKey("MySQL", "Password", "<db-password>");
                    IniUtility.WriteIniKey("MySQL", "DB", "RENROVELTalk");
                }



                // Collects channels that are already off-hook; their recording is started only at
                // the very end, after the database and bindings are ready.
                List<int> startlist = new List<int>();
                for (int i = 0; i < X1; i += X2)
                {
                    // A channel type of -1 means the driver could not report the channel, so its
                    // ChState entry is left untouched.
                    int nTmp = SsmGetChType(i);
                    if (nTmp == -1)
                    {
                        continue;
                    }

                    if (nTmp == 3) //IMPS_TRK_ANALOG IMPS_TRK_3G
                    {
                        int nState = SsmGetChState(i);
                        // The driver's line state is mapped to a work state: standby and any
                        // unlisted state become idle, offline becomes out of line, and picked-up
                        // becomes recording and is queued in startlist.
                        if (nState == (int)TRUNK_STATUS.S_CALL_STANDBY)
                        {
                            ChState[i].WorkState = (int)TRUNK_STATE.TRK_IDLE;
                        }
                        else if (nState == (int)TRUNK_STATUS.S_CALL_OFFLINE)
                        {
                            ChState[i].WorkState = (int)TRUNK_STATE.TRK_OUTLINE;
                        }
                        else if (nState == (int)TRUNK_STATUS.S_CALL_PICKUPED)
                        {
                            ChState[i].WorkState = (int)TRUNK_STATE.TRK_RECORD;

                            startlist.Add(i);

                        }
                        else
                        {
                            ChState[i].WorkState = (int)TRUNK_STATE.TRK_IDLE;
                        }
                        ChState[i].nIndex = 0;
                        // recordcontrol chooses the control mode for the channel. Mode 1 copies
                        // the driver's ignore-line-voltage setting, leaving the flag unchanged if
                        // the driver returns neither 0 nor 1. Modes 2 to 4 always set the flag to
                        // true.
                        if (recordcontrol == 1)
                        {
                            ChState[i].ConState = (int)consum.qianxi; //默认是潜析。
                            nTmp = SsmGetIgnoreLineVoltage(i);

                            if (nTmp == 0)
                            {
                                ChState[i].bIgnoreLineVoltage = false;
                            }
                            else if (nTmp == 1)
                            {
                                ChState[i].bIgnoreLineVoltage = true;
                            }
                        }
                        else if (recordcontrol == 2)
                        {
                            ChState[i].ConState = (int)consum.maodu;
                            ChState[i].bIgnoreLineVoltage = true;
                        }
                        else if (recordcontrol == 3)
                        {
                            ChState[i].ConState = (int)consum.zidong;
                            ChState[i].bIgnoreLineVoltage = true;
                        }
                        else if (recordcontrol == 4)
                        {
                            ChState[i].ConState = (int)consum.wwai; //呼外程序API控制
                            ChState[i].bIgnoreLineVoltage = true;
                        }


                        // Clears the per-call fields so no caller data from a previous run shows
                        // on the channel; vistorid is reset to the string "0", not to an empty
                        // string.
                        ChState[i].szDTMF = new char[100];
                        ChState[i].szCallerId = "";
                        ChState[i].area = "";
                        ChState[i].khname = "";
                        ChState[i].lastkfname = "";
                        ChState[i].vistorid = "0";
                        ChState[i].callnum = 0;
                        ChState[i].remark = "";
                        ChState[i].starttime = "";
                        ChState[i].endtime = "";
                        ChState[i].type = 0;
                        ChState[i].phone = "";
                        ChState[i].serialnumber = 0;

                    }
                    else
                    {
                        // Channels of any other type are marked with WorkState and ConState of -1,
                        // but their call fields are still cleared and their voltage flag is set by
                        // mode.
                        ChState[i].nIndex = 0;
                        ChState[i].WorkState = -1;
                        ChState[i].ConState = -1;

                        ChState[i].szDTMF = new char[100];
                        ChState[i].szCallerId = "";
                        ChState[i].area = "";
                        ChState[i].khname = "";
                        ChState[i].lastkfname = "";
                        ChState[i].vistorid = "0";
                        ChState[i].callnum = 0;
                        ChState[i].remark = "";

                        if (recordcontrol == 1)
                        {
                            ChState[i].bIgnoreLineVoltage = false;
                        }
                        else if (recordcontrol == 2)
                        {
                            ChState[i].bIgnoreLineVoltage = true;
                        }
                        else if (recordcontrol == 3)
                        {
                            ChState[i].bIgnoreLineVoltage = true;
                        }
                        else if (recordcontrol == 4)
                        {
                            ChState[i].bIgnoreLineVoltage = true;
                        }
                        ChState[i].starttime = "";
                        ChState[i].endtime = "";
                        ChState[i].type = 0;
                        ChState[i].phone = "";
                        ChState[i].serialnumber = 0;
                    }
                }
                try
                {
                    // The connection string is built from the ini keys; its else branch uses the
                    // same values that were written as defaults above.
                    if (IniUtility.GetIniKeyValue("MySQL", "Host") != "")
                    {
                        MyEnum.DBDB.ConnectionString = "server=" + IniUtility.GetIniKeyValue("MySQL", "Host") + ";port=" + IniUtility.GetIniKeyValue("MySQL", "Port") + ";database=" + IniUtility.GetIniKeyValue("MySQL", "DB") + ";uid=" + IniUtility.GetIniKeyValue("MySQL", "User") + ";pwd=" + IniUtility.GetIniKeyValue("MySQL", "Password") + ";charset=utf8;";
                    }
                    else
                    {
                        MyEnum.DBDB.ConnectionString = "server=localhost;port=3306;database=RENROVELTalk;uid=RENROVEL;pwd=<db-password>;charset=utf8;";
                    }

                    // The password is masked before logging: "pwd=abc;charset=utf8;" is logged as
                    // "pwd=***;charset=utf8;".
                    ToolsForm.writeLogo("RENROVELMain连接数据库连接数据库字符串", System.Text.RegularExpressions.Regex.Replace(MyEnum.DBDB.ConnectionString, "pwd=[^;]*", "pwd=***"));
                    // Runs after the connection string is set and before any query, so a MySQL
                    // restart it triggers finishes before the queries below run.
                    toHandMysqlSet();

                    // Fewer call_status rows than driver channels means the table is incomplete.
                    // Only the missing rows for channel numbers 0 to X1-1 are inserted, with no
                    // and channel both equal to the channel number. Otherwise every row's call
                    // fields are cleared and getchstatus() is called; the insert branch does
                    // neither.
                    if (MyEnum.DBDB.GetCount("call_status", "") < nMaxCh)
                    {
                        for (int i = 0; i < X1; i += X2)
                        {
                            if (MyEnum.DBDB.GetCount("call_status", "no=" + i) == 0)
                                MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, "insert into call_status(no,channel) values(" + i + "," + i + ")");
                        }
                    }
                    else
                    {
                        MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, "update call_status set type=0,phone='',kharea='',start=0,end=0,username='',callnum=0,remark='',vistorname='',inputtime=0,lastupdate=0,voicename=''");
                        getchstatus();
                    }
                    // Makes sure an enterprise row exists for the decrypted login user; Enterid is
                    // read here only when the row was just inserted.
                    if (MyEnum.DBDB.GetCount("TBL_EnterpriseU", "acount='" + ToolsForm.Decrypt(IniUtility.GetIniKeyValue("Login", "User"), "<decrypt-key>") + "'") == 0)
                    {
                        MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, "insert into TBL_EnterpriseU(acount) values(@acount)", new MySqlParameter("@acount", ToolsForm.Decrypt(IniUtility.GetIniKeyValue("Login", "User"), "<decrypt-key>")));
                        Enterid = Convert.ToInt32(MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select Id from TBL_EnterpriseU where Acount=@acount", new MySqlParameter("@acount", ToolsForm.Decrypt(IniUtility.GetIniKeyValue("Login", "User"), "<decrypt-key>"))).Tables[0].Rows[0]["Id"]);
                    }
                    // Makes sure a user row exists for the same account. It is inserted with
                    // rights 1, the current Enterid and the decrypted ini password.
                    if (MyEnum.DBDB.GetCount("TBL_User", "logname='" + ToolsForm.Decrypt(IniUtility.GetIniKeyValue("Login", "User"), "<decrypt-key>") + "'") == 0)
                    {
                        MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, "insert into TBL_User(Tempid,Enterid,name,logname,password,rights,LoginTime) values('0'," + Enterid + ",@name,@logname,@password,1,now())",
                            new MySqlParameter("@name", ToolsForm.Decrypt(IniUtility.GetIniKeyValue("Login", "User"), "<decrypt-key>")),
                            new MySqlParameter("@logname", ToolsForm.Decrypt(IniUtility.GetIniKeyValue("Login", "User"), "<decrypt-key>")),
                            new MySqlParameter("@password", ToolsForm.Decrypt(IniUtility.GetIniKeyValue("Login", "Password"), "<decrypt-key>")));
                    }
                }
                catch (Exception E)
                {
                    MessageBox.Show("RENROVELMain连接数据库失败了,请运行数据库！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    ToolsForm.writeLogo("RENROVELMain连接数据库失败了", E.Message);
                }
                // Called outside the database try block, so it runs even when the connection
                // failed.
                getchanneltype();


                string account = IniUtility.GetIniKeyValue("Login", "User");
                // With a stored account, the label shows the decrypted account. Enterid, ipcode,
                // prefix and source are then read from its enterprise row, each through a separate
                // query. Without an account, or without the row, Enterid becomes 0 and ipcode and
                // source become empty.
                if (account != "")
                {
                    Acount.Text = "傲发号：" + ToolsForm.Decrypt(IniUtility.GetIniKeyValue("Login", "User"), "<decrypt-key>");
                    try
                    {
                        if (MyEnum.DBDB.ExecuteScalar(CommandType.Text, "select Id from TBL_EnterpriseU where Acount=@acount", new MySqlParameter("@acount", ToolsForm.Decrypt(IniUtility.GetIniKeyValue("Login", "User"), "<decrypt-key>"))) != null)
                        {
                            Enterid = Convert.ToInt32(MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select Id from TBL_EnterpriseU where Acount=@acount", new MySqlParameter("@acount", ToolsForm.Decrypt(IniUtility.GetIniKeyValue("Login", "User"), "<decrypt-key>"))).Tables[0].Rows[0]["Id"]);
                            ipcode = Convert.ToString(MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select local_ipcode from TBL_EnterpriseU where Acount=@acount", new MySqlParameter("@acount", ToolsForm.Decrypt(IniUtility.GetIniKeyValue("Login", "User"), "<decrypt-key>"))).Tables[0].Rows[0]["local_ipcode"]);
                            prefix = Convert.ToString(MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select local_prefix from TBL_EnterpriseU where Acount=@acount", new MySqlParameter("@acount", ToolsForm.Decrypt(IniUtility.GetIniKeyValue("Login", "User"), "<decrypt-key>"))).Tables[0].Rows[0]["local_prefix"]);
                            string regiontmp = Convert.ToString(MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select region from TBL_EnterpriseU where Acount=@acount", new MySqlParameter("@acount", ToolsForm.Decrypt(IniUtility.GetIniKeyValue("Login", "User"), "<decrypt-key>"))).Tables[0].Rows[0]["region"]);
                            // source is the region value followed by local_ldcname, with the
                            // joined text passed through MyCode.iso8859_gb2312.
                            source = MyCode.iso8859_gb2312(regiontmp + Convert.ToString(MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select local_ldcname from TBL_EnterpriseU where Acount=@acount", new MySqlParameter("@acount", ToolsForm.Decrypt(IniUtility.GetIniKeyValue("Login", "User"), "<decrypt-key>"))).Tables[0].Rows[0]["local_ldcname"]));
                        }
                        else
                        {
                            Enterid = 0;
                            ipcode = "";
                            source = "";
                        }
                    }
                    catch (Exception E)
                    {
                        MessageBox.Show("RENROVELMain1连接数据库失败了！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        ToolsForm.writeLogo("RENROVELMain1连接数据库失败了", E.ToString());
                    }
                }
                else
                {
                    Acount.Text = "傲发号：AF***";
                    Enterid = 0;
                    ipcode = "";
                    source = "";
                }

                // 通道定义处理
                ToolsForm.writeLogo("——获取通道绑定信息——", "——准备获取数据库绑定数据——Enterid:" + Enterid.ToString());
                try
                {
                    // Loads the TrunksType 0 bindings for the current Enterid. The left join means
                    // username can be DBNull, whose ToString gives an empty string.
                    ds5 = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select no,phone,u.name as username,userid,TrunksType from tbl_channelbind b left join tbl_user u on b.Userid=u.logname where TrunksType=0 and b.enterid=" + Enterid);
                    foreach (DataRow dr in ds5.Tables[0].Rows)
                    {
                        ToolsForm.writeLogo("——获取通道绑定信息——", "——no:" + dr["no"]?.ToString() + "，phone：" + dr["phone"].ToString() + "，username：" + dr["username"].ToString() + "，userid：" + dr["userid"].ToString() + "——");
                        // Chbind is indexed by the row's no value. A number outside the array
                        // throws, and the catch below then skips all remaining rows.
                        Chbind[Convert.ToInt16(dr["no"])].nIndex = Convert.ToInt16(dr["no"]);
                        Chbind[Convert.ToInt16(dr["no"])].phone = dr["phone"].ToString();
                        Chbind[Convert.ToInt16(dr["no"])].kfname = dr["username"].ToString();
                        Chbind[Convert.ToInt16(dr["no"])].logname = dr["userid"].ToString();
                    }
                }
                catch (Exception E)
                {
                    ToolsForm.writeLogo("——获取通道绑定信息失败——", E.Message);
                }

                try
                {
                    // The SIM id is read only when sendsmssetting is 0 and no modem restart is
                    // counting down in resetSecond.
                    if (sendsmssetting == 0)
                    {
                        if (resetSecond > 0)
                        {
                            MessageBox.Show("短信猫重启中，静止获取SIM标识操作！");
                        }
                        else
                        {
                            string getsimid = "";

                            // The modem is opened on COM10 at 9600 baud; the finally block closes
                            // it even when Open or GetGsm throws.
                            SMS.AppCode.GSMModem g = new SMS.AppCode.GSMModem("com10", 9600);
                            try
                            {
                                g.Open();
                                getsimid = g.GetGsm();
                                ToolsForm.writeLogo("短信猫获取SIM标识：", getsimid);
                                if (getsimid != "")
                                {
                                    // Takes the text after the first colon, trims it and keeps 20
                                    // characters starting at index 1. For example "
                                    // Q12345678901234567890Q" becomes "12345678901234567890". A
                                    // reply shorter than 21 characters after trimming throws,
                                    // which the outer catch logs.
                                    label8.Text = getsimid.Split(':')[1].Trim().Substring(1, 20);
                                }
                            }
                            finally
                            {
                                g.Close();
                            }

                        }

                    }

                }
                catch (Exception E)
                {
                    ToolsForm.writeLogo("短信猫获取SIM标识初始值：", E.ToString());
                }

                //如果有摘机中，自动启动录音。
                for (int i = 0; i < startlist.Count; i++)
                {
                    // Starts recording for each channel that was off-hook when the load began, in
                    // channel order.
                    startRecord(startlist[i]);
                }

            }




        }
        #endregion

        #region 录音的启动录音
        /// <summary>
        /// Marks channel nCh as picked up and resets its call_status row. When IfRightToMonitor
        /// allows it, the method also starts a recording file in a dated folder and stores the file
        /// name in the row. Database failures are logged and do not stop the recording step. When
        /// monitoring is refused, the channel stays in TRK_PICKUP with no file started.
        /// </summary>
        public void startRecord(int nCh)
        {
            String szFile = "";
            byte[] szPhone = new byte[20];
            Boolean bRet = true;
            ChState[nCh].starttime = "";
            ChState[nCh].endtime = "";
            ChState[nCh].phone = Encoding.ASCII.GetString(szPhone);
            // The start time kept in ChState is only HH:mm:ss, while the database row receives a
            // time_t value.
            ChState[nCh].WorkState = (int)TRUNK_STATE.TRK_PICKUP;
            ChState[nCh].starttime = DateTime.Now.ToString("HH:mm:ss");

            try
            {
                // The phone value set from the zeroed buffer above is replaced here by an empty
                // string.
                ChState[nCh].phone = "";
                ChState[nCh].area = "";
                // Mode 4 leaves the start column unchanged; every other mode writes the current
                // time_t into it.
                if (recordcontrol == 4)
                {
                    // With a licence count of 2 or 4 the row key comes from GetStatusNo(nCh);
                    // otherwise the channel number itself is the key.
                    if (nLine == 2 || nLine == 4)
                    {
                        MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, "update call_status set status=1,phone='',kharea='',end=0,username='',callnum=0,remark='',vistorname='',lastupdate=" + ConvertTime.To_time_t(System.DateTime.Now) + " where no = " + GetStatusNo(nCh));
                    }
                    else
                    {
                        MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, "update call_status set status=1,phone='',kharea='',end=0,username='',callnum=0,remark='',vistorname='',lastupdate=" + ConvertTime.To_time_t(System.DateTime.Now) + " where no = " + nCh.ToString());
                    }


                }
                else
                {
                    if (nLine == 2 || nLine == 4)
                    {
                        MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, "update call_status set status=1,phone='',kharea='',start=" + ConvertTime.To_time_t(System.DateTime.Now) + ",end=0,username='',callnum=0,remark='',vistorname='',lastupdate=" + ConvertTime.To_time_t(System.DateTime.Now) + " where no = " + GetStatusNo(nCh));
                    }
                    else
                    {
                        MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, "update call_status set status=1,phone='',kharea='',start=" + ConvertTime.To_time_t(System.DateTime.Now) + ",end=0,username='',callnum=0,remark='',vistorname='',lastupdate=" + ConvertTime.To_time_t(System.DateTime.Now) + " where no = " + nCh.ToString());
                    }


                }

            }
            catch (Exception E)
            {
                ToolsForm.writeLogo("摘记发生异常了", E.Message);

            }


            ToolsForm.writeLogo("——通道号：" + nCh.ToString() + "——摘机开始——", "——ChState[nCh].ConState：" + ChState[nCh].ConState.ToString() + "————");

            if (IfRightToMonitor(nCh, 1, "") == 0)
            {
                ToolsForm.writeLogo("——通道号：" + nCh.ToString() + "——摘机开始——", "——开始启动录音——");

                // The serial number is incremented before formatting and padded to four digits, so
                // it runs from 1 to 9999. For example, 7 gives "-0007". A value of 9999 is
                // incremented to 10000, which has five digits, so it is reset to 1 and "-0001" is
                // used.
                ChState[nCh].serialnumber++;
                szFile += DateTime.Now.ToString("yyyyMMddHHmmss") + "-" + nCh.ToString();
                if (ChState[nCh].serialnumber.ToString().Length == 1)
                {
                    szFile += "-000" + ChState[nCh].serialnumber.ToString();
                }
                else if (ChState[nCh].serialnumber.ToString().Length == 2)
                {
                    szFile += "-00" + ChState[nCh].serialnumber.ToString();
                }
                else if (ChState[nCh].serialnumber.ToString().Length == 3)
                {
                    szFile += "-0" + ChState[nCh].serialnumber.ToString();
                }
                else if (ChState[nCh].serialnumber.ToString().Length == 4)
                {
                    szFile += "-" + ChState[nCh].serialnumber.ToString();
                }
                else
                {
                    ChState[nCh].serialnumber = 1;
                    szFile += "-0001";

                }


                // Worked name: channel 3, serial 7, type 0 gives "<yyyyMMddHHmmss>-3-0007-phone-S"
                // followed by rectofile.
                szFile += "-phone";


                if (ChState[nCh].type == 1)
                {
                    szFile += "-R";
                }
                else
                {
                    szFile += "-S";
                }



                szFile += rectofile;

                // vocPath is joined directly to the date, so it needs a trailing separator; the
                // default d:\voc\ has one.
                string voclocal = vocPath + DateTime.Now.ToString("yyyyMMdd");

                if (!Directory.Exists(voclocal))
                {
                    // A folder that cannot be created only shows a message; the recording call
                    // below still runs and logs its own failure.
                    try
                    {
                        Directory.CreateDirectory(voclocal);
                    }
                    catch
                    {
                        MessageBox.Show("灾乱性错误，请确认是否存在此路径！！");

                    }
                }
                // On failure, the driver's last error text is read into a 1000-character buffer
                // and logged; the method still goes on to set the state and store the name.
                if (SsmRecToFile(nCh, voclocal + @"\" + szFile, rectype, 0, -1, 8000, 0) == -1)
                {
                    ToolsForm.writeLogo("6 ", " Failed to call SsmRecToFile");
                    var errm = new StringBuilder(1000);
                    SsmGetLastErrMsg(errm);
                    ToolsForm.writeLogo("录音失败异常", " Failed to call SsmRecToFile：" + errm.ToString());

                }

                string callerId = "";

                // The work state is set here whether or not SsmRecToFile succeeded.
                ChState[nCh].WorkState = (int)pub.hangok;

                try
                {
                    ToolsForm.writeLogo(nCh, "——启动录音——", "——录音名：" + szFile + "——");
                    // Only the bare file name is stored in voicename, without the dated folder,
                    // and it uses the same row key rule as the status update above.
                    if (nLine == 2 || nLine == 4)
                    {
                        MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, "update call_status set voicename=@voicename,lastupdate=" + ConvertTime.To_time_t(DateTime.Now) + " where no = " + GetStatusNo(nCh), new MySqlParameter("@voicename", szFile));
                    }
                    else
                    {
                        MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, "update call_status set voicename=@voicename,lastupdate=" + ConvertTime.To_time_t(DateTime.Now) + " where no = " + nCh.ToString(), new MySqlParameter("@voicename", szFile));
                    }

                }
                catch (Exception E)
                {
                    ToolsForm.writeLogo("添加录音文件名发生异常了", E.Message);
                }
            }
        }
        #endregion

        #region    对经过一定时间的呼叫信息进行处理（有些通道的客户会一直停留，但实际已经没有科管再跟进，如果不处理客户信息会无法添加）
        /// <summary>
        /// Runs on each elapsed interval. It refreshes channel state through getchstate first and
        /// then rebuilds the agent list through setKflist, so the list is built from the refreshed
        /// state.
        /// </summary>
        private void kftimer_Elapsedkf(object sender, System.Timers.ElapsedEventArgs e)
        {
            Thread.CurrentThread.IsBackground = true;
            getchstate();
            setKflist();
        }
        #endregion


    }
}
