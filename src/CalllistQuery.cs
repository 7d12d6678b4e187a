/*
 * Lets a user filter call records in the tbl_callrecord MySQL table, view them in a grid, export
 * them to an Excel workbook, and play or stop a row's recording. The constructor fills the filter
 * drop-downs from the database and runs a first query. BindData turns the filter controls into
 * WHERE fragments and parameters, loads the list, and runs a matching count and total-duration
 * query. It keeps the result in the Ds field, which the export button writes out and the grid
 * displays. The playback handlers build a file path from the selected row and an INI setting.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using System.Configuration;
using System.IO;
using System.Collections.Specialized;



namespace TorlaTo
{
    /// <summary>
    /// A query window; all state lives in the form's controls and the few fields below.
    /// </summary>
    public class CalllistQuery : Form
    {
        /// <summary>
        /// Returns the system OEM code page; the drop-down binders test it for the value 950.
        /// </summary>
        [DllImport(@"kernel32.dll")]
        public static extern int GetOEMCP();
        /// <summary>
        /// Holds the most recent result of BindData; export writes this data set, so it reflects
        /// the last query, including masked phones and converted text.
        /// </summary>
        DataSet Ds = null;
        /// <summary>
        /// File name, folder and combined path of the last recording chosen in a playback handler;
        /// each handler rebuilds them before use.
        /// </summary>
        public string fmp3 = "";
        public string fpath = "";
        public string fullpath = "";
        //是否电话号码隐藏显示
        public int isphonehide = 0;

        private GroupBox groupBox1;
        private Label callsum;
        private Button button1;
        private Label label2;
        private Label label3;
        private ComboBox keyword;
        private ComboBox comboBox1;
        private Label label4;
        private Label label5;
        private TextBox textBox1;
        private Button button2;
        private Label label7;
        private Label label6;
        private TextBox textBox2;
        private Label label8;
        private ComboBox comboBox5;
        private RadioButton greatert;
        private RadioButton equalt;
        private RadioButton lesst;
        private Label label9;
        private RadioButton outype;
        private RadioButton intype;
        private RadioButton alltype;
        private RadioButton mestype;
        private Label label1;
        private DateTimePicker start_time;
        private DateTimePicker end_time;
        private Panel panel1;
        private Panel panel2;
        private DataGridViewTextBoxColumn evaluat;
        private DataGridViewTextBoxColumn Calltime;
        private DataGridViewTextBoxColumn starttime;
        private DataGridViewTextBoxColumn Kfname;
        private DataGridViewTextBoxColumn type;
        private DataGridViewTextBoxColumn phone;
        private DataGridViewTextBoxColumn Kharea;
        private DataGridViewTextBoxColumn Khname;
        private DataGridViewTextBoxColumn channel;
        private DataGridView dataGridView1;
        private Button button3;
        private Button button4;

        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public CalllistQuery()
        {
            // Must run first so the controls exist before the binders and BindData read or fill
            // them.
            InitializeComponent();

            // Reads the TestGroup/Test section once; a non-empty isphonehide value replaces the
            // default 0, which turns masking on in BindData.
            NameValueCollection config = (NameValueCollection)ConfigurationManager.GetSection("TestGroup/Test");
            if (config["isphonehide"].ToString()!= "")
            {
                isphonehide = Convert.ToInt16(config["isphonehide"]);
            }

            try
            {
                // Order matters: the drop-downs and the default date range are set before BindData
                // reads them for the first query; any failure is logged and the form still opens.
                ddlDepart_Bind();
                talktime_Bind();
                keyword_Bind();
                channel_Bind();
                BindData();
            }
            catch (Exception err)
            {
                ToolsForm.writeLogo("初始化异常：", err.ToString());
            }
        }

        /// <summary>
        /// Runs two queries with the same WHERE fragments and parameters, so the grid and the count
        /// and duration labels always describe the same filtered rows.
        /// </summary>
        public void BindData()
        {
            #region 组织where条件
            string wherecond1 = "";
            string wherecond2 = "";
            string wherecond3 = "";
            string wherecond4 = "";
            string wherecond5 = "";
            string wherecond7 = "";
            string wherecond8 = "";
            string strSQL = "";
            DataTable output = null;
            DataSet Ds1 = null;
            // Named parameters for the text filters; the date and duration filters are placed in
            // the SQL text directly.
            List<KeyValuePair<string, object>> paramValues = new List<KeyValuePair<string, object>>();

            //座席
            if (this.comboBox1.SelectedItem == null)
            {
                wherecond1 = "";
            }
            else if (this.comboBox1.SelectedItem.ToString() == "全部座席")
            {
                wherecond1 = "";
            }
            else
            {
                // Any selection other than the all-agents entry filters on the agent name, after
                // passing it through MyCode.gb2312_iso8859 as the stored names are matched that
                // way.
                string strCode = this.comboBox1.SelectedItem.ToString();
                wherecond1 = " and t.Kfname = @kfname";
                paramValues.Add(new KeyValuePair<string, object>("@kfname", MyCode.gb2312_iso8859(strCode)));
            }

            //对话时间
            wherecond2 = " and t.logdate between '" + String.Format("{0:yyyy-MM-dd}", this.start_time.Value) + "'and '" + String.Format("{0:yyyy-MM-dd}", this.end_time.Value) + "' ";

            //客户名称，客户区域，电话等
            if (this.keyword.SelectedItem == null)
            {
                wherecond3 = "";
            }
            else if (this.keyword.SelectedItem.ToString() == "客户名称")
            {
                wherecond3 = " and t.Khname like @keyword";
                // The text is wrapped in % so it matches anywhere in the field; an empty box gives
                // "%%", which matches any non-null value.
                paramValues.Add(new KeyValuePair<string, object>("@keyword", "%" + MyCode.gb2312_iso8859(this.textBox1.Text) + "%"));
            }
            else if (this.keyword.SelectedItem.ToString() == "客户区域")
            {
                wherecond3 = " and t.Kharea like @keyword";
                paramValues.Add(new KeyValuePair<string, object>("@keyword", "%" + MyCode.gb2312_iso8859(this.textBox1.Text) + "%"));
            }
            else if (this.keyword.SelectedItem.ToString() == "电话号码")
            {
                wherecond3 = " and t.phone like @keyword";
                paramValues.Add(new KeyValuePair<string, object>("@keyword", "%" + MyCode.gb2312_iso8859(this.textBox1.Text) + "%"));
            }

            //线路通道
            if (this.comboBox5.SelectedItem == null)
            {
                wherecond4 = "";
            }
            else if (this.comboBox5.SelectedItem.ToString() != "")
            {
                // The channel number from call_status is compared as text; an empty selection adds
                // no filter.
                wherecond4 = " and t.no = @no";
                paramValues.Add(new KeyValuePair<string, object>("@no", this.comboBox5.SelectedItem.ToString()));
            }

            //来电，去电，留言等
            if (this.alltype.Checked)
            {
                wherecond5 = "";
            }
            else if (this.intype.Checked)
            {
                wherecond5 = " and t.type = 1";
            }
            else if (this.outype.Checked)
            {
                wherecond5 = " and t.type = 2";
            }
            else if (this.mestype.Checked)
            {
                wherecond5 = " and t.type = 3";
            }
            else
            {
                wherecond5 = "";
            }

            //通话时长
            if (this.textBox2.Text == "")
            {
                wherecond7 = "";
            }
            else
            {
                if (this.greatert.Checked)
                {
                    wherecond7 = " and t.calltime > " + (Convert.ToDouble(this.textBox2.Text) * 60).ToString();
                }
                else if (this.equalt.Checked)
                {
                    wherecond7 = " and t.calltime = " + (Convert.ToDouble(this.textBox2.Text) * 60).ToString();
                }
                else if (this.lesst.Checked)
                {
                    wherecond7 = " and t.calltime < " + (Convert.ToDouble(this.textBox2.Text) * 60).ToString();
                }
                else
                {
                    wherecond7 = "";
                }
            }
            // Soft-deleted records, those with a non-zero deletestatus, are always left out.
            wherecond8 = " and t.deletestatus = 0";

            #endregion

            #region 查询Sql

            // Returns 15 columns; start is turned from Unix seconds into a datetime, Calltime into
            // h:m:s, and the type and evaluat codes into Chinese labels, with evaluat 0 giving an
            // empty string.
            strSQL = @"select t.id,t.no, khname,Kharea
                  ,phone,VoiceName,(case t.`type` when 1 then '来电' when 2 then '呼出' when 3 then '留言' end) as calltype,VoiceName as detail
                  ,Kfname,FROM_UNIXTIME(start) `start`,sec_to_time(Calltime) Calltime,t.logdate,t.vistorid,t.remark,(case evaluat when 0 then '' when 1 then '非常满意' when 2 then '较好' when 3 then '一般' when 4 then '较差' when 5 then '恶劣' end) as evaluat from tbl_callrecord t  where 1=1 " 
                 + wherecond1 + " "
                 + wherecond2 + " "
                 + wherecond3 + " "
                 + wherecond4 + " "
                 + wherecond5 + " "
                 + wherecond7 + " "
                 + wherecond8
                 + " order by t.id desc";
            #endregion

            // ToParameters builds fresh parameter objects on each call, so this query and the
            // count query do not share them.
            this.Ds = MyEnum.DBDB.ExecuteQuery(CommandType.Text, strSQL, ToParameters(paramValues));

            // Masking runs when isphonehide is 0; it changes the data set itself, so exported data
            // is masked too.
            if (isphonehide == 0)
            {
                //号码部分隐藏显示
                for (int i = 0; i < Ds.Tables[0].Rows.Count; i++)
                {
                    string phone = Ds.Tables[0].Rows[i]["phone"].ToString();
                    string phoneY = "";

                    //处理号码的显示，第4至第8位*，其余照常显示
                    if (phone != null)
                    {
                        for (int j = 0; j < phone.Length; j++)
                        {

                            // Characters at positions 3 through 7 become stars: "13812345678"
                            // gives "138*****678"; a number of three characters or fewer is left
                            // as is.
                            if (j > 2 && j < 8)
                            {
                                phoneY = phoneY + "*";
                            }
                            else
                            {
                                phoneY = phoneY + phone.Substring(j, 1);
                            }
                        }
                    }
                    Ds.Tables[0].Rows[i]["phone"] = phoneY;

                }
            }


            //汉字转义
            if (Ds != null && Ds.Tables.Count > 0)
            {
                // The conversion works in place and returns the same table, so output ends up
                // being Ds.Tables[0] with three columns converted.
                output = this.tbConvertGb2312(Ds.Tables[0], "khname");
                output = this.tbConvertGb2312(Ds.Tables[0], "Kharea");
                output = this.tbConvertGb2312(Ds.Tables[0], "Kfname");

                //统计总共的录音数
                string sumsql = @"select count(1) as recordQty, sec_to_time(ifnull(sum(calltime),0)) as sumtime from tbl_callrecord t where 1=1 "
                + wherecond1 + " "
                + wherecond2 + " "
                + wherecond3 + " "
                + wherecond4 + " "
                + wherecond5 + " "
                + wherecond7 + " "
                + wherecond8;

                Ds1 = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sumsql, ToParameters(paramValues));

                if (Ds1 != null && Ds1.Tables.Count > 0)
                {
                    // Row 0 holds the count and the summed duration; ifnull makes the sum 00:00:00
                    // when no rows match.
                    callsum.Text = "查询结果列表：共 " + Ds1.Tables[0].Rows[0][0].ToString() + " 条";
                    label1.Text = "总通话时长：" + Ds1.Tables[0].Rows[0][1].ToString();
                }
                else
                {
                    callsum.Text = "查询结果列表：共 0 条";
                    label1.Text = "总通话时长：0小时0分钟0秒";
                }
            }

            // Binding the whole table also adds grid columns for fields the designer columns do
            // not cover, so a row has 15 cells.
            this.dataGridView1.DataSource = output.DefaultView;
        }

        /// <summary>
        /// Turns the name/value pairs into MySqlParameter objects in the same order; an empty list
        /// gives an empty array.
        /// </summary>
        private static MySqlParameter[] ToParameters(List<KeyValuePair<string, object>> values)
        {
            MySqlParameter[] parameters = new MySqlParameter[values.Count];
            for (int i = 0; i < values.Count; i++)
            {
                parameters[i] = new MySqlParameter(values[i].Key, values[i].Value);
            }
            return parameters;
        }

        #region 部门下拉框绑定
        /// <summary>
        /// Fills the agent drop-down with two fixed entries, then the active users of each
        /// department, with departments ordered by id and one query per department.
        /// </summary>
        private void ddlDepart_Bind()
        {
            string strSQL = "";
            string strSQL2 = "";
            DataSet dt1 = new DataSet();
            DataSet dt2 = new DataSet();

            if (GetOEMCP() == 950)
            {
                comboBox1.Items.Add(new ItemObject("全部座席", "-1"));
                comboBox1.Items.Add(new ItemObject("未定座席", "-9999"));
            }
            else
            {
                comboBox1.Items.Add(new ItemObject("全部座席", "-1"));
                comboBox1.Items.Add(new ItemObject("未定座席", "-9999"));
            }

            strSQL = "select distinct (select deptname from tbl_dept where id=u.department) deptname,department from tbl_user u where activestate = 0 order by department";
            dt1 = MyEnum.DBDB.ExecuteQuery(CommandType.Text, strSQL);
            foreach (DataRow dr1 in dt1.Tables[0].Rows)
            {
                strSQL2 = "select id,name from tbl_user where activestate = 0 and department=@department";
                dt2 = MyEnum.DBDB.ExecuteQuery(CommandType.Text, strSQL2, new MySqlParameter[] { new MySqlParameter("@department", dr1["department"]) });
                foreach (DataRow dr2 in dt2.Tables[0].Rows)
                {
                    // Names are shown after MyCode.iso8859_gb2312; the user id is kept as the
                    // item's value.
                    comboBox1.Items.Add(new ItemObject(MyCode.iso8859_gb2312(Convert.ToString(dr2["name"])), Convert.ToString(dr2["id"])));
                }
            }
        }
        #endregion

        #region 对话时间默认初始化
        /// <summary>
        /// Sets the default range to one day back from now until now.
        /// </summary>
        private void talktime_Bind()
        {
            this.start_time.Value = System.DateTime.Now.AddDays(-1);
            this.end_time.Value = System.DateTime.Now;
        }
        #endregion

        #region 关键词下拉框绑定

        /// <summary>
        /// Fills the keyword-type drop-down; BindData picks the column to search by the shown text,
        /// not by the stored value.
        /// </summary>
        private void keyword_Bind()
        {
            if (GetOEMCP() == 950)
            {
                keyword.Items.Add(new ItemObject("客户名称", "khname"));
                keyword.Items.Add(new ItemObject("客户区域", "kharea"));
                keyword.Items.Add(new ItemObject("电话号码", "phone"));
            }
            else
            {
                keyword.Items.Add(new ItemObject("客户名称", "khname"));
                keyword.Items.Add(new ItemObject("客户区域", "kharea"));
                keyword.Items.Add(new ItemObject("电话号码", "phone"));
            }

        }

        #endregion

        #region 线路通道下拉框绑定
        /// <summary>
        /// Lists every channel number in call_status, using the number as both text and value.
        /// </summary>
        private void channel_Bind()
        {
            string strSQL = "";
            DataSet dt1 = new DataSet();
            strSQL = "select no from call_status where 1 = 1";
            dt1 = MyEnum.DBDB.ExecuteQuery(CommandType.Text, strSQL);
            foreach (DataRow dr1 in dt1.Tables[0].Rows)
            {
                comboBox5.Items.Add(new ItemObject(Convert.ToString(dr1["no"]), Convert.ToString(dr1["no"])));
            }

        }
        #endregion

        #region 列值汉字转码
        /// <summary>
        /// Replaces each named column's value with its MyCode.iso8859_gb2312 form in place; cols
        /// may list several comma-separated names, and an empty table is returned unchanged.
        /// </summary>
        private DataTable tbConvertGb2312(DataTable sourceTB, string cols)
        {
            if (sourceTB.Rows.Count > 0)
            {
                string[] colsString = cols.Split(new Char[] { ',' });
                for (int i = 0; i < sourceTB.Rows.Count; i++)
                {
                    for (int j = 0; j < colsString.Length; j++)
                    {
                        sourceTB.Rows[i][colsString[j]] = MyCode.iso8859_gb2312(sourceTB.Rows[i][colsString[j]].ToString());
                    }
                }
            }
            return sourceTB;
        }
        #endregion

        /// <summary>
        /// 查询方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button2_Click(object sender, EventArgs e)
        {
            try
            {
                // Only format errors from the duration box are caught here; other failures
                // propagate.
                this.BindData();
            }
            catch (FormatException)
            {
                MessageBox.Show("通话时长请输入数字！");
            }
        }

        /// <summary>
        /// 导出Excel按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button1_Click(object sender, EventArgs e)
        {           
            // Exports the last query result, not the grid's current view.
            SaveAsExcelSetFile(Ds);
        }

        /// <summary>
        /// 导出方法
        /// </summary>
        /// <param name="p_ds"></param>
        private static void SaveAsExcelSetFile(object p_ds)
        {
            try
            {
                DataSet ds = (DataSet)p_ds;
                if (ds == null || ds.Tables.Count == 0)
                {
                    MessageBox.Show("没有可保存的数据");
                    return;
                }
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Title = "请选择文件存放路径";
                saveFileDialog.FileName = "电话记录";
                saveFileDialog.Filter = "Excel文档(*.xls)|*.xls";
                // Cancelling the dialog ends the export silently.
                if (!(saveFileDialog.ShowDialog() == DialogResult.OK))    //点了取消按钮就退出保存
                {
                    return;
                }
                // Lower-casing lets an upper-case extension pass the ".xls" check; the check looks
                // for the text anywhere in the path.
                string fName = saveFileDialog.FileName.ToLower();
                if (!fName.Contains(".xls"))
                {
                    fName += ".xls";
                }
                // Rejects a path whose last segment is only ".xls": "c:\x\.xls" leaves "\.xls" of
                // length 5 and is refused, while "c:\x\a.xls" leaves 6 characters and passes.
                if (fName.Substring(fName.LastIndexOf(System.IO.Path.DirectorySeparatorChar)).Length <= 5)
                {
                    MessageBox.Show("文件保存失败，文件名不能为空！");
                    return;
                }
                if (saveFileDialog.FileName != "")
                {
                    // Creates the Excel application by class id; if it cannot be created an
                    // exception goes to the catch below, which shows it.
                    Microsoft.Office.Interop.Excel.Application excel =
                           (Microsoft.Office.Interop.Excel.Application)Activator.CreateInstance(
                            System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
                    if (excel == null)
                    {
                        MessageBox.Show("无法创建Excel对象，可能您的机器未安装Excel");
                        return;
                    }
                    MessageBox.Show("正在导出数据，请稍候...");
                    DateTime t1 = System.DateTime.Now;
                    Microsoft.Office.Interop.Excel.Workbooks workbooks = excel.Workbooks;
                    // The new workbook starts with a single worksheet.
                    Microsoft.Office.Interop.Excel.Workbook workbook = workbooks.Add(Microsoft.Office.Interop.Excel.XlWBATemplate.xlWBATWorksheet);
                    Microsoft.Office.Interop.Excel.Worksheet worksheet = null;
                    object missing = System.Reflection.Missing.Value;
                    for (int k = 0; k < ds.Tables.Count; k++)
                    {
                        DataTable dtemp = ds.Tables[k];
                        // After Sheets.Add the new sheet becomes the active one, so each later
                        // table lands on its own sheet.
                        worksheet = (Microsoft.Office.Interop.Excel.Worksheet)workbook.ActiveSheet;
                        worksheet.Name = dtemp.TableName;
                        for (int j = 1; j <= dtemp.Columns.Count; j++)
                        {
                            worksheet.Cells[1, j] = dtemp.Columns[j - 1].Caption.ToString();
                        }
                        for (int i = 1; i <= dtemp.Rows.Count; i++)
                        {
                            for (int j = 1; j <= dtemp.Columns.Count; j++)
                            {
                                worksheet.Cells[i + 1, j] = dtemp.Rows[i - 1][j - 1].ToString();
                            }
                        }
                        // A sheet is added only between tables, so the workbook has one sheet per
                        // table.
                        if (k < ds.Tables.Count - 1)
                        {
                            workbook.Sheets.Add(missing, missing, 1, Microsoft.Office.Interop.Excel.XlSheetType.xlWorksheet);
                        }
                    }
                    // Marking the workbook saved keeps Excel from asking to save when it is closed
                    // below.
                    workbook.Saved = true;
                    workbook.SaveCopyAs(saveFileDialog.FileName);
                    // COM objects are released from worksheet down to the application, then Quit
                    // and GC.Collect let the Excel process end.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(worksheet);
                    worksheet = null;
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(workbook);
                    workbook = null;
                    workbooks.Close();
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(workbooks);
                    workbooks = null;
                    excel.Quit();
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(excel);
                    excel = null;
                    GC.Collect();
                    DateTime t2 = System.DateTime.Now;
                    int t = (int)(t2 - t1).TotalSeconds;
                    // Elapsed whole seconds are split into minutes and seconds: 75 gives "1分15秒".
                    MessageBox.Show("数据导出完毕,用时" + (t / 60).ToString() + "分" + (t % 60).ToString() + "秒");
                }
            }
            catch (Exception ex)
            {
                // Any export failure shows the full exception text.
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// 播放回访录音
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dataGridView1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            try
            {
                // Acts only when exactly 15 cells are selected, the width of one full result row;
                // anything else is ignored here without a message.
                if (dataGridView1.SelectedCells.Count == 15)
                {
                    IniUtility.FilePath = "aofaxconfig.ini";
                    // SelectedCells[10] is taken as the recording file name and SelectedCells[6]
                    // as the date for its folder.
                    this.fmp3 = this.dataGridView1.SelectedCells[10].Value.ToString();

                    // The base folder comes from the vocname key of the aofaxvoc section in
                    // aofaxconfig.ini.
                    this.fpath = IniUtility.GetIniKeyValue("aofaxvoc", "vocname");  //aofaxconfig.ini文件，放在启动目录下

                    this.fullpath = "";
                    if (this.fmp3 != "")
                    {
                        // The path is the base folder, an eight-digit yyyyMMdd day folder, a
                        // backslash and the file name; the base folder must end with its own
                        // separator.
                        this.fullpath = this.fpath + String.Format("{0:yyyyMMdd}", this.dataGridView1.SelectedCells[6].Value) + @"\" + this.fmp3;
                    }
                    else
                    {
                        this.fullpath = "";
                    }

                    // A missing file or an empty file name means nothing is played and no message
                    // is shown.
                    if (File.Exists(fullpath))
                    {
                        Music.PlayMusic(fullpath);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("播放录音失败：" + ex.Message);
            }
        }

        /// <summary>
        /// 播放
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button4_Click(object sender, EventArgs e)
        {
            try
            {
                // Same path building as the double-click handler, but a selection other than one
                // full row shows a prompt.
                if (dataGridView1.SelectedCells.Count == 15)
                {
                    IniUtility.FilePath = "aofaxconfig.ini";
                    this.fmp3 = this.dataGridView1.SelectedCells[10].Value.ToString();

                    this.fpath = IniUtility.GetIniKeyValue("aofaxvoc", "vocname");  //aofaxconfig.ini文件，放在启动目录下

                    this.fullpath = "";
                    if (this.fmp3 != "")
                    {
                        this.fullpath = this.fpath + String.Format("{0:yyyyMMdd}", this.dataGridView1.SelectedCells[6].Value) + @"\" + this.fmp3;
                    }
                    else
                    {
                        this.fullpath = "";
                    }

                    if (File.Exists(fullpath))
                    {
                        Music.PlayMusic(fullpath);
                    }
                }
                else
                {
                    MessageBox.Show("请选择一行电话记录进行播放！");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("播放录音失败：" + ex.Message);
            }
        }

        /// <summary>
        /// 停止
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button3_Click(object sender, EventArgs e)
        {
            try
            {
                // Rebuilds the selected row's path and stops that file, so the same row must still
                // be selected to stop it.
                if (dataGridView1.SelectedCells.Count == 15)
                {
                    IniUtility.FilePath = "aofaxconfig.ini";
                    this.fmp3 = this.dataGridView1.SelectedCells[10].Value.ToString();

                    this.fpath = IniUtility.GetIniKeyValue("aofaxvoc", "vocname");  //aofaxconfig.ini文件，放在启动目录下

                    this.fullpath = "";
                    if (this.fmp3 != "")
                    {
                        this.fullpath = this.fpath + String.Format("{0:yyyyMMdd}", this.dataGridView1.SelectedCells[6].Value) + @"\" + this.fmp3;
                    }
                    else
                    {
                        this.fullpath = "";
                    }

                    if (File.Exists(fullpath))
                    {
                        Music.StopMusic(fullpath);
                    }
                }
                else
                {
                    MessageBox.Show("请选择一行电话记录进行停止！");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("停止播放失败：" + ex.Message);
            }
        }




        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            // components is only created by designer code when a form uses components, so it can
            // be null here.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.panel2 = new System.Windows.Forms.Panel();
			this.lesst = new System.Windows.Forms.RadioButton();
			this.greatert = new System.Windows.Forms.RadioButton();
			this.equalt = new System.Windows.Forms.RadioButton();
			this.panel1 = new System.Windows.Forms.Panel();
			this.outype = new System.Windows.Forms.RadioButton();
			this.alltype = new System.Windows.Forms.RadioButton();
			this.intype = new System.Windows.Forms.RadioButton();
			this.mestype = new System.Windows.Forms.RadioButton();
			this.end_time = new System.Windows.Forms.DateTimePicker();
			this.start_time = new System.Windows.Forms.DateTimePicker();
			this.label1 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.comboBox5 = new System.Windows.Forms.ComboBox();
			this.label8 = new System.Windows.Forms.Label();
			this.textBox2 = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.button2 = new System.Windows.Forms.Button();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.keyword = new System.Windows.Forms.ComboBox();
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.callsum = new System.Windows.Forms.Label();
			this.button1 = new System.Windows.Forms.Button();
			this.evaluat = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.Calltime = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.starttime = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.Kfname = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.type = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.phone = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.Kharea = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.Khname = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.channel = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataGridView1 = new System.Windows.Forms.DataGridView();
			this.button3 = new System.Windows.Forms.Button();
			this.button4 = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.panel2);
			this.groupBox1.Controls.Add(this.panel1);
			this.groupBox1.Controls.Add(this.end_time);
			this.groupBox1.Controls.Add(this.start_time);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.label9);
			this.groupBox1.Controls.Add(this.comboBox5);
			this.groupBox1.Controls.Add(this.label8);
			this.groupBox1.Controls.Add(this.textBox2);
			this.groupBox1.Controls.Add(this.label7);
			this.groupBox1.Controls.Add(this.label6);
			this.groupBox1.Controls.Add(this.button2);
			this.groupBox1.Controls.Add(this.textBox1);
			this.groupBox1.Controls.Add(this.label5);
			this.groupBox1.Controls.Add(this.label4);
			this.groupBox1.Controls.Add(this.keyword);
			this.groupBox1.Controls.Add(this.comboBox1);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Location = new System.Drawing.Point(4, 1);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(783, 115);
			this.groupBox1.TabIndex = 1;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "查询条件";
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.lesst);
			this.panel2.Controls.Add(this.greatert);
			this.panel2.Controls.Add(this.equalt);
			this.panel2.Location = new System.Drawing.Point(79, 88);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(141, 21);
			this.panel2.TabIndex = 24;
			// 
			// lesst
			// 
			this.lesst.AutoSize = true;
			this.lesst.Location = new System.Drawing.Point(94, 3);
			this.lesst.Name = "lesst";
			this.lesst.Size = new System.Drawing.Size(47, 16);
			this.lesst.TabIndex = 16;
			this.lesst.TabStop = true;
			this.lesst.Text = "小于";
			this.lesst.UseVisualStyleBackColor = true;
			// 
			// greatert
			// 
			this.greatert.AutoSize = true;
			this.greatert.Location = new System.Drawing.Point(2, 3);
			this.greatert.Name = "greatert";
			this.greatert.Size = new System.Drawing.Size(47, 16);
			this.greatert.TabIndex = 14;
			this.greatert.TabStop = true;
			this.greatert.Text = "大于";
			this.greatert.UseVisualStyleBackColor = true;
			// 
			// equalt
			// 
			this.equalt.AutoSize = true;
			this.equalt.Location = new System.Drawing.Point(48, 3);
			this.equalt.Name = "equalt";
			this.equalt.Size = new System.Drawing.Size(47, 16);
			this.equalt.TabIndex = 15;
			this.equalt.TabStop = true;
			this.equalt.Text = "等于";
			this.equalt.UseVisualStyleBackColor = true;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.outype);
			this.panel1.Controls.Add(this.alltype);
			this.panel1.Controls.Add(this.intype);
			this.panel1.Controls.Add(this.mestype);
			this.panel1.Location = new System.Drawing.Point(79, 67);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(191, 18);
			this.panel1.TabIndex = 23;
			// 
			// outype
			// 
			this.outype.AutoSize = true;
			this.outype.Location = new System.Drawing.Point(94, 0);
			this.outype.Name = "outype";
			this.outype.Size = new System.Drawing.Size(47, 16);
			this.outype.TabIndex = 20;
			this.outype.TabStop = true;
			this.outype.Text = "呼出";
			this.outype.UseVisualStyleBackColor = true;
			// 
			// alltype
			// 
			this.alltype.AutoSize = true;
			this.alltype.Location = new System.Drawing.Point(2, 0);
			this.alltype.Name = "alltype";
			this.alltype.Size = new System.Drawing.Size(47, 16);
			this.alltype.TabIndex = 18;
			this.alltype.TabStop = true;
			this.alltype.Text = "全部";
			this.alltype.UseVisualStyleBackColor = true;
			// 
			// intype
			// 
			this.intype.AutoSize = true;
			this.intype.Location = new System.Drawing.Point(48, 0);
			this.intype.Name = "intype";
			this.intype.Size = new System.Drawing.Size(47, 16);
			this.intype.TabIndex = 19;
			this.intype.TabStop = true;
			this.intype.Text = "来电";
			this.intype.UseVisualStyleBackColor = true;
			// 
			// mestype
			// 
			this.mestype.AutoSize = true;
			this.mestype.Location = new System.Drawing.Point(140, 1);
			this.mestype.Name = "mestype";
			this.mestype.Size = new System.Drawing.Size(47, 16);
			this.mestype.TabIndex = 21;
			this.mestype.TabStop = true;
			this.mestype.Text = "留言";
			this.mestype.UseVisualStyleBackColor = true;
			// 
			// end_time
			// 
			this.end_time.CustomFormat = "yyyy-MM-dd HH:mm:ss ";
			this.end_time.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.end_time.Location = new System.Drawing.Point(465, 16);
			this.end_time.Name = "end_time";
			this.end_time.Size = new System.Drawing.Size(140, 21);
			this.end_time.TabIndex = 22;
			// 
			// start_time
			// 
			this.start_time.CustomFormat = "yyyy-MM-dd HH:mm:ss ";
			this.start_time.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.start_time.Location = new System.Drawing.Point(284, 16);
			this.start_time.Name = "start_time";
			this.start_time.Size = new System.Drawing.Size(140, 21);
			this.start_time.TabIndex = 4;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(608, 92);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(155, 12);
			this.label1.TabIndex = 4;
			this.label1.Text = "总通话时长：0小时0分钟0秒";
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(436, 91);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(29, 12);
			this.label9.TabIndex = 17;
			this.label9.Text = "分钟";
			// 
			// comboBox5
			// 
			this.comboBox5.FormattingEnabled = true;
			this.comboBox5.Location = new System.Drawing.Point(511, 42);
			this.comboBox5.Name = "comboBox5";
			this.comboBox5.Size = new System.Drawing.Size(94, 20);
			this.comboBox5.TabIndex = 13;
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(436, 46);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(53, 12);
			this.label8.TabIndex = 12;
			this.label8.Text = "通道号：";
			// 
			// textBox2
			// 
			this.textBox2.Location = new System.Drawing.Point(221, 88);
			this.textBox2.Name = "textBox2";
			this.textBox2.Size = new System.Drawing.Size(203, 21);
			this.textBox2.TabIndex = 11;
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(10, 94);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(65, 12);
			this.label7.TabIndex = 10;
			this.label7.Text = "通话时长：";
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(10, 69);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(65, 12);
			this.label6.TabIndex = 9;
			this.label6.Text = "来电呼出：";
			// 
			// button2
			// 
			this.button2.Location = new System.Drawing.Point(530, 86);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(75, 23);
			this.button2.TabIndex = 4;
			this.button2.Text = "查询";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// textBox1
			// 
			this.textBox1.Location = new System.Drawing.Point(221, 42);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(203, 21);
			this.textBox1.TabIndex = 8;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(436, 21);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(17, 12);
			this.label5.TabIndex = 6;
			this.label5.Text = "至";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(219, 20);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(65, 12);
			this.label4.TabIndex = 4;
			this.label4.Text = "对话时间：";
			// 
			// keyword
			// 
			this.keyword.FormattingEnabled = true;
			this.keyword.Location = new System.Drawing.Point(82, 43);
			this.keyword.Name = "keyword";
			this.keyword.Size = new System.Drawing.Size(133, 20);
			this.keyword.TabIndex = 3;
			// 
			// comboBox1
			// 
			this.comboBox1.FormattingEnabled = true;
			this.comboBox1.Location = new System.Drawing.Point(82, 17);
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new System.Drawing.Size(131, 20);
			this.comboBox1.TabIndex = 2;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(10, 46);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(65, 12);
			this.label3.TabIndex = 1;
			this.label3.Text = "查询条件：";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(10, 21);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(65, 12);
			this.label2.TabIndex = 0;
			this.label2.Text = "选择座席：";
			// 
			// callsum
			// 
			this.callsum.AutoSize = true;
			this.callsum.Location = new System.Drawing.Point(12, 124);
			this.callsum.Name = "callsum";
			this.callsum.Size = new System.Drawing.Size(131, 12);
			this.callsum.TabIndex = 2;
			this.callsum.Text = "查询结果列表：共 0 条";
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(712, 120);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.TabIndex = 3;
			this.button1.Text = "导出";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// evaluat
			// 
			this.evaluat.DataPropertyName = "evaluat";
			this.evaluat.HeaderText = "座席评价";
			this.evaluat.Name = "evaluat";
			this.evaluat.Width = 80;
			// 
			// Calltime
			// 
			this.Calltime.DataPropertyName = "Calltime";
			this.Calltime.HeaderText = "通话时长";
			this.Calltime.Name = "Calltime";
			this.Calltime.Width = 80;
			// 
			// starttime
			// 
			this.starttime.DataPropertyName = "start";
			this.starttime.HeaderText = "开始时间";
			this.starttime.Name = "starttime";
			this.starttime.Width = 110;
			// 
			// Kfname
			// 
			this.Kfname.DataPropertyName = "Kfname";
			this.Kfname.HeaderText = "座席";
			this.Kfname.Name = "Kfname";
			this.Kfname.Width = 60;
			// 
			// type
			// 
			this.type.DataPropertyName = "calltype";
			this.type.HeaderText = "来电呼出";
			this.type.Name = "type";
			this.type.Width = 80;
			// 
			// phone
			// 
			this.phone.DataPropertyName = "phone";
			this.phone.HeaderText = "电话号码";
			this.phone.Name = "phone";
			this.phone.Width = 90;
			// 
			// Kharea
			// 
			this.Kharea.DataPropertyName = "Kharea";
			this.Kharea.HeaderText = "客户区域";
			this.Kharea.Name = "Kharea";
			// 
			// Khname
			// 
			this.Khname.DataPropertyName = "khname";
			this.Khname.HeaderText = "客户名称";
			this.Khname.Name = "Khname";
			this.Khname.Width = 90;
			// 
			// channel
			// 
			this.channel.DataPropertyName = "no";
			this.channel.HeaderText = "通道";
			this.channel.Name = "channel";
			this.channel.Width = 60;
			// 
			// dataGridView1
			// 
			this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.channel,
            this.Khname,
            this.Kharea,
            this.phone,
            this.type,
            this.Kfname,
            this.starttime,
            this.Calltime,
            this.evaluat});
			this.dataGridView1.Location = new System.Drawing.Point(4, 147);
			this.dataGridView1.Name = "dataGridView1";
			this.dataGridView1.RowTemplate.Height = 23;
			this.dataGridView1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.dataGridView1.Size = new System.Drawing.Size(783, 323);
			this.dataGridView1.TabIndex = 0;
			this.dataGridView1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.dataGridView1_MouseDoubleClick);
			// 
			// button3
			// 
			this.button3.Location = new System.Drawing.Point(631, 120);
			this.button3.Name = "button3";
			this.button3.Size = new System.Drawing.Size(75, 23);
			this.button3.TabIndex = 4;
			this.button3.Text = "停止";
			this.button3.UseVisualStyleBackColor = true;
			this.button3.Click += new System.EventHandler(this.button3_Click);
			// 
			// button4
			// 
			this.button4.Location = new System.Drawing.Point(550, 120);
			this.button4.Name = "button4";
			this.button4.Size = new System.Drawing.Size(75, 23);
			this.button4.TabIndex = 5;
			this.button4.Text = "播放";
			this.button4.UseVisualStyleBackColor = true;
			this.button4.Click += new System.EventHandler(this.button4_Click);
			// 
			// CalllistQuery
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(789, 473);
			this.Controls.Add(this.button4);
			this.Controls.Add(this.button3);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.callsum);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.dataGridView1);
			this.MaximizeBox = false;
			this.Name = "CalllistQuery";
			this.Text = "电话记录查询";
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

        }

        #endregion

    }
}
