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
using System.Windows.Threading;

namespace NorneRio.Views
{
    /// <summary>
    /// Interaction logic for PdfDecrypt.xaml
    /// </summary>
    public partial class PdfDecrypt : UserControl
    {
        /// <summary>
        /// Shared lock for both queues: taskList and busyList are only changed while holding the
        /// monitor on taskList, on the worker thread and on the UI thread alike.
        /// </summary>
        private MainWindow mainWindow;

        Grid mainTab;

        /// <summary>
        /// Next file number. It starts at 0 and rises by one with each fileList.Add, so a file's
        /// seq always equals its index in fileList, and TaskThreadFunc relies on that.
        /// </summary>
        int seq;

        /// <summary>
        /// Set only by Btn_Back_Click, and only when both queues are empty. The worker thread
        /// checks it only while it is waiting for work.
        /// </summary>
        bool isExit;

        /// <summary>
        /// Read by the worker thread when it starts each task, so a task uses whatever password was
        /// stored last before it was dequeued.
        /// </summary>
        string password;

        /// <summary>
        /// Never shrinks. Remove and Clear only touch listView, so indexes by seq stay valid for
        /// the life of this view.
        /// </summary>
        private List<UserFileInfo> fileList = new List<UserFileInfo>();

        private List<UserTask> taskList = new List<UserTask>();
        private List<UserTask> busyList = new List<UserTask>();

        public PdfDecrypt(MainWindow mainWindow, Object obj)
        {
            InitializeComponent();
            this.mainWindow = mainWindow;
            seq = 0;

            mainTab = obj as Grid;
            // An empty setting means no folder has been chosen yet, so Documents\NorneRio is used.
            // It is written back so that the worker thread, which reads the config, sees the same
            // folder.
            String outputDir = ConfigTools.GetInstance().GetValue("Config.outputDir");
            if (outputDir.Length == 0)
            {
                outputDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                outputDir += "\\NorneRio";
            }
            if (!Directory.Exists(outputDir))
            {
                Directory.CreateDirectory(outputDir);
            }
            ConfigTools.GetInstance().SetValue("Config.outputDir", outputDir);
            this.outputDir.Text = outputDir;

            // Background thread, so it cannot keep the process alive after the window closes.
            Thread taskThread = new Thread(TaskThreadFunc);
            taskThread.IsBackground = true;
            taskThread.Start();
        }

        /// <summary>
        /// Starts at most 3 tasks at once. A slot frees when an UpdateUI...Action removes the task
        /// from busyList. No Pulse is shown, so the 1-second wait timeout is what makes the loop
        /// re-check the queues and isExit.
        /// </summary>
        public void TaskThreadFunc()
        {
            while (true)
            {
                Monitor.Enter(taskList);
                while (taskList.Count == 0 || busyList.Count >= 3)
                {
                    if (isExit)
                    {
                        Monitor.Exit(taskList);
                        return;
                    }
                    Monitor.Wait(taskList, 1000);
                }
                // Moved to busyList before the monitor is released, so the UI never sees a moment
                // when the task is in neither list and the Convert button is re-enabled too early.
                UserTask userTask = taskList.First();
                busyList.Add(userTask);
                // The matching entry is always the one at index 0, since userTask came from
                // First().
                for (int i = 0; i < taskList.Count; i++)
                {
                    if (userTask.taskID == taskList[i].taskID)
                    {
                        taskList.RemoveAt(i);
                        Console.WriteLine("taskList size: " + taskList.Count);
                        break;
                    }
                }
                // taskID is a seq value, which doubles as the index into fileList.
                UserFileInfo userFileInfo = fileList[userTask.taskID];
                // Released before the task is built, so the UI thread can update the queues while
                // a task runs.
                Monitor.Exit(taskList);
                String convertOutputDir = ConfigTools.GetInstance().GetValue("Config.outputDir");
                new PdfDecryptUser(this, userFileInfo, convertOutputDir, password);
            }
        }



        #region 查找图片子元素
        /// <summary>
        /// Depth-first search. A child of type T whose name does not match is not searched further,
        /// so a matching T nested inside another T is not found. A null or empty name returns the
        /// first T found.
        /// </summary>
        public static T FindChildByName<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null)
                return null;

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
        #endregion

        #region 查找列表View子元素
        /// <summary>
        /// Returns the first descendant of the given type in depth-first order, or null if there is
        /// none.
        /// </summary>
        ChildType FindVisualChild<ChildType>(DependencyObject obj)
            where ChildType : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is ChildType)
                    return child as ChildType;
                else
                {
                    var childofchild = FindVisualChild<ChildType>(child);
                    if (childofchild != null)
                        return childofchild;
                }
            }
            return null;
        }
        #endregion

        #region UI回调函数
        /// <summary>
        /// Called from task threads. Dispatcher.Invoke is synchronous, so the caller waits until
        /// the UI has been updated.
        /// </summary>
        public void CallBackUIConvertStart(int taskID)
        {
            Console.WriteLine(taskID.ToString());
            this.Dispatcher.Invoke(new UpdateUIConvertStartDelegate(UpdateUIConvertStartAction), taskID);
            return;
        }

        public void CallBackUIConvertFinsh(int taskID)
        {
            Console.WriteLine(taskID.ToString());
            this.Dispatcher.Invoke(new UpdateUIConvertFinshDelegate(UpdateUIConvertFinshAction), taskID);
            return;
        }

        public void CallBackUIConvertFailed(int taskID)
        {
            Console.WriteLine(taskID.ToString());
            this.Dispatcher.Invoke(new UpdateUIConvertFailedDelegate(UpdateUIConvertFailedAction), taskID);
            return;
        }

        private delegate void UpdateUIConvertStartDelegate(int taskID);

        private delegate void UpdateUIConvertFinshDelegate(int taskID);

        private delegate void UpdateUIConvertFailedDelegate(int taskID);

        /// <summary>
        /// Items are matched by seq, not by list position, because removing files changes positions
        /// but not seq.
        /// </summary>
        public void UpdateUIConvertStartAction(int taskID)
        {
            UserFileInfo userFileInfo = null; bool mark = false;
            for (int i = 0; i < listView.Items.Count; i++)
            {
                userFileInfo = (UserFileInfo)listView.Items[i];
                if (taskID == userFileInfo.seq) { mark = true; break; }
            }
            if (mark)
            {
                ListViewItem item = listView.ItemContainerGenerator.ContainerFromItem(userFileInfo) as ListViewItem;
                Image convertImg = PdfDecrypt.FindChildByName<System.Windows.Controls.Image>(item, "ConvertStatus");
                Image convertImgS = PdfDecrypt.FindChildByName<System.Windows.Controls.Image>(item, "ConvertStatusSuccess");
                Image convertImgF = PdfDecrypt.FindChildByName<System.Windows.Controls.Image>(item, "ConvertStatusFailed");
                convertImgS.Visibility = Visibility.Hidden;
                convertImgF.Visibility = Visibility.Hidden;
                convertImg.Visibility = Visibility.Visible;

            }
        }

        public void UpdateUIConvertFinshAction(int taskID)
        {
            UserFileInfo userFileInfo = null; bool mark = false;
            for (int i = 0; i < listView.Items.Count; i++)
            {
                userFileInfo = (UserFileInfo)listView.Items[i];
                if (taskID == userFileInfo.seq) { mark = true; break; }
            }
            if (mark)
            {
                ListViewItem item = listView.ItemContainerGenerator.ContainerFromItem(userFileInfo) as ListViewItem;
                Image convertImg = PdfDecrypt.FindChildByName<System.Windows.Controls.Image>(item, "ConvertStatus");
                Image convertImgS = PdfDecrypt.FindChildByName<System.Windows.Controls.Image>(item, "ConvertStatusSuccess");
                Image convertImgF = PdfDecrypt.FindChildByName<System.Windows.Controls.Image>(item, "ConvertStatusFailed");
                convertImg.Visibility = Visibility.Hidden;
                convertImgF.Visibility = Visibility.Hidden;
                convertImgS.Visibility = Visibility.Visible;
                // Removing the task from busyList frees a slot. The worker thread picks it up at
                // its next wait timeout.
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
            // The button is re-enabled only when nothing is queued or running. If taskID is not in
            // the list, this check still runs.
            if (taskList.Count == 0 && busyList.Count == 0)
            {
                ConvertBtn.IsEnabled = true;
            }
        }

        public void UpdateUIConvertFailedAction(int taskID)
        {
            UserFileInfo userFileInfo = null; bool mark = false;
            for (int i = 0; i < listView.Items.Count; i++)
            {
                userFileInfo = (UserFileInfo)listView.Items[i];
                if (taskID == userFileInfo.seq) { mark = true; break; }
            }
            if (mark)
            {
                ListViewItem item = listView.ItemContainerGenerator.ContainerFromItem(userFileInfo) as ListViewItem;
                Image convertImg = PdfDecrypt.FindChildByName<System.Windows.Controls.Image>(item, "ConvertStatus");
                Image convertImgS = PdfDecrypt.FindChildByName<System.Windows.Controls.Image>(item, "ConvertStatusSuccess");
                Image convertImgF = PdfDecrypt.FindChildByName<System.Windows.Controls.Image>(item, "ConvertStatusFailed");
                convertImg.Visibility = Visibility.Hidden;
                convertImgS.Visibility = Visibility.Hidden;
                convertImgF.Visibility = Visibility.Visible;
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
        #endregion

        #region 按钮点击事件
        private void Btn_Back_Click(object sender, RoutedEventArgs e)
        {
            // Leaving while tasks run is refused. Otherwise, isExit lets the worker thread end
            // within about a second.
            if (taskList.Count == 0 && busyList.Count == 0)
            {
                isExit = true;
                mainTab.Children.Clear();
                mainTab.Children.Add(new PdfHome(mainWindow, mainTab));
            }
            else
            {
                Window parentPage = Window.GetWindow(this);
                var tipInfo = new UserMessageBox("当前有任务正在处理!");
                tipInfo.Owner = parentPage;
                tipInfo.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                tipInfo.ShowDialog();
            }
            return;
        }


        private void Choose_PDF_Page_Click(object sender, RoutedEventArgs e)
        {
            return;
        }

        private void Add_PDF_File_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
            fileDialog.Filter = "支持文件|*.pdf";
            fileDialog.Multiselect = true;
            fileDialog.AddExtension = true;
            fileDialog.DereferenceLinks = true;
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                foreach (string path in fileDialog.FileNames)
                {
                    // For example, "C:\docs\a.pdf" gives name "a.pdf" and basePath "C:\docs". If
                    // the name has no dot, dotIndex is -1 and the whole name is compared with
                    // "pdf".
                    int slashIndex = path.LastIndexOf('\\');
                    String name = path.Substring(slashIndex + 1);
                    String basePath = path.Substring(0, slashIndex);
                    int dotIndex = name.LastIndexOf('.');
                    int count = 0;
                    if (name.Substring(dotIndex + 1).ToLower() == "pdf")
                    {
                        // A file Aspose cannot open (for example, one that needs a password to
                        // open) is still listed, with a page count of 0.
                        try
                        {
                            using (Aspose.Pdf.Document doc = new Aspose.Pdf.Document(path))
                                count = doc.Pages.Count;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    String size = FileTools.FileSizeFormat(FileTools.GetFileSize(path));
                    // The page range defaults to the whole document, 1..count. With count 0, this
                    // gives 1..0.
                    int from = 1;
                    int to = count;
                    UserFileInfo userFileInfo = new UserFileInfo(seq, name, basePath, size, count, from, to);
                    listView.Items.Add(userFileInfo);
                    fileList.Add(userFileInfo);
                    seq++;
                }
                DropArea.Visibility = Visibility.Hidden;
                DataListView.Visibility = Visibility.Visible;
            }
        }

        private void Choose_Folder_Click(object sender, RoutedEventArgs e)
        {
            CommonOpenFileDialog dialog = new CommonOpenFileDialog(); dialog.IsFolderPicker = true;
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

        private void Open_Folder_Click(object sender, RoutedEventArgs e)
        {
            if (Directory.Exists(outputDir.Text))
            {
                Process.Start(outputDir.Text);
            }
        }

        private void Open_Dir_PDF_File_Click(object sender, RoutedEventArgs e)
        {
            if (Directory.Exists(outputDir.Text))
            {
                Process.Start(outputDir.Text);
            }
        }

        private void Remove_PDF_File_Click(object sender, RoutedEventArgs e)
        {
            // Editing the list is blocked while work is queued or running, so a queued seq always
            // has a row to update.
            if (taskList.Count == 0 && busyList.Count == 0)
            {
                var item = (sender as Button).DataContext as UserFileInfo;
                listView.Items.Remove(item);
                if (listView.Items.IsEmpty)
                {
                    DataListView.Visibility = Visibility.Hidden;
                    DropArea.Visibility = Visibility.Visible;
                }
            }
            else
            {
                Window parentPage = Window.GetWindow(this);
                var tipInfo = new UserMessageBox("当前有任务正在处理!");
                tipInfo.Owner = parentPage;
                tipInfo.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                tipInfo.ShowDialog();
            }
            return;
        }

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
                Window parentPage = Window.GetWindow(this);
                var tipInfo = new UserMessageBox("当前有任务正在处理!");
                tipInfo.Owner = parentPage;
                tipInfo.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                tipInfo.ShowDialog();
            }
            return;
        }
        #endregion 按钮点击事件


        #region 解除密码操作
        private void PDF_Convert_Click(object sender, RoutedEventArgs e)
        {
            if (listView.Items.Count == 0)
            {
                Window parentPage = Window.GetWindow(this);
                var tipInfo = new UserMessageBox("请先添加文件!");
                tipInfo.Owner = parentPage;
                tipInfo.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                tipInfo.ShowDialog();
                return;
            }

            string pswd = pdfPassword.Password.Trim();
            if (pswd.Count() == 0)
            {
                Window parentPage = Window.GetWindow(this);
                var tipInfo = new UserMessageBox("请输入原始密码!");
                tipInfo.Owner = parentPage;
                tipInfo.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                tipInfo.ShowDialog();
                return;
            }

            // Stored before the login and VIP checks, but tasks are queued only in the final
            // branch.
            password = pswd;

            // If the user is not logged in or has no VIP, nothing is queued, even after logging in
            // or paying in the dialogs. The user has to click again.
            if (listView.Items.Count > 0)
            {
                UserManager userManager = UserManager.GetInstance();
                if (!userManager.isLogin())
                {
                    Window parentPage = Window.GetWindow(this);
                    var loginDiag = new LoginDialog(mainWindow);
                    loginDiag.Owner = parentPage;
                    loginDiag.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    loginDiag.ShowDialog();
                }
                else if (userManager.isVipAvailable != 1)
                {
                    Window parentPage = Window.GetWindow(this);
                    var vipComfirm = new VipComfirmBox("该功能需要开通VIP!");
                    vipComfirm.Owner = parentPage;
                    vipComfirm.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    if ((bool)vipComfirm.ShowDialog())
                    {
                        if (userManager.isLogin())
                        {
                            parentPage = Window.GetWindow(this);
                            var payDialog = new PayDialog(mainWindow);
                            payDialog.Owner = parentPage;
                            payDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            payDialog.ShowDialog();
                        }
                        else
                        {
                            parentPage = Window.GetWindow(this);
                            var loginDiag = new LoginDialog(mainWindow);
                            loginDiag.Owner = parentPage;
                            loginDiag.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            loginDiag.ShowDialog();
                        }
                    }
                }
                else
                {
                    // Disabled until the last task finishes or fails, which stops a second batch
                    // from being queued during a run.
                    ConvertBtn.IsEnabled = false;
                    Monitor.Enter(taskList);
                    // Every row is queued again, including files already processed. The duplicate
                    // check only prevents the same seq from being queued twice while it is still
                    // waiting.
                    for (int i = 0; i < listView.Items.Count; i++)
                    {
                        UserFileInfo userFileInfo = (UserFileInfo)listView.Items[i];
                        Boolean mark = false;
                        UserTask userTask = new UserTask();
                        userTask.taskID = userFileInfo.seq;
                        for (int j = 0; j < taskList.Count; j++)
                        {
                            if (taskList[j].taskID == userTask.taskID)
                            {
                                mark = true; break;
                            }
                        }
                        if (!mark)
                        { taskList.Add(userTask); }
                    }
                    Monitor.Exit(taskList);
                }
            }

            return;
        }
        #endregion

        #region 拖动事件
        private void Button_Drop(object sender, DragEventArgs e)
        {
            String[] allFiles = (String[])e.Data.GetData(DataFormats.FileDrop);
            if (allFiles == null)
            {
                return;
            }
            // Counts the PDFs that were added. Other dropped files are ignored, and the list view
            // is shown only if at least one PDF was added.
            int supCount = 0; //支持的文件类型计数
            foreach (String path in allFiles)
            {
                int slashIndex = path.LastIndexOf('\\');
                String name = path.Substring(slashIndex + 1);
                String basePath = path.Substring(0, slashIndex);
                int dotIndex = name.LastIndexOf('.');

                if (name.Substring(dotIndex + 1).ToLower() == "pdf")
                {
                    supCount++;
                    int count = 0;
                    try
                    {
                        using (Aspose.Pdf.Document doc = new Aspose.Pdf.Document(path))
                            count = doc.Pages.Count();
                    }
                    catch (Exception)
                    {
                    }
                    String size = FileTools.FileSizeFormat(FileTools.GetFileSize(path));
                    int from = 1;
                    int to = count;
                    UserFileInfo userFileInfo = new UserFileInfo(seq, name, basePath, size, count, from, to);

                    listView.Items.Add(userFileInfo);
                    fileList.Add(userFileInfo);
                    seq++;
                }
            }
            if (supCount > 0)
            {
                DropArea.Visibility = Visibility.Hidden;
                DataListView.Visibility = Visibility.Visible;
            }
            return;
        }
        #endregion
    }
}
