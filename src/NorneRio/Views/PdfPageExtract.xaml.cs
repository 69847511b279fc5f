using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using NorneRio.Class;
using NorneRio.DataModel;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Diagnostics;
using System.Threading;

namespace NorneRio.Views
{
    /// <summary>
    /// PdfPageExtract.xaml 的交互逻辑
    /// </summary>
    public partial class PdfPageExtract : UserControl
    {
        private MainWindow mainWindow;
        private System.Windows.Controls.Grid mainTab;
        /// <summary>
        /// Next file ID. It starts at 0 and goes up by one for each file added to fileList, so a
        /// file's seq is also its index in fileList, which the worker reads with fileList[taskID].
        /// </summary>
        private int seq;
        /// <summary>
        /// Set only by the back button, and only when nothing is queued or running. The worker
        /// checks it at the top of each pass.
        /// </summary>
        private bool isExit;

        /// <summary>
        /// fileList is only appended to or updated in place, never shrunk. taskList holds queued
        /// tasks and busyList the running ones (at most three). Both are guarded by locking
        /// taskList.
        /// </summary>
        private List<UserFileInfo> fileList = new List<UserFileInfo>();
        private List<UserTask> taskList = new List<UserTask>();
        private List<UserTask> busyList = new List<UserTask>();

        /// <summary>
        /// Resolves the output folder. When the config value is empty it falls back to a NorneRio
        /// folder under the user's Personal folder. The folder is created if needed and saved back
        /// so the worker reads the same path, and then the worker is started.
        /// </summary>
        public PdfPageExtract(MainWindow mainWindow, object obj)
        {
            InitializeComponent();

            this.mainWindow = mainWindow;
            this.seq = 0;
            this.mainTab = obj as System.Windows.Controls.Grid;
            String outputDir = ConfigTools.GetInstance().GetValue("Config.outputDir");
            if (outputDir.Length == 0)
            {
                String mydoc = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                outputDir = mydoc + "\\NorneRio";
            }
            if (!System.IO.Directory.Exists(outputDir))
            {
                System.IO.Directory.CreateDirectory(outputDir);
            }
            ConfigTools.GetInstance().SetValue("Config.outputDir", outputDir);
            this.outputDir.Text = outputDir;

            Thread thread = new Thread(TaskThreadFunc);
            // A background thread does not keep the process alive when the application shuts down.
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Background dispatcher that polls once a second instead of waiting on the monitor. Each
        /// early exit from a pass releases the lock before sleeping, so the UI thread can enqueue
        /// or free slots meanwhile.
        /// </summary>
        public void TaskThreadFunc()
        {
            while (!isExit)
            {
                Monitor.Enter(taskList);
                if (taskList.Count == 0)
                {
                    Monitor.Exit(taskList);
                    Thread.Sleep(1000);
                    continue;
                }
                // At most three tasks run at once. The next one waits until a finish or failure
                // callback removes an entry from busyList.
                if (busyList.Count >= 3)
                {
                    Monitor.Exit(taskList);
                    Thread.Sleep(1000);
                    continue;
                }
                UserTask task = taskList.First();
                // The task is added to busyList before it leaves taskList. At every point it is
                // counted in one list or the other, so the "nothing pending" checks on the UI side
                // stay false until it ends.
                busyList.Add(task);
                for (int i = 0; i < taskList.Count; i++)
                {
                    if (task.taskID == taskList[i].taskID)
                    {
                        taskList.RemoveAt(i);
                        System.Console.WriteLine("taskList size: " + taskList.Count);
                        break;
                    }
                }
                // This index is valid because seq equals the position in fileList, and entries are
                // never removed from fileList.
                UserFileInfo item = fileList[task.taskID];
                Monitor.Exit(taskList);
                String outputDir = ConfigTools.GetInstance().GetValue("Config.outputDir");
                // The output folder is reread from config for every task, so a folder chosen
                // mid-run applies to later tasks. The instance is not kept. Its busyList slot is
                // freed only through CallBackUIConvertFinsh or CallBackUIConvertFailed.
                new PdfPageExtractUser(this, item, outputDir);
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree. It returns the first T whose Name equals
        /// childName, or the first T of any name when childName is null or empty. It only descends
        /// into children that are not T, so a T with another name is skipped together with its
        /// subtree. Returns null when parent is null or nothing matches.
        /// </summary>
        public static T FindChildByName<T>(DependencyObject parent, string childName) where T : DependencyObject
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
        /// Depth-first search that returns the first descendant of type childItem, whatever its
        /// name, or null if there is none.
        /// </summary>
        private childItem FindVisualChild<childItem>(DependencyObject obj)
                where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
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
            Console.WriteLine(taskID);
            //delegate method
            this.Dispatcher.Invoke(new UpdateUIConvertStartDelegate(UpdateUIConvertStartAction), taskID);
        }

        public void CallBackUIConvertFinsh(int taskID)
        {
            Console.WriteLine(taskID);
            //delegate method
            this.Dispatcher.Invoke(new UpdateUIConvertFinshDelegate(UpdateUIConvertFinshAction), taskID);
        }

        public void CallBackUIConvertFailed(int taskID)
        {
            Console.WriteLine(taskID);
            //delegate method
            this.Dispatcher.Invoke(new UpdateUIConvertFailedDelegate(UpdateUIConvertFailedAction), taskID);
        }

        private delegate void UpdateUIConvertStartDelegate(int taskID);
        private delegate void UpdateUIConvertFinshDelegate(int taskID);
        private delegate void UpdateUIConvertFailedDelegate(int taskID);

        /// <summary>
        /// Shows the in-progress icon on the row whose seq equals taskID and hides the other two.
        /// Does nothing when no row has that seq.
        /// </summary>
        public void UpdateUIConvertStartAction(int taskID)
        {
            UserFileInfo fileInfo = null;
            bool found = false;
            for (int i = 0; i < listView.Items.Count; i++)
            {
                fileInfo = (UserFileInfo)listView.Items[i];
                if (taskID == fileInfo.seq)
                {
                    found = true;
                    break;
                }
            }
            if (found)
            {
                // The three icon names must match the element names in the row template.
                ListViewItem listViewItem = listView.ItemContainerGenerator.ContainerFromItem(fileInfo) as ListViewItem;
                Image beginIcon = PdfPageExtract.FindChildByName<Image>(listViewItem, "ConvertStatus");
                Image successIcon = PdfPageExtract.FindChildByName<Image>(listViewItem, "ConvertStatusSuccess");
                Image failedIcon = PdfPageExtract.FindChildByName<Image>(listViewItem, "ConvertStatusFailed");
                successIcon.Visibility = Visibility.Hidden;
                failedIcon.Visibility = Visibility.Hidden;
                beginIcon.Visibility = Visibility.Visible;
            }

        }

        /// <summary>
        /// Shows the success icon, then frees the task's busyList slot under the worker's lock so
        /// the next queued task can start. Rows cannot be removed while tasks are pending, so the
        /// row is expected to be found.
        /// </summary>
        public void UpdateUIConvertFinshAction(int taskID)
        {
            UserFileInfo fileInfo = null;
            bool found = false;
            for (int i = 0; i < listView.Items.Count; i++)
            {
                fileInfo = (UserFileInfo)listView.Items[i];
                if (taskID == fileInfo.seq)
                {
                    found = true;
                    break;
                }
            }
            if (found)
            {
                ListViewItem listViewItem = listView.ItemContainerGenerator.ContainerFromItem(fileInfo) as ListViewItem;
                Image beginIcon = PdfPageExtract.FindChildByName<Image>(listViewItem, "ConvertStatus");
                Image successIcon = PdfPageExtract.FindChildByName<Image>(listViewItem, "ConvertStatusSuccess");
                Image failedIcon = PdfPageExtract.FindChildByName<Image>(listViewItem, "ConvertStatusFailed");
                beginIcon.Visibility = Visibility.Hidden;
                failedIcon.Visibility = Visibility.Hidden;
                successIcon.Visibility = Visibility.Visible;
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
                System.Console.WriteLine("busyList size: " + busyList.Count);
            }
            // Convert is re-enabled only once nothing is queued or running.
            if (taskList.Count == 0 && busyList.Count == 0)
            {
                ConvertBtn.IsEnabled = true;
            }
        }

        /// <summary>
        /// Same as the finish path but shows the failure icon. A failed task frees its slot just as
        /// a finished one does.
        /// </summary>
        public void UpdateUIConvertFailedAction(int taskID)
        {
            UserFileInfo fileInfo = null;
            bool found = false;
            for (int i = 0; i < listView.Items.Count; i++)
            {
                fileInfo = (UserFileInfo)listView.Items[i];
                if (taskID == fileInfo.seq)
                {
                    found = true;
                    break;
                }
            }
            if (found)
            {
                ListViewItem listViewItem = listView.ItemContainerGenerator.ContainerFromItem(fileInfo) as ListViewItem;
                Image beginIcon = PdfPageExtract.FindChildByName<Image>(listViewItem, "ConvertStatus");
                Image successIcon = PdfPageExtract.FindChildByName<Image>(listViewItem, "ConvertStatusSuccess");
                Image failedIcon = PdfPageExtract.FindChildByName<Image>(listViewItem, "ConvertStatusFailed");
                beginIcon.Visibility = Visibility.Hidden;
                successIcon.Visibility = Visibility.Hidden;
                failedIcon.Visibility = Visibility.Visible;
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
                System.Console.WriteLine("busyList size: " + busyList.Count);
            }
            if (taskList.Count == 0 && busyList.Count == 0)
            {
                ConvertBtn.IsEnabled = true;
            }
        }

        /// <summary>
        /// Leaving is allowed only when nothing is queued or running. The worker then stops at the
        /// start of its next pass, within about a second.
        /// </summary>
        private void Btn_Back_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (taskList.Count == 0 && busyList.Count == 0)
            {
                this.isExit = true;
                // This control is replaced by a new home view in the shared tab grid.
                this.mainTab.Children.Clear();
                this.mainTab.Children.Add(new PdfHome(this.mainWindow, this.mainTab));
            }
            else
            {
                Window parentWindow = Window.GetWindow(this);
                UserMessageBox dialog = new UserMessageBox("当前有任务正在处理!");
                dialog.Owner = parentWindow;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                dialog.ShowDialog();
            }
           
        }

        /// <summary>
        /// Lets the user pick a page range. The result replaces the entry with the same seq in both
        /// the list view and fileList, so the worker later reads the new range.
        /// </summary>
        private void Choose_PDF_Page_Click(object sender, RoutedEventArgs e)
        {
            Window parentWindow = Window.GetWindow(this);
            UserFileInfo fileInfo = (sender as Button).DataContext as UserFileInfo;
            PdfPageChooseDialog dialog = new PdfPageChooseDialog(fileInfo);
            dialog.Owner = parentWindow;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (dialog.ShowDialog() == true)
            {
                fileInfo = dialog.fileInfo;
                for (int i = 0; i < listView.Items.Count; i++)
                {
                    UserFileInfo item = listView.Items[i] as UserFileInfo;
                    if (fileInfo.seq == item.seq)
                    {
                        listView.Items[i] = fileInfo;
                        break;
                    }
                }
                for(int i = 0; i < fileList.Count; i++)
                {
                    UserFileInfo item = fileList[i];
                    if (fileInfo.seq == item.seq)
                    {
                        fileList[i] = fileInfo;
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
        private void Add_PDF_File_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            ofd.Filter = "支持文件|*.pdf";
            ofd.Multiselect = true;
            ofd.AddExtension = true;

            ofd.DereferenceLinks = true;
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                foreach (string file in ofd.FileNames)
                {
                    // Splits at the last backslash: C:\docs\a.pdf gives fileName a.pdf and path
                    // C:\docs.
                    int pos = file.LastIndexOf('\\');
                    String fileName = file.Substring(pos + 1);
                    String path = file.Substring(0, pos);

                    // When there is no dot, pos is -1 and the whole name is compared with "pdf",
                    // in any case.
                    pos = fileName.LastIndexOf('.');
                    int pageCount = 0;
                    if (fileName.Substring(pos + 1).ToLower() == "pdf")
                    {
                        try
                        {
                            // The using block closes the document as soon as the page count is
                            // read.
                            using (Aspose.Pdf.Document document = new Aspose.Pdf.Document(file))
                                pageCount = document.Pages.Count;
                        }
                        catch (Exception)
                        {
                        }
                    }

                    String strSize = FileTools.FileSizeFormat(FileTools.GetFileSize(file));

                    UserFileInfo info = new UserFileInfo(this.seq, fileName, path, strSize, pageCount, 1, pageCount);
                    listView.Items.Add(info);
                    this.fileList.Add(info);
                    this.seq++;
                }
                // Collapsed gives the drop area's layout space to the list.
                DropArea.Visibility = Visibility.Collapsed;
                DataListView.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Creates the chosen folder if needed and saves it to config. Tasks dispatched afterwards
        /// write there.
        /// </summary>
        private void Choose_Folder_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CommonOpenFileDialog dialog = new CommonOpenFileDialog();
            dialog.IsFolderPicker = true;
            CommonFileDialogResult result = dialog.ShowDialog();

            if (result == CommonFileDialogResult.Ok)
            {
                outputDir.Text = dialog.FileName;
                if (!System.IO.Directory.Exists(dialog.FileName))
                {
                    System.IO.Directory.CreateDirectory(dialog.FileName);
                }
                ConfigTools.GetInstance().SetValue("Config.outputDir", dialog.FileName);
            }
        }

        private void Open_Folder_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The folder is opened only if it still exists.
            if (System.IO.Directory.Exists(this.outputDir.Text))
            {
                Process.Start(this.outputDir.Text);
            }
        }

        private void Open_Dir_PDF_File_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (System.IO.Directory.Exists(this.outputDir.Text))
            {
                Process.Start(this.outputDir.Text);
            }
        }

        /// <summary>
        /// Removal is refused while tasks are pending. Only the list view row is removed. fileList
        /// keeps the entry so seq stays a valid index into it.
        /// </summary>
        private void Remove_PDF_File_Click(object sender, System.Windows.RoutedEventArgs e)
        {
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
                Window parentWindow = Window.GetWindow(this);
                UserMessageBox dialog = new UserMessageBox("当前有任务正在处理!");
                dialog.Owner = parentWindow;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// Clears only the list view. fileList and seq are left as they are, so files added later
        /// get fresh IDs that still index fileList.
        /// </summary>
        private void Clear_PDF_File_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (taskList.Count == 0 && busyList.Count == 0)
            {
                listView.Items.Clear();
                DataListView.Visibility = Visibility.Collapsed;
                DropArea.Visibility = Visibility.Visible;
            }
            else
            {
                Window parentWindow = Window.GetWindow(this);
                UserMessageBox dialog = new UserMessageBox("当前有任务正在处理!");
                dialog.Owner = parentWindow;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// Queues every listed file, and login is required. Non-VIP users get a prompt: confirming
        /// opens the pay or login dialog and queues nothing. Declining falls through and queues the
        /// files, and the prompt says non-VIP users only get the first three pages.
        /// </summary>
        private void PDF_Convert_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (listView.Items.Count == 0)
            {
                Window parentWindow = Window.GetWindow(this);
                UserMessageBox dialog = new UserMessageBox("请先添加文件!");
                dialog.Owner = parentWindow;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                dialog.ShowDialog();
            }
            else 
            {
                if (listView.Items.Count > 0)
                {
                    UserManager u = UserManager.GetInstance();
                    if (!u.isLogin())
                    {
                        Window parentWindow = Window.GetWindow(this);
                        LoginDialog dialog = new LoginDialog(this.mainWindow);
                        dialog.Owner = parentWindow;
                        dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        dialog.ShowDialog();
                        return;
                    }
                    if (u.isVipAvailable != 1)
                    {
                        Window parentWindow = Window.GetWindow(this);
                        VipComfirmBox vipDialog = new VipComfirmBox("非VIP只能提取前三页!");
                        vipDialog.Owner = parentWindow;
                        vipDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        if (vipDialog.ShowDialog() ==  true)
                        {
                            if (u.isLogin())
                            {
                                parentWindow = Window.GetWindow(this);
                                PayDialog dialog = new PayDialog(this.mainWindow);
                                dialog.Owner = parentWindow;
                                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                dialog.ShowDialog();
                                return;
                            }
                            else
                            {
                                parentWindow = Window.GetWindow(this);
                                LoginDialog dialog = new LoginDialog(this.mainWindow);
                                dialog.Owner = parentWindow;
                                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                dialog.ShowDialog();
                                return;
                            }
                        }
                        
                    }
                    // The button stays disabled until both lists drain, so another click cannot
                    // queue while tasks are pending.
                    ConvertBtn.IsEnabled = false;
                    // The batch is added under the lock the worker uses, so the worker never sees
                    // a half-added batch.
                    Monitor.Enter(taskList);
                    for (int i = 0; i < listView.Items.Count; i++)
                    {
                        UserFileInfo fileInfo = (UserFileInfo)listView.Items[i];
                        bool found = false;
                        UserTask userTask = new UserTask();
                        userTask.taskID = fileInfo.seq;
                        // A file already waiting in taskList is not queued twice.
                        for (int j = 0; j < taskList.Count; j++)
                        {
                            if (taskList[j].taskID == userTask.taskID)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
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
        private void Button_Drop(object sender, System.Windows.DragEventArgs e)
        {
            String[] files = (String[])e.Data.GetData(DataFormats.FileDrop);
            if (files == null)
            {
                return;
            }
            int fileCounts = 0;
            foreach (var file in files)
            {
                int pos = file.LastIndexOf('\\');
                String fileName = file.Substring(pos + 1);
                String path = file.Substring(0, pos);

                pos = fileName.LastIndexOf('.');

                if (fileName.Substring(pos + 1).ToLower() == "pdf")
                {
                    // fileCounts counts the accepted PDFs. The view switches to the list only if
                    // at least one was added.
                    fileCounts++;
                    int pageCount = 0;
                    try
                    {
                        using (Aspose.Pdf.Document document = new Aspose.Pdf.Document(file))
                            pageCount = document.Pages.Count();
                    }
                    catch (Exception)
                    {
                    }
                    String strSize = FileTools.FileSizeFormat(FileTools.GetFileSize(file));

                    UserFileInfo info = new UserFileInfo(this.seq, fileName, path, strSize, pageCount, 1, pageCount);
                    listView.Items.Add(info);
                    this.fileList.Add(info);
                    this.seq++;
                }
            }
            if (fileCounts > 0)
            {
                DropArea.Visibility = Visibility.Collapsed;
                DataListView.Visibility = Visibility.Visible;
            }
        }
    }
}
