/*
 * Tests the battery monitor by seeding EC registers, stopping Form2's timer and calling its
 * private timer1_Tick by reflection. It then checks the log text box, the CSV files and Log.txt.
 * Each test runs in a fresh temp directory, set as the current directory in the constructor and
 * restored in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace EC调试助手.Tests
{
    // Form2 写 Log.txt 和 logs_*.csv 到当前目录，所以每个测试在临时目录中运行
    public class Form2Tests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the directory from
        /// before the switch.
        /// </summary>
        private readonly string oldDir = Directory.GetCurrentDirectory();

        public Form2Tests()
        {
            // A random name keeps files from earlier tests out, which the single logs_*.csv match
            // below relies on.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            Directory.SetCurrentDirectory(dir);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(oldDir);
        }

        private static void Ec(byte addr, byte value)
        {
            // Writes with the instance's own index and data port values, as Form1 does.
            var ec = new VelvirexEcRw();
            ec.EcWrite(addr, value, (uint)ec.PORT_INDEX, (uint)ec.PORT_DATA);
        }

        // 计时器停下，每次调用 timer1_Tick 即一次定时
        private static Form2 NewForm2()
        {
            var form = new Form2();
            // With the timer off, only explicit Tick calls take a sample, so row counts are
            // predictable.
            Form1Tests.Field<Timer>(form, "timer1").Enabled = false;
            return form;
        }

        private static void Tick(Form2 form)
        {
            typeof(Form2).GetMethod("timer1_Tick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
        }

        private static int Rows(Form2 form)
        {
            return Form1Tests.Field<RichTextBox>(form, "richTextBox_BatteryLog").Lines.Length;
        }

        [Fact]
        public void TickAddsRowOnlyWhenChargeChanges_WithPowerState()
        {
            Ec(0x80, 3);
            // The expected row shows 11280mV, which is 0x2C*256+0x10 from the 0x92/0x91 pair; the
            // 0x90/0x8F and 0x89/0x88 pairs work out the same way to 5000 and 6000.
            Ec(0x91, 0x10); Ec(0x92, 0x2C);
            Ec(0x8F, 0x88); Ec(0x90, 0x13);
            Ec(0x88, 0x70); Ec(0x89, 0x17);
            Ec(0x93, 75);
            using (var form = NewForm2())
            {
                var log = Form1Tests.Field<RichTextBox>(form, "richTextBox_BatteryLog");
                Tick(form);
                // An AC row carries an extra tab that a Battery row lacks, as the later assertion
                // shows.
                Assert.Contains("\tAC      \t\t11280mV\t5000mAH\t6000mAH\t75%", log.Text);
                int rows = Rows(form);
                Tick(form);
                // The 0x93 value is unchanged, so no row is added.
                Assert.Equal(rows, Rows(form));

                // 0xFF in 0x80 gives the error text; below, 2 gives Battery and 1 gives AC.
                Ec(0x80, 0xFF);
                Ec(0x93, 74);
                Tick(form);
                Assert.Equal(rows + 1, Rows(form));
                Assert.Contains("\t状态错误", log.Text);

                Ec(0x80, 2);
                Ec(0x93, 73);
                Tick(form);
                Assert.Equal(rows + 2, Rows(form));
                Assert.Contains("\tBattery \t11280mV\t5000mAH\t6000mAH\t73%", log.Text);

                Ec(0x80, 1);
                Ec(0x93, 72);
                Tick(form);
                Assert.Contains("\tAC      \t\t11280mV\t5000mAH\t6000mAH\t72%", log.Text);
            }
        }

        [Fact]
        public void StartLogsToCsvUntilStop()
        {
            Ec(0x80, 3);
            Ec(0x93, 50);
            using (var form = NewForm2())
            {
                form.Show();
                var start = Form1Tests.Field<Button>(form, "button_StartLoggin");
                var stop = Form1Tests.Field<Button>(form, "button_StopLogging");
                // Tick first so a reading exists when logging starts; the new CSV then holds the
                // header plus that one row.
                Tick(form);
                start.PerformClick();
                Assert.False(start.Enabled);
                Assert.True(stop.Enabled);
                string csv = Assert.Single(Directory.GetFiles(".", "logs_*.csv"));
                string[] lines = File.ReadAllLines(csv);
                Assert.Equal(2, lines.Length);
                Assert.Equal("Timestamp,PowerStatus,CurrentVoltage,RemainingCapacity,FullChargeCapacity,rsoc", lines[0]);
                Assert.Contains(",AC,", lines[1]);
                Assert.EndsWith(",50%", lines[1]);
                Assert.Contains("loggin start:", File.ReadAllText("Log.txt"));

                Ec(0x93, 51);
                Tick(form);
                Assert.Equal(3, File.ReadAllLines(csv).Length);

                // After stop, a changed value still adds a log row but no CSV line.
                stop.PerformClick();
                int rows = Rows(form);
                Ec(0x93, 52);
                Tick(form);
                Assert.Equal(rows + 1, Rows(form));
                Assert.Equal(3, File.ReadAllLines(csv).Length);
            }
        }

        [Fact]
        public void SaveLogsToCsvWritesHeaderOnce()
        {
            var entries = new List<LogEntry> { new LogEntry { Timestamp = DateTime.Now, PowerStatus = "AC", rsoc = "1%" } };
            LogToCsv.SaveLogsToCsv(entries, "t.csv");
            // The second call appends to the existing file, so it holds one header and two data
            // rows, three lines in all.
            LogToCsv.SaveLogsToCsv(entries, "t.csv");
            string[] lines = File.ReadAllLines("t.csv");
            Assert.Equal(3, lines.Length);
            Assert.StartsWith("Timestamp,", lines[0]);
            Assert.DoesNotContain("Timestamp,", lines[2]);
        }
    }
}
