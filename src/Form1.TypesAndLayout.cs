/*
 * Holds the supporting types for the monitoring form. There is a ListView column comparer, plain
 * models for SMS records and fixed-drive usage, and static disk and directory helpers. There is
 * also a folder-picker wrapper, plus Form1's nested line-state types and its designer layout.
 * IOInfo reports ready fixed drives as whole-megabyte strings and sizes directory trees
 * recursively. InitializeComponent builds three docked group boxes (counters on top, two list
 * views in the middle, a status footer) and wires link clicks, tray-menu items and form events to
 * Form1 handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using TorlaTo.Properties;

namespace TorlaTo
{
	/// <summary>
	/// Orders ListViewItems by the text of one subitem using culture-sensitive string.Compare.
	/// Numbers compare as text, so "10" sorts before "9".
	/// </summary>
	public class ListViewSort : IComparer
	{
		private int col;

		private bool desc;

		/// <summary>
		/// Sorts column 0 ascending, since desc keeps its default of false.
		/// </summary>
		public ListViewSort()
		{
			col = 0;
		}

		/// <summary>
		/// Desc is unboxed by a cast, so it must be a boxed bool; null or any other type throws.
		/// </summary>
		public ListViewSort(int column, object Desc)
		{
			desc = (bool)Desc;
			col = column;
		}

		public int Compare(object x, object y)
		{
			// Both items need at least col + 1 subitems, otherwise the SubItems indexer throws.
			int result = string.Compare(((ListViewItem)x).SubItems[col].Text, ((ListViewItem)y).SubItems[col].Text);
			if (desc)
			{
				return -result;
			}
			return result;
		}
	}

	public class pduSMSCatModel
	{
		public int index { get; set; } = 1;

		public int ReceiveSMSId { get; set; }

		public int total { get; set; }

		public string phone { get; set; }

		public string content { get; set; }

		public string submittime { get; set; }

		public string logdate { get; set; }
	}

	public class DriveInfoModel
	{
		public string DriveName { get; set; }

		public string DriveSize { get; set; }

		public string DriveFree { get; set; }

		public string DriveSpent { get; set; }

		public string DriveFormat { get; set; }
	}

	public class IOInfo
	{
		public static IList<DriveInfoModel> GetAllDrive()
		{
			IList<DriveInfoModel> list = new List<DriveInfoModel>();
			DriveInfo[] drives = DriveInfo.GetDrives();
			foreach (DriveInfo driveInfo in drives)
			{
				// Skips drives that are not fixed or not ready; if none qualify, the list comes
				// back empty.
				if (driveInfo.DriveType == DriveType.Fixed && driveInfo.IsReady)
				{
					// Integer division truncates to whole megabytes, so 1,572,864,000 bytes
					// becomes "1500".
					DriveInfoModel item = new DriveInfoModel
					{
						DriveFormat = driveInfo.DriveFormat,
						DriveName = driveInfo.Name,
						DriveSize = (driveInfo.TotalSize / 1024 / 1024).ToString(),
						DriveFree = (driveInfo.TotalFreeSpace / 1024 / 1024).ToString(),
						DriveSpent = ((driveInfo.TotalSize - driveInfo.TotalFreeSpace) / 1024 / 1024).ToString()
					};
					list.Add(item);
				}
			}
			return list;
		}

		public static DriveInfoModel GetDrive(string DriveName)
		{
			DriveInfo[] drives = DriveInfo.GetDrives();
			foreach (DriveInfo driveInfo in drives)
			{
				// Compares only the first character of the root name, so DriveName must be a bare
				// letter such as "c"; "C:\" never matches.
				if (driveInfo.DriveType == DriveType.Fixed && driveInfo.IsReady && driveInfo.Name.Substring(0, 1).ToUpper() == DriveName.ToUpper())
				{
					return new DriveInfoModel
					{
						DriveFormat = driveInfo.DriveFormat,
						DriveName = driveInfo.Name,
						DriveSize = (driveInfo.TotalSize / 1024 / 1024).ToString(),
						DriveFree = (driveInfo.TotalFreeSpace / 1024 / 1024).ToString(),
						DriveSpent = ((driveInfo.TotalSize - driveInfo.TotalFreeSpace) / 1024 / 1024).ToString()
					};
				}
			}
			// Returns null when no ready fixed drive has that letter.
			return null;
		}

		public static string GetDirectorySize(string path)
		{
			long directorySize = getDirectorySize(path);
			// A result of -1 means the directory does not exist.
			if (directorySize == -1)
			{
				return null;
			}
			// Switches units at 1024 KB with truncation: 512,000 bytes gives "500KB", while
			// 5,242,880 bytes is 5120 KB and so gives "5MB".
			if (directorySize / 1024 < 1024)
			{
				return directorySize / 1024 + "KB";
			}
			return directorySize / 1024 / 1024 + "MB";
		}

		/// <summary>
		/// Adds up file lengths here and in each subdirectory recursively. Access errors are not
		/// caught, so they reach the caller.
		/// </summary>
		private static long getDirectorySize(string path)
		{
			long size = 0;
			DirectoryInfo directoryInfo = new DirectoryInfo(path);
			if (!directoryInfo.Exists)
			{
				return -1;
			}
			FileInfo[] files = directoryInfo.GetFiles();
			foreach (FileInfo fileInfo in files)
			{
				size += fileInfo.Length;
			}
			DirectoryInfo[] directories = directoryInfo.GetDirectories();
			foreach (DirectoryInfo subDirectory in directories)
			{
				size += getDirectorySize(subDirectory.FullName);
			}
			return size;
		}

		public static bool DeleteDirectory(string path)
		{
			DirectoryInfo directoryInfo = new DirectoryInfo(path);
			if (!directoryInfo.Exists)
			{
				return false;
			}
			try
			{
				// Deletes recursively; any failure is reported as false instead of throwing.
				directoryInfo.Delete(true);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Empties the directory but keeps it, removing subdirectories first and then files. A
		/// failure midway returns false, and whatever was already deleted stays deleted.
		/// </summary>
		public static bool ClearDirectory(string path)
		{
			DirectoryInfo directoryInfo = new DirectoryInfo(path);
			if (!directoryInfo.Exists)
			{
				return false;
			}
			try
			{
				DirectoryInfo[] directories = directoryInfo.GetDirectories();
				foreach (DirectoryInfo subDirectory in directories)
				{
					subDirectory.Delete(true);
				}
				FileInfo[] files = directoryInfo.GetFiles();
				foreach (FileInfo fileInfo in files)
				{
					fileInfo.Delete();
				}
				return true;
			}
			catch
			{
				return false;
			}
		}
	}

	internal class FolderDialog : FolderNameEditor
	{
		/// <summary>
		/// FolderBrowser is the nested dialog type inherited from FolderNameEditor; Path reads its
		/// chosen directory after DisplayDialog returns.
		/// </summary>
		private FolderBrowser fDialog = new FolderBrowser();

		public string Path => fDialog.DirectoryPath;

		public FolderDialog()
		{
		}

		public DialogResult DisplayDialog()
		{
			return DisplayDialog("选择目标文件夹:");
		}

		public DialogResult DisplayDialog(string description)
		{
			fDialog.Description = description;
			return fDialog.ShowDialog();
		}

		/// <summary>
		/// The finalizer is the only place the wrapped dialog is disposed.
		/// </summary>
		~FolderDialog()
		{
			fDialog.Dispose();
		}
	}

	public partial class Form1 : Form
	{
		private enum Control
		{
			VOICE_CTRL,
			VOLTAGE_CTRL,
			DTMF_CTRL,
			JXFZ_CTRL
		}

		public struct EVENT_SET_INFO
		{
			public uint dwWorkMode;

			public IntPtr lpHandlerParam;

			public uint dwOutCondition;

			public uint dwOutParamVal;

			public uint dwUser;
		}

		private delegate void SetOffline();

		private delegate void SetTextCallback(string time, string status);

		public struct TRK_BIND
		{
			public int nIndex;

			public string phone;

			public string kfname;

			public string logname;
		}

		public struct TRK_STATE
		{
			public int WorkState;

			public int ConState;

			public string szCallerId;

			public char[] szDTMF;

			public string area;

			public string khname;

			public string lastkfname;

			public string vistorid;

			public int callnum;

			public string remark;

			public int nIndex;

			public bool bIgnoreLineVoltage;

			public string starttime;

			public string endtime;

			public int onlock;

			public int type;

			public string phone;

			public int serialnumber;

			public int nstar2;

			public int emailalarmnum;

			public int messagealarmnum;

			public int voicealarmnum;

			public string calltime;

			public int statustype;

			public int isvipkh;
		}

		private enum TRUNK_STATE
		{
			TRK_IDLE,
			TRK_PICKUP,
			TRK_RECORD,
			TRK_OUTLINE,
			TRK_RINGING
		}

		private enum TRUNK_STATUS
		{
			S_CALL_STANDBY = 0x0,
			S_CALL_PICKUPED = 0x1,
			S_CALL_RINGING = 0x2,
			S_CALL_TALKING = 0x3,
			S_CALL_ANALOG_WAITDIALTONE = 0x4,
			S_CALL_ANALOG_TXPHONUM = 0x5,
			S_CALL_ANALOG_WAITDIALRESULT = 0x6,
			S_CALL_PENDING = 0x7,
			S_CALL_OFFLINE = 0x8,
			S_CALL_WAIT_REMOTE_PICKUP = 0x9,
			S_CALL_ANALOG_CLEAR = 0xA,
			S_CALL_UNAVAILABLE = 0xB,
			S_CALL_LOCKED = 0xC,
			S_CALL_DISCONECT = 0x87
		}

		private static string sTime = "";

		private static string sStatus = "同步成功";

		private static string returnval = "";

		/// <summary>
		/// Layout is suspended on each group box and on the form while children are added, then
		/// resumed at the end so docking is computed once. linkLabel1 is created hidden.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(Form1));
			groupBox2 = new GroupBox();
			linkLabel8 = new LinkLabel();
			label8 = new Label();
			label7 = new Label();
			label6 = new Label();
			label3 = new Label();
			linkLabel7 = new LinkLabel();
			linkLabel6 = new LinkLabel();
			linkLabel5 = new LinkLabel();
			linkLabel4 = new LinkLabel();
			label24 = new Label();
			label23 = new Label();
			label22 = new Label();
			label21 = new Label();
			label5 = new Label();
			label19 = new Label();
			label18 = new Label();
			label17 = new Label();
			label16 = new Label();
			label4 = new Label();
			listView1 = new ListView();
			listView2 = new ListView();
			Acount = new Label();
			label1 = new Label();
			linkLabel2 = new LinkLabel();
			lblStatus = new Label();
			lblLastTime = new Label();
			label2 = new Label();
			linkLabel3 = new LinkLabel();
			linkLabel1 = new LinkLabel();
			notifyIcon1 = new NotifyIcon(components);
			contextMenuStrip1 = new ContextMenuStrip(components);
			HidToolStripMenuItem = new ToolStripMenuItem();
			ViewToolStripMenuItem = new ToolStripMenuItem();
			ExitToolStripMenuItem = new ToolStripMenuItem();
			groupBox1 = new GroupBox();
			label9 = new Label();
			groupBox3 = new GroupBox();
			groupBox2.SuspendLayout();
			contextMenuStrip1.SuspendLayout();
			groupBox1.SuspendLayout();
			groupBox3.SuspendLayout();
			SuspendLayout();
			groupBox2.Controls.Add(linkLabel8);
			groupBox2.Controls.Add(label8);
			groupBox2.Controls.Add(label7);
			groupBox2.Controls.Add(label6);
			groupBox2.Controls.Add(label3);
			groupBox2.Controls.Add(linkLabel7);
			groupBox2.Controls.Add(linkLabel6);
			groupBox2.Controls.Add(linkLabel5);
			groupBox2.Controls.Add(linkLabel4);
			groupBox2.Controls.Add(label24);
			groupBox2.Controls.Add(label23);
			groupBox2.Controls.Add(label22);
			groupBox2.Controls.Add(label21);
			groupBox2.Controls.Add(label5);
			groupBox2.Controls.Add(label19);
			groupBox2.Controls.Add(label18);
			groupBox2.Controls.Add(label17);
			groupBox2.Controls.Add(label16);
			groupBox2.Controls.Add(label4);
			groupBox2.Dock = DockStyle.Top;
			groupBox2.Location = new Point(0, 0);
			groupBox2.Name = "groupBox2";
			groupBox2.Size = new Size(791, 139);
			groupBox2.TabIndex = 10;
			groupBox2.TabStop = false;
			linkLabel8.AutoSize = true;
			linkLabel8.LinkBehavior = LinkBehavior.NeverUnderline;
			linkLabel8.Location = new Point(742, 91);
			linkLabel8.Name = "linkLabel8";
			linkLabel8.Size = new Size(41, 12);
			linkLabel8.TabIndex = 31;
			linkLabel8.TabStop = true;
			linkLabel8.Text = "发短信";
			linkLabel8.LinkClicked += linkLabel8_LinkClicked;
			label8.AutoSize = true;
			label8.Location = new Point(628, 113);
			label8.Name = "label8";
			label8.Size = new Size(47, 12);
			label8.TabIndex = 30;
			label8.Text = "无sim卡";
			label7.AutoSize = true;
			label7.ForeColor = Color.Black;
			label7.Image = Resources.gray;
			label7.Location = new Point(598, 113);
			label7.Name = "label7";
			label7.Size = new Size(17, 12);
			label7.TabIndex = 29;
			label7.Text = "强";
			label6.AutoSize = true;
			label6.ForeColor = Color.Black;
			label6.Image = Resources.gray;
			label6.Location = new Point(554, 113);
			label6.Name = "label6";
			label6.Size = new Size(41, 12);
			label6.TabIndex = 28;
			label6.Text = "复位中";
			label3.AutoSize = true;
			label3.ForeColor = Color.Black;
			label3.Image = Resources.gray;
			label3.Location = new Point(534, 113);
			label3.Name = "label3";
			label3.Size = new Size(17, 12);
			label3.TabIndex = 27;
			label3.Text = "弱";
			linkLabel7.AutoSize = true;
			linkLabel7.LinkBehavior = LinkBehavior.NeverUnderline;
			linkLabel7.Location = new Point(626, 91);
			linkLabel7.Name = "linkLabel7";
			linkLabel7.Size = new Size(71, 12);
			linkLabel7.TabIndex = 26;
			linkLabel7.TabStop = true;
			linkLabel7.Text = "获取SIM标识";
			linkLabel7.LinkClicked += linkLabel7_LinkClicked;
			linkLabel6.AutoSize = true;
			linkLabel6.LinkBehavior = LinkBehavior.NeverUnderline;
			linkLabel6.Location = new Point(708, 91);
			linkLabel6.Name = "linkLabel6";
			linkLabel6.Size = new Size(29, 12);
			linkLabel6.TabIndex = 25;
			linkLabel6.TabStop = true;
			linkLabel6.Text = "复位";
			linkLabel6.LinkClicked += linkLabel6_LinkClicked;
			linkLabel5.AutoSize = true;
			linkLabel5.LinkBehavior = LinkBehavior.NeverUnderline;
			linkLabel5.Location = new Point(531, 91);
			linkLabel5.Name = "linkLabel5";
			linkLabel5.Size = new Size(89, 12);
			linkLabel5.TabIndex = 24;
			linkLabel5.TabStop = true;
			linkLabel5.Text = "短信猫信号检测";
			linkLabel5.LinkClicked += linkLabel5_LinkClicked;
			linkLabel4.AutoSize = true;
			linkLabel4.LinkBehavior = LinkBehavior.NeverUnderline;
			linkLabel4.Location = new Point(531, 42);
			linkLabel4.Name = "linkLabel4";
			linkLabel4.Size = new Size(77, 12);
			linkLabel4.TabIndex = 23;
			linkLabel4.TabStop = true;
			linkLabel4.Text = "电话记录查询";
			linkLabel4.LinkClicked += linkLabel4_LinkClicked;
			label24.AutoSize = true;
			label24.Location = new Point(435, 91);
			label24.Name = "label24";
			label24.Size = new Size(47, 12);
			label24.TabIndex = 22;
			label24.Text = "离开：0";
			label23.AutoSize = true;
			label23.Location = new Point(335, 91);
			label23.Name = "label23";
			label23.Size = new Size(47, 12);
			label23.TabIndex = 21;
			label23.Text = "离线：0";
			label22.AutoSize = true;
			label22.Location = new Point(235, 91);
			label22.Name = "label22";
			label22.Size = new Size(47, 12);
			label22.TabIndex = 20;
			label22.Text = "在线：0";
			label21.AutoSize = true;
			label21.Location = new Point(135, 91);
			label21.Name = "label21";
			label21.Size = new Size(47, 12);
			label21.TabIndex = 19;
			label21.Text = "总数：0";
			label5.AutoSize = true;
			label5.Location = new Point(35, 91);
			label5.Name = "label5";
			label5.Size = new Size(71, 12);
			label5.TabIndex = 3;
			label5.Text = "座席状态   ";
			label19.AutoSize = true;
			label19.Location = new Point(435, 42);
			label19.Name = "label19";
			label19.Size = new Size(47, 12);
			label19.TabIndex = 17;
			label19.Text = "断线：0";
			label18.AutoSize = true;
			label18.Location = new Point(335, 42);
			label18.Name = "label18";
			label18.Size = new Size(47, 12);
			label18.TabIndex = 16;
			label18.Text = "空闲：0";
			label17.AutoSize = true;
			label17.Location = new Point(235, 42);
			label17.Name = "label17";
			label17.Size = new Size(47, 12);
			label17.TabIndex = 15;
			label17.Text = "工作：0";
			label16.AutoSize = true;
			label16.Location = new Point(135, 42);
			label16.Name = "label16";
			label16.Size = new Size(47, 12);
			label16.TabIndex = 14;
			label16.Text = "总数：0";
			label4.AutoSize = true;
			label4.Location = new Point(35, 42);
			label4.Name = "label4";
			label4.Size = new Size(59, 12);
			label4.TabIndex = 2;
			label4.Text = "通话状态 ";
			listView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			listView1.GridLines = true;
			listView1.HideSelection = false;
			listView1.Location = new Point(366, 12);
			listView1.Name = "listView1";
			listView1.Size = new Size(418, 290);
			listView1.TabIndex = 0;
			listView1.UseCompatibleStateImageBehavior = false;
			listView1.View = View.Details;
			listView2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			listView2.FullRowSelect = true;
			listView2.GridLines = true;
			listView2.HideSelection = false;
			listView2.Location = new Point(7, 12);
			listView2.Name = "listView2";
			listView2.Size = new Size(351, 290);
			listView2.TabIndex = 12;
			listView2.UseCompatibleStateImageBehavior = false;
			listView2.View = View.Details;
			Acount.AutoSize = true;
			Acount.Location = new Point(6, 18);
			Acount.Name = "Acount";
			Acount.Size = new Size(83, 12);
			Acount.TabIndex = 11;
			Acount.Text = "傲发号：AF***";
			label1.AutoSize = true;
			label1.Location = new Point(122, 18);
			label1.Name = "label1";
			label1.Size = new Size(131, 12);
			label1.TabIndex = 5;
			label1.Text = "主程序版本：v1.250529";
			linkLabel2.AutoSize = true;
			linkLabel2.LinkBehavior = LinkBehavior.NeverUnderline;
			linkLabel2.Location = new Point(266, 18);
			linkLabel2.Name = "linkLabel2";
			linkLabel2.Size = new Size(53, 12);
			linkLabel2.TabIndex = 6;
			linkLabel2.TabStop = true;
			linkLabel2.Text = "检查更新";
			linkLabel2.LinkClicked += linkLabel2_LinkClicked;
			lblStatus.AutoSize = true;
			lblStatus.Location = new Point(326, 18);
			lblStatus.Name = "lblStatus";
			lblStatus.Size = new Size(71, 12);
			lblStatus.TabIndex = 7;
			lblStatus.Text = "正在验证...";
			lblLastTime.AutoSize = true;
			lblLastTime.Location = new Point(417, 18);
			lblLastTime.Name = "lblLastTime";
			lblLastTime.Size = new Size(65, 12);
			lblLastTime.TabIndex = 8;
			lblLastTime.Text = "2023-04-18";
			label2.AutoSize = true;
			label2.Location = new Point(504, 18);
			label2.Name = "label2";
			label2.Size = new Size(89, 12);
			label2.TabIndex = 14;
			label2.Text = "磁盘剩余容量：";
			linkLabel3.AutoSize = true;
			linkLabel3.LinkBehavior = LinkBehavior.NeverUnderline;
			linkLabel3.Location = new Point(742, 18);
			linkLabel3.Name = "linkLabel3";
			linkLabel3.Size = new Size(29, 12);
			linkLabel3.TabIndex = 13;
			linkLabel3.TabStop = true;
			linkLabel3.Text = "设置";
			linkLabel3.LinkClicked += linkLabel3_LinkClicked;
			linkLabel1.AutoSize = true;
			linkLabel1.LinkBehavior = LinkBehavior.NeverUnderline;
			linkLabel1.Location = new Point(687, 18);
			linkLabel1.Name = "linkLabel1";
			linkLabel1.Size = new Size(53, 12);
			linkLabel1.TabIndex = 15;
			linkLabel1.TabStop = true;
			linkLabel1.Text = "屏幕取号";
			linkLabel1.Visible = false;
			linkLabel1.LinkClicked += linkLabel1_LinkClicked;
			notifyIcon1.ContextMenuStrip = contextMenuStrip1;
			notifyIcon1.Icon = (Icon)resources.GetObject("notifyIcon1.Icon");
			notifyIcon1.Text = "notifyIcon1";
			notifyIcon1.Visible = true;
			notifyIcon1.MouseDoubleClick += notifyIcon1_MouseDoubleClick;
			contextMenuStrip1.Items.AddRange(new ToolStripItem[] { HidToolStripMenuItem, ViewToolStripMenuItem, ExitToolStripMenuItem });
			contextMenuStrip1.Name = "contextMenuStrip1";
			contextMenuStrip1.Size = new Size(101, 70);
			HidToolStripMenuItem.Name = "HidToolStripMenuItem";
			HidToolStripMenuItem.Size = new Size(100, 22);
			HidToolStripMenuItem.Text = "隐藏";
			HidToolStripMenuItem.Click += HidToolStripMenuItem_Click;
			ViewToolStripMenuItem.Name = "ViewToolStripMenuItem";
			ViewToolStripMenuItem.Size = new Size(100, 22);
			ViewToolStripMenuItem.Text = "显示";
			ViewToolStripMenuItem.Click += ViewToolStripMenuItem_Click;
			ExitToolStripMenuItem.Name = "ExitToolStripMenuItem";
			ExitToolStripMenuItem.Size = new Size(100, 22);
			ExitToolStripMenuItem.Text = "退出";
			ExitToolStripMenuItem.Click += ExitToolStripMenuItem_Click;
			groupBox1.Controls.Add(label9);
			groupBox1.Controls.Add(Acount);
			groupBox1.Controls.Add(label1);
			groupBox1.Controls.Add(linkLabel3);
			groupBox1.Controls.Add(linkLabel1);
			groupBox1.Controls.Add(linkLabel2);
			groupBox1.Controls.Add(lblStatus);
			groupBox1.Controls.Add(label2);
			groupBox1.Controls.Add(lblLastTime);
			groupBox1.Dock = DockStyle.Bottom;
			groupBox1.ImeMode = ImeMode.On;
			groupBox1.Location = new Point(0, 448);
			groupBox1.Name = "groupBox1";
			groupBox1.Size = new Size(791, 40);
			groupBox1.TabIndex = 16;
			groupBox1.TabStop = false;
			label9.AutoSize = true;
			label9.Location = new Point(614, 18);
			label9.Name = "label9";
			label9.Size = new Size(71, 12);
			label9.TabIndex = 32;
			label9.Text = "正在加载...";
			groupBox3.Controls.Add(listView2);
			groupBox3.Controls.Add(listView1);
			groupBox3.Dock = DockStyle.Top;
			groupBox3.Location = new Point(0, 139);
			groupBox3.Name = "groupBox3";
			groupBox3.Size = new Size(791, 310);
			groupBox3.TabIndex = 23;
			groupBox3.TabStop = false;
			AutoScaleDimensions = new SizeF(6f, 12f);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(791, 488);
			Controls.Add(groupBox3);
			Controls.Add(groupBox1);
			Controls.Add(groupBox2);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			Icon = (Icon)resources.GetObject("$this.Icon");
			Name = "Form1";
			RightToLeft = RightToLeft.No;
			SizeGripStyle = SizeGripStyle.Hide;
			StartPosition = FormStartPosition.CenterScreen;
			Text = "AOFAX话路监控系统";
			FormClosing += Form1_FormClosing;
			Resize += Form1_Resize;
			groupBox2.ResumeLayout(false);
			groupBox2.PerformLayout();
			contextMenuStrip1.ResumeLayout(false);
			groupBox1.ResumeLayout(false);
			groupBox1.PerformLayout();
			groupBox3.ResumeLayout(false);
			ResumeLayout(false);
		}
	}
}
