/*
 * Downloads update.zip from the stored update URL into a QRenderRenderUpdater folder under the
 * application directory while showing progress. It then extracts the archive over the application
 * directory with the bundled 7z.exe, run through cmd.exe, and restarts QRender.exe. Grid_Loaded
 * attaches the WebClient handlers and then starts the asynchronous download. The completion
 * handler kills QRender and calls UnCompressDirectory, which builds the 7z command line and hands
 * it to ExecuteByCmd. The process ends once extraction succeeds.
 */
namespace QRenderAutoUpdater
{
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;

    /// <summary>
    /// DownLoadApp.xaml 的交互逻辑
    /// </summary>
    public partial class DownLoadApp : Window
    {

        public DownLoadApp()
        {
            InitializeComponent();
        }

        private void btnWindowsClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            // Ends the whole process, including the hidden UpdaterMain that opened this dialog.
            System.Environment.Exit(0);
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            // Example: a URL ending in /1.2.3 gives .../1.2.3/update.zip; the URL is appended to
            // as given.
            string updateUrl=GlobalProperties.updateUrl+ "/update.zip";

            string appUpdatePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "QRenderRenderUpdater");

            if (!Directory.Exists(appUpdatePath))
            {
                Directory.CreateDirectory(appUpdatePath);
            }

            WebClient webClient = new WebClient();

            webClient.DownloadProgressChanged += (x, y) =>
            {
                pbrDownloadProgress.Value = y.BytesReceived;
                // Maximum is reset to the reported total on every event, so the bar tracks
                // whatever size the server announces.
                pbrDownloadProgress.Maximum = y.TotalBytesToReceive;
                tbkDownloadStatus.Text = "下载中";
                tbkProgressPercentage.Text = y.ProgressPercentage+"%";
            };

            webClient.DownloadFileCompleted += (x, y) =>
            {
                // On failure the handler stops here: nothing is killed or extracted, and the
                // window stays open.
                if (y.Error != null)
                {
                    tbkDownloadStatus.Text = "下载失败";
                    System.Windows.MessageBox.Show("下载失败："+y.Error.Message);
                    return;
                }

                tbkDownloadStatus.Text = "下载完成";

                string exefile = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "QRender.exe");

                // QRender is killed again because it could have been started during the download,
                // so its files are not in use while 7z overwrites them.
                var proc = Process.GetProcessesByName("QRender");
                foreach (var p in proc)
                {
                    p.Kill();
                }

                tbkDownloadStatus.Text = "解压中";

                // The archive is extracted straight into the application directory; on failure
                // UnCompressDirectory has already shown the error, and the window stays open.
                if (!DownLoadApp.UnCompressDirectory(Path.Combine(appUpdatePath, "update.zip"), System.AppDomain.CurrentDomain.BaseDirectory))
                {
                    tbkDownloadStatus.Text = "解压失败";
                    return;
                }

                tbkDownloadStatus.Text = "更新完成";

                // QRender is restarted only if the executable exists after extraction; the process
                // exits either way.
                if (File.Exists(exefile))
                {
                  Process.Start(exefile) ;   
                }

                System.Environment.Exit(0);

            };

            // The download starts only after both handlers are attached, and the file lands in the
            // folder created above.
            webClient.DownloadFileAsync(new Uri(updateUrl), Path.Combine(appUpdatePath, "update.zip"));

        }


         /// <summary>
        /// cmd command
        /// </summary>
        /// <param name="zipSourcePath">source path e:\\filename.zip</param>
        /// <param name="unZipTargetPath">target path: e:\\filename\\</param>
        /// <returns></returns>
        private static bool UnCompressDirectory(string zipSourcePath, string unZipTargetPath)
        {
            string errmsg = string.Empty;
            string info = string.Empty;
            // Empty paths return false before any process runs and without showing a message.
            if (string.IsNullOrEmpty(zipSourcePath) || string.IsNullOrEmpty(unZipTargetPath))
            {
                return false;
            }

            string path7z = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "7z.exe");
            // In the 7z command, x extracts with full folder paths, -o sets the output directory,
            // and -aoa overwrites every existing file without prompting.
            string cmd = string.Format("\"{0}\" x \"{1}\"  -o\"{2}\" -aoa", path7z, zipSourcePath, unZipTargetPath);
            // Success is judged only by nothing being written to standard error.
            if (ExecuteByCmd(cmd, ref errmsg, ref info))
            {
                if (string.IsNullOrEmpty(errmsg))
                {
                    return true;
                }
            }

            System.Windows.MessageBox.Show("解压失败："+errmsg);

            return false;
        }

        /// <summary>
        /// cmd running
        /// </summary>
        /// <param name="_exeStr"></param>
        /// <param name="errmsg"></param>
        /// <returns></returns>
        private static bool ExecuteByCmd(string _exeStr, ref string errmsg, ref string info)
        {
            bool result = false;
            Process myPro = new Process();
            try
            {
                // The command goes to a hidden cmd.exe through redirected standard input, followed
                // by exit so that cmd terminates and both output streams reach their end.
                myPro.StartInfo.FileName = "cmd.exe";
                myPro.StartInfo.CreateNoWindow = true;
                myPro.StartInfo.UseShellExecute = false;
                myPro.StartInfo.RedirectStandardInput = true;
                myPro.StartInfo.RedirectStandardOutput = true;
                myPro.StartInfo.RedirectStandardError = true;
                myPro.StartInfo.Verb = "RunAs";
                myPro.Start();
                myPro.StandardInput.WriteLine(_exeStr);
                myPro.StandardInput.WriteLine("exit");
                // Standard output is read to its end before standard error; info is set only on
                // success, while errmsg always receives the error text.
                string tempInfo = myPro.StandardOutput.ReadToEnd();
                string tempMsg = myPro.StandardError.ReadToEnd();

                myPro.StandardError.Close();
                if (string.IsNullOrEmpty(tempMsg))
                {
                    result = true;
                    info = tempInfo;
                }
                errmsg = tempMsg;
            }
            catch (System.Exception ex)
            {
                // The exception is shown, then rethrown to the caller; the finally block still
                // releases the process.
                System.Windows.MessageBox.Show(ex.Message);
                throw ex;
            }
            finally
            {
                myPro.Close();
                myPro.Dispose();
            }
            return result;
        }

    }
}
