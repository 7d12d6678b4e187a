using System;
using System.Collections.Generic;
using System.Data;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Web.Configuration;
using System.Windows.Forms;

namespace TorlaTo
{
    public partial class Form1 : Form
    {
        #region 控件
        private System.ComponentModel.IContainer components = null;
        private GroupBox groupBox1;
        private GroupBox groupBox2;
        private GroupBox groupBox3;
        private LinkLabel linkLabel1;
        private LinkLabel linkLabel2;
        private LinkLabel linkLabel3;
        private LinkLabel linkLabel4;
        private LinkLabel linkLabel5;
        private LinkLabel linkLabel6;
        private LinkLabel linkLabel7;
        private LinkLabel linkLabel8;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label5;
        private Label label6;
        private Label label7;
        private Label label8;
        private Label label9;
        private Label label16;
        private Label label17;
        private Label label18;
        private Label label19;
        private Label label21;
        private Label label22;
        private Label label23;
        private Label label24;
        private ListView listView1;
        private ListView listView2;
        private Label Acount;
        private Label lblStatus;
        private Label lblLastTime;
        private NotifyIcon notifyIcon1;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem HidToolStripMenuItem;
        private ToolStripMenuItem ViewToolStripMenuItem;
        private ToolStripMenuItem ExitToolStripMenuItem;
        #endregion

        #region 常量与枚举
        /// <summary>
        /// Sizes ChState, Chbind and ChInfo. Any channel index passed to them must be below 256.
        /// </summary>
        public const int MAX_CH = 256;               //板卡最大通道数
        public const int S_CALL_DISCONECT = 0x87;    //USB断开
        public const int E_CHG_RcvDTMF = 12;         //工作方式列
        public const int WM_USER = 0x400;

        private enum consum { zidong = 0, qianxi = 1, maodu = 2, wwai = 3 }

        private enum pub { hangok = 2 }

        public struct CH_INFO
        {
            public string UserID;

            public int IsTrip;

            public string movetoother;

            public int nLinkToCh;

            /// <summary>
            /// Default value is DateTime.MinValue, so the first break alarm on a channel plays
            /// immediately.
            /// </summary>
            public DateTime breakPlayVoiceStartTime;

            public int voicealarmnum;
        }
        #endregion

        #region 状态
        private TRK_STATE[] ChState = new TRK_STATE[MAX_CH];
        private TRK_BIND[] Chbind = new TRK_BIND[MAX_CH];
        private CH_INFO[] ChInfo = new CH_INFO[MAX_CH];
        private EVENT_SET_INFO EventSet;

        private int nLine = 0;
        private int nMaxCh = 0;
        private int X1 = 0;
        private int X2 = 1;
        private int nVictual = 0;
        private int nEmptySeat = 0;
        private int nIdle = 0;
        private int nBusy = 0;
        private int nOutline = 0;
        private string vocPath = "";
        private int recordcontrol = 1;
        private int Enterid = 0;
        private string ipcode = "";
        private string prefix = "";
        private string source = "";
        private DataSet ds = null;
        private DataSet ds4 = null;
        private DataSet ds5 = null;
        private DataSet dssms = null;
        private DataSet dssms1 = null;
        private DataSet BackDS = null;
        private string sql = "";

        private int sendsmssetting = 0;              //0短信猫，1短信平台
        private string productid = "";
        private int resetSecond = 0;                 //短信猫复位剩余秒数
        private const int ResetGsmSeconds = 60;
        private int signalgsm = 0;
        private int btl = 9600;
        private string fromcontent = "";
        private string tocontent = "";
        private string suffix = "";
        private string currphone = "";
        private string vistorname = "";
        private string wxShowPhone;
        private List<pduSMSCatModel> pduSMSCatModellist = new List<pduSMSCatModel>();

        private string rectofile = ".wav";
        private int rectype = 1;                     //录音格式：PCM WAV

        private string Backuptime = "";
        private int BackupLimitQty = 0;
        private int BackupQty = 0;
        private bool BackupFlag = false;
        private int pencent = 0;
        private double diskpernt = 0;

        private int showReportToPoliceRimindState = 0;
        /// <summary>
        /// new DateTime() equals DateTime.MinValue and serves as "no acknowledgement yet".
        /// </summary>
        private DateTime PoliceRimindTime = new DateTime();
        private int showRimindState = 0;
        private DateTime playRimindTime = new DateTime();
        private int playRimindState = 0;

        private int isofflineenable = 0;
        private string offlinechannel = "";
        private int emailalarm = 0;
        private int messagealarm = 0;
        private int voicealarm = 0;
        private int restartnum = 0;
        private int interva = 0;
        private string alarmemailaddress = "";
        private string alarmphone = "";
        private string alarmvoicename = "";
        /// <summary>
        /// Starts as "0" so that Convert.ToInt32 succeeds in voicetoalarm before checkalarm has
        /// loaded settings.
        /// </summary>
        private string alarmvoiceLength = "0";
        private string sendaddress = "";
        private int[] offchannel = null;

        private bool exitRequested = false;
        #endregion

        #region 定时器
        /// <summary>
        /// Elapsed fires on pool threads, not the UI thread, and AutoReset repeats by default, so a
        /// slow handler can overlap the next tick. Intervals are in ms: 60000 is 1 min, 1000 is 1
        /// s, and 20000 gives about three backup ticks per "HH:mm" minute.
        /// </summary>
        private System.Timers.Timer timer = new System.Timers.Timer(60000);
        private System.Timers.Timer kftimer = new System.Timers.Timer(1000);
        private System.Timers.Timer Signaltimer = new System.Timers.Timer(60000);
        private System.Timers.Timer Smsfailresendtimer = new System.Timers.Timer(60000);
        private System.Timers.Timer Reducetimer = new System.Timers.Timer(1000);
        private System.Timers.Timer BackUptimer = new System.Timers.Timer(20000);
        private System.Timers.Timer ReceiveSMStimer = new System.Timers.Timer(60000);
        #endregion

        #region 板卡驱动 SHP_A3.dll
        /// <summary>
        /// With no CharSet given, string arguments are marshaled as ANSI.
        /// </summary>
        [DllImport("SHP_A3.dll")]
        public static extern int SsmStartCti(string lpSsmCfgFileName, string lpIndexCfgFileName);
        [DllImport("SHP_A3.dll")]
        public static extern int SsmGetMaxCh();
        [DllImport("SHP_A3.dll")]
        public static extern int SsmGetPciSerialNo(int nBId);
        [DllImport("SHP_A3.dll")]
        public static extern int SsmGetBoardModel(int nBId);
        [DllImport("SHP_A3.dll")]
        public static extern int SsmSetEvent(int wEvent, int nReference, bool bEnable, ref EVENT_SET_INFO pEventSet);
        [DllImport("SHP_A3.dll")]
        public static extern int SsmGetChType(int ch);
        [DllImport("SHP_A3.dll")]
        public static extern int SsmGetChState(int ch);
        [DllImport("SHP_A3.dll")]
        public static extern int SsmGetIgnoreLineVoltage(int ch);
        [DllImport("SHP_A3.dll")]
        public static extern int SsmRecToFile(int ch, string pszFileName, int nFormat, uint dwStartPos, int dwLen, uint dwRecTime, int nMask);
        [DllImport("SHP_A3.dll")]
        public static extern int SsmGetLastErrMsg(StringBuilder szErrMsgBuf);
        [DllImport("SHP_A3.dll")]
        public static extern int SsmGetCallerId(int ch, byte[] szCallerId);

        [DllImport("user32.dll")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);
        #endregion

        /// <summary>
        /// Handlers are wired here, but the timers start only in Form1_Load after setup, so no tick
        /// runs before mainpageload and UpdateChList.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            timer.Elapsed += timer_Elapsed;
            kftimer.Elapsed += kftimer_Elapsedkf;
            Signaltimer.Elapsed += Signaltimer_Elapsed;
            Smsfailresendtimer.Elapsed += Smsfailresendtimer_Elapsed;
            Reducetimer.Elapsed += Reducetimer_Elapsed;
            BackUptimer.Elapsed += BackUptimer_Elapsed;
            ReceiveSMStimer.Elapsed += ReceiveSMStimer_Elapsed;
            Load += Form1_Load;
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // TryParse leaves 0 (the modem mode, per the field comment) when the key is missing or
            // not a number.
            int.TryParse(WebConfigurationManager.AppSettings["sendsmssetting"], out sendsmssetting);
            productid = WebConfigurationManager.AppSettings["productid"] ?? "";
            mainpageload();
            UpdateChList();
            timer.Start();
            kftimer.Start();
            Signaltimer.Start();
            Smsfailresendtimer.Start();
            Reducetimer.Start();
            BackUptimer.Start();
            ReceiveSMStimer.Start();
        }

        /// <summary>
        /// 码控通道须收到启动键*才录音，其余控制方式直接录音
        /// </summary>
        public int IfRightToMonitor(int nCh, int nType, string keys)
        {
            // Only channels in the maodu mode wait for "*". A return of 0 allows recording. keys
            // must not be null for these channels.
            if (ChState[nCh].ConState == (int)consum.maodu)
            {
                return keys.Contains("*") ? 0 : 1;
            }
            return 0;
        }

        /// <summary>
        /// MySQL服务配置文件(my.ini)所在目录
        /// </summary>
        private string getmysqlpath()
        {
            // The first service whose PathName contains --defaults-file wins. Returns "" when none
            // matches.
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("select PathName from Win32_Service where Name like '%mysql%'"))
            using (ManagementObjectCollection results = searcher.Get())
            {
                foreach (ManagementObject mo in results)
                {
                    using (mo)
                    {
                        string pathName = mo["PathName"].ToString();
                        int i = pathName.IndexOf("--defaults-file=");
                        if (i >= 0)
                        {
                            // Example: --defaults-file="C:\db\my.ini" svc becomes C:\db\my.ini"
                            // svc after the quote is trimmed, is then cut after ".ini", and the
                            // method returns C:\db\.
                            string file = pathName.Substring(i + "--defaults-file=".Length).TrimStart('"');
                            file = file.Substring(0, file.IndexOf(".ini") + 4);
                            return System.IO.Path.GetDirectoryName(file) + System.IO.Path.DirectorySeparatorChar;
                        }
                    }
                }
            }
            return "";
        }
    }
}
