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
		private void Signaltimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			GSMModem gSMModem = null;
			try
			{
				if (!(label8.Text == "无sim卡"))
				{
					string text = "";
					gSMModem = new GSMModem("com10", btl);
					if (signalgsm != 3 && resetSecond == 0)
					{
						gSMModem.Open();
						StringBuilder stringBuilder = null;
						stringBuilder = new StringBuilder();
						stringBuilder.Length = 0;
						stringBuilder.Append("select IfOpenVoiceGroupCall,IfOpenTrip,ifOpenReceiveSMS,IfOpenblacklist,SelectIntervalTime from tbl_setsms where enterid=");
						stringBuilder.Append(Enterid);
						DataSet dataSet = MyEnum.DBDB.ExecuteQuery(CommandType.Text, stringBuilder.ToString(), new MySqlParameter[0]);
						if (dataSet != null && dataSet.Tables.Count > 0)
						{
							foreach (DataRow dataRow in dataSet.Tables[0].Rows)
							{
								if (dataRow["ifOpenReceiveSMS"].ToString() == "1")
								{
									string text2 = "0";
									if (WebConfigurationManager.AppSettings["DecodeCatPDUType"] != null)
									{
										text2 = WebConfigurationManager.AppSettings["DecodeCatPDUType"].ToString();
									}
									if (text2 == "1")
									{
										List<string> list = gSMModem.ReceiveAllCatMsgByNodeJsRequest();
										for (int i = 0; i < list.Count; i++)
										{
											string cat_sms = list[i];
											ReceiveCatSMSNew(cat_sms);
										}
									}
									else
									{
										ArrayList allCatMsg = new ArrayList();
										allCatMsg = gSMModem.GetAllCatMsg("");
										for (int j = 0; j < allCatMsg.Count; j++)
										{
											string text3 = allCatMsg[j].ToString();
											string text4 = text3.Split(new char[]
											{
												','
											})[1];
											if (text4.StartsWith("86"))
											{
												text4 = text4.Substring(2);
											}
											string text5 = text3.Split(new char[]
											{
												','
											})[2];
											if (text5.StartsWith("86"))
											{
												text5 = text5.Substring(2);
											}
											string text6 = text3.Split(new char[]
											{
												','
											})[3];
											string text7 = text6.Substring(0, 4) + "-" + text6.Substring(4, 2) + "-" + text6.Substring(6, 2);
											text6 = string.Concat(new string[]
											{
												text6.Substring(0, 4),
												"-",
												text6.Substring(4, 2),
												"-",
												text6.Substring(6, 2),
												" ",
												text6.Substring(8, 2),
												":",
												text6.Substring(10, 2),
												":",
												text6.Substring(12, 2)
											});
											string text8 = text3.Split(new char[]
											{
												','
											})[4];
											string text9 = "";
											string text10 = text5;
											text10 = ToolsForm.CheckPhone(ToolsForm.outphone(ipcode, text10));
											if (text10.Length > 2)
											{
												if (ToolsForm.GetPhoneRegion(ipcode, text10.Substring(0, 3)) != "")
												{
													text9 = ToolsForm.GetPhoneRegion(ipcode, text10.Substring(0, 3));
												}
												if (text9 == "" && text10.Length >= 5)
												{
													if (ToolsForm.GetPhoneRegion(ipcode, text10.Substring(0, 5)) != "")
													{
														text9 = ToolsForm.GetPhoneRegion(ipcode, text10.Substring(0, 5));
													}
												}
												if (text9 == "" && text10.Length >= 6)
												{
													if (ToolsForm.GetPhoneRegion(ipcode, text10.Substring(0, 6)) != "")
													{
														text9 = ToolsForm.GetPhoneRegion(ipcode, text10.Substring(0, 6));
													}
												}
												if (text9 == "" && text10.Length >= 8)
												{
													if (ToolsForm.GetPhoneRegion(ipcode, text10.Substring(0, 8)) != "未知区域")
													{
														text9 = ToolsForm.GetPhoneRegion(ipcode, text10.Substring(0, 8));
													}
												}
												if (text9 == "" && text10.Length >= 11)
												{
													if (ToolsForm.GetPhoneRegion(ipcode, text10.Substring(0, 11)) != "未知区域")
													{
														text9 = ToolsForm.GetPhoneRegion(ipcode, text10.Substring(0, 11));
													}
												}
											}
											string value = text9;
											string sql = "insert into tbl_sendsms(EnterID,content,phone,type,khname,kharea,sendtime,logdate,adduserid,state) values(@EnterID,@content,@phone,@type,@khname,@kharea,@sendtime,@logdate,@adduserid,1);";
											object obj = "";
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
														commandInfo.Parameters["@EnterID"].Value = (this.Enterid.ToString() ?? "");
														commandInfo.Parameters["@content"].Value = MyCode.ConvertBaseStr(text8);
														commandInfo.Parameters["@phone"].Value = text5;
														commandInfo.Parameters["@type"].Value = "5";
														commandInfo.Parameters["@khname"].Value = this.getvistorid(text5, 1);
														commandInfo.Parameters["@kharea"].Value = MyCode.gb2312_iso8859(value);
														commandInfo.Parameters["@sendtime"].Value = text6;
														commandInfo.Parameters["@logdate"].Value = text7;
														commandInfo.Parameters["@adduserid"].Value = "";
														obj = commandInfo.ExecuteNonQuery();
													}
													mySqlTransaction.Commit();
												}
											}
											ToolsForm.writeLogo("短信列表" + j.ToString() + "=", allCatMsg[j].ToString());
										}
									}
								}
							}
						}
						text = gSMModem.TestGsm();
						gSMModem.Close();
						if (text == "error" || text.Trim().Length == 15)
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
						if (this.signalgsm == 3)
						{
							this.signalgsm = 0;
							this.label3.BackColor = Color.Gray;
							this.label6.BackColor = Color.Yellow;
							this.label7.BackColor = Color.Gray;
							gSMModem.Open();
							text = gSMModem.ResetGsm();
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

		public void ReceiveCatSMSNew(string PDUStr)
		{
			try
			{
				PduRequest<string> data = new PduRequest<string>(PDUStr);
				string text = JsonConvert.SerializeObject(data) ?? "";
				string text2 = "";
				if (WebConfigurationManager.AppSettings["nodejsURL"] != null)
				{
					text2 = WebConfigurationManager.AppSettings["nodejsURL"].ToString();
				}
				if (text2 != "")
				{
					string json = this.sendPostByRestClient(text2, text);
					ToolsForm.writeLogo("——结果——", "——跟踪——" + json);
					if (json != "")
					{
						IDictionary<string, object> dictionary = JsonConvert.DeserializeObject<IDictionary<string, object>>(json);
						if (dictionary.Count > 0 && dictionary.ContainsKey("data"))
						{
							object obj = dictionary["data"];
							if (obj.ToString() != "-1")
							{
								IDictionary<string, object> dictionary2 = JsonConvert.DeserializeObject<IDictionary<string, object>>(obj.ToString());
								pduSMSCatModel pduSMSCatModel = new pduSMSCatModel();
								if (dictionary2.ContainsKey("_address"))
								{
									IDictionary<string, object> dictionary3 = JsonConvert.DeserializeObject<IDictionary<string, object>>(dictionary2["_address"].ToString());
									if (dictionary3.ContainsKey("_phone"))
									{
										pduSMSCatModel.phone = dictionary3["_phone"].ToString();
									}
								}
								if (dictionary2.ContainsKey("_data"))
								{
									IDictionary<string, object> dictionary4 = JsonConvert.DeserializeObject<IDictionary<string, object>>(dictionary2["_data"].ToString());
									if (dictionary4.ContainsKey("_parts"))
									{
										List<IDictionary<string, object>> list = JsonConvert.DeserializeObject<List<IDictionary<string, object>>>(dictionary4["_parts"].ToString());
										if (list.Count > 0)
										{
											IDictionary<string, object> dictionary5 = list[0];
											if (dictionary5.ContainsKey("text"))
											{
												pduSMSCatModel.content = dictionary5["text"].ToString();
											}
											if (dictionary5.ContainsKey("header"))
											{
												IDictionary<string, object> dictionary6 = JsonConvert.DeserializeObject<IDictionary<string, object>>(dictionary5["header"].ToString());
												if (dictionary6.ContainsKey("POINTER"))
												{
													pduSMSCatModel.ReceiveSMSId = Convert.ToInt32(dictionary6["POINTER"].ToString());
												}
												if (dictionary6.ContainsKey("SEGMENTS"))
												{
													pduSMSCatModel.total = Convert.ToInt32(dictionary6["SEGMENTS"].ToString());
												}
												if (dictionary6.ContainsKey("CURRENT"))
												{
													pduSMSCatModel.index = Convert.ToInt32(dictionary6["CURRENT"].ToString());
												}
											}
										}
									}
								}
								if (dictionary2.ContainsKey("_serviceCenterTimeStamp"))
								{
									IDictionary<string, object> dictionary7 = JsonConvert.DeserializeObject<IDictionary<string, object>>(dictionary2["_serviceCenterTimeStamp"].ToString());
									if (dictionary7.ContainsKey("time"))
									{
										pduSMSCatModel.submittime = this.unixTimeToTime(dictionary7["time"].ToString());
										pduSMSCatModel.logdate = Convert.ToDateTime(pduSMSCatModel.submittime).ToString("yyyy-MM-dd");
									}
								}
								if (pduSMSCatModel.total == 1)
								{
									this.addCatSMSMessage(pduSMSCatModel, 0);
								}
								else
								{
									this.pduSMSCatModellist.Add(pduSMSCatModel);
									if (this.pduSMSCatModellist.FindAll((pduSMSCatModel c) => c.ReceiveSMSId == pduSMSCatModel.ReceiveSMSId).Count == pduSMSCatModel.total)
									{
										this.addCatSMSMessage(pduSMSCatModel, 1);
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

		public string sendPostByRestClient(string url, string jsonStr)
		{
			ToolsForm.writeLogo("sendPostByRestClient()，POST请求", "——调用接口开始——url：" + url + "，jsonStr：" + jsonStr);
			string result;
			try
			{
				RestClient client = new RestClient(url);
				client.Timeout = -1;
				RestRequest request = new RestRequest(Method.POST);
				request.AddHeader("Content-Type", "application/json");
				request.AddParameter("application/json", jsonStr, ParameterType.RequestBody);
				IRestResponse restResponse = client.Execute(request);
				result = restResponse.Content;
				return result;
			}
			catch (Exception ex)
			{
				ToolsForm.writeLogo("sendPostByRestClient()，POST请求", "——异常——" + ex.ToString());
			}
			result = "";
			return result;
		}

		public string unixTimeToTime(string timeStamp)
		{
			DateTime dateTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
			long ticks;
			if (timeStamp.Length.Equals(10))
			{
				ticks = long.Parse(timeStamp + "0000000");
			}
			else
			{
				ticks = long.Parse(timeStamp + "0000");
			}
			TimeSpan value = new TimeSpan(ticks);
			dateTime += value;
			return dateTime.ToString("yyyy-MM-dd HH:mm:ss");
		}

		public void addCatSMSMessage(pduSMSCatModel pscm, int ifMergeContent)
		{
			if (ifMergeContent == 1)
			{
				string text = "";
				List<pduSMSCatModel> list = (from c in this.pduSMSCatModellist
				where c.ReceiveSMSId == pscm.ReceiveSMSId
				select c).OrderBy((pduSMSCatModel x) => x.index).ToList<pduSMSCatModel>();
				for (int i = 0; i < list.Count; i++)
				{
					pduSMSCatModel pduSMSCatModel = list[i];
					text += pduSMSCatModel.content;
				}
				pscm.content = text;
			}
			string text2 = "";
			string text3 = pscm.phone;
			text3 = ToolsForm.CheckPhone(ToolsForm.outphone(this.ipcode, text3));
			if (text3.Length > 2)
			{
				if (ToolsForm.GetPhoneRegion(this.ipcode, text3.Substring(0, 3)) != "")
				{
					text2 = ToolsForm.GetPhoneRegion(this.ipcode, text3.Substring(0, 3));
				}
				if (text2 == "" && text3.Length >= 5)
				{
					if (ToolsForm.GetPhoneRegion(this.ipcode, text3.Substring(0, 5)) != "")
					{
						text2 = ToolsForm.GetPhoneRegion(this.ipcode, text3.Substring(0, 5));
					}
				}
				if (text2 == "" && text3.Length >= 6)
				{
					if (ToolsForm.GetPhoneRegion(this.ipcode, text3.Substring(0, 6)) != "")
					{
						text2 = ToolsForm.GetPhoneRegion(this.ipcode, text3.Substring(0, 6));
					}
				}
				if (text2 == "" && text3.Length >= 8)
				{
					if (ToolsForm.GetPhoneRegion(this.ipcode, text3.Substring(0, 8)) != "未知区域")
					{
						text2 = ToolsForm.GetPhoneRegion(this.ipcode, text3.Substring(0, 8));
					}
				}
				if (text2 == "" && text3.Length >= 11)
				{
					if (ToolsForm.GetPhoneRegion(this.ipcode, text3.Substring(0, 11)) != "未知区域")
					{
						text2 = ToolsForm.GetPhoneRegion(this.ipcode, text3.Substring(0, 11));
					}
				}
			}
			string value = text2;
			string sql = "insert into tbl_sendsms(EnterID,content,phone,type,khname,kharea,sendtime,logdate,adduserid,state) values(@EnterID,@content,@phone,@type,@khname,@kharea,@sendtime,@logdate,@adduserid,1);";
			int num = 0;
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
						commandInfo.Parameters["@EnterID"].Value = (this.Enterid.ToString() ?? "");
						commandInfo.Parameters["@content"].Value = MyCode.ConvertBaseStr(pscm.content);
						commandInfo.Parameters["@phone"].Value = pscm.phone;
						commandInfo.Parameters["@type"].Value = "5";
						commandInfo.Parameters["@khname"].Value = this.getvistorid(pscm.phone, 1);
						commandInfo.Parameters["@kharea"].Value = MyCode.gb2312_iso8859(value);
						commandInfo.Parameters["@sendtime"].Value = pscm.submittime;
						commandInfo.Parameters["@logdate"].Value = pscm.logdate;
						commandInfo.Parameters["@adduserid"].Value = "";
						num = commandInfo.ExecuteNonQuery();
						if (num > 0 && ifMergeContent == 1)
						{
							this.pduSMSCatModellist.RemoveAll((pduSMSCatModel c) => c.ReceiveSMSId == pscm.ReceiveSMSId);
						}
					}
					mySqlTransaction.Commit();
				}
			}
		}

		public string getvistorid(string phone, int type)
		{
			string result = "";
			string text = "";
			string text2 = "";
			string text3 = "select name,vistorid,callnum,remark from tbl_vistor where Officephone = @phone or Officephone1 = @phone or Mobilephone = @phone or Mobilephone1 = @phone order by id desc";
			MySqlParameter paraminfo = new MySqlParameter("phone", phone);
			DataSet dataSet = MyEnum.DBDB.ExecuteQuery(CommandType.Text, text3, new MySqlParameter[]
			{
				paraminfo
			});
			if (dataSet != null && dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
			{
				text = MyCode.iso8859_gb2312(dataSet.Tables[0].Rows[0]["vistorid"].ToString());
				text2 = MyCode.iso8859_gb2312(dataSet.Tables[0].Rows[0]["name"].ToString());
			}
			else
			{
				text = "";
				text2 = "";
			}
			if (type == 0)
			{
				result = text;
			}
			else if (type == 1)
			{
				result = MyCode.gb2312_iso8859(text2);
			}
			else if (type == 2)
			{
				result = MyCode.gb2312_iso8859(text2);
			}
			return result;
		}

		private void Reducetimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			if (this.resetSecond > 0)
			{
				this.resetSecond--;
			}
		}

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
					int value = 0;
					string value2 = "";
					string value3 = "";
					int num = 0;
					string text = "";
					DataSet dataSet = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select id,phone,state,logdate,type,content from tbl_sendsms where logdate = DATE_FORMAT(NOW(),'%Y-%m-%d') and state > 1 and resendnum < 3 order by id desc limit 1", new MySqlParameter[0]);
					if (dataSet != null && dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
					{
						value = Convert.ToInt32(dataSet.Tables[0].Rows[0]["id"]);
						value2 = MyCode.iso8859_gb2312(dataSet.Tables[0].Rows[0]["phone"].ToString());
						value3 = MyCode.iso8859_gb2312(dataSet.Tables[0].Rows[0]["content"].ToString());
					}
					try
					{
						if (value > 0)
						{
							num = this.SendSMSInfo(value2, value3);
						}
					}
					catch (Exception ex)
					{
						ToolsForm.writeLogo("Smsfailresendtimer_Elapsed短信平台：", ex.ToString());
						num = 2;
					}
					if (value > 0)
					{
						text = "update tbl_sendsms set state = " + num.ToString() + ",sendtime=now(),resendnum = resendnum + 1 where id=" + value.ToString();
						MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, text, new MySqlParameter[0]);
					}
				}
				else
				{
					if (this.resetSecond > 0)
					{
						return;
					}
					if (!(this.label8.Text == "无sim卡"))
					{
						int value4 = 0;
						string value5 = "";
						string value6 = "";
						int num2 = 0;
						string text2 = "";
						this.dssms1 = MyEnum.DBDB.ExecuteQuery(CommandType.Text, "select id,phone,state,logdate,type,content from tbl_sendsms where logdate = DATE_FORMAT(NOW(),'%Y-%m-%d') and state > 1 and resendnum < 3 order by id desc limit 1", new MySqlParameter[0]);
						if (this.dssms1 != null && this.dssms1.Tables.Count > 0 && this.dssms1.Tables[0].Rows.Count > 0)
						{
							value4 = Convert.ToInt32(this.dssms1.Tables[0].Rows[0]["id"]);
							value5 = MyCode.iso8859_gb2312(this.dssms1.Tables[0].Rows[0]["phone"].ToString());
							value6 = MyCode.iso8859_gb2312(this.dssms1.Tables[0].Rows[0]["content"].ToString());
							ToolsForm.writeLogo("smsid2--" + value4.ToString(), "smsphone2--" + value5.ToString() + "--smscontent2--" + value6.ToString());
						}
						try
						{
							if (value4 > 0)
							{
								Smsfailresendtimer.Stop();
								if (this.signalgsm == 0 && this.resetSecond == 0)
								{
									GSMModem gSMModem = new GSMModem("com10", this.btl);
									try
									{
										num2 = gSMModem.Open();
										num2 = gSMModem.SendMsg(value5, value6);
									}
									finally
									{
										gSMModem.Close();
									}
								}
								else
								{
									num2 = 7;
								}
								Smsfailresendtimer.Start();
							}
						}
						catch (Exception ex2)
						{
							ToolsForm.writeLogo("Smsfailresendtimer_Elapsed：", ex2.ToString());
							num2 = 2;
							Smsfailresendtimer.Start();
						}
						if (value4 > 0 && num2 != 7)
						{
							text2 = "update tbl_sendsms set state = " + num2.ToString() + ",sendtime=now(),resendnum = resendnum + 1 where id=" + value4.ToString();
							ToolsForm.writeLogo("更新重发结果", text2.ToString());
							MyEnum.DBDB.ExecuteNonQuery(CommandType.Text, text2, new MySqlParameter[0]);
						}
					}
				}
			}
			catch (Exception ex3)
			{
				ToolsForm.writeLogo("短信发送失败重发处理定时器,查收短信并清除/通过短信平台发送短信", ex3.ToString());
			}
		}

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
						int num = Convert.ToInt32(dataSet.Tables[0].Rows[0]["smsright"].ToString());
						if (callType == "1")
						{
							if ((num & 1) > 0)
							{
								return true;
							}
							if ((num & 8) > 0)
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
							if ((num & 4) > 0)
							{
								text = "select count(*) from tbl_callrecord where phone =@phone and type=1 and logdate=curdate()";
								object obj2 = MyEnum.DBDB.ExecuteScalar(CommandType.Text, text, new MySqlParameter[]
								{
									new MySqlParameter("@phone", phone)
								});
								if (obj2 == null)
								{
									return false;
								}
								if (obj2.ToString() == "1")
								{
									return true;
								}
							}
							if ((num & 2) > 0)
							{
								text = "select count(*) from tbl_callrecord where phone =@phone and type=1 and (select count(id) from tbl_callrecord where phone =@phone and type=1 and logdate between  subdate(curdate(),interval 30 day) and subdate(curdate(),interval 1 day))=0 and logdate=curdate()";
								object obj3 = MyEnum.DBDB.ExecuteScalar(CommandType.Text, text, new MySqlParameter[]
								{
									new MySqlParameter("@phone", phone)
								});
								if (obj3 == null)
								{
									return false;
								}
								if (obj3.ToString() == "1")
								{
									return true;
								}
							}
						}
						else
						{
							if ((num & 16) > 0)
							{
								return true;
							}
							if ((num & 128) > 0)
							{
								text = "select count(*) from tbl_callrecord where phone =@phone and type=2 ";
								object obj4 = MyEnum.DBDB.ExecuteScalar(CommandType.Text, text, new MySqlParameter[]
								{
									new MySqlParameter("@phone", phone)
								});
								if (obj4 == null)
								{
									return false;
								}
								if (obj4.ToString() == "1")
								{
									return true;
								}
							}
							if ((num & 64) > 0)
							{
								text = "select count(*) from tbl_callrecord where phone =@phone and type=2 and logdate=curdate()";
								object obj5 = MyEnum.DBDB.ExecuteScalar(CommandType.Text, text, new MySqlParameter[]
								{
									new MySqlParameter("@phone", phone)
								});
								if (obj5 == null)
								{
									return false;
								}
								if (obj5.ToString() == "1")
								{
									return true;
								}
							}
							if ((num & 32) > 0)
							{
								text = "select count(*) from tbl_callrecord where phone =@phone and type=2 and (select count(id) from tbl_callrecord where phone =@phone and type=2 and logdate between  subdate(curdate(),interval 30 day) and subdate(curdate(),interval 1 day))=0 and logdate=curdate()";
								object obj6 = MyEnum.DBDB.ExecuteScalar(CommandType.Text, text, new MySqlParameter[]
								{
									new MySqlParameter("@phone", phone)
								});
								if (obj6 == null)
								{
									return false;
								}
								if (obj6.ToString() == "1")
								{
									return true;
								}
							}
							object obj7 = MyEnum.DBDB.ExecuteScalar(CommandType.Text, "select SelectKey from call_status where no=" + nCh.ToString(), new MySqlParameter[0]);
							if (obj7 != null)
							{
								if (obj7.ToString() == "1")
								{
									if ((num & 512) > 0 && this.ChInfo[nCh].nLinkToCh != -1)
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
					ToolsForm.writeLogo("短信发送权限控制", ex.ToString());
					return false;
				}
				return false;
			}
			return false;
		}
	}
}
