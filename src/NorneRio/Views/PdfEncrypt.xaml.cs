using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NorneRio.Class;
using NorneRio.DataModel;

namespace NorneRio.Views {


    public partial class PdfEncrypt : UserControl {
        private MainWindow mainWindow;
        private Grid mainTab;
        private int seq = 0;
        private bool isExit;
        private string password;

        // 待加密的PDF文件列表
        private List<UserFileInfo> fileList = new List<UserFileInfo>();

        // 任务列表
        private List<UserTask> taskList = new List<UserTask>();

        // 处理中的任务列表
        private List<UserTask> busyList = new List<UserTask>();

        public PdfEncrypt(MainWindow mainWindow, Object obj) {
            InitializeComponent();
            this.mainWindow = mainWindow;
            this.mainTab = obj as Grid;

            string outputDir = ConfigTools.GetInstance().GetValue("Config.outputDir");

            // 默认导出目录
            if (outputDir.Length == 0) {
                outputDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                outputDir += "\\NorneRio";
            }

            if (!Directory.Exists(outputDir)) {
                Directory.CreateDirectory(outputDir);
            }

            ConfigTools.GetInstance().SetValue("Config.outputDir", outputDir);
            this.outputDir.Text = outputDir;


            // 任务线程
            Thread taskThread = new Thread(new ThreadStart(TaskThreadFunc));
            // As a background thread it does not keep the process alive after the window closes.
            // isExit ends the loop only at its next check, up to one second later.
            taskThread.IsBackground = true;
            taskThread.Start();
        }

        // 任务处理线程
        public void TaskThreadFunc() {
            while (!isExit) {
                Monitor.Enter(taskList);
                // At most 3 tasks are in busyList at once; when the queue is empty or full the
                // thread releases the lock and polls again after one second. busyList shares
                // taskList's lock, so both lists must always be changed under Monitor on taskList.
                if (taskList.Count == 0 || busyList.Count >= 3) {
                    Monitor.Exit(taskList);
                    Thread.Sleep(1000);
                    continue;
                }

                // 开始进行转换
                var task = taskList.First();
                busyList.Add(task);
                for (int i = 0; i < taskList.Count; i++) {
                    if (task.taskID == taskList[i].taskID) {
                        taskList.RemoveAt(i);
                        System.Console.WriteLine("taskList size: " + taskList.Count);
                        break;
                    }
                }
                // fileList is only ever appended to, in the same step as seq++, and removing items
                // from the list view never touches it. So seq always equals the item's index here,
                // and taskID (copied from seq) can index fileList directly.
                var fileInfo = fileList[task.taskID];
                Monitor.Exit(taskList);
                // The output directory is read from config rather than from the outputDir text
                // box, because WPF controls can only be read on the UI thread. The constructor and
                // Choose_Folder_Click keep this key in step with the box.
                var saveDir = ConfigTools.GetInstance().GetValue("Config.outputDir");
                // password is read when the task is dequeued, not when it was queued. A later
                // click that changes password also affects tasks still waiting in taskList.
                new PdfEncryptUser(this, fileInfo, saveDir, password);
            }
        }


        // 通过节点名称  查找子元素
        public static T FindChildByName<T>(DependencyObject parent, string childName)
            where T : DependencyObject {
            // Confirm parent is valid. 
            if (parent == null) {
                return null;
            }

            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < childrenCount; i++) {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                if ((child as T) == null) {
                    foundChild = FindChildByName<T>(child, childName);

                    if (foundChild != null) {
                        break;
                    }
                } else if (!string.IsNullOrEmpty(childName)) {
                    var frameworkElement = child as FrameworkElement;
                    // If the child's name is set for search
                    if (frameworkElement != null && frameworkElement.Name == childName) {
                        // if the child's name is of the request name
                        foundChild = (T) child;
                        break;
                    } else {
                        continue;
                    }
                } else {
                    // child element found.
                    foundChild = (T) child;
                    break;
                }
            }
            return foundChild;
        }

        /// <summary>
        /// Returns the first ChildType found depth first, checking each child before its own
        /// subtree, or null if there is none.
        /// </summary>
        private ChildType FindVisualChild<ChildType>(DependencyObject obj)
            where ChildType : DependencyObject {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++) {
                var child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is ChildType) {
                    return child as ChildType;
                } else {
                    var childOfChild = FindVisualChild<ChildType>(child);
                    if (childOfChild != null) {
                        return childOfChild;
                    }
                }
            }
            return null;
        }

        // 回调UI线程更新
        private delegate void UpdateUIConvertStartDelegate(int taskID);
        private delegate void UpdateUIConvertFinshDelegate(int taskID);
        private delegate void UpdateUIConvertFailedDelegate(int taskID);

        // 开始处理
        public void CallBackUIConvertStart(int taskID) {
            System.Console.WriteLine(taskID);
            // Dispatcher.Invoke is synchronous, so the calling thread waits until the list row has
            // been updated on the UI thread.
            this.Dispatcher.Invoke(new UpdateUIConvertStartDelegate(UpdateUIConvertStartAction), taskID);
        }

        // 处理完成
        public void CallBackUIConvertFinsh(int taskID) {
            System.Console.WriteLine(taskID);
            this.Dispatcher.Invoke(new UpdateUIConvertFinshDelegate(UpdateUIConvertFinshAction), taskID);
        }

        // 处理失败
        public void CallBackUIConvertFailed(int taskID) {
            System.Console.WriteLine(taskID);
            this.Dispatcher.Invoke(new UpdateUIConvertFailedDelegate(UpdateUIConvertFailedAction), taskID);
        }

        // 开始处理
        public void UpdateUIConvertStartAction(int taskID) {
            UserFileInfo existItem = null;
            bool exist = false;
            for (int i = 0; i < listView.Items.Count; i++) {
                existItem = (UserFileInfo) listView.Items[i];
                // Rows are found by seq because taskID was copied from UserFileInfo.seq when the
                // task was queued.
                if (taskID == existItem.seq) {
                    exist = true;
                    break;
                }
            }
            if (exist) {
                ListViewItem item = listView.ItemContainerGenerator.ContainerFromItem(existItem) as ListViewItem;
                Image Loading = FindChildByName<Image>(item, "ConvertStatus");
                Image Success = FindChildByName<Image>(item, "ConvertStatusSuccess");
                Image Failed = FindChildByName<Image>(item, "ConvertStatusFailed");
                Success.Visibility = Visibility.Hidden;
                Failed.Visibility = Visibility.Hidden;
                Loading.Visibility = Visibility.Visible;
            }
        }

        // 处理完成
        public void UpdateUIConvertFinshAction(int taskID) {
            UserFileInfo existItem = null;
            bool exist = false;
            for (int i = 0; i < listView.Items.Count; i++) {
                existItem = (UserFileInfo) listView.Items[i];
                if (taskID == existItem.seq) {
                    exist = true;
                    break;
                }
            }
            if (exist) {
                ListViewItem item = listView.ItemContainerGenerator.ContainerFromItem(existItem) as ListViewItem;
                Image Loading = FindChildByName<Image>(item, "ConvertStatus");
                Image Success = FindChildByName<Image>(item, "ConvertStatusSuccess");
                Image Failed = FindChildByName<Image>(item, "ConvertStatusFailed");
                Loading.Visibility = Visibility.Hidden;
                Failed.Visibility = Visibility.Hidden;
                Success.Visibility = Visibility.Visible;
                // Removal from busyList takes the taskList lock because the worker thread reads
                // busyList.Count under that same lock to decide whether it may start another task.
                Monitor.Enter(taskList);
                for (int i = 0; i < busyList.Count; i++) {
                    if (taskID == busyList[i].taskID) {
                        busyList.RemoveAt(i);
                        break;
                    }
                }
                Monitor.Exit(taskList);
                System.Console.WriteLine("busyList size: " + busyList.Count);
            }
            // Re-enables conversion only when nothing is queued or running, mirroring the idle
            // check used by Back, Remove and Clear.
            if (taskList.Count == 0 && busyList.Count == 0) {
                this.ConvertBtn.IsEnabled = true;
            }
        }

        // 处理失败
        public void UpdateUIConvertFailedAction(int taskID) {
            UserFileInfo existItem = null;
            bool exist = false;
            for (int i = 0; i < listView.Items.Count; i++) {
                existItem = (UserFileInfo) listView.Items[i];
                if (taskID == existItem.seq) {
                    exist = true;
                    break;
                }
            }
            if (exist) {
                ListViewItem item = listView.ItemContainerGenerator.ContainerFromItem(existItem) as ListViewItem;
                Image Loading = FindChildByName<Image>(item, "ConvertStatus");
                Image Success = FindChildByName<Image>(item, "ConvertStatusSuccess");
                Image Failed = FindChildByName<Image>(item, "ConvertStatusFailed");
                Loading.Visibility = Visibility.Hidden;
                Success.Visibility = Visibility.Hidden;
                Failed.Visibility = Visibility.Visible;
                Monitor.Enter(taskList);
                for (int i = 0; i < busyList.Count; i++) {
                    if (taskID == busyList[i].taskID) {
                        busyList.RemoveAt(i);
                        break;
                    }
                }
                Monitor.Exit(taskList);
                System.Console.WriteLine("busyList size: " + busyList.Count);
            }
            if (taskList.Count == 0 && busyList.Count == 0) {
                this.ConvertBtn.IsEnabled = true;
            }
        }

        // 点击返回按钮
        private void Btn_Back_Click(object sender, RoutedEventArgs e) {
            if (taskList.Count == 0 && busyList.Count == 0) {
                // 返回首页
                isExit = true;
                mainTab.Children.Clear();
                mainTab.Children.Add(new PdfHome(mainWindow, mainTab));
            } else {
                Window owner = Window.GetWindow(this);
                UserMessageBox dialog = new UserMessageBox("当前有任务正在处理!");
                dialog.Owner = owner;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                dialog.ShowDialog();
            }
        }


        // 选择页码
        private void Choose_PDF_Page_Click(object sender, RoutedEventArgs e) {
            return;
        }

        // 添加文件
        private void Add_PDF_File_Click(object sender, RoutedEventArgs e) {
            var dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.Filter = "支持文件|*.pdf";

            dialog.Multiselect = true;
            dialog.AddExtension = true;
            dialog.DereferenceLinks = true;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                foreach (var item in dialog.FileNames) {

                    // Splits at the last backslash, so "C:\a\b.pdf" gives fileName "b.pdf" and
                    // filePath "C:\a".
                    int index = item.LastIndexOf('\\');
                    string fileName = item.Substring(index + 1);
                    string filePath = item.Substring(0, index);

                    int totalPages = 0;

                    // 选出不同类型的文件
                    index = fileName.LastIndexOf('.');
                    if (fileName.Substring(index + 1).ToLower() == "pdf") {
                        try {
                            using (Aspose.Pdf.Document doc = new Aspose.Pdf.Document(item))
                                totalPages = doc.Pages.Count;
                        } catch (Exception) {
                        }
                    }

                    string fileSize = FileTools.FileSizeFormat(FileTools.GetFileSize(item));

                    // 页码范围
                    int start = 1, end = totalPages;

                    UserFileInfo file = new UserFileInfo(seq, fileName, filePath, fileSize, totalPages, start, end);

                    listView.Items.Add(file);

                    fileList.Add(file);
                    seq++;
                }
                DropArea.Visibility = Visibility.Hidden;
                DataListView.Visibility = Visibility.Visible;
            }
        }

        // 选择导出目录
        private void Choose_Folder_Click(object sender, RoutedEventArgs e) {
            var dialog = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog();
            dialog.IsFolderPicker = true;
            if (dialog.ShowDialog() == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok) {
                outputDir.Text = dialog.FileName;
                if (!Directory.Exists(dialog.FileName)) {
                    Directory.CreateDirectory(dialog.FileName);
                }
                ConfigTools.GetInstance().SetValue("Config.outputDir", dialog.FileName);
            }
        }

        // 打开导出目录
        private void Open_Folder_Click(object sender, RoutedEventArgs e) {
            if (Directory.Exists(outputDir.Text)) {
                System.Diagnostics.Process.Start(outputDir.Text);
            }
        }

        // 点击打开按钮
        private void Open_Dir_PDF_File_Click(object sender, RoutedEventArgs e) {
            if (Directory.Exists(outputDir.Text)) {
                System.Diagnostics.Process.Start(outputDir.Text);
            }
        }

        // 移除文件
        private void Remove_PDF_File_Click(object sender, RoutedEventArgs e) {
            // Removing rows is allowed only while idle. fileList is left as is, so seq and the
            // fileList index stay aligned.
            if (taskList.Count == 0 && busyList.Count == 0) {
                UserFileInfo fileInfo = (sender as Button).DataContext as UserFileInfo;
                listView.Items.Remove(fileInfo);
                if (listView.Items.IsEmpty) {
                    DataListView.Visibility = Visibility.Hidden;
                    DropArea.Visibility = Visibility.Visible;
                }
            } else {
                Window owner = Window.GetWindow(this);
                UserMessageBox dialog = new UserMessageBox("当前有任务正在处理!");
                dialog.Owner = owner;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                dialog.ShowDialog();
            }
        }

        // 清空所有的文件
        private void Clear_PDF_File_Click(object sender, RoutedEventArgs e) {
            if (taskList.Count == 0 && busyList.Count == 0) {
                listView.Items.Clear();
                DataListView.Visibility = Visibility.Hidden;
                DropArea.Visibility = Visibility.Visible;
            } else {
                Window owner = Window.GetWindow(this);
                UserMessageBox dialog = new UserMessageBox("当前有任务正在处理!");
                dialog.Owner = owner;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                dialog.ShowDialog();
            }
        }

        // 点击转换按钮
        private void PDF_Convert_Click(object sender, RoutedEventArgs e) {
            if (listView.Items.Count == 0) {
                Window owner = Window.GetWindow(this);
                UserMessageBox dialog = new UserMessageBox("请先添加文件!");
                dialog.Owner = owner;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                dialog.ShowDialog();
                return;
            }

            // The password is trimmed first, so it must be 1 to 32 characters after trimming. For
            // example, "  abc " is stored as "abc".
            String str = this.pdfPassword.Password.Trim();

            if (str.Count() == 0) {
                Window owner = Window.GetWindow(this);
                UserMessageBox dialog = new UserMessageBox("PDF加密密码不能为空!");
                dialog.Owner = owner;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                dialog.ShowDialog();
                return;
            }

            if (str.Length > 32) {
                Window owner = Window.GetWindow(this);
                UserMessageBox dialog = new UserMessageBox("密码不能超过32位字符!");
                dialog.Owner = owner;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                dialog.ShowDialog();
                return;
            }

            this.password = str;

            if (listView.Items.Count > 0) {
                
                // 检查是否登录
                UserManager manager = UserManager.GetInstance();
                if (!manager.isLogin()) {
                    // 提示登录窗口
                    Window owner = Window.GetWindow(this);
                    LoginDialog dialog = new LoginDialog(mainWindow);
                    dialog.Owner = owner;
                    dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    dialog.ShowDialog();
                    return;
                }

                // 检查账号是否可用
                if (manager.isVipAvailable != 1) {
                    // 设置默认密码
                    this.password = "0000";
                    Window owner = Window.GetWindow(this);
                    VipComfirmBox dialog = new VipComfirmBox("非VIP用户默认密码为0000!");
                    dialog.Owner = owner;
                    dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    if (dialog.ShowDialog()==true) {
                        if (manager.isLogin()) {
                            // 提示付费
                            owner = Window.GetWindow(this);
                            PayDialog payDialog = new PayDialog(mainWindow);
                            payDialog.Owner = owner;
                            payDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            payDialog.ShowDialog();
                            return;
                        } else {
                            // 提示登录窗口
                            owner = Window.GetWindow(this);
                            LoginDialog loginDialog = new LoginDialog(mainWindow);
                            loginDialog.Owner = owner;
                            loginDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            loginDialog.ShowDialog();
                            return;
                        }
                    }
                }

                ConvertBtn.IsEnabled = false;

                // Files already waiting in taskList are matched by taskID and skipped, so a second
                // click before dequeue does not queue the same file twice. ConvertBtn stays
                // disabled until both lists are empty again.
                Monitor.Enter(taskList);
                for (int i = 0; i < listView.Items.Count; i++) {
                    UserFileInfo existItem = (UserFileInfo) listView.Items[i];
                    bool exist = false;

                    UserTask task = new UserTask();

                    task.taskID = existItem.seq;

                    for (int j = 0; j < taskList.Count; j++) {
                        if (taskList[j].taskID == task.taskID) {
                            exist = true;
                            break;
                        }
                    }

                    if (!exist) {
                        taskList.Add(task);
                    }

                }
                Monitor.Exit(taskList);
            }
        }

        // 拖动文件
        private void Button_Drop(object sender, DragEventArgs e) {
            //获取拖进文件的路径
            string[] files = (string[]) e.Data.GetData(DataFormats.FileDrop);
            if (files == null) {
                return;
            }

            int count = 0;
            foreach (var item in files) {

                int index = item.LastIndexOf('\\');
                string fileName = item.Substring(index + 1);
                string filePath = item.Substring(0, index);

                int totalPages = 0;

                // 选出不同类型的文件
                index = fileName.LastIndexOf('.');
                if (fileName.Substring(index + 1).ToLower() == "pdf") {
                    // Only names ending in .pdf are added and counted, and the view switches to
                    // the list only if at least one was added.
                    count++;
                    try {
                        using (Aspose.Pdf.Document doc = new Aspose.Pdf.Document(item))
                            totalPages = doc.Pages.Count();
                    } catch (Exception) {
                    }

                    string fileSize = FileTools.FileSizeFormat(FileTools.GetFileSize(item));
                    // 页码范围
                    int start = 1, end = totalPages;

                    UserFileInfo file = new UserFileInfo(seq, fileName, filePath,
                        fileSize, totalPages, start, end);

                    listView.Items.Add(file);
                    fileList.Add(file);
                    seq++;
                }
            }
            if (count > 0) {
                DropArea.Visibility = Visibility.Hidden;
                DataListView.Visibility = Visibility.Visible;
            }
        }
    }

}
