/*
 * Converts text between GB2312 bytes held as Latin-1 characters, and between text and UTF-8
 * Base64.
 */
using System;
using System.Text;

namespace TorlaTo
{
    /// <summary>
    /// 汉字编码转换：数据表以Latin-1保存GB2312字节
    /// </summary>
    public class MyCode
    {
        /// <summary>
        /// Each GB2312 byte becomes one Latin-1 character, so a two-byte Chinese character turns
        /// into two characters. iso8859_gb2312 reverses this.
        /// </summary>
        public static string gb2312_iso8859(string str)
        {
            return Encoding.GetEncoding("iso-8859-1").GetString(Encoding.GetEncoding("gb2312").GetBytes(str));
        }

        public static string iso8859_gb2312(string str)
        {
            return Encoding.GetEncoding("gb2312").GetString(Encoding.GetEncoding("iso-8859-1").GetBytes(str));
        }

        /// <summary>
        /// The text is turned into UTF-8 bytes, then encoded as Base64; ConverStrByBaseStr reverses
        /// the two steps.
        /// </summary>
        public static string ConvertBaseStr(string str)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(str));
        }

        public static string ConverStrByBaseStr(string str)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(str));
        }
    }
}
