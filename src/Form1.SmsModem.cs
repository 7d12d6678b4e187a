/*
 * Handles the form's GSM modem work on timer ticks. Signaltimer_Elapsed reads incoming messages
 * from the modem on com10 when receiving is enabled, in one of two ways: it sends raw PDUs to an
 * HTTP decoding service (ReceiveCatSMSNew, sendPostByRestClient, unixTimeToTime,
 * addCatSMSMessage), or it parses the modem's comma-separated records directly. Each message is
 * stored as a type 5 row in tbl_sendsms, after which the handler probes the signal and resets the
 * modem after repeated failures. Multipart messages wait in pduSMSCatModellist until all segments
 * arrive. Smsfailresendtimer_Elapsed retries failed sends through SendSMSInfo or the modem,
 * Reducetimer_Elapsed counts resetSecond down, and sendSmsRight decides from a user's smsright bit
 * flags and call history whether a message may be sent.
 */
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using RestSharp;
using SMS.AppCode;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Net.Mail;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Timers;
using System.Web;
using System.Web.Configuration;
using System.Windows.Forms;

namespace TorlaTo
{
	public partial class Form1 : Form
	{
		/// <summary>
		/// Any exception from the modem, the database or parsing is logged and the modem closed,
		/// and the tick ends without changing the signal labels.
		/// </summary>
		private void Signaltimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			GSMModem gSMModem = null;
			try
			{
				if (label8.Text != "无sim卡")
				{
					string signal = "";
					gSMModem = new GSMModem("com10", btl);
					if (signalgsm != 3 && resetSecond == 0)
					{
						gSMModem.Open();
						StringBuilder stringBuilder = new StringBuilder();
						stringBuilder.Append("select IfOpenVoiceGroupCall,IfOpenTrip,ifOpenReceiveSMS,IfOpenblacklist,SelectIntervalTime from tbl_setsms where enterid=");
						stringBuilder.Append(Enterid);
						DataSet dataSet = MyEnum.DBDB.ExecuteQuery(CommandType.Text, stringBuilder.ToString());
						if (dataSet != null && dataSet.Tables.Count > 0)
						{
							foreach (DataRow dataRow in dataSet.Tables[0].Rows)
							{
								// Receiving only happens for rows whose ifOpenReceiveSMS is 1; the
								// other selected columns are not used here, and each matching
								// settings row reads the inbox again.
								if (dataRow["ifOpenReceiveSMS"].ToString() == "1")
								{
									// A DecodeCatPDUType of "1" selects the HTTP decoding path; a
									// missing key or any other value falls back to parsing the
									// modem's own text records.
									string decodeType = "0";
									if (WebConfigurationManager.AppSettings["DecodeCatPDUType"] != null)
									{
										decodeType = WebConfigurationManager.AppSettings["DecodeCatPDUType"];
									}
									if (decodeType == "1")
									{
										// Each raw PDU is decoded and stored on its own; multipart
										// pieces are joined later through pduSMSCatModellist.
										List<string> list = gSMModem.ReceiveAllCatMsgByNodeJsRequest();
										for (int i = 0; i < list.Count; i++)
										{
											string cat_sms = list[i];
											ReceiveCatSMSNew(cat_sms);
										}
									}
									else
									{
										ArrayList allCatMsg = gSMModem.GetAllCatMsg("");
										for (int j = 0; j < allCatMsg.Count; j++)
										{
											// Each record is split on commas: service centre at
											// index 1, sender at 2, a yyyyMMddHHmmss timestamp at
											// 3 and text at 4. Fewer fields or a shorter timestamp
											// throws and ends the whole tick in the catch.
											string msg = allCatMsg[j].ToString();
											string smsc = msg.Split(',')[1];
											if (smsc.StartsWith("86"))
											{
												// A leading 86 country code is dropped, so 86
												// followed by an 11-digit number leaves just the 11
												// digits.
												smsc = smsc.Substring(2);
											}
											string fromPhone = msg.Split(',')[2];
											if (fromPhone.StartsWith("86"))
											{
												fromPhone = fromPhone.Substring(2);
											}
											string sendtime = msg.Split(',')[3];
											// logdate keeps the first 8 timestamp digits as
											// yyyy-MM-dd, while sendtime reformats all 14 digits
											// as yyyy-MM-dd HH:mm:ss.
											string logdate = sendtime.Substring(0, 4) + "-" + sendtime.Substring(4, 2) + "-" + sendtime.Substring(6, 2);
											sendtime = sendtime.Substring(0, 4) + "-" + sendtime.Substring(4, 2) + "-" + sendtime.Substring(6, 2) + " " + sendtime.Substring(8, 2) + ":" + sendtime.Substring(10, 2) + ":" + sendtime.Substring(12, 2);
											string content = msg.Split(',')[4];
											string area = "";
											// Region lookup tries longer and longer prefixes (3,
											// 5, 6, 8, then 11 digits) and keeps the first hit.
											// The 3, 5 and 6 digit lookups accept any non-empty
											// result, but the 8 and 11 digit ones reject the
											// unknown-region text, so the full number is tried
											// only when the 8-digit prefix gives no usable region.
											string phone = ToolsForm.CheckPhone(ToolsForm.outphone(ipcode, fromPhone));
											if (phone.Length > 2)
											{
												if (ToolsForm.GetPhoneRegion(ipcode, phone.Substring(0, 3)) != "")
												{
													area = ToolsForm.GetPhoneRegion(ipcode, phone.Substring(0, 3));
												}
												if (area == "" && phone.Length >= 5)
												{
													if (ToolsForm.GetPhoneRegion(ipcode, phone.Substring(0, 5)) != "")
													{
														area = ToolsForm.GetPhoneRegion(ipcode, phone.Substring(0, 5));
													}
												}
												if (area == "" && phone.Length >= 6)
												{
													if (ToolsForm.GetPhoneRegion(ipcode, phone.Substring(0, 6)) != "")
													{
														area = ToolsForm.GetPhoneRegion(ipcode, phone.Substring(0, 6));
													}
												}
												if (area == "" && phone.Length >= 8)
												{
													if (ToolsForm.GetPhoneRegion(ipcode, phone.Substring(0, 8)) != "未知区域")
													{
														area = ToolsForm.GetPhoneRegion(ipcode, phone.Substring(0, 8));
													}
												}
												if (area == "" && phone.Length >= 11)
												{
													if (ToolsForm.GetPhoneRegion(ipcode, phone.Substring(0, 11)) != "未知区域")
													{
														area = ToolsForm.GetPhoneRegion(ipcode, phone.Substring(0, 11));
													}
												}
											}
											// Parameters are first added with placeholder values
											// and then each Value is overwritten, so only the
											// second set reaches the database; state is fixed at 1
											// and type at 5 for received messages.
											string sql = "insert into tbl_sendsms(EnterID,content,phone,type,khname,kharea,sendtime,logdate,adduserid,state) values(@EnterID,@content,@phone,@type,@khname,@kharea,@sendtime,@logdate,@adduserid,1);";
											using (MySqlConnection mySqlConnection = new MySqlConnection(MyEnum.DBDB.ConnectionString))
											{
												mySqlConnection.Open();
												// One insert per message, each in its own
												// transaction; if ExecuteNonQuery throws, disposing
												// the uncommitted transaction rolls it back and the
												// exception skips the remaining messages of this
												// tick.
												using (MySqlTransaction mySqlTransaction = mySqlConnection.BeginTransaction())
												{
													using (MySqlCommand commandInfo = new MySqlCommand(sql, mySqlConnection, mySqlTransaction))
													{
														commandInfo.Parameters.AddWithValue("@EnterID", "1");
														commandInfo.Parameters.AddWithValue("@content", "1");
														commandInfo.Parameters.AddWithValue("@phone", "2");
														commandInfo.Parameters.AddWithValue("@type", "2");
														commandInfo.Parameters.AddWithValue("@khname", "2");
														commandInfo.Parameters.AddWithValue("@kharea", "2");
														commandInfo.Parameters.AddWithValue("@sendtime", "2");
														commandInfo.Parameters.AddWithValue("@logdate", "2");
														commandInfo.Parameters.AddWithValue("@adduserid", "2");
														commandInfo.Parameters["@EnterID"].Value = this.Enterid.ToString();
														commandInfo.Parameters["@content"].Value = MyCode.ConvertBaseStr(content);
														commandInfo.Parameters["@phone"].Value = fromPhone;
														commandInfo.Parameters["@type"].Value = "5";
														commandInfo.Parameters["@khname"].Value = this.getvistorid(fromPhone, 1);
														commandInfo.Parameters["@kharea"].Value = MyCode.gb2312_iso8859(area);
														commandInfo.Parameters["@sendtime"].Value = sendtime;
														commandInfo.Parameters["@logdate"].Value = logdate;
														commandInfo.Parameters["@adduserid"].Value = "";
														commandInfo.ExecuteNonQuery();
													}
													mySqlTransaction.Commit();
												}
											}
											// Logged after the commit, so a logged record has been
											// stored.
											ToolsForm.writeLogo("短信列表" + j.ToString() + "=", allCatMsg[j].ToString());
										}
									}
								}
							}
						}
						// The signal test reuses the port opened above and runs on every guarded
						// tick, even when receiving is switched off.
						signal = gSMModem.TestGsm();
						gSMModem.Close();
						// A result of "error", or of exactly 15 characters after trimming, counts
						// as a failed probe. Failures raise signalgsm and successes lower it
						// toward zero, so fail, fail, ok, fail, fail gives 1, 2, 1, 2, 3 and
						// triggers the reset.
						if (signal == "error" || signal.Trim().Length == 15)
						{
							this.signalgsm++;
							this.label3.BackColor = Color.Red;
							this.label6.BackColor = Color.Gray;
							this.label7.BackColor = Color.Gray;
						}
						else
						{
							if (this.signalgsm > 0)
							{
								this.signalgsm--;
							}
							this.label3.BackColor = Color.Gray;
							this.label6.BackColor = Color.Gray;
							this.label7.BackColor = Color.Green;
						}
						// On reaching 3 the counter is cleared and ResetGsm runs on a freshly
						// opened port; the yellow label marks the reset, and the returned text is
						// not checked.
						if (this.signalgsm == 3)
						{
							this.signalgsm = 0;
							this.label3.BackColor = Color.Gray;
							this.label6.BackColor = Color.Yellow;
							this.label7.BackColor = Color.Gray;
							gSMModem.Open();
							signal = gSMModem.ResetGsm();
							gSMModem.Close();
						}
					}
				}
			}
			catch (Exception ex)
			{
				ToolsForm.writeLogo("Signaltimer_Elapsed：", ex.ToString());
				gSMModem?.Close();
			}
		}

		/// <summary>
		/// Posts one raw PDU to the service named by the nodejsURL setting and builds a
		/// pduSMSCatModel from the JSON reply. Nothing is stored when the setting is missing or
		/// empty, the reply is empty, it lacks a data key, or data is -1. Any exception, such as a
		/// non-numeric header value, is logged and the PDU is dropped.
		/// </summary>
		public void ReceiveCatSMSNew(string PDUStr)
		{
			try
			{
				PduRequest<string> data = new PduRequest<string>(PDUStr);
				string body = JsonConvert.SerializeObject(data);
				string nodejsURL = "";
				if (WebConfigurationManager.AppSettings["nodejsURL"] != null)
				{
					nodejsURL = WebConfigurationManager.AppSettings["nodejsURL"];
				}
				if (nodejsURL != "")
				{
					string json = this.sendPostByRestClient(nodejsURL, body);
					ToolsForm.writeLogo("——结果——", "——跟踪——" + json);
					if (json != "")
					{
						// Nested values come back as JSON tokens, so each level is turned back
						// into text with ToString and parsed again as its own dictionary.
						IDictionary<string, object> result = JsonConvert.DeserializeObject<IDictionary<string, object>>(json);
						if (result.Count > 0 && result.ContainsKey("data"))
						{
							object decoded = result["data"];
							if (decoded.ToString() != "-1")
							{
								IDictionary<string, object> sms = JsonConvert.DeserializeObject<IDictionary<string, object>>(decoded.ToString());
								pduSMSCatModel model = new pduSMSCatModel();
								if (sms.ContainsKey("_address"))
								{
									IDictionary<string, object> address = JsonConvert.DeserializeObject<IDictionary<string, object>>(sms["_address"].ToString());
									if (address.ContainsKey("_phone"))
									{
										model.phone = address["_phone"].ToString();
									}
								}
								if (sms.ContainsKey("_data"))
								{
									IDictionary<string, object> userData = JsonConvert.DeserializeObject<IDictionary<string, object>>(sms["_data"].ToString());
									if (userData.ContainsKey("_parts"))
									{
										// Only the first entry of _parts is read. Its text becomes
										// the content, and its header supplies POINTER as the key
										// that groups pieces, SEGMENTS as the piece count and
										// CURRENT as this piece's position.
										List<IDictionary<string, object>> parts = JsonConvert.DeserializeObject<List<IDictionary<string, object>>>(userData["_parts"].ToString());
										if (parts.Count > 0)
										{
											IDictionary<string, object> part = parts[0];
											if (part.ContainsKey("text"))
											{
												model.content = part["text"].ToString();
											}
											if (part.ContainsKey("header"))
											{
												IDictionary<string, object> header = JsonConvert.DeserializeObject<IDictionary<string, object>>(part["header"].ToString());
												if (header.ContainsKey("POINTER"))
												{
													model.ReceiveSMSId = Convert.ToInt32(header["POINTER"].ToString());
												}
												if (header.ContainsKey("SEGMENTS"))
												{
													model.total = Convert.ToInt32(header["SEGMENTS"].ToString());
												}
												if (header.ContainsKey("CURRENT"))
												{
													model.index = Convert.ToInt32(header["CURRENT"].ToString());
												}
											}
										}
									}
								}
								if (sms.ContainsKey("_serviceCenterTimeStamp"))
								{
									IDictionary<string, object> timeStamp = JsonConvert.DeserializeObject<IDictionary<string, object>>(sms["_serviceCenterTimeStamp"].ToString());
									if (timeStamp.ContainsKey("time"))
									{
										// The service-centre time becomes local text, and logdate
										// is the date part of that text, reparsed and formatted as
										// yyyy-MM-dd.
										model.submittime = this.unixTimeToTime(timeStamp["time"].ToString());
										model.logdate = Convert.ToDateTime(model.submittime).ToString("yyyy-MM-dd");
									}
								}
								// A single-segment message is stored at once. Otherwise the piece
								// is kept in pduSMSCatModellist, and the merge runs once the
								// number of kept pieces with the same ReceiveSMSId equals
								// SEGMENTS; for a 3-part message the first two arrivals only join
								// the list and the third triggers addCatSMSMessage.
								if (model.total == 1)
								{
									this.addCatSMSMessage(model, 0);
								}
								else
								{
									this.pduSMSCatModellist.Add(model);
									if (this.pduSMSCatModellist.FindAll(c => c.ReceiveSMSId == model.ReceiveSMSId).Count == model.total)
									{
										this.addCatSMSMessage(model, 1);
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				ToolsForm.writeLogo("ReceiveCatSMSNew()", "——接收短信异常原因：" + ex.ToString() + "—");
			}
		}

		/// <summary>
		/// Logs the call, posts jsonStr as the application/json body and returns the response
		/// content; only an exception caught here yields the empty string, which ReceiveCatSMSNew
		/// treats as no result.
		/// </summary>
		public string sendPostByRestClient(string url, string jsonStr)
		{
			ToolsForm.writeLogo("sendPostByRestClient()，POST请求", "——调用接口开始——url：" + url + "，jsonStr：" + jsonStr);
			try
			{
				RestClient client = new RestClient(url);
				client.Timeout = -1;
				RestRequest request = new RestRequest(Method.POST);
				request.AddHeader("Content-Type", "application/json");
				request.AddParameter("application/json", jsonStr, ParameterType.RequestBody);
				IRestResponse restResponse = client.Execute(request);
				return restResponse.Content;
			}
			catch (Exception ex)
			{
				ToolsForm.writeLogo("sendPostByRestClient()，POST请求", "——异常——" + ex.ToString());
			}
			return "";
		}

		/// <summary>
		/// Appends zeros to reach 100-nanosecond ticks: a 10-digit seconds value gets seven zeros,
		/// and any other length is treated as milliseconds and gets four. For "1600000000123" the
		/// ticks are 16000000001230000, which is 1600000000.123 seconds. The epoch is shifted to
		/// local time first, so the result is local; a non-numeric string throws from long.Parse.
		/// </summary>
		public string unixTimeToTime(string timeStamp)
		{
			DateTime dateTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
			long ticks;
			if (timeStamp.Length == 10)
			{
				ticks = long.Parse(timeStamp + "0000000");
			}
			else
			{
				ticks = long.Parse(timeStamp + "0000");
			}
			dateTime += new TimeSpan(ticks);
			return dateTime.ToString("yyyy-MM-dd HH:mm:ss");
		}

		/// <summary>
		/// With ifMergeContent 1, the content of all kept pieces sharing pscm.ReceiveSMSId is
		/// concatenated in CURRENT order, so pieces arriving as index 2, 1, 3 yield
		/// text1+text2+text3 before the insert.
		/// </summary>
		public void addCatSMSMessage(pduSMSCatModel pscm, int ifMergeContent)
		{
			if (ifMergeContent == 1)
			{
				string content = "";
				List<pduSMSCatModel> list = this.pduSMSCatModellist.Where(c => c.ReceiveSMSId == pscm.ReceiveSMSId).OrderBy(x => x.index).ToList();
				for (int i = 0; i < list.Count; i++)
				{
					content += list[i].content;
				}
				pscm.content = content;
			}
			string area = "";
			// Same prefix search as in Signaltimer_Elapsed: 3, 5 and 6 digit prefixes accept any
			// non-empty region, while 8 and 11 digit prefixes reject the unknown-region text.
			string phone = ToolsForm.CheckPhone(ToolsForm.outphone(this.ipcode, pscm.phone));
			if (phone.Length > 2)
			{
				if (ToolsForm.GetPhoneRegion(this.ipcode, phone.Substring(0, 3)) != "")
				{
					area = ToolsForm.GetPhoneRegion(this.ipcode, phone.Substring(0, 3));
				}
				if (area == "" && phone.Length >= 5)
				{
					if (ToolsForm.GetPhoneRegion(this.ipcode, phone.Substring(0, 5)) != "")
					{
						area = ToolsForm.GetPhoneRegion(this.ipcode, phone.Substring(0, 5));
					}
				}
				if (area == "" && phone.Length >= 6)
				{
					if (ToolsForm.GetPhoneRegion(this.ipcode, phone.Substring(0, 6)) != "")
					{
						area = ToolsForm.GetPhoneRegion(this.ipcode, phone.Substring(0, 6));
					}
				}
				if (area == "" && phone.Length >= 8)
				{
					if (ToolsForm.GetPhoneRegion(this.ipcode, phone.Substring(0, 8)) != "未知区域")
					{
						area = ToolsForm.GetPhoneRegion(this.ipcode, phone.Substring(0, 8));
					}
				}
				if (area == "" && phone.Length >= 11)
				{
					if (ToolsForm.GetPhoneRegion(this.ipcode, phone.Substring(0, 11)) != "未知区域")
					{
						area = ToolsForm.GetPhoneRegion(this.ipcode, phone.Substring(0, 11));
					}
				}
			}
			string sql = "insert into tbl_sendsms(EnterID,content,phone,type,khname,kharea,sendtime,logdate,adduserid,state) values(@EnterID,@content,@phone,@type,@khname,@kharea,@sendtime,@logdate,@adduserid,1);";
			int rows = 0;
			using (MySqlConnection mySqlConnection = new MySqlConnection(MyEnum.DBDB.ConnectionString))
			{
				mySqlConnection.Open();
				using (MySqlTransaction mySqlTransaction = mySqlConnection.BeginTransaction())
				{
					using (MySqlCommand commandInfo = new MySqlCommand(sql, mySqlConnection, mySqlTransaction))
					{
						commandInfo.Parameters.AddWithValue("@EnterID", "1");
						commandInfo.Parameters.AddWithValue("@content", "1");
						commandInfo.Parameters.AddWithValue("@phone", "2");
						commandInfo.Parameters.AddWithValue("@type", "2");
						commandInfo.Parameters.AddWithValue("@khname", "2");
						commandInfo.Parameters.AddWithValue("@kharea", "2");
						commandInfo.Parameters.AddWithValue("@sendtime", "2");
						commandInfo.Parameters.AddWithValue("@logdate", "2");
						commandInfo.Parameters.AddWithValue("@adduserid", "2");
						commandInfo.Parameters["@EnterID"].Value = this.Enterid.ToString();
						commandInfo.Parameters["@content"].Value = MyCode.ConvertBaseStr(pscm.content);
						commandInfo.Parameters["@phone"].Value = pscm.phone;
						commandInfo.Parameters["@type"].Value = "5";
						commandInfo.Parameters["@khname"].Value = this.getvistorid(pscm.phone, 1);
						commandInfo.Parameters["@kharea"].Value = MyCode.gb2312_iso8859(area);
						commandInfo.Parameters["@sendtime"].Value = pscm.submittime;
						commandInfo.Parameters["@logdate"].Value = pscm.logdate;
						commandInfo.Parameters["@adduserid"].Value = "";
						// Merged pieces leave the list only after the insert reports a row. If the
						// insert throws, they stay in pduSMSCatModellist and the exception reaches
						// the caller's catch.
						rows = commandInfo.ExecuteNonQuery();
						if (rows > 0 && ifMergeContent == 1)
						{
							this.pduSMSCatModellist.RemoveAll(c => c.ReceiveSMSId == pscm.ReceiveSMSId);
						}
					}
					mySqlTransaction.Commit();
				}
			}
		}

		/// <summary>
		/// Takes the newest tbl_vistor row (highest id) where any of four phone columns equals
		/// phone. Type 0 returns its vistorid, types 1 and 2 return its name passed through
		/// gb2312_iso8859, and any other type returns an empty string; no match leaves both values
		/// empty before the type switch.
		/// </summary>
		public string getvistorid(string phone, int type)
		{
			string result = "";
			string vistorid = "";
			string name = "";
			string sql = "select name,vistorid,callnum,remark from tbl_vistor where Officephone = @phone or Officephone1 = @phone or Mobilephone = @phone or Mobilephone1 = @phone order by id desc";
			MySqlParameter paraminfo = new MySqlParameter("phone", phone);
			DataSet dataSet = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sql, paraminfo);
			if (dataSet != null && dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
			{
				vistorid = MyCode.iso8859_gb2312(dataSet.Tables[0].Rows[0]["vistorid"].ToString());
				name = MyCode.iso8859_gb2312(dataSet.Tables[0].Rows[0]["name"].ToString());
			}
			else
			{
				vistorid = "";
				name = "";
			}
			if (type == 0)
			{
				result = vistorid;
			}
			else if (type == 1)
			{
				result = MyCode.gb2312_iso8859(name);
			}
			else if (type == 2)
			{
				result = MyCode.gb2312_iso8859(name);
			}
			return result;
		}

		/// <summary>
		/// Counts resetSecond down by one per tick and stops at zero; while it is above zero, the
		/// modem work in Signaltimer_Elapsed and the modem resend path are skipped.
		/// </summary>
		private void Reducetimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			if (this.resetSecond > 0)
			{
				this.resetSecond--;
			}
		}

		/// <summary>
		/// Retries one failed message per tick: the newest row logged today with state above 1 and
		/// fewer than 3 resends. A sendsmssetting of 1 sends through SendSMSInfo, 0 sends through
		/// the modem, and any other value does nothing.
		/// </summary>
		private void Smsfailresendtimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			try
			{
				if (this.sendsmssetting != 0)
				{
					if (this.sendsmssetting != 1)
					{
						return;
					}
					int smsId = 0;
					string smsphone = "";
					string smscontent = "";
					int sendsms = 0;
					string sql = "";
					// Each attempt raises resendnum, so a row is picked at most three times;
					// because only the newest qualifying row is taken, older ones wait until newer
					// ones drop out of this query.
					DataSet dataSet = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select id,phone,state,logdate,type,content from tbl_sendsms where logdate = DATE_FORMAT(NOW(),'%Y-%m-%d') and state > 1 and resendnum < 3 order by id desc limit 1");
					if (dataSet != null && dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
					{
						smsId = Convert.ToInt32(dataSet.Tables[0].Rows[0]["id"]);
						smsphone = MyCode.iso8859_gb2312(dataSet.Tables[0].Rows[0]["phone"].ToString());
						smscontent = MyCode.iso8859_gb2312(dataSet.Tables[0].Rows[0]["content"].ToString());
					}
					try
					{
						if (smsId > 0)
						{
							sendsms = this.SendSMSInfo(smsphone, smscontent);
						}
					}
					catch (Exception ex)
					{
						ToolsForm.writeLogo("Smsfailresendtimer_Elapsed短信平台：", ex.ToString());
						// A thrown send is recorded as state 2, which keeps the row eligible while
						// resendnum stays below 3.
						sendsms = 2;
					}
					if (smsId > 0)
					{
						// state takes whatever value SendSMSInfo returned.
						sql = "update tbl_sendsms set state = " + sendsms.ToString() + ",sendtime=now(),resendnum = resendnum + 1 where id=" + smsId.ToString();
						MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, sql);
					}
				}
				else
				{
					if (this.resetSecond > 0)
					{
						return;
					}
					if (this.label8.Text != "无sim卡")
					{
						int smsId = 0;
						string smsphone = "";
						string smscontent = "";
						int sendsms = 0;
						string sql = "";
						this.dssms1 = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select id,phone,state,logdate,type,content from tbl_sendsms where logdate = DATE_FORMAT(NOW(),'%Y-%m-%d') and state > 1 and resendnum < 3 order by id desc limit 1");
						if (this.dssms1 != null && this.dssms1.Tables.Count > 0 && this.dssms1.Tables[0].Rows.Count > 0)
						{
							smsId = Convert.ToInt32(this.dssms1.Tables[0].Rows[0]["id"]);
							smsphone = MyCode.iso8859_gb2312(this.dssms1.Tables[0].Rows[0]["phone"].ToString());
							smscontent = MyCode.iso8859_gb2312(this.dssms1.Tables[0].Rows[0]["content"].ToString());
							ToolsForm.writeLogo("smsid2--" + smsId.ToString(), "smsphone2--" + smsphone + "--smscontent2--" + smscontent);
						}
						try
						{
							if (smsId > 0)
							{
								// The timer is stopped during the modem send so the next tick
								// cannot start a second send on com10 meanwhile; the catch
								// restarts it if anything throws.
								Smsfailresendtimer.Stop();
								if (this.signalgsm == 0 && this.resetSecond == 0)
								{
									GSMModem gSMModem = new GSMModem("com10", this.btl);
									try
									{
										// Open's return value is overwritten by SendMsg, so only
										// the send result is stored; the finally closes the port
										// even when sending throws.
										sendsms = gSMModem.Open();
										sendsms = gSMModem.SendMsg(smsphone, smscontent);
									}
									finally
									{
										gSMModem.Close();
									}
								}
								else
								{
									// 7 marks a modem that is failing or being reset; such rows
									// are not updated, so the skipped attempt does not count
									// against the three resends.
									sendsms = 7;
								}
								Smsfailresendtimer.Start();
							}
						}
						catch (Exception ex)
						{
							ToolsForm.writeLogo("Smsfailresendtimer_Elapsed：", ex.ToString());
							sendsms = 2;
							Smsfailresendtimer.Start();
						}
						if (smsId > 0 && sendsms != 7)
						{
							sql = "update tbl_sendsms set state = " + sendsms.ToString() + ",sendtime=now(),resendnum = resendnum + 1 where id=" + smsId.ToString();
							ToolsForm.writeLogo("更新重发结果", sql);
							MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, sql);
						}
					}
				}
			}
			catch (Exception ex)
			{
				ToolsForm.writeLogo("短信发送失败重发处理定时器,查收短信并清除/通过短信平台发送短信", ex.ToString());
			}
		}

		/// <summary>
		/// Returns true only when sendSmsMatch(phone) is false and the active user with logname
		/// userid has an smswitch other than 2 and a matching smsright bit. callType "1" checks bit
		/// 1 (always), 8 (exactly one type 1 record ever), 4 (exactly one today) and 2 (one today
		/// with none in the prior 30 days); any other callType checks bits 16, 128, 64 and 32
		/// against type 2 records, then bit 512.
		/// </summary>
		private bool sendSmsRight(int nCh, string userid, string callType, string phone, string scalltime)
		{
			if (!this.sendSmsMatch(phone))
			{
				string text = "";
				text = "select smswitch,smsright,name from TBL_User where activestate=0 and logname =@logname";
				try
				{
					DataSet dataSet = MyEnum.DBDB.ExecuteQuery(CommandType.Text, text, new MySqlParameter[]
					{
						new MySqlParameter("@logname", userid)
					});
					if (dataSet != null && dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
					{
						if (dataSet.Tables[0].Rows[0]["smswitch"].ToString() == "2")
						{
							return false;
						}
						int smsright = Convert.ToInt32(dataSet.Tables[0].Rows[0]["smsright"].ToString());
						if (callType == "1")
						{
							// Bits are tested in a fixed order, and a count other than exactly 1
							// falls through to the next bit. For smsright 12 (bits 8 and 4) with
							// three type 1 records for the phone, one of them today, the bit 8
							// count of 3 fails and the bit 4 count of 1 returns true.
							if ((smsright & 1) > 0)
							{
								return true;
							}
							if ((smsright & 8) > 0)
							{
								text = "select count(*) from tbl_callrecord where phone =@phone and type=1 ";
								object obj = MyEnum.DBDB.ExecuteScalar(CommandType.Text, text, new MySqlParameter[]
								{
									new MySqlParameter("@phone", phone)
								});
								if (obj == null)
								{
									return false;
								}
								if (obj.ToString() == "1")
								{
									return true;
								}
							}
							if ((smsright & 4) > 0)
							{
								text = "select count(*) from tbl_callrecord where phone =@phone and type=1 and logdate=curdate()";
								object obj = MyEnum.DBDB.ExecuteScalar(CommandType.Text, text, new MySqlParameter[]
								{
									new MySqlParameter("@phone", phone)
								});
								if (obj == null)
								{
									return false;
								}
								if (obj.ToString() == "1")
								{
									return true;
								}
							}
							if ((smsright & 2) > 0)
							{
								// The subquery counts records from 30 days ago through yesterday;
								// only when it is 0 does the outer count of today's records apply,
								// so a phone seen within that window gives 0 and fails.
								text = "select count(*) from tbl_callrecord where phone =@phone and type=1 and (select count(id) from tbl_callrecord where phone =@phone and type=1 and logdate between  subdate(curdate(),interval 30 day) and subdate(curdate(),interval 1 day))=0 and logdate=curdate()";
								object obj = MyEnum.DBDB.ExecuteScalar(CommandType.Text, text, new MySqlParameter[]
								{
									new MySqlParameter("@phone", phone)
								});
								if (obj == null)
								{
									return false;
								}
								if (obj.ToString() == "1")
								{
									return true;
								}
							}
						}
						else
						{
							if ((smsright & 16) > 0)
							{
								return true;
							}
							if ((smsright & 128) > 0)
							{
								text = "select count(*) from tbl_callrecord where phone =@phone and type=2 ";
								object obj = MyEnum.DBDB.ExecuteScalar(CommandType.Text, text, new MySqlParameter[]
								{
									new MySqlParameter("@phone", phone)
								});
								if (obj == null)
								{
									return false;
								}
								if (obj.ToString() == "1")
								{
									return true;
								}
							}
							if ((smsright & 64) > 0)
							{
								text = "select count(*) from tbl_callrecord where phone =@phone and type=2 and logdate=curdate()";
								object obj = MyEnum.DBDB.ExecuteScalar(CommandType.Text, text, new MySqlParameter[]
								{
									new MySqlParameter("@phone", phone)
								});
								if (obj == null)
								{
									return false;
								}
								if (obj.ToString() == "1")
								{
									return true;
								}
							}
							if ((smsright & 32) > 0)
							{
								text = "select count(*) from tbl_callrecord where phone =@phone and type=2 and (select count(id) from tbl_callrecord where phone =@phone and type=2 and logdate between  subdate(curdate(),interval 30 day) and subdate(curdate(),interval 1 day))=0 and logdate=curdate()";
								object obj = MyEnum.DBDB.ExecuteScalar(CommandType.Text, text, new MySqlParameter[]
								{
									new MySqlParameter("@phone", phone)
								});
								if (obj == null)
								{
									return false;
								}
								if (obj.ToString() == "1")
								{
									return true;
								}
							}
							// Reached only when no type 2 bit matched. With SelectKey 1 for
							// channel nCh, bit 512 still allows sending if ChInfo[nCh].nLinkToCh
							// is not -1; any other SelectKey falls through to the final return
							// false.
							object selectKey = MyEnum.DBDB.ExecuteScalar(CommandType.Text, "select SelectKey from call_status where no=" + nCh.ToString());
							if (selectKey != null)
							{
								if (selectKey.ToString() == "1")
								{
									if ((smsright & 512) > 0 && this.ChInfo[nCh].nLinkToCh != -1)
									{
										return true;
									}
									return false;
								}
							}
							else
							{
								return false;
							}
						}
					}
					else
					{
						return false;
					}
				}
				catch (Exception ex)
				{
					// Any database or conversion error denies sending.
					ToolsForm.writeLogo("短信发送权限控制", ex.ToString());
					return false;
				}
				return false;
			}
			return false;
		}
	}
}
