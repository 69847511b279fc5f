using NorneRio.Class;
using NorneRio.DataModel;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NorneRio.Views
{

    /// <summary>
    /// PdfWatermark.xaml 的交互逻辑
    /// </summary>
    public partial class PdfWatermark : UserControl
    {
        private MainWindow mainWindow;
        private Grid mainTab;
        private int seq;
        private bool isExit;
        private List<UserFileInfo> fileList = new List<UserFileInfo>();

        private List<UserTask> taskList = new List<UserTask>();
        private List<UserTask> busyList = new List<UserTask>();

        private delegate void UpdateUIConvertFailedDelegate(int taskID);
        private delegate void UpdateUIConvertFinshDelegate(int taskID);
        private delegate void UpdateUIConvertStartDelegate(int taskID);

        public int pos;
        public string watermarkStr;
        public PdfWatermark(MainWindow mainWindow, object obj)
        {
            InitializeComponent();
            this.mainWindow = mainWindow;
            this.seq = 0;
            this.pos = 0;
            mainTab = obj as Grid;

            // 初始化本地工作目录
            string dir = ConfigTools.GetInstance().GetValue("Config.outputDir");
            // An empty setting falls back to a NorneRio folder under the user's documents folder.
            // The result is saved back so the worker thread reads the same directory from config.
            if (dir.Length == 0) {
                dir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                dir += "\\NorneRio";
            }
            if (!System.IO.Directory.Exists(dir))
            {
                System.IO.Directory.CreateDirectory(dir);
            }

            ConfigTools.GetInstance().SetValue("Config.outputDir", dir);
            outputDir.Text = dir;

            //task thread
            Thread task = new Thread(TaskThreadFunc);
            // As a background thread, the task loop does not keep the process alive after the
            // window closes.
            task.IsBackground = true;
            task.Start();
        }

        /// <summary>
        /// 任务队列，处理线程函数
        /// </summary>
        public void TaskThreadFunc()
        {
            // isExit is set only when leaving this view, and the loop ends on its next pass,
            // within about one second of sleep.
            while (!isExit)
            {
                // taskList is the single lock object for both taskList and busyList, and every
                // access that changes either list holds it.
                Monitor.Enter(taskList);
                // At most three tasks are in flight. An entry leaves busyList only in the finish
                // or failed UI action, so a fourth task waits here, polling once a second, until
                // one of those callbacks runs.
                if (taskList.Count == 0 || busyList.Count >= 3)
                {
                    Monitor.Exit(taskList);
                    Thread.Sleep(1000);
                    continue;
                }

                //取出任务队列头的任务进行处理
                UserTask task = taskList.First();
                // The task goes into busyList while the lock is held, so the UI never sees it in
                // neither list and re-enable the convert button too early.
                busyList.Add(task);
                for (int i = 0; i < taskList.Count; i++)
                {
                    if (task.taskID == taskList[i].taskID)
                    {
                        taskList.RemoveAt(i);
                        Console.WriteLine("taskList size: " + taskList.Count);
                        break;
                    }
                }
                // fileList only ever grows and each entry is appended with seq equal to its index,
                // so fileList[taskID] is the entry for that seq. Remove and Clear only drop rows
                // from listView, and the page chooser replaces entries in place, so this indexing
                // stays valid.
                UserFileInfo info = fileList[task.taskID];
                // The lock is released before processing starts, so the UI thread can take it to
                // queue tasks or clear busyList while a file is being watermarked.
                Monitor.Exit(taskList);
                string outputDir = ConfigTools.GetInstance().GetValue("Config.outputDir");
                new PdfWatermarkUser(this, info, outputDir);
            }

        }

        /// <summary>
        /// 查询子窗口
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parent"></param>
        /// <param name="childName"></param>
        /// <returns></returns>
        public static T FindChildByName<T>(DependencyObject parent, string childName)
           where T : DependencyObject
        {
            // This is a depth-first search. Children that are not T are searched recursively, but
            // a T whose name does not match is not descended into. With a null or empty childName,
            // the first T found is returned.
            if (parent == null) return null;

            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var childType = child as T;
                if (childType == null)
                {
                    foundChild = FindChildByName<T>(child, childName);

                    if (foundChild != null) break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    var frameworkElement = child as FrameworkElement;
                    if (frameworkElement != null && frameworkElement.Name == childName)
                    {
                        foundChild = (T)child;
                        break;
                    }
                }
                else
                {
                    foundChild = (T)child;
                    break;
                }
            }

            return foundChild;
        }

        private ChildType FindVisualChild<ChildType>(DependencyObject obj) where ChildType : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                // This returns the first ChildType in depth-first order, or null when the subtree
                // has none.
                if (child != null && child is ChildType)
                    return child as ChildType;
                else
                {
                    ChildType childOfChild = FindVisualChild<ChildType>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        #region PdfWatermarkUser回调UI界面动作函数
        public void CallBackUIConvertStart(int taskID)
        {
            Console.WriteLine(taskID);
            // Dispatcher.Invoke runs the update on the UI thread and blocks the calling worker
            // until it finishes, because controls may only be touched on the thread that owns
            // them.
            this.Dispatcher.Invoke(new UpdateUIConvertStartDelegate(this.UpdateUIConvertStartAction), taskID);
        }

        public void CallBackUIConvertFinsh(int taskID)
        {
            Console.WriteLine(taskID);
            this.Dispatcher.Invoke(new UpdateUIConvertFinshDelegate(this.UpdateUIConvertFinshAction), taskID);
        }

        public void CallBackUIConvertFailed(int taskID)
        {
            Console.WriteLine(taskID);
            this.Dispatcher.Invoke(new UpdateUIConvertFailedDelegate(this.UpdateUIConvertFailedAction), taskID);
        }

        public void UpdateUIConvertStartAction(int taskID)
        {

            UserFileInfo item = null;
            bool found = false;
            for (int i = 0; i < listView.Items.Count; i++)
            {
                item = (UserFileInfo)listView.Items[i];
                if (taskID == item.seq)
                {
                    found = true;
                    break;
                }
            }

            if (found)
            {
                ListViewItem listViewItem = listView.ItemContainerGenerator.ContainerFromItem(item) as ListViewItem;
                Image main = FindChildByName<Image>(listViewItem, "ConvertStatus");
                Image mainSuccess = FindChildByName<Image>(listViewItem, "ConvertStatusSuccess");
                Image mainFailed = FindChildByName<Image>(listViewItem, "ConvertStatusFailed");
                mainSuccess.Visibility = Visibility.Collapsed;
                mainFailed.Visibility = Visibility.Collapsed;
                main.Visibility = Visibility.Visible;
            }
        }

        public void UpdateUIConvertFinshAction(int taskID)
        {

            UserFileInfo item = null;
            bool found = false;
            for (int i = 0; i < listView.Items.Count; i++)
            {
                item = (UserFileInfo)listView.Items[i];
                if (taskID == item.seq)
                {
                    found = true;
                    break;
                }
            }

            if (found)
            {
                ListViewItem listViewItem = listView.ItemContainerGenerator.ContainerFromItem(item) as ListViewItem;
                Image main = FindChildByName<Image>(listViewItem, "ConvertStatus");
                Image mainSuccess = FindChildByName<Image>(listViewItem, "ConvertStatusSuccess");
                Image mainFailed = FindChildByName<Image>(listViewItem, "ConvertStatusFailed");
                main.Visibility = Visibility.Collapsed;
                mainFailed.Visibility = Visibility.Collapsed;
                mainSuccess.Visibility = Visibility.Visible;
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

            // This check runs even when the row is no longer listed, so the button comes back once
            // both lists drain.
            if (taskList.Count == 0 && busyList.Count == 0)
            {
                this.ConvertBtn.IsEnabled = true;
            }
        }

        public void UpdateUIConvertFailedAction(int taskID)
        {
            UserFileInfo item = null;
            bool found = false;
            for (int i = 0; i < listView.Items.Count; i++)
            {
                item = (UserFileInfo)listView.Items[i];
                if (taskID == item.seq)
                {
                    found = true;
                    break;
                }
            }

            if (found)
            {
                ListViewItem listViewItem = listView.ItemContainerGenerator.ContainerFromItem(item) as ListViewItem;
                Image main = FindChildByName<Image>(listViewItem, "ConvertStatus");
                Image mainSuccess = FindChildByName<Image>(listViewItem, "ConvertStatusSuccess");
                Image mainFailed = FindChildByName<Image>(listViewItem, "ConvertStatusFailed");
                main.Visibility = Visibility.Collapsed;
                mainSuccess.Visibility = Visibility.Collapsed;
                mainFailed.Visibility = Visibility.Visible;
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
                this.ConvertBtn.IsEnabled = true;
            }
        }

        #endregion

        #region 界面函数
        private void Btn_Back_Click(object sender, RoutedEventArgs e)
        {
            // Leaving is allowed only when nothing is queued or running. Setting isExit first
            // stops the task thread before this view is replaced.
            if (taskList.Count == 0 && busyList.Count == 0)
            {
                isExit = true;
                mainTab.Children.Clear();
                mainTab.Children.Add(new PdfHome(this.mainWindow, mainTab));
            }
            else
            {
                Window window = Window.GetWindow(this);

                UserMessageBox messageBox = new UserMessageBox("当前有任务正在处理!");
                messageBox.Owner = window;
                messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                messageBox.ShowDialog();
            }
        }

        private void Choose_PDF_Page_Click(object sender, RoutedEventArgs e)
        {
            Window window = Window.GetWindow(this);
            UserFileInfo info = (sender as Button).DataContext as UserFileInfo;

            PdfPageChooseDialog chooseDialog = new PdfPageChooseDialog(info);
            chooseDialog.Owner = window;
            chooseDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            if (chooseDialog.ShowDialog() == true)
            {
                info = chooseDialog.fileInfo;
                for (int i = 0; i < this.listView.Items.Count; i++)
                {
                    UserFileInfo item = this.listView.Items[i] as UserFileInfo;
                    if (info.seq == item.seq)
                    {
                        this.listView.Items[i] = info;
                        break;
                    }
                }

                for (int i = 0; i < fileList.Count; i++)
                {
                    UserFileInfo item = fileList[i];
                    if (info.seq == item.seq)
                    {
                        // The worker reads page ranges from fileList, not from listView, so the
                        // edited copy must be written back here too. Otherwise the chosen range
                        // would only show on screen.
                        fileList[i] = info;
                        break;
                    }
                }

                this.listView.Items.Refresh();
            }

        }

        /// <summary>
        /// 添加PDF文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Add_PDF_File_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
            fileDialog.Filter = "支持文件|*.pdf";
            fileDialog.Multiselect = true;
            fileDialog.AddExtension = true;
            fileDialog.DereferenceLinks = true;
            System.Windows.Forms.DialogResult result = fileDialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                var fileNames = fileDialog.FileNames;
                foreach (string file in fileNames)
                {

                    // The path is split at the last backslash. For example, "C:\docs\a.PDF" gives
                    // name "a.PDF", path "C:\docs" and type "pdf". A name with no dot gives the
                    // whole lowercased name as type.
                    int len = file.LastIndexOf('\\');
                    string name = file.Substring(len + 1);
                    string path = file.Substring(0, len);
                    len = name.LastIndexOf('.');
                    string type = name.Substring(len + 1).ToLower();
                    int pageCount = 0;
                    if (type == "pdf")
                    {
                        try
                        {
                            using (Aspose.Pdf.Document pdf = new Aspose.Pdf.Document(file))
                                pageCount = pdf.Pages.Count;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    string size = FileTools.FileSizeFormat(FileTools.GetFileSize(file));
                    int startIndex = 1;
                    int endIndex = pageCount;
                    // seq is taken here and then incremented, which keeps it equal to this entry's
                    // index in fileList.
                    var fileInfo = new UserFileInfo(seq, name, path, size, pageCount, startIndex, endIndex);
                    this.listView.Items.Add(fileInfo);
                    fileList.Add(fileInfo);
                    seq++;
                }
                DropArea.Visibility = Visibility.Collapsed;
                DataListView.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 选择水印位置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PDF_Watermark_Pos_Center_Checked(object sender, RoutedEventArgs e)
        {
            // Position codes are 0 for centre, 1 for top left, 2 for top right, 3 for bottom left
            // and 4 for bottom right.
            pos = 0;
        }
        private void PDF_Watermark_Pos_LeftTop_Checked(object sender, RoutedEventArgs e)
        {
            pos = 1;
        }
        private void PDF_Watermark_Pos_RightTop_Checked(object sender, RoutedEventArgs e)
        {
            pos = 2;
        }
        private void PDF_Watermark_Pos_LeftBottom_Checked(object sender, RoutedEventArgs e)
        {
            pos = 3;
        }
        private void PDF_Watermark_Pos_RightBottom_Checked(object sender, RoutedEventArgs e)
        {
            pos = 4;
        }


        private void Choose_Folder_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new CommonOpenFileDialog();
            dlg.IsFolderPicker = true;
            if (dlg.ShowDialog() == CommonFileDialogResult.Ok)
            {
                this.outputDir.Text = dlg.FileName;
                // The chosen folder is created if missing and saved to config, which is where the
                // worker thread reads the output directory from.
                if (!System.IO.Directory.Exists(dlg.FileName))
                {
                    System.IO.Directory.CreateDirectory(dlg.FileName);
                }
                ConfigTools.GetInstance().SetValue("Config.outputDir", dlg.FileName);
            }
        }

        private void Open_Folder_Click(object sender, RoutedEventArgs e)
        {
            // The folder is opened through the shell only if it exists, so a stale path does
            // nothing.
            if (System.IO.Directory.Exists(outputDir.Text))
            {
                Process.Start(outputDir.Text);
            }
        }

        #endregion

        #region 工具栏按键事件响应
        private void Open_Dir_PDF_File_Click(object sender, RoutedEventArgs e)
        {
            if (System.IO.Directory.Exists(outputDir.Text))
            {
                Process.Start(outputDir.Text);
            }
        }

        /// <summary>
        /// 删除PDF文件事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Remove_PDF_File_Click(object sender, RoutedEventArgs e)
        {
            // Rows can only be removed while no task is queued or running. When the last row goes,
            // the drop area is shown again.
            if(taskList.Count == 0 && busyList.Count == 0)
            {
                UserFileInfo item = (sender as Button).DataContext as UserFileInfo;
                this.listView.Items.Remove(item);
                if (this.listView.Items.IsEmpty)
                {
                    DataListView.Visibility = Visibility.Collapsed;
                    DropArea.Visibility = Visibility.Visible;
                }
            }
            else
            {
                Window window = Window.GetWindow(this);

                UserMessageBox messageBox = new UserMessageBox("当前有任务正在处理!");
                messageBox.Owner = window;
                messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                messageBox.ShowDialog();
            }   
        }

        /// <summary>
        /// 清空PDF文件事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Clear_PDF_File_Click(object sender, RoutedEventArgs e)
        {
            // Clearing is refused while tasks are queued or running. Only the visible list is
            // cleared.
            if(taskList.Count == 0 && busyList.Count == 0)
            {
                this.listView.Items.Clear();
                DataListView.Visibility = Visibility.Collapsed;
                DropArea.Visibility = Visibility.Visible;
            }
            else
            {
                Window window = Window.GetWindow(this);

                UserMessageBox messageBox = new UserMessageBox("当前有任务正在处理!");
                messageBox.Owner = window;
                messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                messageBox.ShowDialog();
            }
        }

        /// <summary>
        /// 文件转换事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PDF_Convert_Click(object sender, RoutedEventArgs e)
        {
            // With no files listed, a prompt is shown and nothing else happens.
            if (listView.Items.Count == 0)
            {
                Window window = Window.GetWindow(this);
                UserMessageBox messageBox = new UserMessageBox("请先添加文件!");
                messageBox.Owner = window;
                messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                messageBox.ShowDialog();
                return;
            }

            if (listView.Items.Count > 0)
            {

                watermarkStr = watermark.Text;
                // Text made only of whitespace counts as empty and is rejected before any login or
                // VIP check.
                if(watermarkStr.Trim().Count() == 0)
                {
                    Window window = Window.GetWindow(this);
                    UserMessageBox messageBox = new UserMessageBox("水印文字不能为空!");
                    messageBox.Owner = window;
                    messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    messageBox.ShowDialog();
                    return;
                }

                UserManager user = UserManager.GetInstance();
                // When the user is not logged in, the login dialog is shown and nothing is queued.
                // Pressing convert again is needed after logging in.
                if (!user.isLogin())
                {
                    Window window = Window.GetWindow(this);
                    LoginDialog loginDiag = new LoginDialog(this.mainWindow);
                    loginDiag.Owner = window;
                    loginDiag.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    loginDiag.ShowDialog();
                    return;
                }
                if (user.isVipAvailable != 1)
                {
                    // Non-VIP users always get the fixed default text instead of what they typed.
                    // If they confirm the dialog, the pay or login dialog opens and nothing is
                    // queued. If they decline, conversion goes ahead with the default text.
                    watermarkStr = "Ralsalin转换器";
                    Window window = Window.GetWindow(this);
                    VipComfirmBox diag = new VipComfirmBox("非VIP存在默认水印!");
                    diag.Owner = window;
                    diag.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                    if (diag.ShowDialog() == true)
                    {
                        if(user.isLogin())
                        {
                            window = Window.GetWindow(this);
                            PayDialog payDiag = new PayDialog(this.mainWindow);
                            payDiag.Owner = window;
                            payDiag.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            payDiag.ShowDialog();
                        }
                        else
                        {
                            window = Window.GetWindow(this);
                            LoginDialog loginDiag = new LoginDialog(this.mainWindow);
                            loginDiag.Owner = window;
                            loginDiag.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            loginDiag.ShowDialog();
                        }
                        return;
                    }
                }

                // The button stays disabled until a finish or failed action sees both lists empty.
                this.ConvertBtn.IsEnabled = false;
                Monitor.Enter(taskList);
                for (int i = 0; i < listView.Items.Count; i++)
                {
                    UserFileInfo info = (UserFileInfo)listView.Items[i];
                    bool isExist = false;
                    UserTask task = new UserTask();
                    task.taskID = info.seq;
                    // Files already waiting in taskList are not queued twice, so pressing convert
                    // again does not duplicate pending work.
                    for (int j = 0; j < taskList.Count; j++)
                    {
                        if (taskList[j].taskID == task.taskID)
                        {
                            isExist = true;
                            break;
                        }
                    }

                    if (!isExist)
                    {
                        taskList.Add(task);
                    }
                }
                Monitor.Exit(taskList);
            }

        }
        #endregion


        #region 文件区域拖拽文件响应

        /// <summary>
        /// PDF文件添加区域
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Drop(object sender, DragEventArgs e)
        {
            string[] filenames = (string[])(e.Data.GetData(DataFormats.FileDrop));
            if (filenames == null)
            {
                return;
            }
            // flag counts the PDFs added, so a drop containing no PDF leaves the drop area
            // showing.
            int flag = 0;
            foreach (string file in filenames)
            {
                int len = file.LastIndexOf('\\');
                string name = file.Substring(len + 1);
                string path = file.Substring(0, len);
                len = name.LastIndexOf('.');
                string type = name.Substring(len + 1).ToLower();

                // Unlike the file dialog, which filters by extension, dropped files are checked
                // here and anything that is not a PDF is skipped.
                if (type == "pdf")
                {
                    flag++;
                    int pageCount = 0;
                    try
                    {
                        using (Aspose.Pdf.Document pdf = new Aspose.Pdf.Document(file))
                            pageCount = pdf.Pages.Count();
                    }
                    catch (Exception)
                    {
                    }
                    string size = FileTools.FileSizeFormat(FileTools.GetFileSize(file));
                    int startIndex = 1;
                    int endIndex = pageCount;
                    var fileInfo = new UserFileInfo(seq, name, path, size, pageCount, startIndex, endIndex);
                    this.listView.Items.Add(fileInfo);
                    fileList.Add(fileInfo);
                    seq++;
                }
            }
            if (flag > 0)
            {
                DropArea.Visibility = Visibility.Collapsed;
                DataListView.Visibility = Visibility.Visible;
            }
        }

        #endregion
    }
}
