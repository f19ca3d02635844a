// Stands in for the AutoUpdater.NET library (namespace AutoUpdaterDotNET): only the members the program uses.
// Start(url) downloads the update file, an XML item with version, url, changelog and mandatory,
// compares its version with the running program's and raises CheckForUpdateEvent with the result or the error.
using System;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using System.Xml;

namespace AutoUpdaterDotNET
{
    public class UpdateInfoEventArgs : EventArgs
    {
        public bool IsUpdateAvailable { get; set; }
        public string DownloadURL { get; set; }
        public string ChangelogURL { get; set; }
        public Version CurrentVersion { get; set; }
        public Version InstalledVersion { get; set; }
        public bool Mandatory { get; set; }
        public Exception Error { get; set; }
    }

    public static class AutoUpdater
    {
        public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

        public static event CheckForUpdateEventHandler CheckForUpdateEvent;

        public static bool Mandatory = false;
        public static bool ShowSkipButton = true;
        public static bool ShowRemindLaterButton = true;

        public static void Start(string appCast)
        {
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

            Task.Run(() =>
            {
                UpdateInfoEventArgs args = Check(appCast);
                dispatcher.BeginInvoke(new Action(() => Raise(args)));
            });
        }

        private static UpdateInfoEventArgs Check(string appCast)
        {
            UpdateInfoEventArgs args = new UpdateInfoEventArgs();
            try
            {
                Assembly asm = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                args.InstalledVersion = asm.GetName().Version;

                string strXml;
                using (WebClient client = new WebClient())
                {
                    client.Encoding = System.Text.Encoding.UTF8;
                    strXml = client.DownloadString(appCast);
                }

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(strXml);
                XmlNode item = doc.SelectSingleNode("//item");
                if (item == null)
                {
                    throw new XmlException("The update file has no item.");
                }

                args.CurrentVersion = new Version(ReadNode(item, "version").Trim());
                args.DownloadURL = ReadNode(item, "url").Trim();
                args.ChangelogURL = ReadNode(item, "changelog").Trim();
                string strMandatory = ReadNode(item, "mandatory").Trim();
                args.Mandatory = Mandatory || strMandatory == "1" || strMandatory.Equals("true", StringComparison.OrdinalIgnoreCase);
                args.IsUpdateAvailable = args.CurrentVersion > args.InstalledVersion;
            }
            catch (Exception ex)
            {
                args.Error = ex;
                args.IsUpdateAvailable = false;
            }
            return args;
        }

        private static string ReadNode(XmlNode item, string strName)
        {
            XmlNode node = item.SelectSingleNode(strName);
            return node == null ? "" : node.InnerText;
        }

        private static void Raise(UpdateInfoEventArgs args)
        {
            if (CheckForUpdateEvent != null)
            {
                CheckForUpdateEvent(args);
            }
            else if (args.Error == null && args.IsUpdateAvailable)
            {
                ShowUpdateForm(args);
            }
        }

        public static void ShowUpdateForm(UpdateInfoEventArgs args)
        {
            bool blnMandatory = args.Mandatory || Mandatory;

            Window win = new Window
            {
                Title = "Update",
                Width = 420,
                SizeToContent = SizeToContent.Height,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            if (Application.Current != null && Application.Current.MainWindow != null && Application.Current.MainWindow != win && Application.Current.MainWindow.IsVisible)
            {
                win.Owner = Application.Current.MainWindow;
                win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            System.Windows.Controls.StackPanel panel = new System.Windows.Controls.StackPanel { Margin = new Thickness(15) };
            panel.Children.Add(new System.Windows.Controls.TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                Text = "A new version " + args.CurrentVersion + " is available (installed: " + args.InstalledVersion + ")."
                    + Environment.NewLine + "Open the download page?"
            });
            if (!string.IsNullOrEmpty(args.ChangelogURL))
            {
                System.Windows.Controls.TextBlock txtChangelog = new System.Windows.Controls.TextBlock { Margin = new Thickness(0, 8, 0, 0), TextWrapping = TextWrapping.Wrap };
                System.Windows.Documents.Hyperlink link = new System.Windows.Documents.Hyperlink(new System.Windows.Documents.Run("What's new"));
                link.Click += (s, e) => OpenURL(args.ChangelogURL);
                txtChangelog.Inlines.Add(link);
                panel.Children.Add(txtChangelog);
            }

            System.Windows.Controls.StackPanel buttons = new System.Windows.Controls.StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 15, 0, 0)
            };
            System.Windows.Controls.Button btnUpdate = new System.Windows.Controls.Button { Content = "Update", MinWidth = 80, IsDefault = true };
            btnUpdate.Click += (s, e) =>
            {
                // Update opens DownloadURL with Process.Start. The real AutoUpdater.NET downloads
                // the update file itself and starts it.
                OpenURL(args.DownloadURL);
                win.Close();
            };
            buttons.Children.Add(btnUpdate);
            if (!blnMandatory && ShowSkipButton)
            {
                System.Windows.Controls.Button btnSkip = new System.Windows.Controls.Button { Content = "Skip", MinWidth = 80, Margin = new Thickness(8, 0, 0, 0) };
                // Skip only closes the window in this stub. The real library records the skipped
                // version so it is not offered again.
                btnSkip.Click += (s, e) => win.Close();
                buttons.Children.Add(btnSkip);
            }
            if (!blnMandatory && ShowRemindLaterButton)
            {
                System.Windows.Controls.Button btnLater = new System.Windows.Controls.Button { Content = "Remind me later", MinWidth = 80, Margin = new Thickness(8, 0, 0, 0), IsCancel = true };
                // Remind me later only closes the window in this stub. The real library schedules
                // the update prompt to return later.
                btnLater.Click += (s, e) => win.Close();
                buttons.Children.Add(btnLater);
            }
            panel.Children.Add(buttons);
            win.Content = panel;

            win.ShowDialog();
        }

        private static void OpenURL(string strURL)
        {
            try
            {
                System.Diagnostics.Process.Start(strURL);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
