using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading;
using NorneRio.Class;
using NorneRio.DataModel;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace NorneRio.Views
{
    /// <summary>
    /// PdfSplit.xaml 的交互逻辑
    /// </summary>
    public partial class PdfSplit : UserControl
    {
        #region 属性成员

        MainWindow mainWindow;
        Grid mainTab;

        List<UserFileInfo> fileList = new List<UserFileInfo>();  // 文件列表
        List<UserTask> taskList = new List<UserTask>();  // 等待的任务
        List<UserTask> busyList = new List<UserTask>();  // 正在进行的任务

        /// <summary>
        /// seq is the id handed to the next added file. It is incremented together with
        /// fileList.Add, so it always equals fileList.Count.
        /// </summary>
        int seq; // 当前页数
        bool isExit; // 返回首页后任务线程退出
        int splitNumber; // 拆分页数
        public string docFormat; // 拆分文档格式

        #endregion
        #region 构造函数
        public PdfSplit(MainWindow mainWindow, object obj)
        {
            InitializeComponent();
            this.mainWindow = mainWindow;
            seq = 0;
            splitNumber = 10;
            docFormat = "pdf";
            mainTab = obj as Grid;

            // An empty configured folder falls back to a NorneRio folder under the user's Personal
            // folder. The result is created if missing and written back, so the worker always
            // finds a value.
            string outputDir = ConfigTools.GetInstance().GetValue("Config.outputDir");
            if (outputDir.Length == 0)
            {
                outputDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                outputDir += "\\NorneRio";
            }
            if (!Directory.Exists(outputDir))
            {
                Directory.CreateDirectory(outputDir);
            }
            ConfigTools.GetInstance().SetValue("Config.outputDir", outputDir);
            this.outputDir.Text = outputDir;

            // Each page instance starts its own task thread, which runs until isExit is set.
            Thread taskThread = new Thread(TaskThreadFunc);
            taskThread.IsBackground = true;
            taskThread.Start();
        }
        #endregion

        #region 任务线程
        public void TaskThreadFunc()
        {
            // isExit is set on the UI thread by the back button. The thread is a background
            // thread, so it never keeps the process alive on its own.
            while (!isExit)
            {
                // taskList is the one lock for both taskList and busyList. Every reader or writer
                // of either list on this thread or the UI thread locks on taskList.
                Monitor.Enter(taskList);
                // At most three files are split at once. With nothing waiting or all three slots
                // busy, the thread polls again a second later.
                if (taskList.Count == 0 || busyList.Count >= 3)
                {
                    // The lock is released before sleeping so the UI thread can add tasks or free
                    // busy slots meanwhile.
                    Monitor.Exit(taskList);
                    Thread.Sleep(1000);
                    continue;
                }
                UserTask task = taskList.First();
                busyList.Add(task);
                for(int i = 0; i < taskList.Count; i++)
                {
                    if (task.taskID == taskList[i].taskID)
                    {
                        taskList.RemoveAt(i);
                        Console.WriteLine("taskList size: " + taskList.Count.ToString());
                        break;
                    }
                }
                // The index lookup works because every file gets seq equal to its position in
                // fileList. fileList is only appended to, and page choices replace entries in
                // place, so that stays true.
                UserFileInfo fileInfo = fileList[task.taskID];
                // The lock is released before the split starts, so UI-thread handlers that take it
                // on finish or failure are not held up for the whole split.
                Monitor.Exit(taskList);
                // The folder and splitNumber are read when a task is taken, so changing either
                // affects only tasks that have not started yet.
                string outputDir = ConfigTools.GetInstance().GetValue("Config.outputDir");
                new PdfSplitUser(this, fileInfo, outputDir, splitNumber);
            }
        }
        #endregion

        #region 后台转换UI返回值
        /// <summary>
        /// Depth-first search for the first T whose Name equals childName. With an empty name, the
        /// first T found is returned. It only descends into children that are not T, so a T with a
        /// different name ends that branch. A null parent gives null.
        /// </summary>
        public static T FindChildByName<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }
            T childByName = default(T);
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child as T == null)
                {
                    childByName = FindChildByName<T>(child, childName);
                    if (childByName != null)
                    {
                        break;
                    }
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    var frameworkElement = child as FrameworkElement;
                    if (frameworkElement != null && frameworkElement.Name == childName)
                    {
                        childByName = (T)child;
                        break;
                    }
                }
                else
                {
                    childByName = (T)child;
                    break;
                }
            }
            return childByName;
        }

        /// <summary>
        /// Depth-first search that returns the first descendant of type ChildType, or null if there
        /// is none.
        /// </summary>
        private ChildType FindVisualChild<ChildType>(DependencyObject obj)
                   where ChildType : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is ChildType)
                {
                    return child as ChildType;
                }
                else
                {
                    ChildType childOfChild = FindVisualChild<ChildType>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        /// <summary>
        /// Called from the worker side. Dispatcher.Invoke blocks the caller until the row has been
        /// updated on the UI thread.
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
        /// taskID is the file's seq. Only the spinner image is shown, and both result images are
        /// hidden so a re-run clears the previous outcome.
        /// </summary>
        public void UpdateUIConvertStartAction(int taskID)
        {
            UserFileInfo item = null;
            bool flag = false;
            for (int i = 0; i < listView.Items.Count; i++)
            {
                item = (UserFileInfo)listView.Items[i];
                if (taskID == item.seq)
                {
                    flag = true;
                    break;
                }
            }
            if (flag)
            {
                ListViewItem lvi = listView.ItemContainerGenerator.ContainerFromItem(item) as ListViewItem;
                Image convertStatus = PdfSplit.FindChildByName<Image>(lvi, "ConvertStatus");
                Image success = PdfSplit.FindChildByName<Image>(lvi, "ConvertStatusSuccess");
                Image failed = PdfSplit.FindChildByName<Image>(lvi, "ConvertStatusFailed");
                success.Visibility = Visibility.Hidden;
                failed.Visibility = Visibility.Hidden;
                convertStatus.Visibility = Visibility.Visible;
            }
        }


        public void UpdateUIConvertFinshAction(int taskID)
        {
            UserFileInfo item = null;
            bool flag = false;
            for (int i = 0; i < listView.Items.Count; i++)
            {
                item = (UserFileInfo)listView.Items[i];
                if (taskID == item.seq)
                {
                    flag = true;
                    break;
                }
            }


            if (flag)
            {
                ListViewItem lvi = listView.ItemContainerGenerator.ContainerFromItem(item) as ListViewItem;
                Image convertStatus = PdfSplit.FindChildByName<Image>(lvi, "ConvertStatus");
                Image success = PdfSplit.FindChildByName<Image>(lvi, "ConvertStatusSuccess");
                Image failed = PdfSplit.FindChildByName<Image>(lvi, "ConvertStatusFailed");
                convertStatus.Visibility = Visibility.Hidden;
                failed.Visibility = Visibility.Hidden;
                success.Visibility = Visibility.Visible;
                // The busy slot is freed only here, when a row with this seq is still listed. Rows
                // cannot be removed while any task is waiting or busy, so the row is found.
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
                Console.WriteLine("busyList size: " + busyList.Count.ToString());
            }

            // The convert button comes back only when nothing is waiting and nothing is busy. It
            // stays disabled until the last file of a batch ends.
            if (taskList.Count == 0 && busyList.Count == 0)
            {
                ConvertBtn.IsEnabled = true;
            }
        }

        public void UpdateUIConvertFailedAction(int taskID)
        {
            UserFileInfo item = null;
            bool flag = false;
            for (int i = 0; i < listView.Items.Count; i++)
            {
                item = (UserFileInfo)listView.Items[i];
                if (taskID == item.seq)
                {
                    flag = true;
                    break;
                }
            }


            if (flag)
            {
                ListViewItem lvi = listView.ItemContainerGenerator.ContainerFromItem(item) as ListViewItem;
                Image convertStatus = PdfSplit.FindChildByName<Image>(lvi, "ConvertStatus");
                Image success = PdfSplit.FindChildByName<Image>(lvi, "ConvertStatusSuccess");
                Image failed = PdfSplit.FindChildByName<Image>(lvi, "ConvertStatusFailed");
                convertStatus.Visibility = Visibility.Hidden;
                success.Visibility = Visibility.Hidden;
                failed.Visibility = Visibility.Visible;
                // Frees the busy slot the same way as on success, so a failed file does not hold
                // one of the three slots.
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
                Console.WriteLine("busyList size: " + busyList.Count.ToString());
            }

            if (taskList.Count == 0 && busyList.Count == 0)
            {
                ConvertBtn.IsEnabled = true;
            }
        }
        private delegate void UpdateUIConvertStartDelegate(int taskID);
        private delegate void UpdateUIConvertFinshDelegate(int taskID);
        private delegate void UpdateUIConvertFailedDelegate(int taskID);
        #endregion

        #region 页面监听

        private void Btn_Back_Click(object sender, RoutedEventArgs e)
        {
            // Leaving is allowed only when idle. isExit ends this page's task thread before a new
            // home page replaces it.
            if (taskList.Count == 0 && busyList.Count == 0)
            {
                isExit = true;
                mainTab.Children.Clear();
                mainTab.Children.Add(new PdfHome(mainWindow, mainTab));
            }
            else
            {
                Window w = Window.GetWindow(this);
                UserMessageBox userMsgBox = new UserMessageBox("当前有任务正在处理!");
                userMsgBox.Owner = w;
                userMsgBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                userMsgBox.ShowDialog();
            }
        }

        #endregion

        #region 文件操作
        private void Choose_PDF_Page_Click(object sender, RoutedEventArgs e)
        {
            Window w = Window.GetWindow(this);
            UserFileInfo fileInfo = (sender as Button).DataContext as UserFileInfo;

            PdfPageChooseDialog d = new PdfPageChooseDialog(fileInfo);
            d.Owner = w;
            d.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            bool? result = d.ShowDialog();
            // ShowDialog of a WPF window returns a non-null result once it closes.
            if (result.Value)
            {
                fileInfo = d.fileInfo;
                for (int i = 0; i < listView.Items.Count; i++)
                {
                    UserFileInfo tmp = listView.Items[i] as UserFileInfo;
                    if (fileInfo.seq == tmp.seq)
                    {
                        // The edited info replaces the entry with the same seq in both the row
                        // list and fileList. The worker reads fileList, so the chosen range is
                        // what gets split.
                        listView.Items[i] = fileInfo;
                        break;
                    }
                }
                for (int i = 0; i < fileList.Count; i++)
                {
                    UserFileInfo tmp = fileList[i];
                    if (fileInfo.seq == tmp.seq)
                    {
                        fileList[i] = fileInfo;
                        break;
                    }
                }
                listView.Items.Refresh();
            }
        }

        // 添加文件
        private void Add_PDF_File_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog op1 = new System.Windows.Forms.OpenFileDialog();
            op1.Filter = "支持文件|*.pdf";
            op1.Multiselect = true;
            op1.AddExtension = true;
            op1.DereferenceLinks = true;
            if (op1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                foreach (string path in op1.FileNames)
                {
                    // The name and folder are split at the last backslash. The extension is taken
                    // after the last dot and compared case-insensitively.
                    int pos = path.LastIndexOf('\\');
                    string fileName = path.Substring(pos + 1);
                    string filePath = path.Substring(0, pos);
                    pos = fileName.LastIndexOf('.');

                    // If Aspose cannot open the file, the page count stays 0 and the row is still
                    // added.
                    int pageNumber = 0;
                    if (fileName.Substring(pos + 1).ToLower() == "pdf")
                    {
                        try
                        {
                            using (Aspose.Pdf.Document pdfDocument = new Aspose.Pdf.Document(path))
                                pageNumber = pdfDocument.Pages.Count;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    string fileSize = FileTools.FileSizeFormat(FileTools.GetFileSize(path));
                    // The default range covers the whole document. For example, a 25-page file
                    // starts with 1 to 25.
                    int chooseStart = 1;
                    int chooseEnd = pageNumber;
                    UserFileInfo fileInfo = new UserFileInfo(seq, fileName, filePath, fileSize, pageNumber, chooseStart, chooseEnd);
                    listView.Items.Add(fileInfo);
                    fileList.Add(fileInfo);
                    seq++;
                }
                DropArea.Visibility = Visibility.Collapsed;
                DataListView.Visibility = Visibility.Visible;
            }
        }
        private void Choose_Folder_Click(object sender, RoutedEventArgs e)
        {
            CommonOpenFileDialog dialog = new CommonOpenFileDialog();
            dialog.IsFolderPicker = true;
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                // The folder is stored in the config, which the worker reads per task, so later
                // tasks write to the new folder.
                this.outputDir.Text = dialog.FileName;
                if (!Directory.Exists(dialog.FileName))
                {
                    Directory.CreateDirectory(dialog.FileName);
                }
                ConfigTools.GetInstance().SetValue("Config.outputDir", dialog.FileName);
            }
        }
        private void Open_Folder_Click(object sender, RoutedEventArgs e)
        {
            if (Directory.Exists(outputDir.Text))
            {
                // Opens the folder in the shell's default handler, only if it still exists.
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

        // 删除单个文件
        private void Remove_PDF_File_Click(object sender, RoutedEventArgs e)
        {
            // Rows can only be removed while idle. Removal touches only the list view, so fileList
            // keeps its entries and seq-to-index matching holds.
            if (taskList.Count == 0 && busyList.Count == 0)
            {
                UserFileInfo fileInfo = (sender as Button).DataContext as UserFileInfo;
                listView.Items.Remove(fileInfo);
                if (listView.Items.IsEmpty)
                {
                    DataListView.Visibility = Visibility.Collapsed;
                    DropArea.Visibility = Visibility.Visible;
                }
            }
            else
            {
                Window w = Window.GetWindow(this);
                UserMessageBox userMsgBox = new UserMessageBox("当前有任务正在处理!");
                userMsgBox.Owner = w;
                userMsgBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                userMsgBox.ShowDialog();
            }
        }

        // 删除全部文件
        private void Clear_PDF_File_Click(object sender, RoutedEventArgs e)
        {
            if (taskList.Count == 0 && busyList.Count == 0)
            {
                listView.Items.Clear();
                DataListView.Visibility = Visibility.Collapsed;
                DropArea.Visibility = Visibility.Visible;
            }
            else
            {
                Window w = Window.GetWindow(this);
                UserMessageBox userMsgBox = new UserMessageBox("当前有任务正在处理!");
                userMsgBox.Owner = w;
                userMsgBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                userMsgBox.ShowDialog();
            }
        }
        #endregion

        #region PDF转换
        private void PDF_Convert_Click(object sender, RoutedEventArgs e)
        {
            if (listView.Items.Count == 0)
            {
                Window w = Window.GetWindow(this);
                UserMessageBox userMsgBox = new UserMessageBox("请先添加文件!");
                userMsgBox.Owner = w;
                userMsgBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                userMsgBox.ShowDialog();
                return;
            }

            string strPageSplit = this.pageNumber.Text.Trim();
            // The text is already trimmed, so a count of 0 means the field was empty or only
            // whitespace.
            if (strPageSplit.ToList().Count() == 0)
            {
                Window w = Window.GetWindow(this);
                UserMessageBox userMsgBox = new UserMessageBox("PDF拆分页数不能为空!");
                userMsgBox.Owner = w;
                userMsgBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                userMsgBox.ShowDialog();
                return;
            }
            else if(!FunctionTools.IsNumeric(strPageSplit))
            {
                Window w = Window.GetWindow(this);
                UserMessageBox userMsgBox = new UserMessageBox("拆分页数必须为数字!");
                userMsgBox.Owner = w;
                userMsgBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                userMsgBox.ShowDialog();
                return;
            }
            // splitNumber is a field read by the worker when it takes a task, not captured per
            // task.
            splitNumber = int.Parse(strPageSplit);

            if (listView.Items.Count > 0)
            {
                UserManager userManager = UserManager.GetInstance();
                if (!userManager.isLogin())
                {
                    Window w = Window.GetWindow(this);
                    LoginDialog loginDialog = new LoginDialog(mainWindow);
                    loginDialog.Owner = w;
                    loginDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    loginDialog.ShowDialog();
                    return;
                }
                else
                {
                    // 如果用户为非付费用户，拆分页数强行设为10页
                    if (userManager.isVipAvailable != 1)
                    {
                        splitNumber = 10;
                        Window w = Window.GetWindow(this);
                        VipComfirmBox vipConfirmBox = new VipComfirmBox("非VIP默认按每10页进行拆分!");
                        vipConfirmBox.Owner = w;
                        vipConfirmBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                        bool? result = vipConfirmBox.ShowDialog();
                        // Accepting the prompt leads to paying or logging in and returns without
                        // queuing. Declining goes on and queues with 10 pages.
                        if (result.Value)
                        {
                            if (userManager.isLogin())
                            {
                                w = Window.GetWindow(this);
                                PayDialog payDialog = new PayDialog(mainWindow);
                                payDialog.Owner = w;
                                payDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                payDialog.ShowDialog();
                                return;
                            }
                            else
                            {
                                w = Window.GetWindow(this);
                                LoginDialog loginDialog = new LoginDialog(mainWindow);
                                loginDialog.Owner = w;
                                loginDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                loginDialog.ShowDialog();
                                return;
                            }
                        }
                    }

                    // The button is disabled before tasks are queued. Finish or failure handlers
                    // re-enable it once both lists are empty.
                    ConvertBtn.IsEnabled = false;
                    Monitor.Enter(taskList);
                    for (int i = 0; i < listView.Items.Count; i++)
                    {
                        UserFileInfo fileInfo = (UserFileInfo)listView.Items[i];
                        bool flag = false;
                        UserTask task = new UserTask();
                        task.taskID = fileInfo.seq;
                        // Only the waiting list is checked for duplicates. A file already busy or
                        // done is queued again on a later click.
                        for (int j = 0; j < taskList.Count; j++)
                        {
                            if (taskList[j].taskID == task.taskID)
                            {
                                flag = true;
                                break;
                            }
                        }
                        if (!flag)
                        {
                            taskList.Add(task);
                        }
                    }
                    Monitor.Exit(taskList);
                }
            }
        }
        #endregion
        #region 拖拽文件
        private void Button_Drop(object sender, DragEventArgs e)
        {
            // GetData returns null when the drag does not carry files.
            string[] pathList = (string[])e.Data.GetData(DataFormats.FileDrop);
            if (pathList == null)
            {
                return;
            }
            int flag = 0;
            foreach (string path in pathList)
            {
                int pos = path.LastIndexOf('\\');
                string fileName = path.Substring(pos + 1);
                string filePath = path.Substring(0, pos);
                pos = fileName.LastIndexOf('.');
                // Non-PDF files are skipped silently. flag counts only the PDFs added.
                if (fileName.Substring(pos + 1).ToLower() == "pdf")
                {
                    flag++;
                    int pageNumber = 0;
                    try
                    {
                        using (Aspose.Pdf.Document pdfDocument = new Aspose.Pdf.Document(path))
                            pageNumber = pdfDocument.Pages.Count;
                    }
                    catch (Exception)
                    {
                    }
                    string fileSize = FileTools.FileSizeFormat(FileTools.GetFileSize(path));
                    int chooseStart = 1;
                    int chooseEnd = pageNumber;

                    UserFileInfo fileInfo = new UserFileInfo(seq, fileName, filePath, fileSize, pageNumber, chooseStart, chooseEnd);
                    listView.Items.Add(fileInfo);
                    fileList.Add(fileInfo);
                    seq++;
                }
            }
            // The view switches to the list only if at least one PDF was added. A drop with no
            // PDFs leaves the drop area showing.
            if (flag > 0)
            {
                DropArea.Visibility = Visibility.Collapsed;
                DataListView.Visibility = Visibility.Visible;
            }
        }
        #endregion
    }
}
