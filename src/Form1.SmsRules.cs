/*
 * Decides whether to send an SMS and sends it, either through a GSM modem or through an SMS
 * platform, chosen by sendsmssetting, and records each attempt in tbl_sendsms. sendShortMessage is
 * the main entry point: it calls ifOpenShortMessageRight, builds the text from a fixed template or
 * from getSMSContent, sends it, and inserts a row whose State is the send result.
 * ifOpenShortMessageRight checks the first tbl_setsms row for this Enterid; for type 3 it also
 * calls sendSmsRightByUser, which counts tbl_callrecord rows for the phone, and GetCallType reads
 * call_status. The link handler resends today's newest failed row. Signaltimer is stopped around
 * modem and platform sends and then restarted. Channel state is shared through ChState and ChInfo.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DBUtility;
using System.ServiceProcess;
using MySql.Data.MySqlClient;

namespace TorlaTo
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Resends one failed message from today. Each click picks at most one row, sends it, and
        /// writes the result back as that row's new state.
        /// </summary>
        private void linkLabel8_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // sms_id stays 0 when no row qualifies, and then both the send and the final
                // update are skipped.
                int sms_id = 0;
                string smsphone = "";
                string smscontent = "";
                
                // This becomes the row's new state: SendMsg's return value on the modem path, 7
                // when the modem is blocked by signal or restart, or 2 when an exception is
                // thrown.
                int sendsms = 0;
                string sql1 = "";
                // 0 resends through the local modem and 1 through SendSMSInfo; any other value
                // makes the click do nothing.
                if (sendsmssetting == 0)
                {
                    if (resetSecond > 0)
                    {
                        MessageBox.Show("短信猫重启中，禁止发送短信操作！");
                    }
                    else
                    {
                        // The no-SIM check compares the text shown on label8, so it depends on
                        // whatever last set that label.
                        if (label8.Text == "无sim卡")
                        {
                            MessageBox.Show("无sim卡，禁止发送短信操作！");
                        }
                        else
                        {
                            // Takes the highest id logged today with state above 1 and resendnum
                            // below 3, and stores it in dssms1, which is a class member, not a
                            // local. Example: a row at resendnum 2 is sent now, its update raises
                            // resendnum to 3, and it is never selected again.
                            dssms1 = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select id,phone,state,logdate,type,content from tbl_sendsms where logdate = DATE_FORMAT(NOW(),'%Y-%m-%d') and state > 1 and resendnum < 3 order by id desc limit 1");
                            if (dssms1 != null && dssms1.Tables.Count > 0 && dssms1.Tables[0].Rows.Count > 0)
                            {
                                sms_id = Convert.ToInt32(dssms1.Tables[0].Rows[0]["id"]);
                                // Phone and content are converted back from their ISO-8859 stored
                                // form with iso8859_gb2312 before sending.
                                smsphone = MyCode.iso8859_gb2312(dssms1.Tables[0].Rows[0]["phone"].ToString());
                                smscontent = MyCode.iso8859_gb2312(dssms1.Tables[0].Rows[0]["content"].ToString());
                            }
                            try
                            {
                                
                                if (sms_id > 0)
                                {
                                    
                                    // The signal timer is stopped before the modem port is used,
                                    // and it is restarted after the send or in the catch below.
                                    Signaltimer.Stop();
                                    // resetSecond is checked again here. When either value is
                                    // nonzero the modem is not touched, but the row is still
                                    // updated with state 7 and one more resend, and 7 keeps it
                                    // eligible.
                                    if (signalgsm == 0 && resetSecond == 0)
                                    {
                                        
                                        // A new modem object is built on com10 with btl on each
                                        // click. The finally block closes it even if Open or
                                        // SendMsg throws.
                                        SMS.AppCode.GSMModem mo_appGSM = new SMS.AppCode.GSMModem("com10", btl);
                                        try
                                        {
                                            // Only SendMsg's return value is kept as sendsms, so
                                            // that value is what gets stored as the row's state.
                                            sendsms = mo_appGSM.Open();
                                            sendsms = mo_appGSM.SendMsg(smsphone, smscontent);
                                        }
                                        finally
                                        {
                                            mo_appGSM.Close();
                                        }
                                        
                                        // Only a result of 1 shows a confirmation. Any other
                                        // result is written back silently, and values above 1
                                        // leave the row eligible for another retry.
                                        if (sendsms == 1)
                                        {
                                            MessageBox.Show("已经将号码为" + smsphone + "的失败短信记录重新发送成功！");
                                        }
                                    }
                                    else
                                    {
                                        sendsms = 7;
                                    }
                                    Signaltimer.Start();
                                }
                                else
                                {
                                    MessageBox.Show("无发送失败的短信记录！");
                                }
                            }
                            catch (Exception ex)
                            {
                                // A modem exception is logged and recorded as state 2, which is
                                // still above 1, so the row stays retryable. The timer is
                                // restarted here because the normal restart was skipped.
                                ToolsForm.writeLogo("linkLabel8_LinkClicked：", ex.ToString());
                                sendsms = 2;
                                Signaltimer.Start();
                            }
                            // The update runs on every path that found a row, success or failure.
                            // It refreshes sendtime and always adds one to resendnum, which caps
                            // each row at three attempts through this query.
                            if (sms_id > 0)
                            {
                                sql1 = "update tbl_sendsms set state = " + sendsms.ToString() + ",sendtime=now(),resendnum = resendnum + 1 where id=" + sms_id.ToString();
                                MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, sql1);
                            }
                        }
                    }
                }
                else if(sendsmssetting == 1)
                {
                    // The platform branch repeats the same select, send and update cycle, but it
                    // has no SIM, restart or signal checks and does not stop the timer.
                    int sendnum = 0;
                    string smsphone1 = "";
                    string smscontent1 = "";
                    int sendsms1 = 0;
                    string sql2 = "";

                    // Same selection rule as the modem path: today's newest row with state above 1
                    // and fewer than 3 resends.
                    DataSet dssms2 = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select id,phone,state,logdate,type,content from tbl_sendsms where logdate = DATE_FORMAT(NOW(),'%Y-%m-%d') and state > 1 and resendnum < 3 order by id desc limit 1");
                    if (dssms2 != null && dssms2.Tables.Count > 0 && dssms2.Tables[0].Rows.Count > 0)
                    {
                        sendnum = Convert.ToInt32(dssms2.Tables[0].Rows[0]["id"]);
                        smsphone1 = MyCode.iso8859_gb2312(dssms2.Tables[0].Rows[0]["phone"].ToString());
                        smscontent1 = MyCode.iso8859_gb2312(dssms2.Tables[0].Rows[0]["content"].ToString());
                    }
                    try
                    {
                        if (sendnum > 0)
                        {
                            // SendSMSInfo's return value becomes the stored state. A 1 drops the
                            // row from later selection, because the query only picks states above
                            // 1.
                            sendsms1 = SendSMSInfo(smsphone1, smscontent1);
                        }
                    }
                    catch (Exception ex)
                    {
                        ToolsForm.writeLogo("Smsfailresendtimer_Elapsed短信平台：", ex.ToString());
                        // A platform exception stores state 2, so the row can be retried until
                        // resendnum reaches 3.
                        sendsms1 = 2;
                    }
                    if (sendnum > 0)
                    {
                        // As on the modem path, sendtime is refreshed and resendnum is raised by
                        // one whatever the outcome.
                        sql2 = "update tbl_sendsms set state = " + sendsms1.ToString() + ",sendtime=now(),resendnum = resendnum + 1 where id=" + sendnum.ToString();
                        MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, sql2);
                    }
                }                
            }
            catch (Exception ex)
            {
                // Database errors from either select or update end up here. They are only logged,
                // so the user sees no message.
                ToolsForm.writeLogo("发送短信失败重发", ex.ToString());
            }
        }
        
       
        /// <summary>
        /// 增加来电发送短信接口新，统一发送短信工具
        /// </summary>
        /// <returns></returns>
        public int sendShortMessage(int linkch,string phone, int type, string userID, string k_hname, string k_area, int calltype)
        {
            // Runs the whole send flow for one channel: check rights, build the text, send through
            // the configured channel, then insert a tbl_sendsms row holding the result. It returns
            // 1 on every path, even when nothing is sent or an exception is caught, so callers
            // cannot learn the outcome from the return value.
            try
            {
                // The log reads ChState[linkch].type, so an out-of-range linkch throws here and
                // goes straight to the catch.
                ToolsForm.writeLogo(linkch, "sendShortMessage", "统一发送短信——开始——通道：" + linkch.ToString() + "，phone:" + phone + "，type：" + type.ToString() + "，userID：" + userID + "，来电类型（1来电，2外呼）：" + ChState[linkch].type);
                // When the rights check fails, nothing is sent or recorded, and the timer is left
                // as it was.
                if (ifOpenShortMessageRight(phone, type, linkch, calltype))
                {
                    ToolsForm.writeLogo("sendShortMessage", "符合条件，可以发短信，准备数据发短信调用接口，并且加入短信记录");
                    // b keeps the phone number for the BBB placeholder in the template.
                    string b = phone;
                    //名字处理
                    if (k_hname == "")
                    {
                        // An empty name is replaced by a fixed new-customer label, so the CCC
                        // placeholder is never blank.
                        k_hname = "新客户";
                    }
                    // For type 1 only, long names are shortened according to the area length.
                    // Example: with a 12-character area and a 7-character name, the name becomes
                    // its first 3 characters plus "…". With a 9-character area, names over 8
                    // characters are cut to 6 plus "…".
                    if (type == 1)
                    {
                        if (k_area.Length == 12 && k_hname.Length > 5)
                        {
                            k_hname = k_hname.Substring(0, 3) + "…";
                        }
                        else if (k_area.Length == 11 && k_hname.Length > 6)
                        {
                            k_hname = k_hname.Substring(0, 4) + "…";
                        }
                        else if (k_area.Length == 10 && k_hname.Length > 7)
                        {
                            k_hname = k_hname.Substring(0, 5) + "…";
                        }
                        else if (k_area.Length == 9 && k_hname.Length > 8)
                        {
                            k_hname = k_hname.Substring(0, 6) + "…";
                        }
                    }
                    // d and e take the channel's callnum and lastkfname, and are used as
                    // replacements for the DDD and EEE placeholders.
                    string d = ChState[linkch].callnum.ToString();
                    string e = ChState[linkch].lastkfname;
                    string smscontent = "";
                    string sql = "";
                    int sendsms = 0;
                    // Only 11-character numbers starting with "1" are sent. Any other number falls
                    // through with no send and no record. An empty phone makes Substring throw,
                    // and the catch handles it.
                    if (phone.Substring(0, 1) == "1" && phone.Length == 11)
                    {                                         
                        // On outbound channels (ChState type 2), a leading "9" is removed from the
                        // channel's stored phone. The phone argument used for sending is left
                        // unchanged.
                        if (ChState[linkch].type == 2)
                        {
                            //处理固话外呼带9前缀问题
                            if (ChState[linkch].phone.Substring(0, 1) == "9")
                            {
                                ChState[linkch].phone = ChState[linkch].phone.Substring(1);
                            }

                        }
                        // Type 1 fills a fixed template: AAA is the area, BBB the phone, CCC the
                        // name and FFF the current time as MM-dd HH:mm. Both setting branches
                        // build identical text.
                        if (type == 1)
                        {
                            if (sendsmssetting == 0)
                            {
                                smscontent = "来电提醒\r\n号码：BBB\r\n姓名：CCC\r\n区域：AAA\r\n时间：FFF";
                                smscontent = smscontent.Replace("AAA", k_area).Replace("BBB", b).Replace("CCC", k_hname).Replace("DDD", d).Replace("EEE", e).Replace("FFF", DateTime.Now.ToString("MM-dd HH:mm"));
                            }
                            else if (sendsmssetting == 1)
                            {
                                smscontent = "来电提醒\r\n号码：BBB\r\n姓名：CCC\r\n区域：AAA\r\n时间：FFF";
                                smscontent = smscontent.Replace("AAA", k_area).Replace("BBB", b).Replace("CCC", k_hname).Replace("DDD", d).Replace("EEE", e).Replace("FFF", DateTime.Now.ToString("MM-dd HH:mm"));
                            }
                        }
                        else
                        {
                            // Types other than 1 take their text from tbl_setsms through
                            // getSMSContent, which also picks inbound or outbound wording.
                            smscontent = getSMSContent(type, userID, calltype);
                        }
                        // An empty text means nothing is sent or inserted. This happens when no
                        // text is configured, or for type 1 when sendsmssetting is neither 0 nor
                        // 1.
                        if (smscontent != "")
                        {
                            // The timer stays stopped for both the send and the insert, and is
                            // restarted after whichever branch ran.
                            Signaltimer.Stop();
                            if (sendsmssetting == 0)
                            {
                                // sendsmsat's return value is stored as State. Any value above 1
                                // makes this row a candidate for the link handler's resend.
                                sendsms = sendsmsat(phone, smscontent);//短信猫发送
                                // The type column gets the channel's call direction from ChState,
                                // not the type parameter. logdate is written as yyyy-MM-dd to
                                // match the resend query's DATE_FORMAT comparison. sendtime uses
                                // DateTime.Now.ToString() in the current culture's format.
                                sql = @"insert into tbl_sendsms(content,phone,type,khname,kharea,sendtime,logdate,adduserid,State,EnterID) 
                        values(@content,@phone," + ChState[linkch].type + @",@khname,@kharea,'"
                         + DateTime.Now.ToString() + @"','" + DateTime.Now.ToString("yyyy-MM-dd") + "',@adduserid," + sendsms + "," + Enterid + ")";
                                // Content is stored through ConvertBaseStr, and name and area
                                // through gb2312_iso8859. Phone and userID are passed as given.
                                MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, sql, new MySqlParameter[] { new MySqlParameter("@content", MyCode.ConvertBaseStr(smscontent)), new MySqlParameter("@phone", phone), new MySqlParameter("@khname", MyCode.gb2312_iso8859(k_hname)), new MySqlParameter("@kharea", MyCode.gb2312_iso8859(k_area)), new MySqlParameter("@adduserid", userID) });
                                ToolsForm.writeLogo("sendShortMessage", "短信猫发送完成后，添加表数据tbl_sendsms成功，短信发送状态：" + sendsms.ToString());
                            }
                            else if (sendsmssetting == 1)
                            {
                                // The platform path sends with SendSMSInfo2, while the resend
                                // handler uses SendSMSInfo. The insert that follows is the same as
                                // on the modem path.
                                sendsms = SendSMSInfo2(phone, smscontent);
                                sql = @"insert into tbl_sendsms(content,phone,type,khname,kharea,sendtime,logdate,adduserid,State,EnterID) 
                        values(@content,@phone," + ChState[linkch].type + @",@khname,@kharea,'"
                         + DateTime.Now.ToString() + @"','" + DateTime.Now.ToString("yyyy-MM-dd") + "',@adduserid," + sendsms + "," + Enterid + ")";
                                MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, sql, new MySqlParameter[] { new MySqlParameter("@content", MyCode.ConvertBaseStr(smscontent)), new MySqlParameter("@phone", phone), new MySqlParameter("@khname", MyCode.gb2312_iso8859(k_hname)), new MySqlParameter("@kharea", MyCode.gb2312_iso8859(k_area)), new MySqlParameter("@adduserid", userID) });
                                ToolsForm.writeLogo("sendShortMessage", "短信平台发送完成后，添加表数据tbl_sendsms成功，短信发送状态：" + sendsms.ToString());
                            }                            
                            // The timer is restarted only if it was stopped, meaning only when
                            // there was text to send.
                            Signaltimer.Start();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a bad channel index, a short phone or a database error,
                // is logged here. The method still returns 1.
                ToolsForm.writeLogo("sendShortMessage", "短信发送统一新方法异常：" + ex);
                // The timer is restarted even if the exception happened before Stop was reached.
                Signaltimer.Start();
            }
            return 1;
        }

        /// <summary>
        /// 是否允许调用短信，各种权限的实现类
        /// </summary>
        /// <param name="phone"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public bool ifOpenShortMessageRight(string phone, int type, int nCh, int calltype)
        {
            // Returns true only when the phone passes sendSmsMatch and the tbl_setsms flags for
            // this type allow sending. For type 3 the call history must pass too. Any type outside
            // 1–3 returns false.
            bool resultRight = false;
            string sqlUse = "";
            
            // A match here ends the check before any settings are read.
            if (sendSmsMatch(phone))
            {
                //黑白名单判断跳出
                return false;
            }
            else
            {
                // Types 1 and 2 read only the first tbl_setsms row for Enterid into dssms, a
                // shared class member, and then check the flag for their own type.
                if (type == 1 || type == 2)
                {
                    sqlUse = @"select * from tbl_setsms where EnterID=" + Enterid;
                    dssms = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sqlUse);
                    if (dssms != null && dssms.Tables.Count > 0 && dssms.Tables[0].Rows.Count > 0)
                    {
                        // Type 1 needs IfOpenTrip set, an inbound channel (ChState type 1),
                        // ChInfo.IsTrip equal to 1, and an empty movetoother.
                        if (type == 1 && dssms.Tables[0].Rows[0]["IfOpenTrip"].ToString() == "1")
                        {
                            if (ChState[nCh].type == 1 && ChInfo[nCh].IsTrip == 1 && ChInfo[nCh].movetoother == "")
                            {
                                resultRight = true;
                            }
                        }
                        // Type 2 needs only IfOpenVoiceGroupCall set, with no channel conditions.
                        if (type == 2 && dssms.Tables[0].Rows[0]["IfOpenVoiceGroupCall"].ToString() == "1")
                        {
                            resultRight = true;
                        }
                    }
                }
                else if (type == 3)
                {
                    // Type 3 reads the same settings row, but the decision depends on
                    // ifOpenRecordSystemSend, sendCallType and the call history.
                    sqlUse = @"select * from tbl_setsms where EnterID=" + Enterid;
                    dssms = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sqlUse);
                    if (dssms != null && dssms.Tables.Count > 0 && dssms.Tables[0].Rows.Count > 0)
                    {
                        //允许发短信
                        if (dssms.Tables[0].Rows[0]["ifOpenRecordSystemSend"].ToString() == "1")
                        {
                            //来电发短信开启记录系统发送的短信就发
                            if ((dssms.Tables[0].Rows[0]["sendCallType"].ToString() == "0" || dssms.Tables[0].Rows[0]["sendCallType"].ToString() == "2") && calltype == 1)
                            {
                                // sendCallType "0" admits inbound calls (calltype 1), "1" admits
                                // outbound calls (calltype 2), and "2" admits both. Any other
                                // pairing leaves the result false.
                                resultRight = true;
                            }
                            else
                            {
                                if ((dssms.Tables[0].Rows[0]["sendCallType"].ToString() == "1" || dssms.Tables[0].Rows[0]["sendCallType"].ToString() == "2") && calltype == 2)
                                {
                                    resultRight = true;
                                }
                            }
                            // calltype reaches sendSmsRightByUser as "1" or "2", never "0", so
                            // GetCallType is not used on this path. sendTimeChoose becomes iright.
                            // A non-numeric value makes Convert.ToInt32 throw, and the exception
                            // goes to the caller's catch.
                            if (resultRight)
                            {
                                //判断发送级别
                                if (dssms.Tables[0].Rows[0]["sendCallType"].ToString() == "2")
                                {
                                    // With sendCallType "2", passing allcalltype 1 makes the
                                    // history count include calls in both directions.
                                    resultRight = sendSmsRightByUser(nCh, "", calltype.ToString(), phone, Convert.ToInt32(dssms.Tables[0].Rows[0]["sendTimeChoose"].ToString()), 1);
                                }
                                else
                                {
                                    resultRight = sendSmsRightByUser(nCh, "", calltype.ToString(), phone, Convert.ToInt32(dssms.Tables[0].Rows[0]["sendTimeChoose"].ToString()));
                                }
                            }
                        }
                    }
                }

                // False unless one of the branches above set it to true.
                return resultRight;
            }
        }

        /// <summary>
        /// 获取不同情况的发送内容
        /// </summary>
        /// <returns></returns>
        public string getSMSContent(int type, string userID, int calltype)
        {
            // Picks the text column for the type and aliases it as smscontent, so one read below
            // serves all three types.
            string smscontent = "";
            DataSet dstemp = null;
            string sql = "";
            if (type == 1)
            {
                sql = "select tripcontent as smscontent from tbl_setsms where EnterID=" + Enterid;
            }
            else if (type == 2)
            {
                sql = "select VoiceGroupCallPress1Content as smscontent from tbl_setsms where EnterID=" + Enterid;
            }
            else if (type == 3)
            {
                // Type 3 also fetches sendOutCallContent, so outbound calls can get different
                // wording.
                sql = "select sendContent as smscontent,sendOutCallContent from tbl_setsms where EnterID=" + Enterid;
            }
            dstemp = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sql);
            if (dstemp != null && dstemp.Tables.Count > 0)
            {
                // Only the first row is read. Stored text is decoded with ConverStrByBaseStr
                // before it is used.
                smscontent = MyCode.ConverStrByBaseStr(dstemp.Tables[0].Rows[0]["smscontent"].ToString());

                //增加记录短信来电外呼的发送内容区分
                if (calltype == 1)
                {

                }
                else if (calltype == 2 && type == 3)
                {
                    // Outbound type 3 calls replace the default with the outbound text. Inbound
                    // calls and other types keep the default column.
                    smscontent = MyCode.ConverStrByBaseStr(dstemp.Tables[0].Rows[0]["sendOutCallContent"].ToString());
                }
            }
            return smscontent;
        }

        /// <summary>
        /// 按照坐席区分展示
        /// </summary>
        /// <returns></returns>
        bool sendSmsRightByUser(int nCh, string userid, string callType, string phone, int iright, int allcalltype = 0)
        {
            // iright sets the history window: 0 means no limit, 1 today, 2 the last 30 days, and 3
            // the last 90 days. Any other value returns false. In each window the result is true
            // only when one specific count comes out as exactly 1.
            bool resultRight = false;//初始调用结果

            // This repeats the caller's check, so a direct call is filtered by the same list.
            if (sendSmsMatch(phone))
            {
                //黑白名单判断跳出
                return false;
            }

            //获取呼入呼出	
            if (callType == "0")
            {
                // "0" means the direction is read from the channel's call_status row instead.
                callType = GetCallType(nCh);
            }
            try
            {
                resultRight = true;//初始化调用结果，有关规则再规则内改变
                // Level 0 sends without looking at history.
                if (iright == 0)
                {
                    return true;
                }

                // With allcalltype 1, the opposite direction is added to the filter. Example:
                // callType "1" gives allcalltypeNum 2, so the queries match type=1 or type=2. Any
                // other callType leaves it at 0.
                int allcalltypeNum = 0;
                //判断相反类型记录
                if (allcalltype == 1)
                {
                    if (callType == "1")
                    {
                        allcalltypeNum = 2;
                    }
                    else if (callType == "2")
                    {
                        allcalltypeNum = 1;
                    }
                }
                //当天
                if (iright == 1)
                {
                    string logDateSql = "";
                    if (allcalltype == 1)
                    {
                        // The first count looks only at records whose Kfname is the robot or
                        // unassigned-agent name. Both names are converted with gb2312_iso8859 so
                        // they match the stored encoding.
                        logDateSql = "select count(*) from tbl_callrecord where phone =@phone and (type=" + callType + " or type=" + allcalltypeNum + ") and logdate=curdate() and Kfname in('" + MyCode.gb2312_iso8859("机器人") + "','" + MyCode.gb2312_iso8859("未定坐席") + "')";
                    }
                    else
                    {
                        logDateSql = "select count(*) from tbl_callrecord where phone =@phone and type=" + callType + " and logdate=curdate() and Kfname in('" + MyCode.gb2312_iso8859("机器人") + "','" + MyCode.gb2312_iso8859("未定坐席") + "')";
                    }
                    // phone is a parameter, but callType and allcalltypeNum are concatenated into
                    // the SQL text.
                    object obj = MyEnum.DBDB.ExecuteScalar(CommandType.Text, logDateSql, new MySqlParameter[] { new MySqlParameter("@phone", phone) });
                    if (obj != null)
                    {
                        // When robot or unassigned records exist today, the count that decides is
                        // the one for records handled by any other Kfname.
                        if (Convert.ToInt32(obj.ToString()) > 0)
                        {
                            if (allcalltype == 1)
                            {
                                sql = "select count(*) from tbl_callrecord where phone =@phone and (type=" + callType + " or type=" + allcalltypeNum + ") and logdate=curdate() and  Kfname not in ('" + MyCode.gb2312_iso8859("机器人") + "','" + MyCode.gb2312_iso8859("未定坐席") + "')";
                            }
                            else
                            {
                                sql = "select count(*) from tbl_callrecord where phone =@phone and type=" + callType + " and logdate=curdate() and  Kfname not in ('" + MyCode.gb2312_iso8859("机器人") + "','" + MyCode.gb2312_iso8859("未定坐席") + "')";
                            }


                            object obj1 = MyEnum.DBDB.ExecuteScalar(CommandType.Text, sql, new MySqlParameter[] { new MySqlParameter("@phone", phone) });
                            if (obj1 != null)
                            {
                                ToolsForm.writeLogo("sendSmsRight发送短信68932--", "---nCh--" + nCh + "--obj.ToString()：" + obj1.ToString() + "sql--" + sql);

                                // Only the string "1" passes. Example: two agent-handled calls
                                // today return "2", which falls through to the final false.
                                if (obj1.ToString() == "1")
                                {

                                    return true;
                                }
                            }
                            else
                                return false;
                        }
                        else
                        {
                            // With no robot or unassigned records today, every record for the
                            // phone today is counted.
                            if (allcalltype == 1)
                            {
                                sql = "select count(*) from tbl_callrecord where phone =@phone and (type=" + callType + " or type=" + allcalltypeNum + ") and logdate=curdate()";
                            }
                            else
                            {
                                sql = "select count(*) from tbl_callrecord where phone =@phone and type=" + callType + " and logdate=curdate()";
                            }



                            object obj1 = MyEnum.DBDB.ExecuteScalar(CommandType.Text, sql, new MySqlParameter[] { new MySqlParameter("@phone", phone) });
                            if (obj1 != null)
                            {
                                ToolsForm.writeLogo("sendSmsRight发送短信68932--", "---nCh--" + nCh + "--obj.ToString()：" + obj1.ToString() + "sql--" + sql);

                                if (obj1.ToString() == "1")
                                {

                                    return true;

                                }
                            }
                            else
                                return false;
                        }
                    }
                    else
                    {
                        // A null first count is handled the same way as zero: all of today's
                        // records are counted.
                        if (allcalltype == 1)
                        {
                            sql = "select count(*) from tbl_callrecord where phone =@phone and (type=" + callType + " or type=" + allcalltypeNum + ") and logdate=curdate()";
                        }
                        else
                        {
                            sql = "select count(*) from tbl_callrecord where phone =@phone and type=" + callType + " and logdate=curdate()";
                        }
                       
                        object obj1 = MyEnum.DBDB.ExecuteScalar(CommandType.Text, sql, new MySqlParameter[] { new MySqlParameter("@phone", phone) });
                        if (obj1 != null)
                        {
                            ToolsForm.writeLogo("sendSmsRight发送短信68932--", "---nCh--" + nCh + "--obj.ToString()：" + obj1.ToString() + "sql--" + sql);

                            if (obj1.ToString() == "1")
                            {

                                return true;

                            }
                        }
                        else
                            return false;
                    }
                }
                //30天，且为客服的数据
                if (iright == 2)
                {
                    // The 30-day window runs from curdate() minus 30 days through today, both ends
                    // included, which covers 31 calendar dates.
                    string sqlclass1 = "";
                    if (allcalltype == 1)
                    {
                        sqlclass1 = "select count(*) from tbl_callrecord where phone =@phone  and logdate>=subdate(curdate(),interval 30 day) and logdate<=subdate(curdate(),interval 0 day) and (type=" + callType + " or type=" + allcalltypeNum + ")  and Kfname in('" + MyCode.gb2312_iso8859("机器人") + "','" + MyCode.gb2312_iso8859("未定坐席") + "')";
                    }
                    else
                    {
                        sqlclass1 = "select count(*) from tbl_callrecord where phone =@phone  and logdate>=subdate(curdate(),interval 30 day) and logdate<=subdate(curdate(),interval 0 day) and type=" + callType + "  and Kfname in('" + MyCode.gb2312_iso8859("机器人") + "','" + MyCode.gb2312_iso8859("未定坐席") + "')";
                    }
                    
                    object obj = MyEnum.DBDB.ExecuteScalar(CommandType.Text, sqlclass1, new MySqlParameter[] { new MySqlParameter("@phone", phone) });
                    if (obj != null)
                    {
                        // Same two-stage rule as the today window: count agent-handled records if
                        // robot or unassigned ones exist, otherwise count all records.
                        if (Convert.ToInt32(obj.ToString()) > 0)
                        {
                            if (allcalltype == 1)
                            {
                                sql = "select count(*) from tbl_callrecord where phone =@phone and (type=" + callType + " or type=" + allcalltypeNum + ") and logdate>=subdate(curdate(),interval 30 day) and logdate<=subdate(curdate(),interval 0 day) and  Kfname not in ('" + MyCode.gb2312_iso8859("机器人") + "','" + MyCode.gb2312_iso8859("未定坐席") + "')";
                            }
                            else
                            {
                                sql = "select count(*) from tbl_callrecord where phone =@phone and type=" + callType + " and logdate>=subdate(curdate(),interval 30 day) and logdate<=subdate(curdate(),interval 0 day) and  Kfname not in ('" + MyCode.gb2312_iso8859("机器人") + "','" + MyCode.gb2312_iso8859("未定坐席") + "')";
                            }
                            

                            object obj1 = MyEnum.DBDB.ExecuteScalar(CommandType.Text, sql, new MySqlParameter[] { new MySqlParameter("@phone", phone) });
                            if (obj1 != null)
                            {
                                ToolsForm.writeLogo("sendSmsRight发送短信69078--", "---nCh--" + nCh + "--obj.ToString()：" + obj1.ToString() + "sql--" + sql);
                                // Exactly one record in the window allows sending. Zero or several
                                // records fall through to false.
                                if (obj1.ToString() == "1")
                                {

                                    return true;

                                }
                            }
                            else
                                return false;
                        }
                        else
                        {
                            if (allcalltype == 1)
                            {
                                sql = "select count(*) from tbl_callrecord where phone =@phone and (type=" + callType + " or type=" + allcalltypeNum + ") and logdate>=subdate(curdate(),interval 30 day) and logdate<=subdate(curdate(),interval 0 day) ";
                            }
                            else
                            {
                                sql = "select count(*) from tbl_callrecord where phone =@phone and type=" + callType + " and logdate>=subdate(curdate(),interval 30 day) and logdate<=subdate(curdate(),interval 0 day) ";
                            }
                           



                            object obj1 = MyEnum.DBDB.ExecuteScalar(CommandType.Text, sql, new MySqlParameter[] { new MySqlParameter("@phone", phone) });
                            if (obj1 != null)
                            {
                                ToolsForm.writeLogo("sendSmsRight发送短信69093--", "---nCh--" + nCh + "--obj.ToString()：" + obj1.ToString() + "sql--" + sql);
                                if (obj1.ToString() == "1")
                                {
                                    return true;
                                }
                            }
                            else
                                return false;
                        }
                    }
                    else
                    {
                        if (allcalltype == 1)
                        {
                            sql = "select count(*) from tbl_callrecord where phone =@phone and (type=" + callType + " or type=" + allcalltypeNum + ") and logdate>=subdate(curdate(),interval 30 day) and logdate<=subdate(curdate(),interval 0 day) ";
                        }
                        else
                        {
                            sql = "select count(*) from tbl_callrecord where phone =@phone and type=" + callType + " and logdate>=subdate(curdate(),interval 30 day) and logdate<=subdate(curdate(),interval 0 day) ";
                        }
                       
                        object obj1 = MyEnum.DBDB.ExecuteScalar(CommandType.Text, sql, new MySqlParameter[] { new MySqlParameter("@phone", phone) });
                        if (obj1 != null)
                        {
                            ToolsForm.writeLogo("sendSmsRight发送短信69093--", "---nCh--" + nCh + "--obj.ToString()：" + obj1.ToString() + "sql--" + sql);
                            if (obj1.ToString() == "1")
                            {
                                return true;
                            }
                        }
                        else
                            return false;
                    }
                }

                if (iright == 3)
                {
                    // The 90-day window runs from curdate() minus 90 days through today, both ends
                    // included.
                    string sqlclass = "";
                    if (allcalltype == 1)
                    {
                        sqlclass = "select count(*) from tbl_callrecord where phone =@phone  and logdate>=subdate(curdate(),interval 90 day) and logdate<=subdate(curdate(),interval 0 day) and (type=" + callType + " or type=" + allcalltypeNum + ")  and Kfname in('" + MyCode.gb2312_iso8859("机器人") + "','" + MyCode.gb2312_iso8859("未定坐席") + "')";
                    }
                    else
                    {
                        sqlclass = "select count(*) from tbl_callrecord where phone =@phone  and logdate>=subdate(curdate(),interval 90 day) and logdate<=subdate(curdate(),interval 0 day) and type=" + callType + "  and Kfname in('" + MyCode.gb2312_iso8859("机器人") + "','" + MyCode.gb2312_iso8859("未定坐席") + "')";
                    }
                    
                    object obj = MyEnum.DBDB.ExecuteScalar(CommandType.Text, sqlclass, new MySqlParameter[] { new MySqlParameter("@phone", phone) });
                    if (obj != null)
                    {
                        // The same split by Kfname decides which count must equal 1.
                        if (Convert.ToInt32(obj.ToString()) > 0)
                        {
                            if (allcalltype == 1)
                            {
                                sql = "select count(*) from tbl_callrecord where phone =@phone and (type=" + callType + " or type=" + allcalltypeNum + ") and logdate>=subdate(curdate(),interval 90 day) and logdate<=subdate(curdate(),interval 0 day) and  Kfname not in ('" + MyCode.gb2312_iso8859("机器人") + "','" + MyCode.gb2312_iso8859("未定坐席") + "')";
                            }
                            else
                            {
                                sql = "select count(*) from tbl_callrecord where phone =@phone and type=" + callType + " and logdate>=subdate(curdate(),interval 90 day) and logdate<=subdate(curdate(),interval 0 day) and  Kfname not in ('" + MyCode.gb2312_iso8859("机器人") + "','" + MyCode.gb2312_iso8859("未定坐席") + "')";
                            }
                            

                            object obj1 = MyEnum.DBDB.ExecuteScalar(CommandType.Text, sql, new MySqlParameter[] { new MySqlParameter("@phone", phone) });
                            if (obj1 != null)
                            {
                                ToolsForm.writeLogo("sendSmsRight发送短信69078--", "---nCh--" + nCh + "--obj.ToString()：" + obj1.ToString() + "sql--" + sql);
                                if (obj1.ToString() == "1")
                                {

                                    return true;

                                }
                            }
                            else
                                return false;
                        }
                        else
                        {
                            if (allcalltype == 1)
                            {
                                sql = "select count(*) from tbl_callrecord where phone =@phone and (type=" + callType + " or type=" + allcalltypeNum + ") and logdate>=subdate(curdate(),interval 90 day) and logdate<=subdate(curdate(),interval 0 day) ";
                            }
                            else
                            {
                                sql = "select count(*) from tbl_callrecord where phone =@phone and type=" + callType + " and logdate>=subdate(curdate(),interval 90 day) and logdate<=subdate(curdate(),interval 0 day) ";
                            }
                            
                            object obj1 = MyEnum.DBDB.ExecuteScalar(CommandType.Text, sql, new MySqlParameter[] { new MySqlParameter("@phone", phone) });
                            if (obj1 != null)
                            {
                                ToolsForm.writeLogo("sendSmsRight发送短信69093--", "---nCh--" + nCh + "--obj.ToString()：" + obj1.ToString() + "sql--" + sql);
                                // Over 90 days this means the phone has exactly one matching
                                // record in the window.
                                if (obj1.ToString() == "1")
                                {
                                    return true;
                                }
                            }
                            else
                                return false;
                        }
                    }
                    else
                    {
                        if (allcalltype == 1)
                        {
                            sql = "select count(*) from tbl_callrecord where phone =@phone and (type=" + callType + " or type=" + allcalltypeNum + ") and logdate>=subdate(curdate(),interval 90 day) and logdate<=subdate(curdate(),interval 0 day) ";
                        }
                        else
                        {
                            sql = "select count(*) from tbl_callrecord where phone =@phone and type=" + callType + " and logdate>=subdate(curdate(),interval 90 day) and logdate<=subdate(curdate(),interval 0 day) ";
                        }
                        
                        object obj1 = MyEnum.DBDB.ExecuteScalar(CommandType.Text, sql, new MySqlParameter[] { new MySqlParameter("@phone", phone) });
                        if (obj1 != null)
                        {
                            ToolsForm.writeLogo("sendSmsRight发送短信69093--", "---nCh--" + nCh + "--obj.ToString()：" + obj1.ToString() + "sql--" + sql);
                            if (obj1.ToString() == "1")
                            {
                                return true;
                            }
                        }
                        else
                            return false;
                    }
                }
            }
            catch (Exception er)
            {
                // Any exception, such as malformed SQL or a database failure, is logged and blocks
                // the send.
                ToolsForm.writeLogo("短信发送权限控制", er.ToString());
                return false;
            }
            // Reached when the deciding count is not exactly 1, or when iright is not 0 to 3.
            return false;
        }

        //获取客户的来电类型
        string GetCallType(int nCh)
        {
            // Returns the type column of the first call_status row whose no equals the channel, as
            // a string. An empty string comes back when there is no row or the value is empty.
            string calltype = "";
            string qtsql = "SELECT * FROM call_status where no =" + nCh.ToString();
            ToolsForm.writeLogo("GetCallType  获取电话类型，1：来电,2：呼出 --", "---nCh--" + nCh + "--qtsql：" + qtsql);
            // nCh is concatenated into the query. Only the first returned row is used.
            DataSet dscallType = MyEnum.DBDB.ExecuteQuery(CommandType.Text, qtsql);
            if (dscallType != null && dscallType.Tables.Count > 0 && dscallType.Tables[0].Rows.Count > 0)
            {
                string typecall = dscallType.Tables[0].Rows[0]["type"].ToString();
                if (!string.IsNullOrEmpty(typecall))
                {
                    calltype = typecall;
                }
            }
            return calltype;
        }
	}
}
