using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading;
using System.IO;

using Aspose.Pdf;
using NorneRio.Class;
using NorneRio.DataModel;
using Image = System.Windows.Controls.Image;

namespace NorneRio.Views
{

    /// <summary>
    /// Interaction logic for PdfImageExtract.xaml
    /// </summary>
    public partial class PdfImageExtract : UserControl
    {

        /// <summary>
        /// Signatures used to marshal the worker's status callbacks onto the UI thread through
        /// Dispatcher.Invoke.
        /// </summary>
        private delegate void UpdateUIConvertStartDelegate(int taskID);
        private delegate void UpdateUIConvertFinshDelegate(int taskID);
        private delegate void UpdateUIConvertFailedDelegate(int taskID);

        private MainWindow mainWindow;
        private Grid mainTab;
        /// <summary>
        /// Next file ID. It starts at 0 and goes up by one for each file added to fileList, so a
        /// file's seq is also its index in fileList. The worker relies on this when it reads
        /// fileList[taskID].
        /// </summary>
        private int seq;
        /// <summary>
        /// Set only by the back button, and only when nothing is queued or running. The worker
        /// thread returns when it sees this while idle.
        /// </summary>
        private bool isExit;
        /// <summary>
        /// Image format handed to each task. The worker reads it when a task is dispatched, so a
        /// change applies only to tasks that have not started yet.
        /// </summary>
        private string docFormat;

        /// <summary>
        /// Background dispatcher. It takes queued tasks oldest first and starts them, keeping at
        /// most three in busyList. taskList is the lock object for both taskList and busyList.
        /// </summary>
        public void TaskThreadFunc()
        {
            while (true)
            {
                Monitor.Enter(taskList);
                // Blocks while the queue is empty or three tasks are already running. The
                // one-second timeout makes the loop recheck both counts and isExit even if nothing
                // pulses the monitor.
                while (taskList.Count == 0 || busyList.Count >= 3)
                {
                    // Exit is only noticed here, while idle, and the lock has to be released
                    // before returning.
                    if (isExit)
                    {
                        Monitor.Exit(taskList);
                        return;
                    }
                    Monitor.Wait(taskList, 1000);
                }
                // The task is added to busyList before it leaves taskList. At every point it is
                // counted in one list or the other, so the "nothing pending" checks on the UI side
                // stay false until it ends.
                UserTask userTask = taskList.First();
                busyList.Add(userTask);

                for (int i = 0; i < taskList.Count; i++)
                {
                    if (userTask.taskID == taskList[i].taskID)
                    {
                        taskList.RemoveAt(i);
                        Console.WriteLine("taskList size: " + taskList.Count);
                        break;
                    }
                }

                // This index is valid because seq equals the position in fileList, and entries are
                // never removed from fileList, only from the list view.
                UserFileInfo userFileInfo = fileList[userTask.taskID];
                // The lock is released before the task starts, so the UI thread can enqueue and
                // update busyList while the task runs.
                Monitor.Exit(taskList);

                // 取得指定目录
                string outputDir = ConfigTools.GetInstance().GetValue("Config.outputDir");

                // The output folder is reread from config for every task, so a folder chosen
                // mid-run applies to later tasks. The instance is not kept. Its busyList slot is
                // freed only through CallBackUIConvertFinsh or CallBackUIConvertFailed.
                new PdfImageExtractUser(this, userFileInfo, outputDir, docFormat);
            }

        }

        /// <summary>
        /// Depth-first search of the visual tree. It returns the first T whose Name equals
        /// childName, or the first T of any name when childName is null or empty. It only descends
        /// into children that are not T, so a T with another name is skipped together with its
        /// subtree. Returns null when parent is null or nothing matches.
        /// </summary>
        public static T FindChildByName<T>(DependencyObject parent, string childName)
       where T : DependencyObject
        {
            // Confirm parent and childName are valid. 
            if (parent == null) return null;

            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // If the child is not of the request child type child
                T childType = child as T;
                if (childType == null)
                {
                    // recursively drill down the tree
                    foundChild = FindChildByName<T>(child, childName);

                    // If the child is found, break so we do not overwrite the found child. 
                    if (foundChild != null) break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    var frameworkElement = child as FrameworkElement;
                    // If the child's name is set for search
                    if (frameworkElement != null && frameworkElement.Name == childName)
                    {
                        // if the child's name is of the request name
                        foundChild = (T)child;
                        break;
                    }
                }
                else
                {
                    // child element found.
                    foundChild = (T)child;
                    break;
                }
            }

            return foundChild;
        }


        /// <summary>
        /// Depth-first search that returns the first descendant of type ChildType, whatever its
        /// name, or null if there is none.
        /// </summary>
        private ChildType FindVisualChild<ChildType>(DependencyObject obj) where ChildType : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is ChildType)
                    return child as ChildType;
                else
                {
                    ChildType childOfChildren = FindVisualChild<ChildType>(child);
                    if (childOfChildren != null)
                        return childOfChildren;
                }
            }
            return null;
        }

        /// <summary>
        /// Called from worker threads. Dispatcher.Invoke is synchronous, so the caller waits until
        /// the row has been updated on the UI thread.
        /// </summary>
        public void CallBackUIConvertStart(int taskID)
        {
            Console.WriteLine(taskID.ToString());
            this.Dispatcher.Invoke(new UpdateUIConvertStartDelegate(UpdateUIConvertStartAction), taskID);
        }

        public void CallBackUIConvertFinsh(int taskID)
        {
            Console.WriteLine(taskID.ToString());
            this.Dispatcher.Invoke(new UpdateUIConvertFinshDelegate(UpdateUIConvertFinshAction), taskID);
        }

        public void CallBackUIConvertFailed(int taskID)
        {
            Console.WriteLine(taskID.ToString());
            this.Dispatcher.Invoke(new UpdateUIConvertFailedDelegate(UpdateUIConvertFailedAction), taskID);
        }

        /// <summary>
        /// Shows the in-progress icon on the row whose seq equals taskID and hides the other two.
        /// Does nothing when no row has that seq.
        /// </summary>
        public void UpdateUIConvertStartAction(int taskID)
        {
            UserFileInfo userFileInfo = null;
            bool found = false;
            for (int i = 0; i < listView.Items.Count; i++)
            {
                userFileInfo = (UserFileInfo)listView.Items[i];
                if (taskID == userFileInfo.seq)
                {
                    found = true;
                    break;
                }
            }
            if (found)
            {
                // The three icon names must match the element names in the row template.
                var item = (ListViewItem)listView.ItemContainerGenerator.ContainerFromItem(userFileInfo);
                var convertImage = FindChildByName<Image>(item, "ConvertStatus");
                var successImage = FindChildByName<Image>(item, "ConvertStatusSuccess");
                var failedImage = FindChildByName<Image>(item, "ConvertStatusFailed");
                successImage.Visibility = Visibility.Hidden;
                failedImage.Visibility = Visibility.Hidden;
                convertImage.Visibility = Visibility.Visible;
            }
        }


        /// <summary>
        /// Shows the success icon, then frees the task's busyList slot under the same lock the
        /// worker uses, which lets the worker dispatch another queued task. Rows cannot be removed
        /// while tasks are pending, so the row is expected to be found.
        /// </summary>
        public void UpdateUIConvertFinshAction(int taskID)
        {
            UserFileInfo userFileInfo = null;
            bool found = false;
            for (int i = 0; i < listView.Items.Count; i++)
            {
                userFileInfo = (UserFileInfo)listView.Items[i];
                if (taskID == userFileInfo.seq)
                {
                    found = true;
                    break;
                }
            }
            if (found)
            {
                var item = (ListViewItem)listView.ItemContainerGenerator.ContainerFromItem(userFileInfo);
                var convertImage = FindChildByName<Image>(item, "ConvertStatus");
                var successImage = FindChildByName<Image>(item, "ConvertStatusSuccess");
                var failedImage = FindChildByName<Image>(item, "ConvertStatusFailed");
                convertImage.Visibility = Visibility.Hidden;
                failedImage.Visibility = Visibility.Hidden;
                successImage.Visibility = Visibility.Visible;
                Monitor.Enter(taskList);
                for (int i = 0; i < busyList.Count; i++)
                {
                    if (taskID == busyList[i].taskID)
                    {
                        busyList.RemoveAt(i);
                        break;
                    }
                }
                Monitor.Exit(taskList);
                Console.WriteLine("busyList size: " + busyList.Count);
            }
            // Convert is re-enabled only once nothing is queued or running.
            if (taskList.Count == 0 && busyList.Count == 0)
            {
                ConvertBtn.IsEnabled = true;
            }
        }

        /// <summary>
        /// Same as the finish path but shows the failure icon. A failed task frees its busyList
        /// slot just as a finished one does.
        /// </summary>
        public void UpdateUIConvertFailedAction(int taskID)
        {
            UserFileInfo userFileInfo = null;
            bool found = false;
            for (int i = 0; i < listView.Items.Count; i++)
            {
                userFileInfo = (UserFileInfo)listView.Items[i];
                if (taskID == userFileInfo.seq)
                {
                    found = true;
                    break;
                }
            }
            if (found)
            {
                var item = (ListViewItem)listView.ItemContainerGenerator.ContainerFromItem(userFileInfo);
                var convertImage = FindChildByName<Image>(item, "ConvertStatus");
                var successImage = FindChildByName<Image>(item, "ConvertStatusSuccess");
                var failedImage = FindChildByName<Image>(item, "ConvertStatusFailed");
                convertImage.Visibility = Visibility.Hidden;
                successImage.Visibility = Visibility.Hidden;
                failedImage.Visibility = Visibility.Visible;
                Monitor.Enter(taskList);
                for (int i = 0; i < busyList.Count; i++)
                {
                    if (taskID == busyList[i].taskID)
                    {
                        busyList.RemoveAt(i);
                        break;
                    }
                }
                Monitor.Exit(taskList);
                Console.WriteLine("busyList size: " + busyList.Count);
            }
            if (taskList.Count == 0 && busyList.Count == 0)
            {
                ConvertBtn.IsEnabled = true;
            }
        }

        /// <summary>
        /// fileList is only appended to or updated in place, so fileList[seq] always holds the file
        /// with that seq. taskList holds queued tasks and busyList the running ones (at most
        /// three). Both are guarded by locking taskList.
        /// </summary>
        private List<UserFileInfo> fileList = new List<UserFileInfo>();
        private List<UserTask> taskList = new List<UserTask>();
        private List<UserTask> busyList = new List<UserTask>();
        /// <summary>
        /// Resolves the output folder. When the config value is empty it falls back to a NorneRio
        /// folder under the user's Personal folder. The folder is created if needed and written
        /// back to config, so the worker reads the same path. The background worker is then
        /// started.
        /// </summary>
        public PdfImageExtract(MainWindow mainWindow, object obj)
        {
            InitializeComponent();
            this.mainWindow = mainWindow;
            this.seq = 0;
            this.docFormat = "png";
            this.mainTab = obj as Grid;

            // 取得指定目录
            string outputDir = ConfigTools.GetInstance().GetValue("Config.outputDir");
            if (outputDir.Length == 0)
            {
                outputDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                outputDir += "\\NorneRio";
            }

            // 判断目录是否存在
            if (!Directory.Exists(outputDir))
            {
                Directory.CreateDirectory(outputDir);
            }

            ConfigTools.GetInstance().SetValue("Config.outputDir", outputDir);

            this.outputDir.Text = outputDir;

            var thread = new Thread(TaskThreadFunc);
            // A background thread does not keep the process alive when the application shuts down.
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Leaving is allowed only when nothing is queued or running. Setting isExit then lets the
        /// worker return on its next wakeup, within about a second.
        /// </summary>
        private void Btn_Back_Click(object sender, RoutedEventArgs e)
        {
            if (taskList.Count == 0 && busyList.Count == 0)
            {
                isExit = true;
                // This control is replaced by a new home view in the shared tab grid.
                mainTab.Children.Clear();
                mainTab.Children.Add(new PdfHome(this.mainWindow, this.mainTab));
            }
            else
            {
                Window owner = Window.GetWindow(this);
                UserMessageBox userMessageBox = new UserMessageBox("当前有任务正在处理!");
                userMessageBox.Owner = owner;
                userMessageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                userMessageBox.ShowDialog();
            }
        }

        /// <summary>
        /// Lets the user pick a page range. The dialog's result replaces the entry with the same
        /// seq in both the list view and fileList, so the worker later reads the new range.
        /// </summary>
        private void Choose_PDF_Page_Click(object sender, RoutedEventArgs e)
        {
            Window owner = Window.GetWindow(this);
            var userFileInfo = (sender as Button).DataContext as UserFileInfo;
            var pdfPageChooseDialog = new PdfPageChooseDialog(userFileInfo);
            pdfPageChooseDialog.Owner = owner;
            pdfPageChooseDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if ((bool)pdfPageChooseDialog.ShowDialog())
            {
                userFileInfo = pdfPageChooseDialog.fileInfo;

                for (int i = 0; i < listView.Items.Count; i++)
                {
                    var it = listView.Items[i] as UserFileInfo;
                    if (userFileInfo.seq == it.seq)
                    {
                        listView.Items[i] = userFileInfo;
                        break;
                    }
                }

                for (int i = 0; i < fileList.Count; i++)
                {
                    var it = fileList[i];
                    if (userFileInfo.seq == it.seq)
                    {
                        fileList[i] = userFileInfo;
                        break;
                    }
                }

                listView.Items.Refresh();

            }
        }

        /// <summary>
        /// Adds each chosen file under a new seq. The page count comes from opening the file with
        /// Aspose.Pdf. If that throws, or the extension is not pdf, the count stays 0 and the range
        /// is 1 to 0.
        /// </summary>
        private void Add_PDF_File_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Filter = "支持文件|*.pdf";
            openFileDialog.Multiselect = true;
            openFileDialog.AddExtension = true;
            openFileDialog.DereferenceLinks = true;
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                foreach (string filepath in openFileDialog.FileNames)
                {
                    // Splits at the last backslash: C:\docs\a.pdf gives filename a.pdf and path
                    // C:\docs.
                    int pos = filepath.LastIndexOf('\\');
                    var filename = filepath.Substring(pos + 1);
                    var path = filepath.Substring(0, pos);


                    // When there is no dot, pos is -1 and the whole name is compared with "pdf",
                    // in any case.
                    pos = filename.LastIndexOf('.');
                    int pageCount = 0;
                    if (filename.Substring(pos + 1).ToLower() == "pdf")
                    {
                        try
                        {
                            // The using block closes the document as soon as the page count is
                            // read.
                            using (Document doc = new Document(filepath))
                                pageCount = doc.Pages.Count;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    string filesize = FileTools.FileSizeFormat(FileTools.GetFileSize(filepath));
                    int pageBegin = 1;
                    int pageEnd = pageCount;
                    UserFileInfo userFileInfo = new UserFileInfo(seq, filename, path, filesize, pageCount, pageBegin, pageEnd);
                    listView.Items.Add(userFileInfo);
                    fileList.Add(userFileInfo);
                    seq++;
                }
                // Hidden keeps the drop area's layout space reserved.
                DropArea.Visibility = Visibility.Hidden;
                DataListView.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Creates the chosen folder if needed and saves it to config. Tasks dispatched afterwards
        /// write there.
        /// </summary>
        private void Choose_Folder_Click(object sender, RoutedEventArgs e)
        {
            var commonOpenFileDialog = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog();
            commonOpenFileDialog.IsFolderPicker = true;
            if (commonOpenFileDialog.ShowDialog() == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
            {
                outputDir.Text = commonOpenFileDialog.FileName;
                // 判断目录是否存在
                if (!Directory.Exists(commonOpenFileDialog.FileName))
                {
                    Directory.CreateDirectory(commonOpenFileDialog.FileName);
                }

                ConfigTools.GetInstance().SetValue("Config.outputDir", commonOpenFileDialog.FileName);
            }
        }

        private void PDF_Convert_Image_PNG_Checked(object sender, RoutedEventArgs e)
        {
            docFormat = "png";
        }

        private void PDF_Convert_Image_JPG_Checked(object sender, RoutedEventArgs e)
        {
            docFormat = "jpg";
        }

        private void PDF_Convert_Image_BMP_Checked(object sender, RoutedEventArgs e)
        {
            docFormat = "bmp";
        }

        private void Open_Folder_Click(object sender, RoutedEventArgs e)
        {
            // The folder is opened only if it still exists.
            if (Directory.Exists(outputDir.Text))
            {
                System.Diagnostics.Process.Start(outputDir.Text);
            }
        }

        private void Open_Dir_PDF_File_Click(object sender, RoutedEventArgs e)
        {
            if (Directory.Exists(outputDir.Text))
            {
                System.Diagnostics.Process.Start(outputDir.Text);
            }
        }

        /// <summary>
        /// Removal is refused while tasks are pending. Only the list view row is removed. fileList
        /// keeps the entry so seq stays a valid index into it.
        /// </summary>
        private void Remove_PDF_File_Click(object sender, RoutedEventArgs e)
        {
            if (taskList.Count == 0 && busyList.Count == 0)
            {
                var userFileInfo = (sender as Button).DataContext as UserFileInfo;
                listView.Items.Remove(userFileInfo);
                if (listView.Items.IsEmpty)
                {
                    DataListView.Visibility = Visibility.Hidden;
                    DropArea.Visibility = Visibility.Visible;
                }
            }
            else
            {
                Window owner = Window.GetWindow(this);
                UserMessageBox userMessageBox = new UserMessageBox("当前有任务正在处理!");
                userMessageBox.Owner = owner;
                userMessageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                userMessageBox.ShowDialog();
            }
        }

        /// <summary>
        /// Clears only the list view. fileList and seq are left as they are, so files added later
        /// get fresh IDs that still index fileList.
        /// </summary>
        private void Clear_PDF_File_Click(object sender, RoutedEventArgs e)
        {
            if (taskList.Count == 0 && busyList.Count == 0)
            {
                listView.Items.Clear();
                DataListView.Visibility = Visibility.Hidden;
                DropArea.Visibility = Visibility.Visible;
            }
            else
            {
                Window owner = Window.GetWindow(this);
                UserMessageBox userMessageBox = new UserMessageBox("当前有任务正在处理!");
                userMessageBox.Owner = owner;
                userMessageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                userMessageBox.ShowDialog();
            }
        }

        /// <summary>
        /// Queues every listed file, and login is required. Non-VIP users get a prompt: confirming
        /// opens the pay or login dialog and queues nothing. Declining falls through and queues the
        /// files, and the prompt says non-VIP users only get images from the first three pages.
        /// </summary>
        private void PDF_Convert_Click(object sender, RoutedEventArgs e)
        {
            if (listView.Items.Count == 0)
            {
                Window owner = Window.GetWindow(this);
                UserMessageBox userMessageBox = new UserMessageBox("请先添加文件!");
                userMessageBox.Owner = owner;
                userMessageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                userMessageBox.ShowDialog();
            } else
            {
                if (listView.Items.Count > 0)
                {
                    // 检查登陆情况
                      var userManager = UserManager.GetInstance();
                      if (!userManager.isLogin())
                      {
                          Window owner = Window.GetWindow(this);
                          LoginDialog loginDialog = new LoginDialog(this.mainWindow);
                          loginDialog.Owner = owner;
                          loginDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                          loginDialog.ShowDialog();
                          return;
                      }
                      else if (userManager.isVipAvailable != 1)
                      {
                          Window owner = Window.GetWindow(this);
                          VipComfirmBox vipComfirmBox = new VipComfirmBox("非VIP只能提取前三页的图片!");
                          vipComfirmBox.Owner = owner;
                          vipComfirmBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                          // 开通vip或者取消返回
                          if ((bool)vipComfirmBox.ShowDialog())
                          {
                              if (userManager.isLogin())
                              {
                                  owner = Window.GetWindow(this);
                                  PayDialog payDialog = new PayDialog(this.mainWindow);
                                  payDialog.Owner = owner;
                                  payDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                  payDialog.ShowDialog();
                                  return;
                              }
                              else
                              {
                                  owner = Window.GetWindow(this);
                                  LoginDialog loginDialog = new LoginDialog(this.mainWindow);
                                  loginDialog.Owner = owner;
                                  loginDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                  loginDialog.ShowDialog();
                                  return;
                              }
                          }
                      }
                    // The button stays disabled until both lists drain, so another click cannot
                    // queue while tasks are pending.
                    this.ConvertBtn.IsEnabled = false;
                    // The batch is added under the lock the worker uses, so the worker never sees
                    // a half-added batch.
                    Monitor.Enter(taskList);
                    for (int i = 0; i < listView.Items.Count; i++)
                    {
                        var userFileInfo = (UserFileInfo)listView.Items[i];
                        bool taskExist = false;
                        UserTask userTask = new UserTask();
                        userTask.taskID = userFileInfo.seq;
                        // A file already waiting in taskList is not queued twice.
                        for (int j = 0; j < taskList.Count; j++)
                        {
                            if (taskList[j].taskID == userTask.taskID)
                            {
                                taskExist = true;
                                break;
                            }
                        }
                        if (!taskExist)
                        {
                            taskList.Add(userTask);
                        }
                    }
                    Monitor.Exit(taskList);
                }
            }
        }

        /// <summary>
        /// Accepts dropped files and keeps only those whose extension is pdf, in any case. Returns
        /// early when the drop carries no file list.
        /// </summary>
        private void Button_Drop(object sender, DragEventArgs e)
        {
            int cnt = 0;
            var filepaths = (string[])e.Data.GetData(DataFormats.FileDrop);
            if (filepaths == null)
            {
                return;
            }
            foreach (string filepath in filepaths)
            {
                int pos = filepath.LastIndexOf('\\');
                var filename = filepath.Substring(pos + 1);
                var path = filepath.Substring(0, pos);
                pos = filename.LastIndexOf('.');

                if (filename.Substring(pos + 1).ToLower() == "pdf")
                {
                    // cnt counts the accepted PDFs. The view switches to the list only if at least
                    // one was added.
                    cnt++;
                    int pageCount = 0;
                    try
                    {
                        using (Document doc = new Document(filepath))
                            pageCount = doc.Pages.Count();
                    }
                    catch (Exception)
                    {
                    }
                    string filesize = FileTools.FileSizeFormat(FileTools.GetFileSize(filepath));
                    int pageBegin = 1;
                    int pageEnd = pageCount;
                    var userFileInfo = new UserFileInfo(seq, filename, path, filesize, pageCount, pageBegin, pageEnd);
                    listView.Items.Add(userFileInfo);
                    fileList.Add(userFileInfo);
                    seq++;
                }
            }
            if (cnt > 0)
            {
                DropArea.Visibility = Visibility.Hidden;
                DataListView.Visibility = Visibility.Visible;
            }

        }

    }
}
