/*
 * Drives Form1 through its private controls, found by reflection, against the real EC ports.
 * Parallel runs are turned off for the whole assembly because the tests share registers and the
 * process current directory.
 */
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EC调试助手.Tests
{
    public class Form1Tests
    {
        // 取窗体的私有控件
        internal static T Field<T>(object form, string name)
        {
            // GetField returns null for a wrong name, so the call then throws instead of returning
            // a default.
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        [Fact]
        public void WriteThenReadRegister_AndEmptyAddressTouchesNoPort()
        {
            using (var form = new Form1())
            {
                form.Show();
                var addr = Field<TextBox>(form, "textBox_Addr");
                var data = Field<TextBox>(form, "textBox_Data");
                var status = Field<Label>(form, "label_Status");
                Assert.Equal("EC驱动已打开", status.Text);

                addr.Text = "A5";
                data.Text = "3c";
                Field<Button>(form, "button_Write").PerformClick();
                Assert.Equal("已写入", status.Text);
                data.Text = "";
                Field<Button>(form, "button_Read").PerformClick();
                // The data box was cleared before the read, so "3C" comes from the read, in
                // uppercase even though "3c" was written.
                Assert.Equal("3C", data.Text);

                addr.Text = "";
                data.Text = "77";
                Field<Button>(form, "button_Write").PerformClick();
                Assert.Equal("地址或数据不是十六进制", status.Text);
                Assert.Equal(0x3C, form.EcReadByte(0xA5));
            }
        }
    }
}
