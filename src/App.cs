/*
 * Reads the update URL from the first startup argument into GlobalProperties for the windows,
 * first killing every running QRender process.
 */
namespace QRenderAutoUpdater
{
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            var args= e.Args;
            // With no arguments the URL stays unset, so UpdaterMain's load handler does nothing.
            if (args.Length==0)
            {
                MessageBox.Show("没有获取启动版本");
                return;
            }

            var proc = Process.GetProcessesByName("QRender");
            foreach (var p in proc)
            {
                p.Kill();
            }

            GlobalProperties.updateUrl= args[0];

        }
    }
}
