/*
 * Reads and writes single EC bytes by hex address, and opens the battery monitor window. On load
 * it asks VelvirexEcRw whether its driver is open, then shows that answer, or the caught error
 * text, in the status label. Read and Write parse both boxes as hex bytes and call the shared ecRw
 * with its index and data port values. A parse failure only sets the status text.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

namespace EC调试助手
{
    public class Form1 : Form
    {
        private VelvirexEcRw ecRw = new VelvirexEcRw();

        private Label label_Status;

        private Label label_Addr;

        private TextBox textBox_Addr;

        private Label label_Data;

        private TextBox textBox_Data;

        private Button button_Read;

        private Button button_Write;

        private Button button_Battery;

        private IContainer components = null;

        public Form1()
        {
            InitializeComponent();
        }

        public byte EcReadByte(byte addr)
        {
            return ecRw.EcRead(addr, (uint)ecRw.PORT_INDEX, (uint)ecRw.PORT_DATA);
        }
        //检查驱动
        private void Form1_Load(object sender, EventArgs e)
        {
            try
            {
                // A nonzero result counts as open; if the check throws, its message goes to Err
                // for the line below.
                ecRw.IsInpOutDriverOpen = VelvirexEcRw.isInpOutDriverOpen() != 0;
            }
            catch (Exception ex)
            {
                ecRw.Err = ex.Message;
            }
            label_Status.Text = ecRw.IsInpOutDriverOpen ? "EC驱动已打开" : "EC驱动未打开: " + ecRw.Err;
        }
        //读取
        private void button_Read_Click(object sender, EventArgs e)
        {
            byte addr;
            // HexNumber accepts "a5" or "A5" but no "0x" prefix, and "100" fails because it
            // overflows a byte.
            if (!byte.TryParse(textBox_Addr.Text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out addr))
            {
                label_Status.Text = "地址不是十六进制";
                return;
            }
            // X2 gives two uppercase digits, so 0x3C shows as "3C".
            textBox_Data.Text = EcReadByte(addr).ToString("X2");
            label_Status.Text = "已读取";
        }
        //写入
        private void button_Write_Click(object sender, EventArgs e)
        {
            byte addr;
            byte data;
            // Short-circuit: if either box fails to parse, nothing is written.
            if (!byte.TryParse(textBox_Addr.Text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out addr)
                || !byte.TryParse(textBox_Data.Text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out data))
            {
                label_Status.Text = "地址或数据不是十六进制";
                return;
            }
            label_Status.Text = ecRw.EcWrite(addr, data, (uint)ecRw.PORT_INDEX, (uint)ecRw.PORT_DATA) ? "已写入" : "写入失败: " + ecRw.Err;
        }
        //电池监控
        private void button_Battery_Click(object sender, EventArgs e)
        {
            // Each click opens a separate Form2.
            new Form2().Show();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.label_Status = new System.Windows.Forms.Label();
            this.label_Addr = new System.Windows.Forms.Label();
            this.textBox_Addr = new System.Windows.Forms.TextBox();
            this.label_Data = new System.Windows.Forms.Label();
            this.textBox_Data = new System.Windows.Forms.TextBox();
            this.button_Read = new System.Windows.Forms.Button();
            this.button_Write = new System.Windows.Forms.Button();
            this.button_Battery = new System.Windows.Forms.Button();
            this.SuspendLayout();
            this.label_Status.Location = new System.Drawing.Point(12, 12);
            this.label_Status.Name = "label_Status";
            this.label_Status.Size = new System.Drawing.Size(340, 20);
            this.label_Status.TabIndex = 0;
            this.label_Addr.Location = new System.Drawing.Point(12, 44);
            this.label_Addr.Name = "label_Addr";
            this.label_Addr.Size = new System.Drawing.Size(80, 20);
            this.label_Addr.TabIndex = 1;
            this.label_Addr.Text = "地址(hex)";
            this.textBox_Addr.Location = new System.Drawing.Point(96, 41);
            this.textBox_Addr.Name = "textBox_Addr";
            this.textBox_Addr.Size = new System.Drawing.Size(60, 21);
            this.textBox_Addr.TabIndex = 2;
            this.label_Data.Location = new System.Drawing.Point(180, 44);
            this.label_Data.Name = "label_Data";
            this.label_Data.Size = new System.Drawing.Size(80, 20);
            this.label_Data.TabIndex = 3;
            this.label_Data.Text = "数据(hex)";
            this.textBox_Data.Location = new System.Drawing.Point(264, 41);
            this.textBox_Data.Name = "textBox_Data";
            this.textBox_Data.Size = new System.Drawing.Size(60, 21);
            this.textBox_Data.TabIndex = 4;
            this.button_Read.Location = new System.Drawing.Point(12, 76);
            this.button_Read.Name = "button_Read";
            this.button_Read.Size = new System.Drawing.Size(100, 30);
            this.button_Read.TabIndex = 5;
            this.button_Read.Text = "读取";
            this.button_Read.UseVisualStyleBackColor = true;
            this.button_Read.Click += new System.EventHandler(button_Read_Click);
            this.button_Write.Location = new System.Drawing.Point(130, 76);
            this.button_Write.Name = "button_Write";
            this.button_Write.Size = new System.Drawing.Size(100, 30);
            this.button_Write.TabIndex = 6;
            this.button_Write.Text = "写入";
            this.button_Write.UseVisualStyleBackColor = true;
            this.button_Write.Click += new System.EventHandler(button_Write_Click);
            this.button_Battery.Location = new System.Drawing.Point(248, 76);
            this.button_Battery.Name = "button_Battery";
            this.button_Battery.Size = new System.Drawing.Size(100, 30);
            this.button_Battery.TabIndex = 7;
            this.button_Battery.Text = "电池监控";
            this.button_Battery.UseVisualStyleBackColor = true;
            this.button_Battery.Click += new System.EventHandler(button_Battery_Click);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(364, 120);
            base.Controls.Add(this.button_Battery);
            base.Controls.Add(this.button_Write);
            base.Controls.Add(this.button_Read);
            base.Controls.Add(this.textBox_Data);
            base.Controls.Add(this.label_Data);
            base.Controls.Add(this.textBox_Addr);
            base.Controls.Add(this.label_Addr);
            base.Controls.Add(this.label_Status);
            base.MaximizeBox = false;
            base.Name = "Form1";
            base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "EC调试助手";
            base.Load += new System.EventHandler(Form1_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
