/*
 * Polls a set of battery-related bytes once a second through form1.EcReadByte and formats them
 * into display strings. Whenever the byte at address 147 changes, it appends a tab-separated line
 * to the on-screen log. Start turns on CSV export: it picks a timestamped file name, writes one
 * row at once, and from then on every logged change also goes through LogToCsv.SaveLogsToCsv. Stop
 * clears the flag, so later changes reach only the screen. The string fields are shared state:
 * each tick overwrites them, and Start reuses whatever the latest tick left.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace EC调试助手
{
    public class Form2 : Form
    {
        /// <summary>
        /// Every read in this form goes through this Form1 instance, which is created together with
        /// the form.
        /// </summary>
        private Form1 form1 = new Form1();

        private string path = "Log.txt";

        /// <summary>
        /// Set by Start and cleared by Stop; each tick checks it before writing to the CSV file.
        /// </summary>
        private bool Logging_enable = false;

        /// <summary>
        /// Last value seen at address 147. Starting at 0 means a first reading of 0 is not logged,
        /// while any other first reading is.
        /// </summary>
        private uint Rsoc_Old = 0u;

        private object system;

        /// <summary>
        /// Assigned in the same Start handler that sets Logging_enable, so the tick never writes
        /// the CSV while this is unset.
        /// </summary>
        private string filePath;

        private string strRSOC;

        /// <summary>
        /// Before the first tick these strings are null, and interpolating null gives an empty
        /// string, so a Start before any tick writes empty CSV columns.
        /// </summary>
        private string sBatteryState;

        private string sDesignVoltage;

        private string sCurrentVoltage;

        private string sRcapabity;

        private string sFcapabity;

        private string sBatPresentRate;

        private string sRsoc;

        private RichTextBox richTextBox_BatteryLog;

        private Button button_StartLoggin;

        private Button button_StopLogging;

        private Timer timer1;

        private IContainer components = null;

        public Form2()
        {
            InitializeComponent();
        }
        //定时记录
        private void timer1_Tick(object sender, EventArgs e)
        {
            uint rsoc = form1.EcReadByte(147);
            sRsoc = rsoc + "%";
            byte powerState = form1.EcReadByte(128);
            // The checks run in order: 0xFF as a whole wins, then bit 0, then bit 1. A value of 3
            // reports AC, and 0 reports no battery.
            if (powerState == byte.MaxValue)
            {
                sBatteryState = "0xFF";
            }
            else if ((powerState & 1) == 1)
            {
                sBatteryState = "AC";
            }
            else if ((powerState & 2) == 2)
            {
                sBatteryState = "battery";
            }
            else
            {
                sBatteryState = "no battery";
            }

            uint designVoltageLow = form1.EcReadByte(134);
            uint designVoltageHigh = form1.EcReadByte(135);
            // Each value is two bytes at consecutive addresses, low byte first. For high 0x2E and
            // low 0xE0, (46 << 8) + 224 = 12000, shown as 12000mV.
            uint designVoltage = ((designVoltageHigh & 0xFF) << 8) + designVoltageLow;
            sDesignVoltage = designVoltage + "mV";
            uint currentVoltageLow = form1.EcReadByte(145);
            uint currentVoltageHigh = form1.EcReadByte(146);
            uint currentVoltage = ((currentVoltageHigh & 0xFF) << 8) + currentVoltageLow;
            sCurrentVoltage = currentVoltage + "mV";
            uint remainingCapacityLow = form1.EcReadByte(143);
            uint remainingCapacityHigh = form1.EcReadByte(144);
            uint remainingCapacity = ((remainingCapacityHigh & 0xFF) << 8) + remainingCapacityLow;
            sRcapabity = remainingCapacity + "mAH";

            uint fullCapacityLow = form1.EcReadByte(136);
            uint fullCapacityHigh = form1.EcReadByte(137);
            uint fullCapacity = ((fullCapacityHigh & 0xFF) << 8) + fullCapacityLow;
            sFcapabity = fullCapacity + "mAH";

            uint presentRateLow = form1.EcReadByte(141);
            uint presentRateHigh = form1.EcReadByte(142);
            uint presentRate = ((presentRateHigh & 0xFF) << 8) + presentRateLow;
            sBatPresentRate = presentRate + "mA";

            // Only a change in the percentage produces a log line. Voltage or capacity changes
            // while the percentage stays the same reach neither the screen nor the CSV.
            if (Rsoc_Old != rsoc)
            {
                if (powerState == byte.MaxValue)
                {
                    strRSOC = DateTime.Now.ToString() + "\t状态错误     " + Environment.NewLine;
                }
                else if ((powerState & 1) == 1)
                {
                    strRSOC = DateTime.Now.ToString() + "\tAC      \t\t" + sCurrentVoltage + "\t" + sRcapabity + "\t" + sFcapabity + "\t" + sRsoc + Environment.NewLine;
                }
                else
                {
                    // Covers both bit 1 set and neither bit set, so the text line shows Battery
                    // even when sBatteryState says no battery.
                    strRSOC = DateTime.Now.ToString() + "\tBattery \t" + sCurrentVoltage + "\t" + sRcapabity + "\t" + sFcapabity + "\t" + sRsoc + Environment.NewLine;
                }

                richTextBox_BatteryLog.AppendText(strRSOC);
                // Updated after the append so that the next tick compares against this reading.
                Rsoc_Old = rsoc;

                List<LogEntry> logEntries = new List<LogEntry>
                {
                    new LogEntry
                    {
                        Timestamp = DateTime.Now,
                        PowerStatus = sBatteryState,
                        CurrentVoltage = sCurrentVoltage,
                        RemainingCapacity = sRcapabity,
                        FullChargeCapacity = sFcapabity,
                        rsoc = sRsoc
                    }
                };
             
                // The row list is built on every change but written only while logging is on.
                if (Logging_enable)
                {
                    try
                    {
                        LogToCsv.SaveLogsToCsv(logEntries, filePath);
                        
                    }
                    catch (Exception ex)
                    {
                        // A failed write shows one dialog per failing change. Logging_enable stays
                        // true, so the next change tries again.
                        MessageBox.Show("Error saving logs: " + ex.Message);
                    }
                }
            }
        }

        private void richTextBox_BatteryLog_TextChanged(object sender, EventArgs e)
        {
        }
        //开始记录
        private void button_StartLoggin_Click(object sender, EventArgs e)
        {

            Logging_enable = true;
            button_StartLoggin.Enabled = false;
            button_StopLogging.Enabled = true;
            button_StartLoggin.Text = "记录中...";
            // Each Start gets a new file. Two starts within the same second produce the same name
            // and append to one file.
            filePath = $"logs_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.csv"; // 动态生成文件名

            // Writes the latest tick's values at once, so the file has a row before the percentage
            // changes. Its timestamp is the Start time, not the time of the reading.
            List<LogEntry> logEntries = new List<LogEntry>
                            {
                                new LogEntry
                                {
                                    Timestamp = DateTime.Now,
                                    PowerStatus = sBatteryState,
                                    CurrentVoltage = sCurrentVoltage,
                                    RemainingCapacity = sRcapabity,
                                    FullChargeCapacity = sFcapabity,
                                    rsoc = sRsoc
                                }
                            };

            try
            {
                LogToCsv.SaveLogsToCsv(logEntries, filePath);
               
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error saving logs: " + ex.Message);
            }
            string loggin_start = "loggin start: \t" + "DesignVoltage" + "\t" + "CurrentVoltage" + "\t" + "RemCapability" + "\t" + "FullCapability" + "\t" + "BatPresentRate" + "\t" + "BatRsoc" + "\t" + Environment.NewLine;
            // Separate from the CSV: on every Start, Log.txt in the working directory gets two
            // blank lines and then a header line.
            File.AppendAllText(path, Environment.NewLine);
            File.AppendAllText(path, Environment.NewLine);
            File.AppendAllText(path, loggin_start);
        }
        //结束记录
        private void button_StopLogging_Click(object sender, EventArgs e)
        {
            // Leaves filePath as it is; the next Start replaces it.
            Logging_enable = false;
            button_StopLogging.Enabled = false;
            button_StartLoggin.Enabled = true;
            button_StartLoggin.Text = "开始记录";
        }

        private void Form2_Load(object sender, EventArgs e)
        {
            // The column order matches the lines built in timer1_Tick.
            string firstline = "     时间      \t\t" + "电源状态 \t" + "当前电压\t" + "剩余容量\t" + "满充容量\t" + "百分比" + Environment.NewLine;
            string secondline = Environment.NewLine;
            richTextBox_BatteryLog.ForeColor = Color.Black;
            richTextBox_BatteryLog.AppendText(firstline);
            richTextBox_BatteryLog.AppendText(secondline);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The timer is enabled here with a 1000 ms interval, so polling runs from construction
        /// onward regardless of the buttons, which gate only the CSV output.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Form2));
            this.richTextBox_BatteryLog = new System.Windows.Forms.RichTextBox();
            this.button_StartLoggin = new System.Windows.Forms.Button();
            this.button_StopLogging = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            this.richTextBox_BatteryLog.Font = new System.Drawing.Font("微软雅黑", 10.5F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.richTextBox_BatteryLog.Location = new System.Drawing.Point(0, 4);
            this.richTextBox_BatteryLog.Name = "richTextBox_BatteryLog";
            this.richTextBox_BatteryLog.ReadOnly = true;
            this.richTextBox_BatteryLog.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.richTextBox_BatteryLog.Size = new System.Drawing.Size(603, 408);
            this.richTextBox_BatteryLog.TabIndex = 1;
            this.richTextBox_BatteryLog.Text = "";
            this.richTextBox_BatteryLog.TextChanged += new System.EventHandler(richTextBox_BatteryLog_TextChanged);
            this.button_StartLoggin.Font = new System.Drawing.Font("微软雅黑", 10.5F, FontStyle.Bold, GraphicsUnit.Point, 134);
            this.button_StartLoggin.Location = new System.Drawing.Point(140, 412);
            this.button_StartLoggin.Name = "button_StartLoggin";
            this.button_StartLoggin.Size = new System.Drawing.Size(113, 32);
            this.button_StartLoggin.TabIndex = 2;
            this.button_StartLoggin.Text = "开始记录";
            this.button_StartLoggin.UseVisualStyleBackColor = true;
            this.button_StartLoggin.Click += new System.EventHandler(button_StartLoggin_Click);
            this.button_StopLogging.Enabled = false;
            this.button_StopLogging.Font = new System.Drawing.Font("微软雅黑", 10.5F, FontStyle.Bold, GraphicsUnit.Point, 134);
            this.button_StopLogging.Location = new System.Drawing.Point(330, 412);
            this.button_StopLogging.Name = "button_StopLogging";
            this.button_StopLogging.Size = new System.Drawing.Size(113, 32);
            this.button_StopLogging.TabIndex = 3;
            this.button_StopLogging.Text = "停止记录";
            this.button_StopLogging.UseVisualStyleBackColor = true;
            this.button_StopLogging.Click += new System.EventHandler(button_StopLogging_Click);
            this.timer1.Enabled = true;
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(timer1_Tick);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(604, 450);
            base.Controls.Add(this.button_StopLogging);
            base.Controls.Add(this.button_StartLoggin);
            base.Controls.Add(this.richTextBox_BatteryLog);
            base.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            base.MaximizeBox = false;
            base.Name = "Form2";
            base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "电池监控";
            base.Load += new System.EventHandler(Form2_Load);
            this.ResumeLayout(false);
        }
    }
}
