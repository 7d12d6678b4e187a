/*
 * Static helpers for a telephony application. They append dated log lines, clean and validate
 * dialled numbers, and look up a number's region or the caller's record in MySQL tables through
 * MyEnum.DBDB. They also read licence values from a SQLite file whose folder comes from the
 * registry, encrypt strings with DES, build random digit strings, and work out call costs and
 * outcome codes. Every SQLite reader builds its connection string through CDKeyConnection and so
 * through ReadRegcti, and their own catch blocks turn registry and database failures into -1 or
 * empty results. GetPhoneRegion and CheckPhone log through writeLogo as they work, and the shared
 * static checkphone switches CheckPhone's validation on or off.
 */
namespace TorlaTo
{
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Data.SQLite;
    using System.IO;
    using System.Management;
    using System.Security.Cryptography;
    using System.Text;
    using System.Windows.Forms;
    using DBUtility;
    using Microsoft.Win32;
    using MySql.Data.MySqlClient;

    /// <summary>
    /// Every member is static and the class holds no per-instance state; the two public static
    /// fields are the only shared values.
    /// </summary>
    internal class ToolsForm
    {
        public static string Detect32and64 = "";
        /// <summary>
        /// Read by CheckPhone on every call: when it equals 1, CheckPhone logs and returns its
        /// input untouched, skipping all length rules; any other value turns validation on.
        /// </summary>
        public static int checkphone = 0;

        /// <summary>
        /// 产生N组不重复的数字
        /// </summary>
        /// <param name="minValue">最小值</param>
        /// <param name="maxValue">最大值</param>
        /// <param name="count">数量</param>
        /// <returns></returns>
        public static string GetRandom(int minValue, int maxValue, int count)
        {
            string str = "";
            // The pool holds maxValue consecutive values starting at minValue, so maxValue acts as
            // a count and not an upper bound: GetRandom(1, 5, 3) draws from 1..5, while
            // GetRandom(10, 5, 3) draws from 10..14.
            int[] numArray = new int[maxValue];
            for (int i = 0; i < maxValue; i++)
            {
                numArray[i] = i + minValue;
            }
            int[] drawn = new int[count];
            int max = maxValue;
            Random random = new Random();
            for (int j = 0; j < count; j++)
            {
                // Partial Fisher–Yates draw: pick a live slot in [0, max), then move the last live
                // value into it and shrink max, so no value can be drawn twice. If count is above
                // maxValue, max reaches 0 and --max indexes -1, which throws.
                int index = random.Next(0, max);
                drawn[j] = numArray[index];
                numArray[index] = numArray[--max];
                // Values are joined with no separator, so draws 3 and 12 give "312", and the
                // length of the string depends on how many digits each value has.
                str = str + drawn[j].ToString();
            }
            return str;
        }

        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="info"></param>
        public static void readableLogo(int ch, string title, string info)
        {
            // The path is relative, so the folder is created under the process's current
            // directory; a failure to create it happens outside the try and reaches the caller.
            string path = "readablelog";
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            try
            {
                // One file per calendar day, named readableLog plus the yyyyMMdd date; AppendText
                // creates it on first use and appends after that. Any I/O error while writing is
                // swallowed, so logging never stops the caller.
                StreamWriter writer = File.AppendText(path + @"\readableLog" + DateTime.Now.ToString("yyyyMMdd") + ".log");
                // Line layout is the channel label, the channel number, "--", the title, then the
                // timestamp with no space before it, then a space and the info text.
                writer.Write("通道号：" + ch.ToString() + "--" + title);
                writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + info);
                writer.Close();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 写日志
       /// </summary>
       /// <param name="info"></param>
       public static void readableLogo(string title, string info)
       {
           // Same daily file and layout as the channel overload above, but the title is written
           // bare, with no channel label.
           string path = "readablelog";
           if (!Directory.Exists(path))
           {
               Directory.CreateDirectory(path);
           }
           try
           {
               StreamWriter writer = File.AppendText(path + @"\readableLog" + DateTime.Now.ToString("yyyyMMdd") + ".log");
               writer.Write(title);
               writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + info);
               writer.Close();
           }
           catch (Exception)
           {
           }
       }

        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="info"></param>
        public static void writeLogo(string title, string info)
        {
            // Writes to the log folder in the file ServerLogyyyyMMdd.txt, separate from the
            // readablelog files; GetPhoneRegion, CheckPhone and the SQLite readers all report
            // here.
            string path = "log";
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            try
            {
                StreamWriter writer = File.AppendText(path + @"\ServerLog" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
                writer.Write(title);
                writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + info);
                writer.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Channel-tagged variant of writeLogo: same ServerLog file, with the channel label and
        /// number placed before the title as in readableLogo.
        /// </summary>
        public static void writeLogo(int ch, string title, string info)
        {
            string path = "log";
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            try
            {
                StreamWriter writer = File.AppendText(path + @"\ServerLog" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
                writer.Write("通道号：" + ch.ToString() + "--" + title);
                writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + info);
                writer.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// SQLite connection string for the licence file read by GetLine, GetExpireDate,
        /// GetSalesArea and GetProductStyle. The registry AppPath is joined directly to the file
        /// name, so AppPath must end in a path separator for Data Source to point inside that
        /// folder; a null AppPath leaves only the bare file name.
        /// </summary>
        public static string CDKeyConnection()
        {
            string str = "Data Source=";
            str = str + ReadRegcti() + @"Sh1Config.dat; Password=YOUR_DB_PASSWORD";
            return str;
        }

        /// <summary>
        /// Returns the AppPath value stored under HKEY_LOCAL_MACHINE\SOFTWARE\ShCti.
        /// </summary>
        public static string ReadRegcti()
        {
            RegistryKey key = null;
            try
            {
                key = Registry.LocalMachine.OpenSubKey("SOFTWARE", false);
            }
            catch (Exception exception)
            {
                // After this message the key is still null, so the next line throws
                // NullReferenceException; the SQLite readers catch it in their own try blocks.
                MessageBox.Show(exception.Message);
            }
            // OpenSubKey returns null when ShCti is absent, and GetValue then throws; a value that
            // is not a string makes the cast throw.
            RegistryKey key2 = key.OpenSubKey("ShCti", false);
            return (string)key2.GetValue("AppPath");
        }

        private static string Detect32or64()
        {
            try
            {
                string str = string.Empty;
                ConnectionOptions options = new ConnectionOptions();
                ManagementScope scope = new ManagementScope(@"\\localhost", options);
                ObjectQuery query = new ObjectQuery("select AddressWidth from Win32_Processor");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
                ManagementObjectCollection managements = searcher.Get();
                foreach (ManagementObject mo in managements)
                {
                    str = mo["AddressWidth"].ToString();
                }
                return str;
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// Encrypts strText with DES and returns Base64. The key is the UTF-8 bytes of the first 8
        /// characters of strEncrKey, and the IV is the fixed one below. A key shorter than 8
        /// characters, or one whose first 8 characters are not single UTF-8 bytes, fails. In that
        /// case the exception message is returned in place of ciphertext, so callers cannot tell
        /// failure from output by type alone.
        /// </summary>
        public static string Encrypt(string strText, string strEncrKey)
        {
            byte[] key = new byte[0];
            // Must stay identical to the IV in Decrypt; changing it stops all existing ciphertext
            // from decrypting.
            byte[] iv = new byte[] { 0x12, 0x34, 0x56, 120, 0x90, 0xab, 0xcd, 0xef };
            try
            {
                key = Encoding.UTF8.GetBytes(strEncrKey.Substring(0, 8));
                DES des = new DESCryptoServiceProvider();
                byte[] bytes = Encoding.UTF8.GetBytes(strText);
                MemoryStream stream = new MemoryStream();
                // DESCryptoServiceProvider defaults to CBC mode with PKCS7 padding, so the output
                // is padded to a multiple of 8 bytes before Base64 encoding.
                CryptoStream stream2 = new CryptoStream(stream, des.CreateEncryptor(key, iv), CryptoStreamMode.Write);
                stream2.Write(bytes, 0, bytes.Length);
                // FlushFinalBlock writes the padded last block; reading the MemoryStream before it
                // would lose the tail.
                stream2.FlushFinalBlock();
                return Convert.ToBase64String(stream.ToArray());
            }
            catch (Exception exception)
            {
                return exception.Message;
            }
        }

        /// <summary>
        /// Inverse of Encrypt, with the same 8-character key rule and IV, Base64 input and UTF-8
        /// output. A wrong key, bad Base64 or bad padding returns the exception message as if it
        /// were plaintext.
        /// </summary>
        public static string Decrypt(string strText, string sDecrKey)
        {
            byte[] key = new byte[0];
            byte[] iv = new byte[] { 0x12, 0x34, 0x56, 120, 0x90, 0xab, 0xcd, 0xef };
            // Runs before the try, so a null strText throws to the caller instead of returning a
            // message; the buffer is replaced by the decoded Base64 anyway.
            byte[] buffer3 = new byte[strText.Length];
            try
            {
                key = Encoding.UTF8.GetBytes(sDecrKey.Substring(0, 8));
                DES des = new DESCryptoServiceProvider();
                buffer3 = Convert.FromBase64String(strText);
                MemoryStream stream = new MemoryStream();
                CryptoStream stream2 = new CryptoStream(stream, des.CreateDecryptor(key, iv), CryptoStreamMode.Write);
                stream2.Write(buffer3, 0, buffer3.Length);
                stream2.FlushFinalBlock();
                Encoding encoding = Encoding.UTF8;
                return encoding.GetString(stream.ToArray());
            }
            catch (Exception exception)
            {
                return exception.Message;
            }
        }

        /// <summary>
        /// 剔除号码前缀
        /// 与电话邦的区别
        /// 电话邦是去除了+86之类的国际代码，以及相关补零
        /// 这里主要是剔除中继前缀号，以及运营商特殊前缀号
        /// </summary>
        /// <param name="phone"></param>
        /// <returns></returns>
        public static string outphone(string prefix, string phone)
        {
            //97+19位
            if (phone.Length >= 2)
            {
                // A leading 97 is removed before and instead of the trunk prefix, so a number
                // starting with 97 never has prefix stripped as well. An empty prefix matches
                // every number and removes nothing.
                if (phone.Substring(0, 2) == "97")
                {
                    phone = phone.Substring(2);
                }
                else
                {
                    if (phone.StartsWith(prefix))
                        phone = phone.Substring(prefix.Length);
                }
            }
            //去掉平铺加的0
            if (phone.Length > 2)
            {
                // Drops the leading 0 of a "01" number only when the third digit is not 0. With
                // prefix "9", "9013812345678" becomes "013812345678" and then "13812345678", while
                // "01012345678" keeps its zero.
                if (phone.Substring(0, 2) == "01" && phone.Substring(2, 1) != "0")
                {
                    phone = phone.Substring(1);
                }
            }
            return phone;
        }

        public static string GetPhoneRegion(string prefix, string phoneNo)
        {
            // prefix.ToString() and phoneNo.ToString() run outside the try, so null arguments
            // throw to the caller.
            writeLogo("根据电话号码获得号码归属地", "--prefix=" + prefix.ToString() + "--phoneNo=" + phoneNo.ToString());
            string city = "";
            try
            {
                string str = phoneNo;
                // The prefix is stripped once, and the remaining digits are classified by length
                // (3, 5, or more than 5) and by their leading digits; any other length leaves city
                // empty.
                if (str.StartsWith(prefix))
                    str = str.Substring(prefix.Length);
                // An empty number after stripping makes Substring throw, and the catch turns that
                // into an empty result.
                string firstDigit = str.Substring(0, 1);
                // A P-prefixed marker returns at once, without writing the closing log line.
                if (firstDigit.ToUpper() == "P")
                    return "未知区域";
                string cmdString;
                if (str.Length == 3)
                {
                    if (firstDigit == "0")
                    {
                        if (str == "010")
                            city = "北京市";
                        else if (str == "001")
                            city = "美国、加拿大";
                        else if (str == "007")
                            city = "俄罗斯";
                        else
                        {
                            // Other three-digit codes starting with 0 are looked up by the two
                            // digits after the zero, so "025" queries "25"; codes 011 to 019 skip
                            // the lookup and leave city empty.
                            if (str.Substring(1, 1) != "1")
                            {
                                cmdString = "select concat(region,cityname) from TBL_Phonesource where citynum=@citynum";
                                object o = MyEnum.DBDB.ExecuteScalar(CommandType.Text, cmdString, new MySqlParameter("citynum", str.Substring(1, 2)));
                                if (o != null)
                                {
                                    city = MyCode.iso8859_gb2312(o.ToString());
                                }
                                else
                                {
                                    city = "";
                                }
                            }
                        }
                    }
                    else
                    {
                        if (str.Substring(0, 2) == "10" || str.Substring(0, 2) == "11" || str.Substring(0, 2) == "12")
                            city = "特服号";
                        else if (str == "400")
                            city = "400电话";
                        else if (str == "800")
                            city = "800电话";
                    }
                }
                else if (str.Length == 5)
                {
                    // Five-digit numbers are only labelled as service numbers (leading 9, 10, 11
                    // or 12); all others return empty.
                    if (str.Substring(0, 1) == "9" || str.Substring(0, 2) == "10" || str.Substring(0, 2) == "11" || str.Substring(0, 2) == "12")
                        city = "特服号";
                }
                else if (str.Length > 5)
                {
                    // Numbers longer than five characters; the switch below chooses by the first
                    // digit, and a first digit of 9 or a non-digit matches no case and leaves city
                    // empty.
                    string secondDigit = str.Substring(1, 1);
                    string thirdDigit = str.Substring(2, 1);
                    switch (firstDigit)
                    {
                        case "0":
                            if (secondDigit == "0")
                            {
                                // International call: the country is looked up by the two or three
                                // digits after 00, so "0044..." sends ldc2 "44" and ldc3 "44" plus
                                // the next digit. A miss gives an empty result, unlike the
                                // area-code branch below.
                                string sql = "select Countryname from TBL_Country where Ldc=@ldc2 or ldc =@ldc3";
                                object o = MyEnum.DBDB.ExecuteScalar(CommandType.Text, sql, new MySqlParameter("ldc2", str.Substring(2, 2)), new MySqlParameter("ldc3", str.Substring(2, 3)));
                                if (o != null)
                                {
                                    city = MyCode.iso8859_gb2312(o.ToString());
                                }
                                else
                                {
                                    city = "";
                                }
                            }
                            else if (secondDigit == "1")
                            {
                                if (thirdDigit == "0")
                                {
                                    city = "北京市";
                                }
                                else if (thirdDigit == "3" || thirdDigit == "4" || thirdDigit == "5" || thirdDigit == "6" || thirdDigit == "7" || thirdDigit == "8" || thirdDigit == "9")
                                {
                                    // A mobile number dialled with a leading zero: the seven
                                    // digits after the zero are passed on, so "013812345678"
                                    // queries "1381234".
                                    if (str.Length >= 8)
                                    {
                                        city = GetMobileRegion(str.Substring(1, 7));
                                    }
                                    else
                                    {
                                        city = "";
                                    }
                                }
                                else
                                {
                                    city = "未知区域";
                                }
                            }
                            else
                            {
                                // Area codes of two and three digits after the zero are tried
                                // together, so "0755..." sends "75" and "755"; a miss gives the
                                // unknown-area label here.
                                cmdString = "select concat(region,cityname) from TBL_Phonesource where citynum=@citynum2 or citynum=@citynum3";
                                object o = MyEnum.DBDB.ExecuteScalar(CommandType.Text, cmdString, new MySqlParameter("citynum2", str.Substring(1, 2)), new MySqlParameter("citynum3", str.Substring(1, 3)));
                                if (o != null)
                                {
                                    city = MyCode.iso8859_gb2312(o.ToString());
                                }
                                else
                                {
                                    city = "未知区域";
                                }
                            }
                            break;

                        case "1":
                            if (secondDigit == "3" || secondDigit == "4" || secondDigit == "5" || secondDigit == "6" || secondDigit == "7" || secondDigit == "8" || secondDigit == "9")
                            {
                                // Mobile numbers use their first seven digits, so "13812345678"
                                // queries "1381234"; a six-digit number fails this check and
                                // returns empty.
                                if (str.Length >= 7)
                                {
                                    city = GetMobileRegion(str.Substring(0, 7));
                                }
                                else
                                {
                                    city = "";
                                }
                            }
                            else
                            {
                                // A 1 followed by 0, 1, 2 or any non-digit gets the service-number
                                // label.
                                city = "特服号";
                            }
                            break;

                        // Numbers starting with 2 to 8 and no leading zero are labelled local
                        // without any database lookup.
                        case "2":
                            city = "本地号码";
                            break;

                        case "3":
                            city = "本地号码";
                            break;

                        case "4":
                            city = "本地号码";
                            break;

                        case "5":
                            city = "本地号码";
                            break;

                        case "6":
                            city = "本地号码";
                            break;

                        case "7":
                            city = "本地号码";
                            break;

                        case "8":
                            city = "本地号码";
                            break;
                    }
                }
            }
            catch
            {
                // Any exception, including database failures inside the lookups, yields an empty
                // region instead of propagating.
                city = "";
            }
            writeLogo("归属地GetPhoneRegion", "prefix=" + prefix + "--phoneNo=" + phoneNo + "结果=" + city);
            return city;
        }

        /// <summary>
        /// Maps a seven-digit mobile segment to a city through TBL_Telsource, and a missing row
        /// gives the unknown-area label. There is no try, so database errors reach the caller;
        /// GetPhoneRegion's catch turns them into an empty result.
        /// </summary>
        public static string GetMobileRegion(string call)
        {
            string sql = "select city from TBL_Telsource where num = @num";
            object o = MyEnum.DBDB.ExecuteScalar(CommandType.Text, sql, new MySqlParameter("num", call));
            if (o != null)
                return MyCode.iso8859_gb2312(o.ToString());
            else
                return "未知区域";
        }

        /// <summary>
        /// 产生N组不重复的数字N1
        /// </summary>
        /// <param name="minValue">最小值</param>
        /// <param name="maxValue">最大值</param>
        /// <param name="count">数量</param>
        /// <returns></returns>
        public static string GetRandom4(int minValue, int maxValue, int count)
        {
            // Unlike GetRandom, digits are drawn with replacement from 0..9, so repeats are
            // possible. maxValue must be at most 10 and minValue at least 0, or numArray is
            // indexed out of range and the exception reaches the caller.
            string str = "";
            int[] numArray = new int[10];
            for (int i = 0; i < 10; i++)
            {
                numArray[i] = i;
            }
            int[] drawn = new int[count];
            Random random = new Random();
            for (int j = 0; j < count; j++)
            {
                // Random.Next excludes maxValue, so maxValue 10 is needed for the digit 9 to
                // appear.
                int num = random.Next(minValue, maxValue);
                if (j == 0)
                {
                    // The first digit is redrawn from 1 up to maxValue minus one, so with maxValue
                    // above 1 the string never starts with 0; (0, 10, 4) gives results like
                    // "7031".
                    num = random.Next(1, maxValue);
                    drawn[j] = numArray[num];
                    str = str + drawn[j].ToString();
                }
                else
                {
                    drawn[j] = numArray[num];
                    str = str + drawn[j].ToString();
                }
            }
            return str;
        }

        public static string GetKhNameNum(string phone)
        {
            string remark = "";
            string callnum = "";
            string visitorname = "";
            string sql;
            MySqlParameter para;
            DataSet myDs = null;
            // Two gates run the same query: numbers starting with 0 or 1 that have 11 to 14
            // characters, and any number of exactly 7, 8 or 10 characters. A 10-character number
            // starting with 0 fails the first gate but passes the second. Other lengths skip the
            // database and return "||".
            if ((phone.StartsWith("0") || phone.StartsWith("1")) && (phone.Length > 10 && phone.Length < 15))
            {
                // Four phone columns are matched, and the newest row (highest id) wins.
                sql = "select name,vistorid,callnum,remark from tbl_vistor where Officephone = @phone or Officephone1 = @phone or Mobilephone = @phone or Mobilephone1 = @phone  order by id desc";
                para = new MySqlParameter("phone", phone);
                myDs = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sql, para);
                if (myDs != null && myDs.Tables.Count > 0)
                {
                    if (myDs.Tables[0].Rows.Count > 0)
                    {
                        visitorname = MyCode.iso8859_gb2312(myDs.Tables[0].Rows[0]["name"].ToString());
                        // The first field tells whether a name exists: "0|id*name" with a name,
                        // "1|id" without one. A row with id 5, name abc, callnum 3 and an empty
                        // remark returns "0|5*abc|3|".
                        if (visitorname == "")
                            visitorname = "1|" + myDs.Tables[0].Rows[0]["vistorid"].ToString();
                        else
                            visitorname = "0|" + myDs.Tables[0].Rows[0]["vistorid"].ToString() + "*" + visitorname;
                        callnum = myDs.Tables[0].Rows[0]["callnum"].ToString();
                        remark = MyCode.iso8859_gb2312(myDs.Tables[0].Rows[0]["remark"].ToString());
                    }
                }
            }
            else
            {
                if (phone.Length == 7 || phone.Length == 8 || phone.Length == 10)
                {
                    sql = "select name,vistorid,callnum,remark from tbl_vistor where Officephone = @phone or Officephone1 = @phone or Mobilephone = @phone or Mobilephone1 = @phone order by id desc";
                    para = new MySqlParameter("phone", phone);
                    myDs = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sql, para);
                    if (myDs != null && myDs.Tables.Count > 0)
                    {
                        if (myDs.Tables[0].Rows.Count > 0)
                        {
                            visitorname = MyCode.iso8859_gb2312(myDs.Tables[0].Rows[0]["name"].ToString());
                            if (visitorname == "")
                                visitorname = "1|" + myDs.Tables[0].Rows[0]["vistorid"].ToString();
                            else
                                visitorname = "0|" + myDs.Tables[0].Rows[0]["vistorid"].ToString() + "*" + visitorname;
                            callnum = myDs.Tables[0].Rows[0]["callnum"].ToString();
                            remark = MyCode.iso8859_gb2312(myDs.Tables[0].Rows[0]["remark"].ToString());
                        }
                    }
                }
            }
            return visitorname + "|" + callnum + "|" + remark;
        }

        /// <summary>
        /// 获得与该客户最近一次通话的客服人员
        /// </summary>
        /// <param name="phone"></param>
        /// <returns></returns>
        public static string GetLastKfName(string phone)
        {
            string kfname = "";
            string sql;
            MySqlParameter para;
            DataSet myDs = null;
            // Same gating as GetKhNameNum, except the second gate accepts only 7 or 8 characters
            // and not 10; the kfname of the newest call record is returned, or empty when there is
            // none.
            if ((phone.StartsWith("0") || phone.StartsWith("1")) && (phone.Length > 10 && phone.Length < 15))
            {
                sql = "select kfname from tbl_callrecord where phone = @phone order by id desc limit 1";
                para = new MySqlParameter("phone", phone);
                myDs = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sql, para);
                if (myDs != null && myDs.Tables.Count > 0)
                {
                    if (myDs.Tables[0].Rows.Count > 0)
                    {
                        kfname = MyCode.iso8859_gb2312(myDs.Tables[0].Rows[0]["kfname"].ToString());
                    }
                }
            }
            else
            {
                if (phone.Length == 7 || phone.Length == 8)
                {
                    sql = "select kfname from tbl_callrecord where phone = @phone order by id desc limit 1";
                    para = new MySqlParameter("phone", phone);
                    myDs = MyEnum.DBDB.ExecuteQuery(CommandType.Text, sql, para);
                    if (myDs != null && myDs.Tables.Count > 0)
                    {
                        if (myDs.Tables[0].Rows.Count > 0)
                        {
                            kfname = MyCode.iso8859_gb2312(myDs.Tables[0].Rows[0]["kfname"].ToString());
                        }
                    }
                }
            }
            return kfname;
        }

        /// <summary>
        /// 号码合法性检查
        /// </summary>
        /// <param name="phone"></param>
        /// <returns></returns>
        public static string CheckPhone(string phone)
        {
            // Logs before anything else; phone.ToString() throws for null outside the try.
            writeLogo("号码合法性检查", "传入号码：" + phone.ToString());
            // # and * are removed before every check, and this cleaned value is what a passing
            // number returns.
            string phone1 = phone.Replace("#", "").Replace("*", "");

            string myphone = phone1.Length > 0 ? phone1.Substring(0, 1) : "";
            string my2phoe = "";
            writeLogo("号码合法性检查", "checkphone：" + checkphone.ToString());
            if (checkphone == 1)
            {
                writeLogo("号码合法性检查", "返回原号码：" + phone.ToString());
                // The bypass returns the original input, still including any # or *.
                return phone;
            }
            else
            {
                try
                {
                    // Values starting with P skip this minimum-length test but later reach the
                    // last branch, which accepts only 955 numbers, so they also return empty.
                    if (phone1.Length < 3 && !phone1.ToUpper().StartsWith("P"))//P1标识调用电话绑定规则调用不了机位
                        return "";
                    if (phone1.Length > 1)
                        my2phoe = phone1.Substring(1, 1);

                    // Each branch below either rejects with "" when the number is too short or
                    // truncates it when too long; a number within range falls through to the final
                    // return unchanged.
                    if (myphone == "0")
                    {
                        if (my2phoe == "0")
                        {
                            // International numbers starting with 00 must have 13 or 14
                            // characters, and longer input is cut to 14.
                            if (phone1.Length < 13)		//国际电话号码至少12位，最长14位
                                return "";
                            if (phone1.Length > 14)
                                return phone1.Substring(0, 14);
                        }
                        else
                        {
                            string myphone1 = phone1.Substring(0, 3);
                            // The two-digit area codes are 010, 020 to 025 and 027 to 029. Numbers
                            // with these codes are kept at exactly 11 characters, so
                            // "02112345678123" becomes "02112345678".
                            string city = "," + "010" + "," + "020" + "," + "021" + "," + "022" + "," + "023" + "," + "024" + "," + "025" + "," + "027" + "," + "028" + "," + "029" + ",";
                            if (city.Contains(myphone1))
                            {
                                if (phone1.Length < 11) return "";//2位区号11位号码最短记录
                                if (phone1.Length > 11) return phone1.Substring(0, 11);//2位区号号码最短记录的是11位
                            }
                            else
                            {
                                // Any other 0 code accepts 11 or 12 characters and cuts longer
                                // input to 12.
                                if (phone1.Length < 11)
                                    return "";		//4位区号11位电话号码
                                if (phone1.Length > 12)
                                    return phone1.Substring(0, 12);			//4位区号号码最长记录的是12位
                            }
                        }
                    }
                    else if (myphone == "1")
                    {
                        // Mobile numbers from 13x to 19x are kept at exactly 11 characters.
                        if (my2phoe == "3" || my2phoe == "4" || my2phoe == "5" || my2phoe == "6" || my2phoe == "7" || my2phoe == "8" || my2phoe == "9")
                        {
                            if (phone1.Length < 11)
                                return "";
                            if (phone1.Length > 11)
                                return phone1.Substring(0, 11);
                        }
                        else if (my2phoe == "0" || my2phoe == "1" || my2phoe == "2")
                        {
                            // Service numbers 10x, 11x and 12x keep 3 to 5 characters; the lower
                            // bound is already guaranteed by the length check before the branches.
                            if (phone1.Length < 3)
                                return "";
                            if (phone1.Length > 5)
                                return phone1.Substring(0, 5);
                        }
                        else
                            return "";
                    }
                    else if (myphone == "2" || myphone == "3" || myphone == "5" || myphone == "6" || myphone == "7")
                    {
                        // Local numbers starting with 2, 3, 5, 6 or 7 keep 7 or 8 characters.
                        if (phone1.Length < 7)
                            return "";
                        if (phone1.Length > 8)
                            return phone1.Substring(0, 8);
                    }
                    else if (myphone == "4" || myphone == "8")
                    {
                        // 400 and 800 numbers are kept at exactly 10 characters; other numbers
                        // starting with 4 or 8 follow the 7-to-8 local rule.
                        if (phone1.StartsWith("400") || phone1.StartsWith("800"))
                        {
                            if (phone1.Length < 10)
                                return "";
                            if (phone1.Length > 10)
                                return phone1.Substring(0, 10);
                        }
                        else
                        {
                            if (phone1.Length < 7)
                                return "";
                            if (phone1.Length > 8)
                                return phone1.Substring(0, 8);
                        }
                    }
                    else
                    {
                        // Any other first character, including 9 and letters, passes only for 955
                        // numbers, which are kept at exactly 5 characters.
                        if (phone1.StartsWith("955"))
                        {
                            if (phone1.Length < 5)
                                return "";
                            if (phone1.Length > 5)
                                return phone1.Substring(0, 5);
                        }
                        else
                            return "";
                    }
                }
                catch
                {
                    // Any unexpected exception rejects the number.
                    return "";
                }
                return phone1;
            }
        }

        /// <summary>
        /// Reads the licence counts for a board serial from the cdkey table. No matching row sets
        /// all four outputs to 0. Any failure, from the registry lookup through the query or a NULL
        /// column, sets them to -1 and logs the message. Callers can therefore tell an unknown
        /// board (0) from an error (-1). The line count is also the return value.
        /// </summary>
        public static int GetLine(string BoardSerialNo, out int nLine, out int nSeat, out int nVictual, out int nEmptySeat)
        {
            try
            {
                SQLiteConnection conn = new SQLiteConnection(CDKeyConnection());
                conn.Open();
                SQLiteCommand cmd = new SQLiteCommand(@"select LineNum,CallSeatNum,VictualSeat,EmptySeat from cdkey where BoardSerialNo=@BoardSerialNo", conn);
                cmd.Parameters.AddWithValue("@BoardSerialNo", BoardSerialNo);
                SQLiteDataReader reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    nLine = reader.GetInt32(0);
                    nSeat = reader.GetInt32(1);
                    nVictual = reader.GetInt32(2);
                    nEmptySeat = reader.GetInt32(3);
                }
                else
                {
                    nLine = 0;
                    nSeat = 0;
                    nVictual = 0;
                    nEmptySeat = 0;
                }
                reader.Close();
                reader.Dispose();
                conn.Close();
                conn.Dispose();
                return nLine;
            }
            catch (Exception exception)
            {
                writeLogo("未授权错误！", exception.Message);
                nLine = -1;
                nSeat = -1;
                nVictual = -1;
                nEmptySeat = -1;
                return nLine;
            }
        }

        /// <summary>
        /// Returns the stored text as it is, without parsing, both through the out parameter and as
        /// the result; empty means either no row or an error, which only the log tells apart.
        /// </summary>
        public static string GetExpireDate(string BoardSerialNo, out string ExpireDate)
        {
            try
            {
                SQLiteConnection conn = new SQLiteConnection(CDKeyConnection());
                conn.Open();
                SQLiteCommand cmd = new SQLiteCommand(@"select ExpireDate from cdkey where BoardSerialNo=@BoardSerialNo", conn);
                cmd.Parameters.AddWithValue("@BoardSerialNo", BoardSerialNo);
                SQLiteDataReader reader = cmd.ExecuteReader();
                if (reader.Read())
                    ExpireDate = reader.GetString(0);
                else
                    ExpireDate = "";
                reader.Close();
                reader.Dispose();
                conn.Close();
                conn.Dispose();
                return ExpireDate;
            }
            catch (Exception exception)
            {
                writeLogo("未获取到有效期！", exception.Message);
                ExpireDate = "";
                return ExpireDate;
            }
        }

        /// <summary>
        /// Same pattern as GetExpireDate, reading the area column for the board serial.
        /// </summary>
        public static string GetSalesArea(string BoardSerialNo, out string SalesArea)
        {
            try
            {
                SQLiteConnection conn = new SQLiteConnection(CDKeyConnection());
                conn.Open();
                SQLiteCommand cmd = new SQLiteCommand(@"select area from cdkey where BoardSerialNo=@BoardSerialNo", conn);
                cmd.Parameters.AddWithValue("@BoardSerialNo", BoardSerialNo);
                SQLiteDataReader reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    SalesArea = reader.GetString(0);
                }
                else
                {
                    SalesArea = "";
                }
                reader.Close();
                reader.Dispose();
                conn.Close();
                conn.Dispose();
                return SalesArea;
            }
            catch (Exception exception)
            {
                writeLogo("未授权区域！", exception.Message);
                SalesArea = "";
                return SalesArea;
            }
        }

        /// <summary>
        /// Same pattern as GetSalesArea, reading the productstyle column.
        /// </summary>
        public static string GetProductStyle(string BoardSerialNo, out string ProductStyle)
        {
            try
            {
                SQLiteConnection conn = new SQLiteConnection(CDKeyConnection());
                conn.Open();
                SQLiteCommand cmd = new SQLiteCommand(@"select productstyle from cdkey where BoardSerialNo=@BoardSerialNo", conn);
                cmd.Parameters.AddWithValue("@BoardSerialNo", BoardSerialNo);
                SQLiteDataReader reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    ProductStyle = reader.GetString(0);
                }
                else
                {
                    ProductStyle = "";
                }
                reader.Close();
                reader.Dispose();
                conn.Close();
                conn.Dispose();
                return ProductStyle;
            }
            catch (Exception exception)
            {
                writeLogo("未授权区域！", exception.Message);
                ProductStyle = "";
                return ProductStyle;
            }
        }

        /// <summary>
        /// 根据时间判断外呼接通情况
        /// 1 = 未发出
        /// 2 = 忙线
        /// 3 = 无人接听
        /// 4 = 接听，无语音   
        /// 5 = 接通，客户不满意
        /// 6 = 接通，客户满意
        /// </summary>
        /// <param name="ringT"></param>
        /// <param name="voiceT"></param>
        /// <param name="timoutT"></param>
        /// <returns></returns>
        public static int GetAutodailCode(string ringT, string voiceT, string timoutT)
        {
            // Null times are treated as empty so the checks below can compare them with "".
            if (ringT == null) ringT = "";
            if (voiceT == null) voiceT = "";
            if (timoutT == null) timoutT = "";
            try
            {
                // Only a timeout time is present: code 3.
                if (ringT == "" && voiceT == "" && timoutT != "")
                {
                    return 3;
                }
                else if (ringT == "" && voiceT != "" && timoutT != "")
                {
                    // No ring time, but voice and timeout times: a gap below 12 between the
                    // ConvertTime.To_time_t values of timeout and voice gives 6, otherwise 5.
                    if (ConvertTime.To_time_t(Convert.ToDateTime(timoutT)) - ConvertTime.To_time_t(Convert.ToDateTime(voiceT)) < 12)
                    {
                        return 6;
                    }
                    else
                    {
                        return 5;
                    }
                }
                else if (voiceT == "")
                {
                    // Reached with any empty voice time, including all three empty, and gives 4.
                    return 4;
                }
                else if (ConvertTime.To_time_t(Convert.ToDateTime(voiceT)) - ConvertTime.To_time_t(Convert.ToDateTime(ringT)) < 8)
                {
                    return 6;
                }
                else
                {
                    return 5;
                }
            }
            catch (Exception exception)
            {
                writeLogo("自动外呼发送结果码=", exception.Message);
                // Unparsable time strings end here with -1.
                return -1;
            }
        }

        /// <summary>
        /// 计算通话费用
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static double GetCallCost(double time, int islocal)
        {
            double ret = 0.00;
            double ForeCost = 10;
            // The first 10 of time are free, and only what is left is charged; 10 or less costs 0.
            time -= ForeCost;
            if (time > 0)	//大于10秒开始扣费，低于10秒不扣费
            {
                if (islocal == 0)
                {
                    // When islocal is 0, a flat 0.22 covers up to 180 after the free part, then
                    // 0.11 is charged per started 60. Time 250 leaves 240 and gives 0.22 + 1 ×
                    // 0.11 = 0.33, while time 251 leaves 241, two started blocks and 0.44.
                    if (time <= 180)
                        ret = 0.22;
                    else
                    {
                        ret = 0.22 + Convert.ToDouble(Math.Ceiling((time - 180) / 60)) * 0.11;
                    }
                }
                else
                {
                    // Any other islocal charges 0.03 per started 6, so time 25 leaves 15,
                    // ceil(2.5) = 3 and a cost of 0.09. Results are doubles, so these sums are not
                    // exact decimal values.
                    ret = Convert.ToDouble(Math.Ceiling(time / 6)) * 0.03;
                }
            }

            return ret;
        }

        public static string isphonehide(string phone)
        {
            string myphone = "";
            if (phone != null)
            {
                // Characters at positions 3, 4 and 5 become *, and the rest are copied:
                // "13812345678" gives "138***45678", "1234" gives "123*", and null gives an empty
                // string.
                for (int i = 0; i < phone.Length; i++)
                {
                    if (i > 2 && i < 6)
                    {
                        myphone += "*";
                    }
                    else
                    {
                        myphone += phone.Substring(i, 1);
                    }
                }
            }
            return myphone;
        }

        /// <summary>
        /// Overload that reads only LineNum, with the same 0 for no row and -1 for any failure.
        /// </summary>
        public static int GetLine(string BoardSerialNo, out int nLine)
        {
            try
            {
                SQLiteConnection conn = new SQLiteConnection(CDKeyConnection());
                conn.Open();
                SQLiteCommand cmd = new SQLiteCommand(@"select LineNum from cdkey where BoardSerialNo=@BoardSerialNo", conn);
                cmd.Parameters.AddWithValue("@BoardSerialNo", BoardSerialNo);
                SQLiteDataReader reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    nLine = reader.GetInt32(0);
                }
                else
                {
                    nLine = 0;
                }
                reader.Close();
                reader.Dispose();
                conn.Close();
                conn.Dispose();
                return nLine;
            }
            catch (Exception exception)
            {
                writeLogo("未授权错误！", exception.Message);
                nLine = -1;
                return nLine;
            }
        }
    }
}
