/*
 * Fetches update.xml from the stored update URL and shows its description, treating the last path
 * segment of the URL as the installed version. If the required minimum version is newer than that,
 * it sends the user to a full reinstall and closes. Otherwise the user can cancel, or hide this
 * window and open DownLoadApp as a modal dialog to perform the update.
 */
namespace QRenderAutoUpdater
{
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

    /// <summary>
    /// UpdaterMain.xaml 的交互逻辑
    /// </summary>
    public partial class UpdaterMain : Window
    {
        public UpdaterMain()
        {
            InitializeComponent();
        }

        private void btnWindowsClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            // No URL means startup got no argument, so no description is fetched.
            if (string.IsNullOrEmpty(GlobalProperties.updateUrl))
            {
                return;
            }

            string xmlurl=GlobalProperties.updateUrl + "/update.xml";

            WebClient webClient = new WebClient();

            webClient.DownloadDataCompleted += (x, y)=>{

                try
                {
                    using (MemoryStream stream = new MemoryStream(y.Result))
                    {
                        XElement root = XDocument.Load(stream).Element("UpdateInfo");
                        //获取更新信息
                        string name = root.Element("AppName").Value;
                        // Missing or empty version elements become null; with a null
                        // requiredversion the comparison below is false, so the reinstall prompt
                        // is skipped.
                        Version newversion = (root.Element("AppVersion") != null && !string.IsNullOrEmpty(root.Element("AppVersion").Value)) ? new Version(root.Element("AppVersion").Value) : null;
                        Version requiredversion = (root.Element("RequiredMinVersion") != null && !string.IsNullOrEmpty(root.Element("RequiredMinVersion").Value)) ? new Version(root.Element("RequiredMinVersion").Value) : null;
                        tbkContent.Text= root.Element("Desc").Value;
                        stream.Close();

                        // Example: a URL ending in /1.2.3/ is trimmed to /1.2.3, and 1.2.3 becomes
                        // the current version; a segment that is not a version throws into the
                        // catch below.
                        var curVersionStr = GlobalProperties.updateUrl.TrimEnd('/');
                        Version curversion= new Version( curVersionStr.Substring(curVersionStr.LastIndexOf('/')+1));

                        if (requiredversion>curversion)
                        {
                                // Only an OK button is offered: choosing it opens the download
                                // page in the default browser, and the window closes after the
                                // prompt either way.
                                if (MessageBox.Show("您的版本太古老了， 我们建议你重新下载安装包进行安装", "提示", MessageBoxButton.OK, MessageBoxImage.None) ==
                                    MessageBoxResult.OK)
                                {
                                    System.Diagnostics.Process.Start("http://www.render-vendor.example/projRender.html");
                                    
                                }
                                this.Close();
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // Download failures also arrive here, because reading Result rethrows the
                    // download error.
                    MessageBox.Show(ex.Message);
                }
            };

            webClient.DownloadDataAsync(new Uri(xmlurl));
        }

        private void btnImmediateUpdate_Click(object sender, RoutedEventArgs e)
        {
            // The window is hidden, not closed, and ShowDialog blocks; DownLoadApp ends the
            // process on success or when its close button is used.
            this.Visibility = Visibility.Hidden;
            var download = new DownLoadApp();
            download.ShowDialog();
        }

        private void btnCancelUpdate_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
