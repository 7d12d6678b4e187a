/*
 * Sends and receives SMS for the form's call channels over one of two routes chosen by the
 * sendsmssetting field: 0 drives a GSM modem on a serial port through sendsmsat, and 1 calls an
 * HTTP platform whose base address comes from the SMSPlatformURL app setting. The HTTP senders
 * read an account from the first qualifying tbl_enterpriseu row and sign each request with a
 * password hashed twice by jiami together with a timestamp key. The per-call flows (sendsms,
 * TripDial) and the bulk overload of SendSMSInfo check permission or load a template, send, and
 * then write the outcome to tbl_sendsms. ReceiveSMSInfo, run by a timer handler, pulls replies
 * from the platform into the same table, while ReceiveSMSInfoByCat reads and logs messages held on
 * the modem. Form fields such as returnval, fromcontent, tocontent and dssms are overwritten by
 * these methods, so a caller sees whatever the last call left there.
 */
using System;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using System.IO;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Net;
using MySql.Data.MySqlClient;


namespace TorlaTo
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// 国信赞天短信发送类
        /// </summary>
        /// <param name="phone"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public int SendSMSInfo(string phone, string content)
        {
            // -99 survives only when an exception is caught; every handled path below sets 1 or 2.
            int rlt = -99;
            try
            {
                // The account comes from the first row whose user name and password are both
                // non-empty; with no such row the method logs a permission message and returns 2.
                DataSet ds = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select SMSUserName,SMSPassword from tbl_enterpriseu where SMSUserName!='' and SMSPassword!=''");
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    string username = ds.Tables[0].Rows[0]["SMSUserName"].ToString();//系统账号
                    string password = ds.Tables[0].Rows[0]["SMSPassword"].ToString();//系统密码
                    // tkey is the current local time as 14 digits; the same value goes into the
                    // URL and into the password hash, so both must use this one variable.
                    string tkey = System.DateTime.Now.ToString("yyyyMMddHHmmss");//时间戳
                    // The content is converted by Tool.GB2312ToUTF8 and then concatenated into the
                    // query string as returned.
                    content = Tool.GB2312ToUTF8(content);
                    // The password sent is lower(jiami(lower(jiami(password)) + tkey)). jiami
                    // yields upper-case hex, so both ToLower calls fix the exact text that is
                    // hashed and sent; dropping either one changes the digest.
                    string PushURL = System.Web.Configuration.WebConfigurationManager.AppSettings["SMSPlatformURL"] + "sendSms.do?username=" + username + "&tkey=" + tkey + "&password=" + this.jiami(this.jiami(password).ToLower() + tkey).ToLower() + "&mobile=" + phone + "&content=" + content + "&productid=" + productid;
                    // The logged copy of the URL has everything after "password=" up to the next
                    // "&" replaced by asterisks.
                    ToolsForm.writeLogo("发送短信", "smsURL=" + System.Text.RegularExpressions.Regex.Replace(PushURL, "password=[^&]*", "password=***"));
                    string iResult = "";
                    // The platform's reply text is logged together with the phone before it is
                    // parsed.
                    iResult = Tool.PostData3(PushURL);
                    ToolsForm.writeLogo("平台挂机发送短信,号码:", phone.ToString() + ",短信平台返回参数:" + iResult.ToString());
                    // The result is 1 only when the reply splits into exactly two comma fields and
                    // the first is "1": "1,x" gives 1, "0,x" gives 2, and "1" or "1,x,y" give 2.
                    if (iResult.Split(',').Length == 2)
                    {
                        if (iResult.Split(',')[0].ToString() == "1")
                            rlt = 1;
                        else
                            rlt = 2;
                    }
                    else
                        rlt = 2;
                }
                else
                {
                    rlt = 2;
                    ToolsForm.writeLogo("短信发送失败提示：", "您没有短信平台使用权限！");
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged and the result stays -99.
                ToolsForm.writeLogo("短信发送异常：", ex.Message);
            }
            return rlt;
        }

        /// <summary>
        /// MD5加密
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public string jiami(string code)
        {
            // Returns the MD5 digest of the string as upper-case hex text.
            return FormsAuthentication.HashPasswordForStoringInConfigFile(code, "MD5");
        }

        /// <summary>
        /// 中文转码
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string UrlEncode(string str)
        {
            // Builds a percent-encoded form of the whole string, not just the characters that need
            // escaping.
            System.Text.StringBuilder result = new System.Text.StringBuilder();
            byte[] encodedBytes = System.Text.Encoding.UTF8.GetBytes(str);
            // Every UTF-8 byte is escaped, ASCII included, with lower-case hex: "a中" becomes
            // "%61%e4%b8%ad".
            for (int i = 0; i < encodedBytes.Length; i++)
            {
                result.Append("%" + encodedBytes[i].ToString("x2"));
            }
            return result.ToString();
        }

        #region 漫游追呼短信发送

        /// <summary>
        /// 漫游追呼短信发送权限
        /// </summary>
        /// <param name="userid"></param>
        /// <returns></returns>
        private bool sendTripSmsRight(string userid)
        {
            string sql = "";
            // Only rows with activestate 0 and the given login name are considered.
            sql = "select smswitch,smsright,name from TBL_User where activestate=0 and logname =@logname";
            try
            {
                DataSet ds = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sql, new MySqlParameter[] { new MySqlParameter("@logname", userid) });
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    // Only an smswitch value of "2" denies sending; any other value, including
                    // empty, allows it.
                    if (ds.Tables[0].Rows[0]["smswitch"].ToString() == "2") return false;
                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                // A database failure denies sending rather than allowing it.
                ToolsForm.writeLogo("短信发送权限控制", ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 漫游追呼短信发送方法
        /// </summary>
        /// <param name="phone"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public int SendSMSInfo2(string phone, string content)
        {
            int rlt = -99;
            // returnval is cleared first so that after an early failure or an exception callers
            // see "" instead of an earlier reply.
            returnval = "";
            try
            {
                DataSet ds = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select SMSUserName,SMSPassword from tbl_enterpriseu where SMSUserName!='' and SMSPassword!=''");
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    string username = ds.Tables[0].Rows[0]["SMSUserName"].ToString();//系统账号
                    string password = ds.Tables[0].Rows[0]["SMSPassword"].ToString();//系统密码
                    string tkey = System.DateTime.Now.ToString("yyyyMMddHHmmss");//时间戳
                    content = Tool.GB2312ToUTF8(content);
                    string PushURL = System.Web.Configuration.WebConfigurationManager.AppSettings["SMSPlatformURL"] + "sendSms.do?username=" + username + "&tkey=" + tkey + "&password=" + this.jiami(this.jiami(password).ToLower() + tkey).ToLower() + "&mobile=" + phone + "&content=" + content + "&productid=" + productid;
                    // Unlike SendSMSInfo, the raw platform reply is kept in the returnval field
                    // and is not logged.
                    returnval = Tool.PostData3(PushURL);

                    if (returnval.Split(',').Length == 2)
                    {
                        if (returnval.Split(',')[0].ToString() == "1")
                            rlt = 1;
                        else
                            rlt = 2;
                    }
                    else
                        rlt = 2;
                }
                else
                {
                    rlt = 2;
                    ToolsForm.writeLogo("短信发送失败提示：", "您没有短信平台使用权限！");
                }
            }
            catch (Exception ex)
            {
                // The full exception text is logged and the result stays -99.
                ToolsForm.writeLogo("漫游追呼短信异常", ex.ToString());
            }
            return rlt;
        }

        /// <summary>
        /// Fetches the given address with a GET request and leaves the whole response body in
        /// returnval, or "" on any failure, including a null url. It shares returnval with
        /// SendSMSInfo2, so the two overwrite each other's result.
        /// </summary>
        public void httpgetjson(object url)
        {
            try
            {
                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url.ToString());
                using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                using (Stream stream = resp.GetResponseStream())
                {
                    //获取内容
                    Encoding myencoding = Encoding.GetEncoding("utf-8");
                    StreamReader reader = new StreamReader(stream, myencoding);
                    // The body is decoded as UTF-8 and read in one piece.
                    returnval = reader.ReadToEnd();
                }
            }
            catch (Exception)
            {
                returnval = "";
            }

        }

        /// <summary>
        /// Sends the trip-call SMS for a channel: it fills the tripcontent template with the
        /// channel's caller data, sends it over the route picked by sendsmssetting, and logs the
        /// send in tbl_sendsms.
        /// </summary>
        private void TripDial(int linkch, string phone)
        {
            try
            {
                // The second comma field of wxShowPhone must be "1"; if wxShowPhone has no comma
                // the index throws and the catch at the end only logs it.
                if (wxShowPhone.Split(',')[1] == "1")
                {
                    // The channel's stored phone, area, customer name, call count and last agent
                    // name fill the template placeholders.
                    String neiwei = ChState[linkch].phone;
                    String bendi = ChState[linkch].area;
                    String xingming = ChState[linkch].khname;
                    String hjs = ChState[linkch].callnum.ToString();
                    String gh = ChState[linkch].lastkfname;
                    // Only 11-character numbers starting with "1" go further; others are skipped
                    // silently, and an empty phone throws in Substring and is logged by the catch.
                    if (phone.Substring(0, 1) == "1" && phone.Length == 11)
                    {
                        // Permission is checked against the login name held in the channel's
                        // UserID.
                        if (sendTripSmsRight(ChInfo[linkch].UserID))
                        {
                            DataSet dsa = null;
                            // The first row of tbl_setsms supplies the template; if the table has
                            // no rows, Rows[0] throws and nothing is sent or logged.
                            dsa = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select tripcontent from tbl_setsms ");
                            if (dsa != null && dsa.Tables.Count > 0)
                            {
                                // The template is written into the fromcontent field, the same
                                // field sendsms uses for type 1 calls, and stays there until
                                // sendsms reloads it.
                                this.fromcontent = MyCode.iso8859_gb2312(dsa.Tables[0].Rows[0]["tripcontent"].ToString());
                            }

                            string content = "";
                            int result = 0;
                            String SSMSqlok = "";
                            content = fromcontent;
                            // An empty template sends nothing and writes no log row.
                            if (content != "")
                            {
                                // Setting 0 sends through the modem, 1 through the HTTP platform;
                                // any other value sends nothing.
                                if (sendsmssetting == 0)
                                {
                                    if (wxShowPhone.Split(',')[1] == "1")
                                    {
                                        // Each placeholder is replaced in order: AAA area, BBB
                                        // channel phone, CCC name, DDD call count, EEE last agent
                                        // name, FFF current time as MM-dd HH:mm. With area "X" and
                                        // call count 3, "AAA called DDD times" becomes "X called 3
                                        // times".
                                        content = content.Replace("AAA", bendi).Replace("BBB", neiwei).Replace("CCC", xingming).Replace("DDD", hjs).Replace("EEE", gh).Replace("FFF", DateTime.Now.ToString("MM-dd HH:mm"));
                                        result = sendsmsat(phone, content);
                                        SSMSqlok = "insert into tbl_sendsms(content,phone,type,khname,kharea,sendtime,logdate,adduserid,State) values(@content,@phone,1,@khname,@kharea,@sendtime,@logdate,@adduserid,@state)";
                                        // The log row stores the channel's own phone (neiwei) in
                                        // the phone column with type 1, and the modem result as
                                        // its state.
                                        MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, SSMSqlok, new MySqlParameter[] { new MySqlParameter("@content", MyCode.ConvertBaseStr(content)), new MySqlParameter("@phone", neiwei), new MySqlParameter("@khname", MyCode.gb2312_iso8859(xingming)), new MySqlParameter("@kharea", MyCode.gb2312_iso8859(bendi)), new MySqlParameter("@sendtime", DateTime.Now.ToString()), new MySqlParameter("@logdate", System.DateTime.Now.ToString("yyyy-MM-dd")), new MySqlParameter("@adduserid", ChInfo[linkch].UserID.ToString()), new MySqlParameter("@state", result) });
                                    }
                                }
                                else if (sendsmssetting == 1)
                                {
                                    if (wxShowPhone.Split(',')[1] == "1")
                                    {
                                        content = content.Replace("AAA", bendi).Replace("BBB", neiwei).Replace("CCC", xingming).Replace("DDD", hjs).Replace("EEE", gh).Replace("FFF", DateTime.Now.ToString("MM-dd HH:mm"));
                                        // Going through SendSMSInfo2 also leaves the platform
                                        // reply in returnval.
                                        result = SendSMSInfo2(phone, content);
                                        SSMSqlok = "insert into tbl_sendsms(content,phone,type,khname,kharea,sendtime,logdate,adduserid,State) values(@content,@phone,1,@khname,@kharea,@sendtime,@logdate,@adduserid,@state)";
                                        MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, SSMSqlok, new MySqlParameter[] { new MySqlParameter("@content", MyCode.ConvertBaseStr(content)), new MySqlParameter("@phone", neiwei), new MySqlParameter("@khname", MyCode.gb2312_iso8859(xingming)), new MySqlParameter("@kharea", MyCode.gb2312_iso8859(bendi)), new MySqlParameter("@sendtime", DateTime.Now.ToString()), new MySqlParameter("@logdate", System.DateTime.Now.ToString("yyyy-MM-dd")), new MySqlParameter("@adduserid", ChInfo[linkch].UserID.ToString()), new MySqlParameter("@state", result) });
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the method; whether a send or a log row already happened
                // depends on where it was thrown.
                ToolsForm.writeLogo("TripDial异常：", ex.ToString());
            }
        }
        #endregion

        /// <summary>
        /// 国信赞天短信发送类
        /// </summary>
        /// <param name="phone"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public int SendSMSInfo(string phone, string content,string logname)
        {
            // -99 is returned when an exception occurs before a result is set or when
            // sendsmssetting is neither 0 nor 1.
            int rlt = -99;
            try
            {
                
                string entid = Enterid.ToString();
                string resendNum = "";
                string cityName = "";
                // One send time is taken up front, so every row logged by the platform route
                // shares it; the modem route takes a fresh time per row.
                string sendtime = System.DateTime.Now.ToString();
                string state = "2";
                // Bulk sends are logged with type "2".
                string type = "2";
                // The platform route's log date uses the culture's short date format, while the
                // modem route uses yyyy-MM-dd.
                string logdate = System.DateTime.Now.ToShortDateString();

                // The phone argument is a comma-separated list; each entry gets its own city
                // lookup and log row.
                string[] phones = phone.Split(',');
                for (int x = 0; x < phones.Length; x++)
                {
                    string sqlstr = "select city from tbl_telsource where num=@num";
                    // The first seven characters of each number are the lookup key; a number
                    // shorter than seven characters throws, so the whole method ends at the catch
                    // with -99 before anything is sent.
                    DataSet dsphone = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sqlstr, new MySqlParameter[] { new MySqlParameter("@num", phones[x].Substring(0, 7)) });
                    if (dsphone != null && dsphone.Tables.Count > 0 && dsphone.Tables[0].Rows.Count > 0)
                    {
                        // One entry is appended per phone, empty when no city is found, so the
                        // split list stays aligned with phones by index.
                        cityName = cityName + MyCode.iso8859_gb2312(dsphone.Tables[0].Rows[0]["city"].ToString()) + ",";
                    }
                    else
                    {
                        cityName = cityName + ",";
                    }
                    dsphone.Dispose();
                }

                // The trailing comma is dropped. For two numbers where only the first has city
                // "A", "A,," becomes "A,", which splits into ["A", ""], one entry per phone.
                if (cityName.Length > 0)
                {
                    cityName = cityName.Substring(0, cityName.Length - 1);
                }

                if (sendsmssetting == 1)
                {
                    string sqlstr = "insert into tbl_sendsms(enterid,content,phone,khname,kharea,sendtime,state,type,logdate,adduserid)values(@enterid,@content,@phone,@khname,@kharea,@sendtime,@state,@type,@logdate,@adduserid)";
                    DataSet ds = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select SMSUserName,SMSPassword from tbl_enterpriseu where SMSUserName!='' and SMSPassword!=''");
                    if (ds != null && ds.Tables[0].Rows.Count > 0)
                    {
                        string username = ds.Tables[0].Rows[0]["SMSUserName"].ToString();//系统账号
                        string password = ds.Tables[0].Rows[0]["SMSPassword"].ToString();//系统密码
                        string tkey = System.DateTime.Now.ToString("yyyyMMddHHmmss");//时间戳
                        content = Tool.GB2312ToUTF8(content);
                        // The whole comma-separated list is sent as the mobile value of a single
                        // request.
                        string PushURL = System.Web.Configuration.WebConfigurationManager.AppSettings["SMSPlatformURL"] + "sendSms.do?username=" + username + "&tkey=" + tkey + "&password=" + this.jiami(this.jiami(password).ToLower() + tkey).ToLower() + "&mobile=" + phone + "&content=" + content + "&productid=" + productid;
                        string iResult = "";
                        iResult = Tool.PostData3(PushURL);
                        // A reply that is not two comma fields returns 2 and writes no log rows at
                        // all.
                        if (iResult.Split(',').Length == 2)
                        {
                            if (iResult.Split(',')[0].ToString() == "1")
                            {
                                // On acceptance every phone gets a row with state 1, its own city,
                                // and the first comma field of logname as the adding user.
                                rlt = 1;
                                for (int x = 0; x <= phones.Length - 1; x++)
                                {
                                    // The content stored here is the text already converted by
                                    // Tool.GB2312ToUTF8 above.
                                    MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, sqlstr, new MySqlParameter[] { new MySqlParameter("@enterid", Enterid), new MySqlParameter("@content", MyCode.gb2312_iso8859(content)), new MySqlParameter("@phone", phones[x]), new MySqlParameter("@khname", ""), new MySqlParameter("@kharea", MyCode.gb2312_iso8859(cityName.Split(',')[x].ToString())), new MySqlParameter("@sendtime", sendtime), new MySqlParameter("@state", 1), new MySqlParameter("@type", type), new MySqlParameter("@logdate", logdate), new MySqlParameter("@adduserid", logname.Split(',')[0]) });
                                }
                            }
                            else
                            {
                                // On rejection every phone still gets a row, with state 2.
                                for (int x = 0; x <= phones.Length - 1; x++)
                                {
                                    MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, sqlstr, new MySqlParameter[] { new MySqlParameter("@enterid", Enterid), new MySqlParameter("@content", MyCode.gb2312_iso8859(content)), new MySqlParameter("@phone", phones[x]), new MySqlParameter("@khname", ""), new MySqlParameter("@kharea", MyCode.gb2312_iso8859(cityName.Split(',')[x].ToString())), new MySqlParameter("@sendtime", sendtime), new MySqlParameter("@state", 2), new MySqlParameter("@type", type), new MySqlParameter("@logdate", logdate), new MySqlParameter("@adduserid", logname.Split(',')[0]) });
                                }
                                rlt = 2;
                            }
                        }
                        else
                            rlt = 2;
                    }
                    else
                    {
                        rlt = 2;
                        ToolsForm.writeLogo("短信发送失败提示：", "您没有短信平台使用权限！");
                    }
                }
                else if (sendsmssetting == 0)
                {
                    // The modem route sends once per phone; rlt ends up holding the result for the
                    // last phone.
                    for (int x = 0; x < phones.Length; x++)
                    {
                        rlt = sendsmsat(phones[x].ToString(), content);
                        string SSMSqlok = "insert into tbl_sendsms(content,phone,type,khname,kharea,sendtime,logdate,adduserid,State) values(@content,@phone,@type,'',@kharea,@sendtime,@logdate,@adduserid,@state)";
                        // Each row records that phone's own modem result as its state.
                        MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, SSMSqlok, new MySqlParameter[] { new MySqlParameter("@content", MyCode.ConvertBaseStr(content)), new MySqlParameter("@phone", phones[x]), new MySqlParameter("@type", type), new MySqlParameter("@kharea", MyCode.gb2312_iso8859(cityName.Split(',')[x].ToString())), new MySqlParameter("@sendtime", DateTime.Now.ToString()), new MySqlParameter("@logdate", System.DateTime.Now.ToString("yyyy-MM-dd")), new MySqlParameter("@adduserid", logname.Split(',')[0]), new MySqlParameter("@state", rlt) });
                    }
                }
            }
            catch (Exception ex)
            {
                // The full exception text is logged; rows already written stay written.
                ToolsForm.writeLogo("群发短信异常", ex.ToString());
            }
            return rlt;
        }

        //发送短信
        protected void sendsms(int nCh)
        {
            try
            {
                // A missing channel phone falls back to currphone, then ToolsForm.outphone
                // rewrites it with ipcode; the rewritten number is stored back on the channel, so
                // every later step and the log row use it.
                if ((ChState[nCh].phone == null) || (ChState[nCh].phone == "")) ChState[nCh].phone = currphone;
                ChState[nCh].phone = ToolsForm.outphone(ipcode, ChState[nCh].phone);
                // If the rewrite yields an empty number, nothing is sent.
                if (ChState[nCh].phone != "")
                {
                    if (sendsmssetting == 0)
                    {
                        suffix = "";
                        // For type 2 calls one leading "9" is dropped, so "9" followed by an
                        // 11-digit number starting with "1" passes the next check.
                        if (ChState[nCh].type == 2) if (ChState[nCh].phone.Substring(0, 1) == "9") ChState[nCh].phone = ChState[nCh].phone.Substring(1);
                        // The number must be 11 characters starting with "1" before permission is
                        // checked.
                        if (ChState[nCh].phone.Substring(0, 1) == "1" && ChState[nCh].phone.Length == 11)
                        {
                            // An empty calltime is written back as "0" before it is passed to
                            // sendSmsRight.
                            if (ChState[nCh].calltime == "") ChState[nCh].calltime = "0";//先设置为0
                            if (sendSmsRight(nCh, ChInfo[nCh].UserID, ChState[nCh].type.ToString(), ChState[nCh].phone, ChState[nCh].calltime))
                            {
                                // Signaltimer is stopped while the modem and database are used and
                                // restarted below or in the catch; when permission is denied the
                                // timer is not touched.
                                Signaltimer.Stop();
                                // The templates come from the first tbl_setsms row and are kept in
                                // the dssms, fromcontent and tocontent fields.
                                dssms = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select fromcontent,tocontent,fromsuffix,tosuffix from tbl_setsms ");
                                if (dssms != null && dssms.Tables.Count > 0)
                                {
                                    this.fromcontent = MyCode.iso8859_gb2312(dssms.Tables[0].Rows[0]["fromcontent"].ToString());
                                    this.tocontent = MyCode.iso8859_gb2312(dssms.Tables[0].Rows[0]["tocontent"].ToString());
                                    // When a suffix flag is "1", "-工号" plus the channel's UserID
                                    // is appended; this happens on the modem route only.
                                    if (dssms.Tables[0].Rows[0]["fromsuffix"].ToString() == "1") fromcontent = fromcontent + "-工号" + ChInfo[nCh].UserID.ToString();
                                    if (dssms.Tables[0].Rows[0]["tosuffix"].ToString() == "1") tocontent = tocontent + "-工号" + ChInfo[nCh].UserID.ToString();
                                }

                                string content = "";
                                // Type 1 calls use fromcontent; any other type uses tocontent.
                                if (ChState[nCh].type == 1)
                                    content = fromcontent;
                                else
                                    content = tocontent;
                                // The modem result is stored as the row's state.
                                int result = sendsmsat(ChState[nCh].phone, content);
                                String SSMSqlok = "";
                                SSMSqlok = "insert into tbl_sendsms(EnterID,content,phone,type,khname,kharea,sendtime,logdate,adduserid,state) values(@enterid,@content,@phone,@type,@khname,@kharea,@sendtime,@logdate,@adduserid,@state)";
                                // The customer name comes from the vistorname field and the area
                                // from the channel.
                                MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, SSMSqlok, new MySqlParameter[] { new MySqlParameter("@enterid", Enterid), new MySqlParameter("@content", MyCode.gb2312_iso8859(content)), new MySqlParameter("@phone", ChState[nCh].phone), new MySqlParameter("@type", ChState[nCh].type.ToString()), new MySqlParameter("@khname", vistorname), new MySqlParameter("@kharea", MyCode.gb2312_iso8859(ChState[nCh].area)), new MySqlParameter("@sendtime", DateTime.Now.ToString()), new MySqlParameter("@logdate", System.DateTime.Now.ToString("yyyy-MM-dd")), new MySqlParameter("@adduserid", ChInfo[nCh].UserID.ToString()), new MySqlParameter("@state", result) });
                                Signaltimer.Start();
                            }
                        }
                    }
                    else if (sendsmssetting == 1)
                    {
                        suffix = "";
                        // Same leading "9" removal as the modem route.
                        if (ChState[nCh].type == 2) if (ChState[nCh].phone.Substring(0, 1) == "9") ChState[nCh].phone = ChState[nCh].phone.Substring(1);
                        if (ChState[nCh].calltime == "") ChState[nCh].calltime = "0";//先设置为0
                        if (ChState[nCh].phone != "" && ChState[nCh].phone != null)
                        {
                            if (ChState[nCh].phone.Substring(0, 1) == "1" && ChState[nCh].phone.Length == 11)
                            {
                                if (sendSmsRight(nCh, ChInfo[nCh].UserID, ChState[nCh].type.ToString(), ChState[nCh].phone, ChState[nCh].calltime))
                                {
                                    // The platform route reloads the templates but never appends
                                    // the suffix.
                                    dssms = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select fromcontent,tocontent,fromsuffix,tosuffix from tbl_setsms ");
                                    if (dssms != null && dssms.Tables.Count > 0)
                                    {
                                        this.fromcontent = MyCode.iso8859_gb2312(dssms.Tables[0].Rows[0]["fromcontent"].ToString());
                                        this.tocontent = MyCode.iso8859_gb2312(dssms.Tables[0].Rows[0]["tocontent"].ToString());
                                    }
                                    string content = "";
                                    if (ChState[nCh].type == 1)
                                        content = fromcontent;
                                    else
                                        content = tocontent;
                                    // The two-argument SendSMSInfo returns 1, 2 or -99, which is
                                    // stored as the row's state.
                                    int result = SendSMSInfo(ChState[nCh].phone, content);
                                    String SSMSqlok = "";
                                    SSMSqlok = "insert into tbl_sendsms(EnterID,content,phone,type,khname,kharea,sendtime,logdate,adduserid,state) values(@enterid,@content,@phone,@type,@khname,@kharea,@sendtime,@logdate,@adduserid,@state)";
                                    MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, SSMSqlok, new MySqlParameter[] { new MySqlParameter("@enterid", Enterid), new MySqlParameter("@content", MyCode.gb2312_iso8859(content)), new MySqlParameter("@phone", ChState[nCh].phone), new MySqlParameter("@type", ChState[nCh].type.ToString()), new MySqlParameter("@khname", vistorname), new MySqlParameter("@kharea", MyCode.gb2312_iso8859(ChState[nCh].area)), new MySqlParameter("@sendtime", DateTime.Now.ToString()), new MySqlParameter("@logdate", System.DateTime.Now.ToString("yyyy-MM-dd")), new MySqlParameter("@adduserid", ChInfo[nCh].UserID.ToString()), new MySqlParameter("@state", result) });
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ToolsForm.writeLogo("sendsms发送短信", ex.Message);
                // Restarting here keeps a failure between the Stop and Start calls above from
                // leaving Signaltimer stopped.
                Signaltimer.Start();
            }
        }

        /// <summary>
        /// Sends one message through a GSM modem opened for this call only, returning the modem's
        /// SendMsg result, 7 when signalgsm or resetSecond is non-zero, or -1 on an exception.
        /// </summary>
        protected int sendsmsat(string phone, string content)
        {
            try
            {
                int iResult = 0;
                // Both signalgsm and resetSecond must be 0; otherwise the port is not touched and
                // 7 is returned.
                if (signalgsm == 0 && this.resetSecond == 0)
                {
                    // A new modem object on "com10" with btl is created for each message.
                    SMS.AppCode.GSMModem mmod = new SMS.AppCode.GSMModem("com10", btl); //打开COM10口
                    try
                    {
                        // The value from Open is overwritten, so the returned code is the one from
                        // SendMsg.
                        iResult = mmod.Open();//'开了串口，发短信
                        iResult = mmod.SendMsg(phone, content);//'发送短信
                    }
                    finally
                    {
                        // The port is closed even when SendMsg throws; that exception then reaches
                        // the outer catch, which returns -1.
                        mmod.Close();//发送完短信，关闭串口
                    }
                }
                else
                {
                    iResult = 7;
                }
                return iResult;
            }
            catch
            {
                ToolsForm.writeLogo("短信发送结果11：", "-1");
                return -1;
            }
        }
        //启动备份数据库定时器
        private void BackUptimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The timer's thread is marked as background before BackUpVoc runs on it.
            System.Threading.Thread.CurrentThread.IsBackground = true;//设为后台线程
            BackUpVoc();
        }

        /// <summary>
        /// 启动接收短信定时器
        /// </summary>
        private void ReceiveSMStimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The timer's thread is marked as background before the platform is polled for
            // replies.
            System.Threading.Thread.CurrentThread.IsBackground = true;//设为后台线程
            ReceiveSMSInfo();
        }

        /// <summary>
        /// Polls the platform for received messages and inserts each parsed record into
        /// tbl_sendsms; the return value is -99 on every path, so results appear only in the table
        /// and the log.
        /// </summary>
        public int ReceiveSMSInfo()
        {
            int rlt = -99;
            try
            {
                DataSet ds = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select SMSUserName,SMSPassword,SMSUserID,SMSPlatform from tbl_enterpriseu where SMSUserName!='' and SMSPassword!=''");
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    string username = ds.Tables[0].Rows[0]["SMSUserName"].ToString();//系统账号
                    string password = ds.Tables[0].Rows[0]["SMSPassword"].ToString();//系统密码
                    string userid = ds.Tables[0].Rows[0]["SMSUserID"].ToString();
                    string platform = ds.Tables[0].Rows[0]["SMSPlatform"].ToString();
                    string tkey = System.DateTime.Now.ToString("yyyyMMddHHmmss");//时间戳
                    // The password hash is built the same way as for sending.
                    string pasd = jiami(jiami(password).ToLower() + tkey).ToLower();
                    String PushURL=System.Web.Configuration.WebConfigurationManager.AppSettings["SMSPlatformURL"] + "batchreply.do?username=" + username + "&password=" + pasd.ToLower() + "&tkey=" + tkey;
                    string iResult = "";
                    iResult = Tool.PostData3(PushURL);
                    ToolsForm.writeLogo("短信接收：", "平台返回信息:" + iResult.ToString() + "---,-27是没有可取数据");
                    // A reply starting with "27" is logged but not parsed.
                    if (!iResult.StartsWith("27"))
                    {
                        // The reply is URL-decoded before splitting, so encoded separators become
                        // real ones.
                        iResult = HttpUtility.UrlDecode(iResult);
                        // "[p]", "[;]" and ";" all separate records: "a[p]b;c" splits into "a",
                        // "b", "c", and a trailing separator leaves a final empty record.
                        string[] AllMes = iResult.Replace("[p]", ";").Replace("[;]", ";").Split(';');//批次每行记录
                        for (int i = 0; i < AllMes.Length; i++)
                        {
                            // "[r]", "[,]" and "," all separate fields within a record.
                            string[] OneMes = AllMes[i].Replace("[r]", ",").Replace("[,]", ",").Split(',');//行记录替换
                            int xh = 0;//序号。取值范围0……2147483647
                            // At least five fields are needed: phone, content, message id, xh and
                            // time, in that order.
                            if (OneMes.Length > 4)
                            {
                                // An empty fourth field leaves xh at 0; a non-numeric one throws
                                // outside the inner try, so the outer catch skips every remaining
                                // record.
                                if (!string.IsNullOrEmpty(OneMes[3].ToString()))
                                {
                                    xh = Convert.ToInt32(OneMes[3].ToString());
                                }
                                string strsql = "insert into tbl_sendsms(enterid,content,phone,khname,state,resendnum,type,deletestatus,sendtime,logdate,adduserid,messageid,xh) values(@enterid,@content,@phone,@khname,1,0,5,0,@sendtime,@logdate,'0',@messageid,@xh)";
                                // The fifth field is stored as both send time and log date, and
                                // the customer name comes from getvistorid for the sender's phone.
                                MySqlParameter[] prms = new MySqlParameter[] { new MySqlParameter("@enterid", Enterid), new MySqlParameter("@content", MyCode.ConvertBaseStr(OneMes[1].ToString())), new MySqlParameter("@phone", OneMes[0].ToString()), new MySqlParameter("@khname", getvistorid(OneMes[0].ToString(), 1).ToString()), new MySqlParameter("@sendtime", OneMes[4].ToString()), new MySqlParameter("@logdate", OneMes[4].ToString()), new MySqlParameter("@messageid", OneMes[2].ToString()), new MySqlParameter("@xh", xh.ToString()) };
                                ToolsForm.writeLogo("短信接收：", "短信保存sql:" + strsql.ToString());
                                // The inner try lets one failed insert be logged while the loop
                                // goes on to the next record.
                                try
                                {
                                    int result = MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, strsql, prms);
                                    // Any affected-row count other than 1 is logged along with the
                                    // whole decoded reply.
                                    if (result != 1)
                                    {
                                        ToolsForm.writeLogo("短信接收：", "短信保存失败:" + iResult);
                                    }
                                }
                                catch (Exception ee)
                                {
                                    ToolsForm.writeLogo("短信接收异常：", "异常内容:" + ee.Message);
                                }
                                
                            }
                            else
                            {
                                // A record with four or fewer fields, such as the empty one after
                                // a trailing separator, logs the whole reply and is skipped.
                                ToolsForm.writeLogo("短信接收：", "短信保存失败:" + iResult);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Only the message is logged; records inserted before the failure stay.
                ToolsForm.writeLogo("短信接收失败：", e.Message);
            }
            return rlt;
        }

        /// <summary>
        /// 从CAT模块内读取短信--一体化挂机用--
        /// </summary>
        /// <returns></returns>
        public int ReceiveSMSInfoByCat()
        {
            // -99 is returned on every path; the messages read are only written to the log.
            int iResult = -99;
            try
            {
                // A non-zero resetSecond skips reading entirely.
                if (this.resetSecond > 0)
                {
                }
                else
                {
                    // When label8 shows "无sim卡" the modem is not opened.
                    if ((this.label8.Text == "无sim卡"))
                    {
                    }
                    else
                    {
                        // The same signalgsm and resetSecond test as sendsmsat guards the port.
                        if (signalgsm == 0 && this.resetSecond == 0)
                        {
                            SMS.AppCode.GSMModem mmod = new SMS.AppCode.GSMModem("com10", btl); //打开COM10口
                            try
                            {
                                mmod.Open();//'开了串口，读短信

                                ArrayList msgs = new ArrayList();
                                // GetAllCatMsg is called with an empty argument and its list
                                // replaces the one created above.
                                msgs = mmod.GetAllCatMsg("");
                                for (int i = 0; i < msgs.Count; i++)
                                {
                                    string s = msgs[i].ToString();
                                    // Each message is written to the log with its position;
                                    // nothing is stored in the database.
                                    ToolsForm.writeLogo("短信列表" + i.ToString() + "=", msgs[i].ToString());
                                }

                                if (msgs.Count > 0)
                                {
                                    // DelMsgByIndex is called only when at least one message was
                                    // read.
                                    mmod.DelMsgByIndex();
                                }
                            }
                            finally
                            {
                                // The port is closed even when reading or deleting throws.
                                mmod.Close();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The full exception text is logged and -99 is returned.
                ToolsForm.writeLogo("GetSMS：", e.ToString());
            }
            return iResult;
        }
    }
}
