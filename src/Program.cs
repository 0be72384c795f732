/*
 * Hooks assembly resolution so referenced DLLs can be loaded from resources embedded in this
 * executable, then runs Form1 as the main window.
 */
using System;
using System.Windows.Forms;
using System.Reflection;

namespace EC调试助手
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            // 添加程序集解析函数
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Only the simple name is kept, dropping version, culture and key, so a request for
            // any version maps to the same embedded resource.
            string resourceName = "EC调试助手.libs." + new AssemblyName(args.Name).Name + ".dll";
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                // Returning null lets the runtime report the load failure in its usual way.
                if (stream == null) return null;
                byte[] assemblyData = new byte[stream.Length];
                stream.Read(assemblyData, 0, assemblyData.Length);
                return Assembly.Load(assemblyData);
            }
        }
    }
}
