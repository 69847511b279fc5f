using NorneRio.Class;
using NorneRio.DataModel;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading;

namespace NorneRio.Views
{
    /// <summary>
    /// PdfCompress.xaml 的交互逻辑
    /// </summary>
    public partial class PdfCompress : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// This list only ever grows, so an entry's index equals its seq. The worker uses seq as
        /// taskID to look the file up.
        /// </summary>
        private List<UserFileInfo> fileList = new List<UserFileInfo>();     // 文件列表
        /// <summary>
        /// taskList is also the lock for both taskList and busyList.
        /// </summary>
        private List<UserTask> taskList = new List<UserTask>();             // 任务队列
        /// <summary>
        /// Holds tasks dispatched but not yet reported. The worker caps this at 3.
        /// </summary>
        private List<UserTask> busyList = new List<UserTask>();             // 繁忙队列

        MainWindow mainWindow;
        System.Windows.Controls.Grid mainTab;                               //PDFHOME界面
        int seq;
        bool isExit;
        /// <summary>
        /// The quality passed to each compression: 65 is low, 30 is middle and 10 is strong, so a
        /// smaller value means stronger compression. The worker reads it at dispatch time, so a
        /// change during a run only affects later tasks.
        /// </summary>
        public int quality;

        private delegate void UpdateUIConvertFailedDelegate(int taskID);
        private delegate void UpdateUIConvertFinshDelegate(int taskID);
        private delegate void UpdateUIConvertStartDelegate(int taskID);

        // 任务线程
        public void TaskThreadFunc()
        {
            // Polls once a second while the queue is empty or three compressions are busy.
            // Otherwise it dispatches the head of the queue.
            while(!isExit)
            {
                Monitor.Enter(taskList);
                // 判断是否有任务
                if (taskList.Count == 0 || busyList.Count >= 3)
                {
                    Monitor.Exit(taskList);
                    System.Threading.Thread.Sleep(1000);
                    continue;
                }

                // 取出任务
                UserTask curTask = taskList.First();
                busyList.Add(curTask);
                for (int i = 0; i < taskList.Count; i++)
                {
                    if (curTask.taskID == taskList[i].taskID)
                    {
                        taskList.RemoveAt(i);
                        Console.WriteLine("taskList size: " + taskList.Count.ToString());
                        break;
                    }
                }

                // 转换文件
                UserFileInfo convertFile = fileList[curTask.taskID];
                // The file was looked up while still locked. taskID is the seq, so seq 2 is
                // fileList[2], including any page range chosen in the dialog.
                Monitor.Exit(taskList);
                string outputDir = ConfigTools.GetInstance().GetValue("Config.outputDir");
                // The task stays in busyList until the Finish or Failed callback removes it.
                new PdfCompressFile(this, convertFile, outputDir, quality);
            }
        }

        // 查找控件
        public static T FindChildByName<T>(DependencyObject parent, string childName)
            where T : DependencyObject
        {
            // Same depth-first search as in FileToPdf. A null parent or no match returns null, an
            // empty name matches the first T, and a T with the wrong name is not searched into.
            if (parent == null) return null;

            T foundChild = null;
            int childrenCount = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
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

        // 获取ListViewItem
        private ChildType FindVisualChild<ChildType>(DependencyObject obj)
                  where ChildType : DependencyObject
        {
            // Returns the first descendant of type ChildType, searching depth-first, or null.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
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

        // 异步通知更新UI
        public void CallBackUIConvertStart(int taskID)
        {
            Console.WriteLine(taskID);
            // Invoke runs the update on the UI thread and blocks the calling thread until it
            // completes.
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

        // 更新UI回调函数
        public void UpdateUIConvertStartAction(int taskID)
        {
            // 匹配文件
            UserFileInfo userFile = null;
            // Finds the row whose seq equals taskID. If none matches, nothing changes.
            bool isExist = false;
            for (int i = 0; i < listView.Items.Count; i++)
            {
                userFile = (UserFileInfo)listView.Items[i];
                if (taskID == userFile.seq)
                {
                    isExist = true;
                    break;
                }
            }
            if (isExist)
            {
                // Only the in-progress image is left visible for this row.
                ListViewItem lvItem = listView.ItemContainerGenerator.ContainerFromItem(userFile) as ListViewItem;
                Image convertStatus = FindChildByName<Image>(lvItem, "ConvertStatus");
                Image statusImgSuccess = FindChildByName<Image>(lvItem, "ConvertStatusSuccess");
                Image statusImgFailed = FindChildByName<Image>(lvItem, "ConvertStatusFailed");

                statusImgSuccess.Visibility = Visibility.Hidden;
                statusImgFailed.Visibility = Visibility.Hidden;
                convertStatus.Visibility = Visibility.Visible;
            }
        }

        public void UpdateUIConvertFinshAction(int taskID)
        {
            // 匹配文件
            UserFileInfo userFile = null;
            bool isExist = false;
            for (int i = 0; i < listView.Items.Count; i++)
            {
                userFile = (UserFileInfo)listView.Items[i];
                if (taskID == userFile.seq)
                {
                    isExist = true;
                    break;
                }
            }
            if (isExist)
            {
                ListViewItem lvItem = listView.ItemContainerGenerator.ContainerFromItem(userFile) as ListViewItem;
                Image convertStatus = FindChildByName<Image>(lvItem, "ConvertStatus");
                Image statusImgSuccess = FindChildByName<Image>(lvItem, "ConvertStatusSuccess");
                Image statusImgFailed = FindChildByName<Image>(lvItem, "ConvertStatusFailed");

                convertStatus.Visibility = Visibility.Hidden;
                statusImgFailed.Visibility = Visibility.Hidden;
                statusImgSuccess.Visibility = Visibility.Visible;

                // 移除busylist
                Monitor.Enter(taskList);
                // busyList is changed under the taskList lock because the worker reads its count.
                // The removal frees a slot.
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

            // Compress is re-enabled only when nothing is queued and nothing is in progress.
            if (taskList.Count == 0)
            {
                if (busyList.Count == 0)
                {
                    ConvertBtn.IsEnabled = true;
                }
            }

        }

        /// <summary>
        /// Same as the finish path, but shows the failure image. Failures also free their busy
        /// slot.
        /// </summary>
        public void UpdateUIConvertFailedAction(int taskID)
        {
            // 匹配文件
            UserFileInfo userFile = null;
            bool isExist = false;
            for (int i = 0; i < listView.Items.Count; i++)
            {
                userFile = (UserFileInfo)listView.Items[i];
                if (taskID == userFile.seq)
                {
                    isExist = true;
                    break;
                }
            }
            if (isExist)
            {
                ListViewItem lvItem = listView.ItemContainerGenerator.ContainerFromItem(userFile) as ListViewItem;
                Image convertStatus = FindChildByName<Image>(lvItem, "ConvertStatus");
                Image statusImgSuccess = FindChildByName<Image>(lvItem, "ConvertStatusSuccess");
                Image statusImgFailed = FindChildByName<Image>(lvItem, "ConvertStatusFailed");

                convertStatus.Visibility = Visibility.Hidden;
                statusImgSuccess.Visibility = Visibility.Hidden;
                statusImgFailed.Visibility = Visibility.Visible;

                // 移除busylist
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

            if (taskList.Count == 0)
            {
                if (busyList.Count == 0)
                {
                    ConvertBtn.IsEnabled = true;
                }
            }

        }

        public PdfCompress(MainWindow mainWindow, Object obj)
        {
            InitializeComponent();
            this.mainWindow = mainWindow;
            seq = 0;
            // Starts at 65, the low setting, which is the only one that does not require VIP.
            quality = 65;

            mainTab = obj as System.Windows.Controls.Grid;

            // 配置输出目录
            string outputDir = ConfigTools.GetInstance().GetValue("Config.outputDir");
            // An empty setting falls back to Documents\NorneRio. The folder is then created if
            // needed and saved back.
            if(outputDir.Length == 0)
            {
                outputDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                outputDir = outputDir + "\\NorneRio";
            }
            if (!Directory.Exists(outputDir))
            {
                Directory.CreateDirectory(outputDir);
            }
            ConfigTools.GetInstance().SetValue("Config.outputDir", outputDir);
            this.outputDir.Text = outputDir;

            // 启动任务线程
            ThreadStart threadWork = new ThreadStart(TaskThreadFunc);
            Thread thread = new Thread(threadWork);
            // Background thread that loops until isExit is set.
            thread.IsBackground = true;
            thread.Start();

        }

        // 返回
        private void Btn_Back_Click(object sender, RoutedEventArgs e)
        {
            // Leaving is allowed only when idle. Setting isExit ends the worker loop.
            if(taskList.Count == 0)
            {
                if (busyList.Count == 0)
                {
                    // 返回到PDF主页
                    isExit = true;
                    mainTab.Children.Clear();
                    mainTab.Children.Add(new PdfHome(mainWindow, mainTab));
                    return;
                }
            }
            Window parentWindow = Window.GetWindow(this);
            UserMessageBox messageBox = new UserMessageBox("当前有任务正在处理!");
            messageBox.Owner = parentWindow;
            messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            messageBox.ShowDialog();
        }

        // PDF压缩文件项拖拽响应函数
        private void Drop_file_event(object sender, RoutedEventArgs e)
        {
        }

        // 输出路径选择
        private void Choose_Folder_Click(object sender, RoutedEventArgs e)
        {
            // 显示文件夹选择的对话框
            CommonOpenFileDialog dialog = new CommonOpenFileDialog();
            dialog.IsFolderPicker = true;
            // The chosen folder is created if needed and saved, so tasks dispatched later write
            // there.
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                outputDir.Text = dialog.FileName;
                if (!Directory.Exists(dialog.FileName))
                {
                    Directory.CreateDirectory(dialog.FileName);
                }
                ConfigTools.GetInstance().SetValue("Config.outputDir", dialog.FileName);
            }
        }

        // 打开输出路径
        private void Open_Folder_Click(object sender, RoutedEventArgs e)
        {
            if (Directory.Exists(outputDir.Text))
            {
                System.Diagnostics.Process.Start(outputDir.Text);
            }
        }

        // 添加待压缩文件
        private void Add_PDF_File_Click(object sender, RoutedEventArgs e)
        {
            // 显示文件选择的对话框
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Filter = "支持文件|*.pdf";
            openFileDialog.Multiselect = true;
            openFileDialog.AddExtension = true;
            openFileDialog.DereferenceLinks = true;

            // 判断用户是否点击"确认选择"
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                foreach(string item in openFileDialog.FileNames)
                {
                    // Splits at the last backslash: C:\pdf\a.pdf gives a.pdf and C:\pdf.
                    int offset = item.LastIndexOf('\\');
                    string filename = item.Substring(offset + 1);
                    string pathname = item.Substring(0, offset);

                    // Stays 0 if the PDF cannot be opened. The entry is still added, with a range
                    // of 1..0.
                    int pageNum = 0;
                    try
                    {
                        using (Aspose.Pdf.Document pdf = new Aspose.Pdf.Document(item))
                            pageNum = pdf.Pages.Count();
                    }
                    catch (Exception)
                    {
                    }
                    string filesize = FileTools.FileSizeFormat(FileTools.GetFileSize(item));

                    int convertStart = 1;
                    int convertEnd = pageNum;
                    UserFileInfo userFile = new UserFileInfo(seq, filename, pathname, filesize, pageNum, convertStart, convertEnd);
                    listView.Items.Add(userFile);
                    fileList.Add(userFile);
                    // seq grows with each fileList.Add, so it stays equal to the next index.
                    seq++;
                }
                // Hidden keeps the drop area's layout space, unlike Collapsed.
                DropArea.Visibility = Visibility.Hidden;
                DataListView.Visibility = Visibility.Visible;
            }
        }

        //选择页面
        private void Choose_PDF_Page_Click(object sender, RoutedEventArgs e)
        {
            UserManager userManager = UserManager.GetInstance();
            // Choosing a page range is VIP-only. Confirming opens payment or login, and the range
            // dialog is not shown.
            if (userManager.isVipAvailable != 1)
            {
                Window parentWindow = Window.GetWindow(this);
                VipCancelBox vipCancel = new VipCancelBox("该功能需要VIP会员才能使用!");
                vipCancel.Owner = parentWindow;
                vipCancel.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                bool? result = vipCancel.ShowDialog();
                if ((bool)result)
                {
                    if (userManager.isLogin())
                    {
                        parentWindow = Window.GetWindow(this);
                        PayDialog payDialog = new PayDialog(mainWindow);
                        payDialog.Owner = parentWindow;
                        payDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        payDialog.ShowDialog();
                    }
                    else
                    {
                        parentWindow = Window.GetWindow(this);
                        LoginDialog loginDialog = new LoginDialog(mainWindow);
                        loginDialog.Owner = parentWindow;
                        loginDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        loginDialog.ShowDialog();
                    }
                }
                return;
            }
            Window window = Window.GetWindow(this);
            UserFileInfo fileInfo = (sender as System.Windows.Controls.Button).DataContext as UserFileInfo;
            PdfPageChooseDialog pdfPageChooseDialog = new PdfPageChooseDialog(fileInfo);
            pdfPageChooseDialog.Owner = window;
            pdfPageChooseDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            bool? pageResult = pdfPageChooseDialog.ShowDialog();
            if ((bool)pageResult)
            {
                // Replaces the entry with the same seq in both lists, so the worker uses the
                // chosen range.
                fileInfo = pdfPageChooseDialog.fileInfo;
                for (int i = 0; i < listView.Items.Count; i++)
                {
                    UserFileInfo userFile = listView.Items[i] as UserFileInfo;
                    if (fileInfo.seq == userFile.seq)
                    {
                        listView.Items[i] = fileInfo;
                        break;
                    }
                }
                for (int i = 0; i < fileList.Count; i++)
                {
                    UserFileInfo userFile = fileList[i];
                    if (fileInfo.seq == userFile.seq)
                    {
                        fileList[i] = fileInfo;
                        break;
                    }
                }
                listView.Items.Refresh();
            }
        }

        //打开文件夹
        private void Open_Dir_PDF_File_Click(object sender, RoutedEventArgs e)
        {
            if (Directory.Exists(outputDir.Text))
            {
                System.Diagnostics.Process.Start(outputDir.Text);
            }
        }

        // 低质量压缩
        private void PDF_Compress_low_Checked(object sender, RoutedEventArgs e)
        {
            quality = 65;
        }

        // 中等质量压缩
        private void PDF_Compress_middle_Checked(object sender, RoutedEventArgs e)
        {
            quality = 30;
        }

        // 强力压缩
        private void PDF_Compress_strong_Checked(object sender, RoutedEventArgs e)
        {
            quality = 10;
        }

        // 移除文件
        private void Remove_PDF_File_Click(object sender, RoutedEventArgs e)
        {
            // Only allowed when idle. The row leaves listView only, so fileList indexes still
            // match seq.
            if (taskList.Count == 0)
            {
                if (busyList.Count == 0)
                {
                    UserFileInfo fileInfo = (sender as System.Windows.Controls.Button).DataContext as UserFileInfo;
                    listView.Items.Remove(fileInfo);
                    if (listView.Items.IsEmpty)
                    {
                        DataListView.Visibility = Visibility.Hidden;
                        DropArea.Visibility = Visibility.Visible;
                    }
                    return;
                }
            }
            Window parentWindow = Window.GetWindow(this);
            UserMessageBox messageBox = new UserMessageBox("当前有任务正在处理!");
            messageBox.Owner = parentWindow;
            messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            messageBox.ShowDialog();
        }

        // 清空文件列表
        private void Clear_PDF_File_Click(object sender, RoutedEventArgs e)
        {
            if (taskList.Count == 0)
            {
                if (busyList.Count == 0)
                {
                    // Clears only the visible list. seq keeps counting, so new files get fresh
                    // indexes.
                    listView.Items.Clear();
                    DataListView.Visibility = Visibility.Hidden;
                    DropArea.Visibility = Visibility.Visible;
                    return;
                }
            }
            Window parentWindow = Window.GetWindow(this);
            UserMessageBox messageBox = new UserMessageBox("当前有任务正在处理!");
            messageBox.Owner = parentWindow;
            messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            messageBox.ShowDialog();
        }

        // 开始转换
        private void PDF_Convert_Click(object sender, RoutedEventArgs e)
        {
            if (listView.Items.Count == 0)
            {
                Window parentWindow = Window.GetWindow(this);
                UserMessageBox messageBox = new UserMessageBox("请先添加文件!");
                messageBox.Owner = parentWindow;
                messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                messageBox.ShowDialog();
                return;
            }
            if (listView.Items.Count > 0)
            {
                UserManager userManager = UserManager.GetInstance();
                if (!userManager.isLogin())
                {
                    Window parentWindow = Window.GetWindow(this);
                    LoginDialog loginDialog = new LoginDialog(mainWindow);
                    loginDialog.Owner = parentWindow;
                    loginDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    loginDialog.ShowDialog();
                    return;
                }
                else
                {
                    // Middle (30) and strong (10) compression require VIP. A non-VIP user's run is
                    // cancelled whether or not the prompt is confirmed.
                    if(quality == 30 || quality == 10)
                    {
                        if (userManager.isVipAvailable != 1)
                        {
                            Window parentWindow = Window.GetWindow(this);
                            VipCancelBox vipCancel = new VipCancelBox("中高强度压缩需要开通VIP!");
                            vipCancel.Owner = parentWindow;
                            vipCancel.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            bool? result = vipCancel.ShowDialog();
                            if ((bool)result)
                            {
                                if (userManager.isLogin())
                                {
                                    parentWindow = Window.GetWindow(this);
                                    PayDialog payDialog = new PayDialog(mainWindow);
                                    payDialog.Owner = parentWindow;
                                    payDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                    payDialog.ShowDialog();
                                }
                                else
                                {
                                    parentWindow = Window.GetWindow(this);
                                    LoginDialog loginDialog = new LoginDialog(mainWindow);
                                    loginDialog.Owner = parentWindow;
                                    loginDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                    loginDialog.ShowDialog();
                                }
                            }
                            return;
                        }
                    }
                    // 禁止开始按钮
                    ConvertBtn.IsEnabled = false;

                    // 创建任务
                    Monitor.Enter(taskList);
                    // Queues every row under the lock, skipping any seq already waiting in
                    // taskList. The button stays disabled until both lists are empty.
                    for (int i = 0; i < listView.Items.Count; i++)
                    {
                        UserFileInfo fileInfo = (UserFileInfo)listView.Items[i];
                        bool repeat = false;
                        UserTask task = new UserTask();
                        task.taskID = fileInfo.seq;
                        for (int j = 0; j < taskList.Count; j++)
                        {
                            if(taskList[j].taskID == task.taskID)
                            {
                                repeat = true;
                                break;
                            }
                        }
                        if (!repeat)
                        {
                            taskList.Add(task);
                        }
                        
                    }
                    Monitor.Exit(taskList);
                }
                
            }
        }

        // 拖拽PDF文件
        private void Button_Drop(object sender, DragEventArgs e)
        {
            // files is null when the drop holds no file list.
            string[] files = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop);
            if (files == null)
            {
                return;
            }
            int fileNum = 0;
            foreach (string item in files)
            {
                int offset = item.LastIndexOf('\\');
                string filename = item.Substring(offset + 1);
                string pathname = item.Substring(0, offset);

                offset = filename.LastIndexOf('.');
                string fileType = filename.Substring(offset + 1).ToLower();
                // Only .pdf files are added and counted. The list is shown if at least one was
                // added.
                if (fileType == "pdf")
                {
                    fileNum++;
                    int pageNum = 0;
                    try
                    {
                        using (Aspose.Pdf.Document pdf = new Aspose.Pdf.Document(item))
                            pageNum = pdf.Pages.Count();
                    }
                    catch (Exception)
                    {
                    }
                    string filesize = FileTools.FileSizeFormat(FileTools.GetFileSize(item));

                    int convertStart = 1;
                    int convertEnd = pageNum;

                    UserFileInfo userFile = new UserFileInfo(seq, filename, pathname, filesize, pageNum, convertStart, convertEnd);
                    listView.Items.Add(userFile);
                    fileList.Add(userFile);
                    seq++;
                }
            }
            if (fileNum > 0)
            {
                DropArea.Visibility = Visibility.Hidden;
                DataListView.Visibility = Visibility.Visible;
            }
        }

        
    }
}
