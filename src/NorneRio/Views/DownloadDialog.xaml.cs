using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Net;
using System.IO;

namespace NorneRio.Views
{
    /// <summary>
    /// Interaction logic for DownloadDialog.xaml
    /// </summary>
    public partial class DownloadDialog : Window
    {

        private Thread thread;
        private Boolean isExit;
        private string url;
        private string saveDir;
        private string fullpath;
        private delegate void UpdateUIDownloadDelegate(int percent);
        private delegate void UpdateUIDownloadFinshDelegate();
        private delegate void UpdateUIDownloadFailedDelegate();

        /// <summary>
        /// Downloads url into saveDir on this worker thread; UI changes go through
        /// Dispatcher.Invoke because the controls belong to the UI thread.
        /// </summary>
        private void downloadThread()
        {
            WebResponse webResponse = null;
            try
            {
                webResponse = WebRequest.Create(this.url).GetResponse();
                if (webResponse == null)
                {
                    return;
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine("download http err: " + e.Message);
                this.Dispatcher.Invoke(new UpdateUIDownloadFailedDelegate(this.DownloadFailedAction));
                return;
            }

            long downloadedLength = 0;
            // ContentLength is -1 when the server sends no length, which sends the percent
            // calculation down its other branch.
            long fileLength = webResponse.ContentLength;

            Stream httpStream = webResponse.GetResponseStream();
            // The file name is the last segment of the URL path; the query string is not part of
            // it.
            string fileName = Path.GetFileName(new Uri(this.url).AbsolutePath);
            this.fullpath = this.saveDir + "\\" + fileName;
            // FileMode.Create replaces a file of the same name left by an earlier download.
            Stream fileStream = new FileStream(this.fullpath, FileMode.Create);

            byte[] bytes = new byte[1024];
            int percent = 0;
            try
            {
                int length = httpStream.Read(bytes, 0, bytes.Length);
                while (length > 0)
                {
                    // isExit is set on the UI thread by Cancel and checked once per 1024-byte
                    // chunk.
                    if (this.isExit == true)
                    {
                        System.Console.WriteLine("000000000");
                        break;
                    }

                    fileStream.Write(bytes, 0, length);
                    downloadedLength += length;
                    length = httpStream.Read(bytes, 0, bytes.Length);
                    //未给出长度时, 读完即为100%
                    percent = fileLength > 0 ? (int)((float)downloadedLength / fileLength * 100.0f) : (length > 0 ? 0 : 100);
                    this.Dispatcher.Invoke(new UpdateUIDownloadDelegate(this.DownloadAction), new Object[] { percent });
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine("download http err: " + e.Message);
                this.Dispatcher.Invoke(new UpdateUIDownloadFailedDelegate(this.DownloadFailedAction));
            }

            httpStream.Close();
            fileStream.Close();

            // Only a complete download opens the file; cancel, an error or a short stream leave it
            // unopened.
            if (percent == 100)
            {
                this.Dispatcher.Invoke(new UpdateUIDownloadFinshDelegate(this.DownloadFinshAction));
            }
        }

        private void DownloadAction(int percent)
        { 
            this.progress.Value = percent;
            this.percentInfo.Text = String.Format("{0}%", percent);
        }

        private void DownloadFinshAction()
        {
            this.Close();
            // The downloaded file is started through the shell, then the application shuts down.
            System.Diagnostics.Process.Start(this.fullpath);
            Application.Current.Shutdown();
        }

        private void DownloadFailedAction()
        {
            this.percentInfo.Text = "下载失败";
        }

        private void Btn_Cancel_Download_Click(object sender, RoutedEventArgs e)
        {
            this.isExit = true;
            this.Close();
        }

        public DownloadDialog(string url)
        {
            InitializeComponent();
            this.url = url;
            this.isExit = false;

            // Downloads go to LocalApplicationData\NorneRio\Temp, which is created if missing.
            string appPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            appPath += "\\NorneRio\\Temp";
            if (!System.IO.Directory.Exists(appPath))
            {
                System.IO.Directory.CreateDirectory(appPath);
            }
            this.saveDir = appPath;

            ThreadStart threadStart = new ThreadStart(downloadThread);
            this.thread = new Thread(threadStart);
            this.thread.IsBackground = true;
            this.thread.Start();
        }
    }
}
