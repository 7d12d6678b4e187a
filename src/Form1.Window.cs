using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using SMS.AppCode;

namespace TorlaTo
{
    public partial class Form1 : Form
    {
        #region 窗口与托盘
        private void notifyIcon1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            ViewToolStripMenuItem_Click(sender, e);
        }

        private void ViewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Resize -= Form1_Resize;    //显示时窗口仍是最小化状态，恢复后再接回最小化隐藏
            Show();
            WindowState = FormWindowState.Normal;
            Resize += Form1_Resize;
            Activate();
        }

        private void HidToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Hide();
        }

        private void Form1_Resize(object sender, EventArgs e)
        {
            if (WindowState == FormWindowState.Minimized)
            {
                Hide();
            }
        }

        /// <summary>
        /// 关闭窗口只隐藏到托盘，监控继续运行；退出菜单才结束程序
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!exitRequested)
            {
                e.Cancel = true;
                Hide();
            }
        }

        private void ExitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            exitRequested = true;
            timer.Stop();
            kftimer.Stop();
            Signaltimer.Stop();
            Smsfailresendtimer.Stop();
            Reducetimer.Stop();
            BackUptimer.Stop();
            ReceiveSMStimer.Stop();
            notifyIcon1.Visible = false;
            Application.Exit();
        }
        #endregion

        #region 链接
        //屏幕取号
        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
        }

        //检查更新
        private void linkLabel2_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            GetHeartbeat();
            SetText(sTime, sStatus);
        }

        //设置录音文件目录
        private void linkLabel3_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                FolderDialog dialog = new FolderDialog();
                if (dialog.DisplayDialog("选择录音文件保存目录:") == DialogResult.OK && dialog.Path != "")
                {
                    vocPath = dialog.Path.TrimEnd('\\', '/') + @"\";
                    IniUtility.FilePath = "aofaxconfig.ini";
                    IniUtility.WriteIniKey("aofaxvoc", "vocname", vocPath);
                }
            }
            catch (Exception ex)
            {
                ToolsForm.writeLogo("设置录音目录异常", ex.ToString());
                MessageBox.Show("设置录音目录失败：" + ex.Message);
            }
        }

        //电话记录查询
        private void linkLabel4_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            new CalllistQuery().Show();
        }

        //短信猫信号检测
        private void linkLabel5_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                GSMModem gSMModem = new GSMModem("com10", btl);
                string text;
                try
                {
                    gSMModem.Open();
                    text = gSMModem.TestGsm();
                }
                finally
                {
                    gSMModem.Close();
                }
                if (text == "error" || text.Trim().Length == 15)
                {
                    label3.BackColor = Color.Red;
                    label7.BackColor = Color.Gray;
                }
                else
                {
                    label3.BackColor = Color.Gray;
                    label7.BackColor = Color.Green;
                }
                MessageBox.Show("短信猫信号：" + text);
            }
            catch (Exception ex)
            {
                ToolsForm.writeLogo("短信猫信号检测：", ex.ToString());
                MessageBox.Show("短信猫信号检测失败：" + ex.Message);
            }
        }

        //短信猫复位
        private void linkLabel6_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                GSMModem gSMModem = new GSMModem("com10", btl);
                string text;
                try
                {
                    gSMModem.Open();
                    text = gSMModem.ResetGsm();
                }
                finally
                {
                    gSMModem.Close();
                }
                ToolsForm.writeLogo("短信猫复位：", text);
                label3.BackColor = Color.Gray;
                label6.BackColor = Color.Yellow;
                label7.BackColor = Color.Gray;
                resetSecond = ResetGsmSeconds;
            }
            catch (Exception ex)
            {
                ToolsForm.writeLogo("短信猫复位：", ex.ToString());
                MessageBox.Show("短信猫复位失败：" + ex.Message);
            }
        }

        //获取SIM标识
        private void linkLabel7_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                if (resetSecond > 0)
                {
                    MessageBox.Show("短信猫重启中，静止获取SIM标识操作！");
                }
                else
                {
                    GSMModem g = new GSMModem("com10", btl);
                    try
                    {
                        g.Open();
                        string getsimid = g.GetGsm();
                        ToolsForm.writeLogo("短信猫获取SIM标识：", getsimid);
                        if (getsimid != "")
                        {
                            label8.Text = getsimid.Split(':')[1].Trim().Substring(1, 20);
                        }
                    }
                    finally
                    {
                        g.Close();
                    }
                }
            }
            catch (Exception E)
            {
                ToolsForm.writeLogo("短信猫获取SIM标识：", E.ToString());
            }
        }
        #endregion

        /// <summary>
        /// 黑名单判断：开启黑名单时，名单内号码不发短信
        /// </summary>
        private bool sendSmsMatch(string phone)
        {
            try
            {
                object open = MyEnum.DBDB.ExecuteScalar(CommandType.Text, "select IfOpenblacklist from tbl_setsms where EnterID=" + Enterid);
                if (open == null || open.ToString() != "1")
                {
                    return false;
                }
                object count = MyEnum.DBDB.ExecuteScalar(CommandType.Text, "select count(*) from tbl_blacklist where EnterID=@enterid and phone=@phone", new MySqlParameter("@enterid", Enterid), new MySqlParameter("@phone", phone));
                return Convert.ToInt32(count) > 0;
            }
            catch (Exception ex)
            {
                ToolsForm.writeLogo("黑名单判断异常", ex.ToString());
                return false;
            }
        }
    }
}
