/*
 * Drives a GSM modem over a serial port with AT commands, sending and reading SMS in PDU mode.
 * Every command goes through SendAT, which clears pending input, writes the command and collects
 * the reply until OK, ERROR or the '>' prompt appears or the timeout passes. Open must succeed
 * before any other call. Sending splits text into UCS2 segments with a concatenation header.
 * Reading lists unread PDUs, decodes each one as an SMS-DELIVER, and joins the segments that share
 * a sender and a reference number.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;

namespace SMS.AppCode
{
    /// <summary>
    /// 短信猫：串口AT指令，PDU模式收发短信
    /// </summary>
    public class GSMModem
    {
        /// <summary>
        /// Indexed directly by the 7-bit code value of each decoded septet.
        /// </summary>
        private const string Gsm7Bit = "@£$¥èéùìòÇ\nØø\rÅåΔ_ΦΓΛΩΠΨΣΘΞ\u001bÆæßÉ !\"#¤%&'()*+,-./0123456789:;<=>?¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà";
        /// <summary>
        /// Paired with Gsm7BitExtChars by position: after an escape septet, a code's index in this
        /// string picks the character at the same index there.
        /// </summary>
        private const string Gsm7BitExtCodes = "\n\u0014()/<=>@e";
        private const string Gsm7BitExtChars = "\f^{}\\[~]|€";

        private readonly SerialPort port;
        /// <summary>
        /// Shared by all instances; it is incremented once per message, and its low 8 bits become
        /// the concatenation reference.
        /// </summary>
        private static int concatRef = 0;

        public GSMModem(string portName, int baudRate)
        {
            // 8 data bits, no parity, one stop bit. Reads and writes give up after 3 seconds.
            port = new SerialPort(portName, baudRate, Parity.None, 8, StopBits.One);
            port.ReadTimeout = 3000;
            port.WriteTimeout = 3000;
        }

        public int Open()
        {
            if (!port.IsOpen)
            {
                port.Open();
            }
            // Returns 1 when the port is open and 0 otherwise; port.Open throws if the port cannot
            // be opened.
            return port.IsOpen ? 1 : 0;
        }

        public void Close()
        {
            if (port.IsOpen)
            {
                port.Close();
            }
        }

        /// <summary>
        /// 发送AT指令，返回短信猫的应答
        /// </summary>
        private string SendAT(string command, int timeout = 3000)
        {
            // Drops leftover bytes so that the reply belongs to this command.
            port.DiscardInBuffer();
            port.Write(command);
            StringBuilder answer = new StringBuilder();
            // If no end marker arrives before the deadline, whatever text has arrived so far is
            // returned, which may be empty.
            DateTime end = DateTime.Now.AddMilliseconds(timeout);
            while (DateTime.Now < end)
            {
                if (port.BytesToRead > 0)
                {
                    answer.Append(port.ReadExisting());
                    string s = answer.ToString();
                    // The check runs on the accumulated text because a reply can arrive in pieces.
                    // The '>' marker is the prompt that AT+CMGS sends while it waits for the PDU.
                    if (s.Contains("OK\r\n") || s.Contains("ERROR") || s.Contains(">"))
                    {
                        break;
                    }
                }
                else
                {
                    Thread.Sleep(20);
                }
            }
            return answer.ToString();
        }

        /// <summary>
        /// SIM卡标识(ICCID)
        /// </summary>
        public string GetGsm()
        {
            // Returns the whole trimmed reply, including the trailing OK, not the ICCID alone.
            return SendAT("AT+CCID\r").Trim();
        }

        /// <summary>
        /// 信号强度
        /// </summary>
        public string TestGsm()
        {
            // Picks the "+CSQ: rssi,ber" line; a timeout or an ERROR reply yields "error".
            string line = SendAT("AT+CSQ\r").Split('\n').Select(x => x.Trim()).FirstOrDefault(x => x.StartsWith("+CSQ:"));
            return line ?? "error";
        }

        /// <summary>
        /// 复位短信猫
        /// </summary>
        public string ResetGsm()
        {
            // AT+CFUN=1,1 asks for full functionality with a reset; the raw reply is returned on
            // OK.
            string answer = SendAT("AT+CFUN=1,1\r");
            return answer.Contains("OK") ? answer.Trim() : "error";
        }

        /// <summary>
        /// 发送短信（PDU模式，UCS2编码），1成功，2失败
        /// </summary>
        public int SendMsg(string phone, string content)
        {
            // AT+CMGF=0 selects PDU mode; without OK nothing is sent.
            if (!SendAT("AT+CMGF=0\r").Contains("OK"))
            {
                return 2;
            }
            List<string> parts = new List<string>();
            // One UCS2 SMS holds 140 bytes, which is 70 characters. In a split message the 6-byte
            // header leaves 134 bytes, which is 67 characters, so 150 characters give parts of 67,
            // 67 and 16.
            if (content.Length <= 70)
            {
                parts.Add(content);
            }
            else
            {
                for (int i = 0; i < content.Length; i += 67)
                {
                    parts.Add(content.Substring(i, Math.Min(67, content.Length - i)));
                }
            }
            // All parts of one message share this reference; it wraps at 256.
            int reference = Interlocked.Increment(ref concatRef) & 0xFF;
            string number = phone.TrimStart('+');
            // The length field counts digits, not octets, and 91 marks an international number.
            // For "12345" the address becomes "05" + "81" + "2143F5".
            string address = (number.Length).ToString("X2") + (phone.StartsWith("+") ? "91" : "81") + SemiOctets(number);
            for (int i = 0; i < parts.Count; i++)
            {
                // The header reads 05 (header length), 00 (8-bit reference concatenation), 03
                // (data length), then reference, total parts and this part's number.
                string udh = parts.Count > 1 ? "050003" + reference.ToString("X2") + parts.Count.ToString("X2") + (i + 1).ToString("X2") : "";
                string ud = udh + BitConverter.ToString(Encoding.BigEndianUnicode.GetBytes(parts[i])).Replace("-", "");
                // First octet 11 is SMS-SUBMIT with a relative validity period, and 51 also sets
                // UDHI. Then come TP-MR 00, the address, PID 00, DCS 08 (UCS2), validity AA, and
                // the user data length in octets.
                string tpdu = (parts.Count > 1 ? "51" : "11") + "00" + address + "0008AA" + (ud.Length / 2).ToString("X2") + ud;
                // The AT+CMGS length counts TPDU octets only, excluding the SMSC byte that is
                // added below.
                if (!SendAT("AT+CMGS=" + (tpdu.Length / 2) + "\r").Contains(">"))
                {
                    return 2;
                }
                // The leading "00" means no SMSC is given, so the modem's stored SMSC is used.
                // Ctrl-Z ends the PDU, and sending gets 30 seconds.
                if (!SendAT("00" + tpdu + "\x1a", 30000).Contains("OK"))
                {
                    // A failure here returns 2 even if earlier parts were already sent.
                    return 2;
                }
            }
            return 1;
        }

        /// <summary>
        /// 读取未读短信：序号,短信中心,发送号码,yyyyMMddHHmmss,内容（长短信合并为一条）
        /// </summary>
        public ArrayList GetAllCatMsg(string type)
        {
            ArrayList msgs = new ArrayList();
            List<string[]> parts = new List<string[]>();
            foreach (KeyValuePair<string, string> pdu in ListUnread())
            {
                parts.Add(DecodePdu(pdu.Key, pdu.Value));
            }
            //长短信按发送号码和参考号合并
            foreach (var group in parts.GroupBy(p => p[5] == "" ? p[0] : p[2] + "#" + p[5]))
            {
                string[] first = group.First();
                // Parts are joined in segment-number order; a segment that has not arrived yet is
                // simply absent from the text.
                string text = string.Concat(group.OrderBy(p => p[6] == "" ? 0 : Convert.ToInt32(p[6])).Select(p => p[4]));
                // Index, SMSC and time come from the first listed segment of the group, which need
                // not be part 1.
                msgs.Add(first[0] + "," + first[1] + "," + first[2] + "," + first[3] + "," + text);
            }
            return msgs;
        }

        /// <summary>
        /// 读取未读短信的PDU串，交给PDU解码服务
        /// </summary>
        public List<string> ReceiveAllCatMsgByNodeJsRequest()
        {
            // Only the PDU strings are returned; the storage indexes are dropped.
            return ListUnread().Select(p => p.Value).ToList();
        }

        /// <summary>
        /// 删除已读短信
        /// </summary>
        public void DelMsgByIndex()
        {
            // Delete flag 1 removes every read message, ignoring the index.
            SendAT("AT+CMGD=1,1\r");
        }

        private List<KeyValuePair<string, string>> ListUnread()
        {
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            SendAT("AT+CMGF=0\r");
            // AT+CMGL=0 lists received unread messages in PDU mode; under the standard, listing
            // them marks them as read.
            string[] lines = SendAT("AT+CMGL=0\r", 10000).Split('\n').Select(x => x.Trim()).ToArray();
            // Stopping one line early guarantees a PDU line after every header.
            for (int i = 0; i + 1 < lines.Length; i++)
            {
                if (lines[i].StartsWith("+CMGL:"))
                {
                    // The storage index is the text between "+CMGL:" and the first comma.
                    list.Add(new KeyValuePair<string, string>(lines[i].Substring(6).Split(',')[0].Trim(), lines[i + 1]));
                }
            }
            return list;
        }

        /// <summary>
        /// 解码SMS-DELIVER：序号,短信中心,发送号码,时间,内容,参考号,分段序号
        /// </summary>
        private static string[] DecodePdu(string index, string pdu)
        {
            // Each pair of hex characters becomes one byte; an odd trailing character is ignored.
            byte[] b = Enumerable.Range(0, pdu.Length / 2).Select(i => Convert.ToByte(pdu.Substring(i * 2, 2), 16)).ToArray();
            int pos = 0;
            // The SMSC length includes its type-of-address byte, so the digits start one byte
            // later and span smscLen-1 bytes.
            int smscLen = b[pos++];
            string smsc = smscLen > 1 ? Digits(b, pos + 1, smscLen - 1) : "";
            pos += smscLen;
            // Bit 0x40 of the first octet is UDHI, meaning the user data starts with a header.
            bool udhi = (b[pos++] & 0x40) != 0;
            // The sender length counts digits. The type byte is skipped next, and 11 digits take
            // (11+1)/2 = 6 octets.
            int addrDigits = b[pos++];
            pos++;
            string sender = Digits(b, pos, (addrDigits + 1) / 2);
            pos += (addrDigits + 1) / 2;
            // Skips the protocol identifier.
            pos++;
            int dcs = b[pos++];
            // The timestamp's first 6 swapped-nibble octets give yyMMddHHmmss; pos then skips all
            // 7, including the time-zone octet.
            string time = "20" + Digits(b, pos, 6);
            pos += 7;
            int udl = b[pos++];
            byte[] ud = b.Skip(pos).ToArray();
            // The header length octet plus itself; for a concatenation header this is 6.
            int headerLen = udhi ? ud[0] + 1 : 0;
            string reference = "", seq = "";
            // IEI 0 carries an 8-bit reference at ud[3] with the part number at ud[5]. IEI 8
            // carries a 16-bit reference at ud[3..4] with the part number at ud[6]. Only a
            // concatenation element placed first in the header is recognised.
            if (udhi && (ud[1] == 0 || ud[1] == 8))
            {
                reference = (ud[1] == 0 ? ud[3] : ud[3] * 256 + ud[4]).ToString();
                seq = ud[ud[1] == 0 ? 5 : 6].ToString();
            }
            string text;
            // DCS bits 2–3 choose the alphabet: 10 is UCS2 and 01 is 8-bit data. For these, udl
            // counts octets, and anything else is read as 7-bit.
            if ((dcs & 0x0C) == 0x08)
            {
                text = Encoding.BigEndianUnicode.GetString(ud, headerLen, udl - headerLen);
            }
            else if ((dcs & 0x0C) == 0x04)
            {
                text = Encoding.GetEncoding("iso-8859-1").GetString(ud, headerLen, udl - headerLen);
            }
            else
            {
                StringBuilder sb = new StringBuilder();
                bool escape = false;
                // For 7-bit data udl counts septets, so the header and its fill bits are skipped
                // in septets: a 6-byte header is 48 bits, and (48+6)/7 gives 7.
                for (int i = (headerLen * 8 + 6) / 7; i < udl; i++)
                {
                    // Septet i starts at bit i*7. When it spans two bytes the rest comes from the
                    // next one; for i=1 that is bit 7 of ud[0] plus ud[1] shifted left by 1.
                    int bit = i * 7;
                    int v = ud[bit / 8] >> (bit % 8);
                    if (bit % 8 > 1)
                    {
                        v |= ud[bit / 8 + 1] << (8 - bit % 8);
                    }
                    char c = (char)(v & 0x7F);
                    if (escape)
                    {
                        int ext = Gsm7BitExtCodes.IndexOf(c);
                        // An escaped code that is not in the extension table becomes a space.
                        sb.Append(ext >= 0 ? Gsm7BitExtChars[ext] : ' ');
                        escape = false;
                    }
                    else if (c == 0x1B)
                    {
                        escape = true;
                    }
                    else
                    {
                        sb.Append(Gsm7Bit[c]);
                    }
                }
                text = sb.ToString();
            }
            // Fields are index, SMSC, sender, time, text, reference and part number; the last two
            // are "" for unsegmented messages.
            return new string[] { index, smsc, sender, time, text, reference, seq };
        }

        private static string Digits(byte[] b, int start, int count)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = start; i < start + count; i++)
            {
                // The low nibble comes first, then the high nibble; trailing F fillers are
                // trimmed, so 0x21 0xF3 gives "123".
                sb.Append((b[i] & 0x0F).ToString("X")).Append((b[i] >> 4).ToString("X"));
            }
            return sb.ToString().TrimEnd('F');
        }

        private static string SemiOctets(string number)
        {
            // An odd length is padded with F, then each pair is swapped: "12345" gives "2143F5".
            if (number.Length % 2 == 1)
            {
                number += "F";
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < number.Length; i += 2)
            {
                sb.Append(number[i + 1]).Append(number[i]);
            }
            return sb.ToString();
        }
    }
}
