using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Threading;
using System.Reflection;
using NorneRio.Class;
using UserTools;
using NorneRio.DataModel;


namespace NorneRio.Views
{
    /// <summary>
    /// FileToPdf.xaml 的交互逻辑
    /// </summary>
    public partial class FileToPdf : UserControl
    {
        /// <summary>
        /// 定义委托
        /// </summary>
        private delegate void UpdateUIConvertStartDelegate(int taskID);
        /// <summary>
        /// The three delegates wrap the UI update methods so that callbacks arriving on another
        /// thread can run them through Dispatcher.Invoke.
        /// </summary>
        private delegate void UpdateUIConvertFinshDelegate(int taskID);
        private delegate void UpdateUIConvertFailedDelegate(int taskID);

        private MainWindow mainWindow;
        private Grid mainTab;
        /// <summary>
        /// This list only ever grows, so an entry's index always equals its seq. The worker uses
        /// seq as taskID to index it. Removing or clearing rows only touches listView, so these
        /// indexes stay valid.
        /// </summary>
        private List<UserFileInfo> fileList = new List<UserFileInfo>();
        /// <summary>
        /// taskList is also the lock object that guards both taskList and busyList.
        /// </summary>
        private List<UserTask> taskList = new List<UserTask>();
        /// <summary>
        /// Holds tasks handed to a converter that have not yet reported finished or failed. The
        /// worker keeps this at no more than 3.
        /// </summary>
        private List<UserTask> busyList = new List<UserTask>();

        /// <summary>
        /// The id for the next added file. It starts at 0 and grows by one for each entry added to
        /// fileList.
        /// </summary>
        private int seq;
        /// <summary>
        /// Only Btn_Back_Click sets this. The worker checks it at the top of each loop pass.
        /// </summary>
        private bool isExit;
        /// <summary>
        /// The worker reads this when it dispatches each task, so changing the format during a run
        /// only affects tasks not yet dispatched.
        /// </summary>
        public string docFormat;

        /// <summary>
        /// obj is the Grid whose content this view replaces when the user goes back.
        /// </summary>
        public FileToPdf(MainWindow mainWindow, Object obj)
        {
            InitializeComponent();
            this.mainWindow = mainWindow;
            this.seq = 0;
            this.docFormat = "word";
            this.mainTab = obj as Grid;

            // 初始化为文档目录
            string outputDir = ConfigTools.GetInstance().GetValue("Config.outputDir");
            // An empty setting falls back to Documents\NorneRio.
            if (outputDir.Length == 0)
            {
                outputDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                outputDir += "\\NorneRio";
            }
            if (!System.IO.Directory.Exists(outputDir))
            {
                System.IO.Directory.CreateDirectory(outputDir);
            }
            // The folder is saved back, so once this view has loaded the setting names a folder
            // that exists.
            ConfigTools.GetInstance().SetValue("Config.outputDir", outputDir);
            this.outputDir.Text = outputDir;

            // This is a background thread, so it does not keep the process alive. It loops until
            // isExit is set.
            Thread thread = new Thread(new ThreadStart(this.TaskThreadFunc));
            thread.IsBackground = true;
            thread.Start();
        }

        // 管理转换任务的线程
        public void TaskThreadFunc()
        {
            // Each pass dispatches at most one queued task. It polls once a second while the queue
            // is empty or three conversions are busy.
            while (!isExit)
            {
                Monitor.Enter(this.taskList);
                // This caps conversions at 3 at a time. The lock is released before sleeping so
                // the UI thread can queue or finish tasks in the meantime.
                if (this.taskList.Count == 0 || this.busyList.Count >= 3)
                {
                    Monitor.Exit(this.taskList);
                    Thread.Sleep(1000);
                    continue;
                }

                // 单次任务仅处理第一个
                UserTask task = this.taskList.First();

                // 任务塞到忙碌的队列
                this.busyList.Add(task);

                // 任务队列出队
                for (int i = 0; i < this.taskList.Count; i++)
                {
                    // The head of the queue matches at i = 0, so this removes the head.
                    if (task.taskID == this.taskList[i].taskID)
                    {
                        this.taskList.RemoveAt(i);
                        System.Console.WriteLine("taskList size: " + this.taskList.Count);
                        break;
                    }
                }

                // taskID is the seq and so the index into fileList: the third file added has seq 2
                // and is fileList[2]. It is read under the lock, so a page range chosen in the
                // page dialog is picked up.
                UserFileInfo fileInfo = this.fileList[task.taskID];
                Monitor.Exit(this.taskList);
                // The output folder is read per task, so a folder chosen during a run applies to
                // tasks dispatched after that.
                string outputDir = ConfigTools.GetInstance().GetValue("Config.outputDir");
                // The task stays in busyList until the Finish or Failed callback removes it by
                // taskID.
                new FileConvertPdf(this, fileInfo, outputDir, docFormat);
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree for an element of type T named childName. A null
        /// or empty childName returns the first T found. A null parent or no match returns null. A
        /// T whose name does not match is not searched into.
        /// </summary>
        public static T FindChildByName<T>(DependencyObject parent, string childName)
            where T : DependencyObject
        {
            // Confirm parent and childName are valid.
            if (parent == null)
            {
                return null;
            }

            T childOfChildren = null;

            // Get the number of children of this visual object.
            int nbrChilds = VisualTreeHelper.GetChildrenCount(parent);

            // Search in the children for the child object you're looking for.
            for (int i = 0; i < nbrChilds; i++)
            {
                // Retrieve the child.
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                // Confirm the child is not of type "T",
                // which is the expected type of the object.
                if (child as T == null)
                {
                    // If the child does not have the Type "T" as expected, search
                    // in the children of this child.
                    childOfChildren = FileToPdf.FindChildByName<T>(child, childName);

                    // If the child was found in the children of this child,
                    // then end the search and return the result.
                    if (childOfChildren != null) break;
                }
                // If the child is of the desired type "T",
                else if (!string.IsNullOrEmpty(childName))
                {
                    FrameworkElement frameworkElement = child as FrameworkElement;

                    // If the child is found with the right name
                    // then save this as a result.
                    if (frameworkElement != null && frameworkElement.Name == childName)
                    {
                        // Set the return value.
                        childOfChildren = (T)child;

                        // End the search.
                        break;
                    }
                }
                else
                {
                    // Return the result.
                    childOfChildren = (T)child;

                    // End the search.
                    break;
                }
            }

            return childOfChildren;
        }

        /// <summary>
        /// Depth-first search that returns the first descendant of type ChildType, or null.
        /// </summary>
        private ChildType FindVisualChild<ChildType>(DependencyObject obj)
            where ChildType : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                if (child != null && child is ChildType)
                    return child as ChildType;

                ChildType childOfChild = FindVisualChild<ChildType>(child);
                if (childOfChild != null)
                    return childOfChild;
            }
            return null;
        }

        public void CallBackUIConvertStart(int taskID)
        {
            System.Console.WriteLine(taskID);
            // Invoke runs the update on the UI thread and blocks the calling thread until the
            // update completes.
            this.Dispatcher.Invoke(new UpdateUIConvertStartDelegate(this.UpdateUIConvertStartAction), new Object[] { taskID });
        }

        public void CallBackUIConvertFinsh(int taskID)
        {
            System.Console.WriteLine(taskID);
            this.Dispatcher.Invoke(new UpdateUIConvertFinshDelegate(this.UpdateUIConvertFinshAction), new Object[] { taskID });
        }

        public void CallBackUIConvertFailed(int taskID)
        {
            System.Console.WriteLine(taskID);
            this.Dispatcher.Invoke(new UpdateUIConvertFailedDelegate(this.UpdateUIConvertFailedAction), new Object[] { taskID });
        }

        /// <summary>
        /// Finds the row whose seq equals taskID and shows only the in-progress image. If no row
        /// matches, nothing changes.
        /// </summary>
        public void UpdateUIConvertStartAction(int taskID)
        {
            UserFileInfo userFileInfo = null;
            bool bFind = false;
            for (int i = 0; i < this.listView.Items.Count; i++)
            {
                userFileInfo = (UserFileInfo)this.listView.Items[i];
                if (taskID == userFileInfo.seq)
                {
                    bFind = true;
                    break;
                }
            }

            if (bFind)
            {
                // The row's generated container holds the three status images named in its item
                // template.
                ListViewItem listViewItem = this.listView.ItemContainerGenerator.ContainerFromItem(userFileInfo) as ListViewItem;

                Image ConvertStatus = FindChildByName<Image>(listViewItem, "ConvertStatus");
                Image ConvertStatusSuccess = FindChildByName<Image>(listViewItem, "ConvertStatusSuccess");
                Image ConvertStatusFailed = FindChildByName<Image>(listViewItem, "ConvertStatusFailed");
                ConvertStatusSuccess.Visibility = Visibility.Hidden;
                ConvertStatusFailed.Visibility = Visibility.Hidden;
                ConvertStatus.Visibility = Visibility.Visible;
            }
        }

        public void UpdateUIConvertFinshAction(int taskID)
        {
            UserFileInfo userFileInfo = null;
            bool bFind = false;
            for (int i = 0; i < this.listView.Items.Count; i++)
            {
                userFileInfo = (UserFileInfo)this.listView.Items[i];
                if (taskID == userFileInfo.seq)
                {
                    bFind = true;
                    break;
                }
            }

            if (bFind)
            {
                ListViewItem listViewItem = this.listView.ItemContainerGenerator.ContainerFromItem(userFileInfo) as ListViewItem;
                Image ConvertStatus = FindChildByName<Image>(listViewItem, "ConvertStatus");
                Image ConvertStatusSuccess = FindChildByName<Image>(listViewItem, "ConvertStatusSuccess");
                Image ConvertStatusFailed = FindChildByName<Image>(listViewItem, "ConvertStatusFailed");
                ConvertStatus.Visibility = Visibility.Hidden;
                ConvertStatusFailed.Visibility = Visibility.Hidden;
                ConvertStatusSuccess.Visibility = Visibility.Visible;

                // 任务完成,移除
                Monitor.Enter(this.taskList);
                for (int i = 0; i < this.busyList.Count; i++)
                {
                    if (taskID == this.busyList[i].taskID)
                    {
                        this.busyList.RemoveAt(i);
                        break;
                    }
                }
                Monitor.Exit(this.taskList);
                System.Console.WriteLine("busyList size: " + this.busyList.Count);
            }

            // Convert is re-enabled only when nothing is queued and nothing is in progress.
            if (this.taskList.Count == 0 && this.busyList.Count == 0)
            {
                this.ConvertBtn.IsEnabled = true;
            }
        }

        /// <summary>
        /// Same as the finish path, but shows the failure image. A failed task also frees its busy
        /// slot.
        /// </summary>
        public void UpdateUIConvertFailedAction(int taskID)
        {
            UserFileInfo userFileInfo = null;
            bool bFind = false;
            for (int i = 0; i < this.listView.Items.Count; i++)
            {
                userFileInfo = (UserFileInfo)this.listView.Items[i];
                if (taskID == userFileInfo.seq)
                {
                    bFind = true;
                    break;
                }
            }

            if (bFind)
            {
                ListViewItem listViewItem = this.listView.ItemContainerGenerator.ContainerFromItem(userFileInfo) as ListViewItem;
                Image ConvertStatus = FindChildByName<Image>(listViewItem, "ConvertStatus");
                Image ConvertStatusSuccess = FindChildByName<Image>(listViewItem, "ConvertStatusSuccess");
                Image ConvertStatusFailed = FindChildByName<Image>(listViewItem, "ConvertStatusFailed");
                ConvertStatus.Visibility = Visibility.Hidden;
                ConvertStatusSuccess.Visibility = Visibility.Hidden;
                ConvertStatusFailed.Visibility = Visibility.Visible;

                // 任务完成,移除
                Monitor.Enter(this.taskList);
                for (int i = 0; i < this.busyList.Count; i++)
                {
                    if (taskID == this.busyList[i].taskID)
                    {
                        this.busyList.RemoveAt(i);
                        break;
                    }
                }
                Monitor.Exit(this.taskList);
                System.Console.WriteLine("busyList size: " + this.busyList.Count);
            }

            if (this.taskList.Count == 0 && this.busyList.Count == 0)
            {
                this.ConvertBtn.IsEnabled = true;
            }
        }

        private void Btn_Back_Click(object sender, RoutedEventArgs e)
        {
            // Leaving is allowed only when idle. Setting isExit ends the worker loop before the
            // view is replaced.
            if (this.taskList.Count == 0 && this.busyList.Count == 0)
            {
                this.isExit = true;
                this.mainTab.Children.Clear();
                this.mainTab.Children.Add(new PdfHome(mainWindow, mainTab));
            }
            else
            {
                Window window = Window.GetWindow(this);
                UserMessageBox userMessageBox = new UserMessageBox("当前有任务正在处理!");
                userMessageBox.Owner = window;
                userMessageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                userMessageBox.ShowDialog();
            }
        }

        private void Word_Convert_PDF_Checked(object sender, RoutedEventArgs e)
        {
            this.docFormat = "word";
        }

        private void Excel_Convert_PDF_Checked(object sender, RoutedEventArgs e)
        {
            this.docFormat = "excel";
        }

        private void PPT_Convert_PDF_Checked(object sender, RoutedEventArgs e)
        {
            this.docFormat = "ppt";
        }


        private void Choose_File_Page_Click(object sender, RoutedEventArgs e)
        {
            UserManager userManager = UserManager.GetInstance();
            // Choosing a page range is VIP-only. Confirming the prompt opens payment if logged in
            // and login otherwise. Either way, the range dialog is not shown.
            if (userManager.isVipAvailable != 1)
            {
                Window window = Window.GetWindow(this);
                VipCancelBox dialog = new VipCancelBox("该功能需要VIP会员才能使用!");
                dialog.Owner = window;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                bool res = (bool)dialog.ShowDialog();
                if (res == true)
                {
                    if (userManager.isLogin())
                    {
                        window = Window.GetWindow(this);
                        PayDialog payDialog = new PayDialog(mainWindow);
                        payDialog.Owner = window;
                        payDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        payDialog.ShowDialog();  
                    }
                    else
                    {
                        window = Window.GetWindow(this);
                        LoginDialog loginDlg = new LoginDialog(mainWindow);
                        loginDlg.Owner = window;
                        loginDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        loginDlg.ShowDialog();
                    }

                }
                return;
            }

            Window parent = Window.GetWindow(this);
            // The clicked button's DataContext is the row's UserFileInfo.
            UserFileInfo fileInfo = (sender as Button).DataContext as UserFileInfo;
            PdfPageChooseDialog pageDialog = new PdfPageChooseDialog(fileInfo);
            pageDialog.Owner = parent;
            pageDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if ((bool)pageDialog.ShowDialog())
            {
                // The dialog returns the updated entry. It replaces the entry with the same seq in
                // both listView and fileList, so the worker converts the chosen range.
                fileInfo = pageDialog.fileInfo;
                for (int i = 0; i < this.listView.Items.Count; i++)
                {
                    UserFileInfo currFileInfo = this.listView.Items[i] as UserFileInfo;
                    if (fileInfo.seq == currFileInfo.seq)
                    {
                        this.listView.Items[i] = fileInfo;
                        break;
                    }
                }
                for (int j = 0; j < this.fileList.Count; j++)
                {
                    UserFileInfo currFileInfo = this.fileList[j];
                    if (fileInfo.seq == currFileInfo.seq)
                    {
                        this.fileList[j] = fileInfo;
                        break;
                    }
                }
                // Refresh redraws the rows after the items are replaced.
                this.listView.Items.Refresh();
            }
        }

        private void Add_PDF_File_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Filter = "支持文件|*.doc;*.docx;*.xls;*.xlsx;*.ppt;*.pptx";
            openFileDialog.Multiselect = true;
            openFileDialog.AddExtension = true;
            openFileDialog.DereferenceLinks = true;
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string[] files = openFileDialog.FileNames;
                if (files.Length == 0)
                {
                    return;
                }

                foreach (string file in files)
                {
                    // Splits at the last backslash: C:\docs\a.docx gives fileName a.docx and
                    // filePath C:\docs.
                    int pos = file.LastIndexOf('\\');
                    string fileName = file.Substring(pos + 1);
                    string filePath = file.Substring(0, pos);
                    // If there is no dot, pos is -1 and ext becomes the whole file name.
                    pos = fileName.LastIndexOf('.');
                    // Stays 0 when the file cannot be opened. The entry is still added, with a
                    // range of 1..0.
                    int totalPages = 0;
                    string ext = fileName.Substring(pos + 1);
                    ext = ext.ToLower();
                    if (ext == "xls" || ext == "xlsx")
                    {
                        // The license is loaded from the embedded resource before each Aspose
                        // object is created for page counting.
                        Stream excelstr = Assembly.GetEntryAssembly().GetManifestResourceStream("NorneRio.License.key.lic");
                        Aspose.Cells.License excelLicense = new Aspose.Cells.License();
                        excelLicense.SetLicense(excelstr);

                        try
                        {
                            // For workbooks, the page count is the number of worksheets.
                            using (Aspose.Cells.Workbook workBook = new Aspose.Cells.Workbook(file))
                                totalPages = workBook.Worksheets.Count;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else if (ext == "doc" || ext == "docx")
                    {
                        Stream wordstr = Assembly.GetEntryAssembly().GetManifestResourceStream("NorneRio.License.key.lic");
                        Aspose.Words.License wordLicense = new Aspose.Words.License();
                        wordLicense.SetLicense(wordstr);

                        try
                        {
                            Aspose.Words.Document document = new Aspose.Words.Document(file);
                            totalPages = document.PageCount;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else if (ext == "ppt" || ext == "pptx")
                    {
                        Stream pptstr = Assembly.GetEntryAssembly().GetManifestResourceStream("NorneRio.License.key.lic");
                        Aspose.Slides.License pptLicense = new Aspose.Slides.License();
                        pptLicense.SetLicense(pptstr);

                        try
                        {
                            // For presentations, the page count is the number of slides.
                            using (Aspose.Slides.Presentation presentation = new Aspose.Slides.Presentation(file))
                                totalPages = presentation.Slides.Count;
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // 文件大小格式化1024为1KB
                    string fileSize = FileTools.FileSizeFormat(FileTools.GetFileSize(file));

                    // The default range is the whole document: a 12-page document gets 1..12.
                    int curPageStart = 1;
                    int curPageEnd = totalPages;
                    UserFileInfo fileInfo = new UserFileInfo(this.seq, fileName, filePath, fileSize, totalPages, curPageStart, curPageEnd);
                    this.listView.Items.Add(fileInfo);
                    this.fileList.Add(fileInfo);
                    // seq advances only after fileList.Add, which keeps it equal to the next
                    // fileList index.
                    this.seq++;
                }

                // Swaps the drop prompt for the list. Collapsed also frees the prompt's layout
                // space.
                this.DropArea.Visibility = Visibility.Collapsed;
                this.DataListView.Visibility = Visibility.Visible;
            }
        }

        private void Choose_Folder_Click(object sender, RoutedEventArgs e)
        {
            // The chosen folder is created if missing and saved, so tasks dispatched later write
            // there.
            var openDirFileDialog = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog();
            openDirFileDialog.IsFolderPicker = true;
            if (openDirFileDialog.ShowDialog() == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
            {
                this.outputDir.Text = openDirFileDialog.FileName;
                if (!System.IO.Directory.Exists(openDirFileDialog.FileName))
                {
                    System.IO.Directory.CreateDirectory(openDirFileDialog.FileName);
                }
                NorneRio.Class.ConfigTools.GetInstance().SetValue("Config.outputDir", openDirFileDialog.FileName);
            }
        }

        private void Open_Folder_Click(object sender, RoutedEventArgs e)
        {
            if (System.IO.Directory.Exists(this.outputDir.Text))
            {
                // Starting a folder path opens it in the system file browser.
                System.Diagnostics.Process.Start(this.outputDir.Text);
            }
        }
        private void Open_Dir_PDF_File_Click(object sender, RoutedEventArgs e)
        {
            if (System.IO.Directory.Exists(this.outputDir.Text))
            {
                System.Diagnostics.Process.Start(this.outputDir.Text);
            }
        }

        private void Remove_PDF_File_Click(object sender, RoutedEventArgs e)
        {
            // Only allowed when idle. The row leaves listView only; fileList keeps it so existing
            // seq indexes still match.
            if (this.taskList.Count == 0 && this.busyList.Count == 0)
            {
                UserFileInfo userFileInfo = (sender as Button).DataContext as UserFileInfo;
                this.listView.Items.Remove(userFileInfo);
                if (this.listView.Items.IsEmpty)
                {
                    this.DataListView.Visibility = Visibility.Collapsed;
                    this.DropArea.Visibility = Visibility.Visible;
                }
            }
            else
            {
                Window window = Window.GetWindow(this);
                UserMessageBox userMessageBox = new UserMessageBox("当前有任务正在处理!");
                userMessageBox.Owner = window;
                userMessageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                userMessageBox.ShowDialog();
            }
        }

        private void Clear_PDF_File_Click(object sender, RoutedEventArgs e)
        {
            if (this.taskList.Count == 0 && this.busyList.Count == 0)
            {
                // Clears only the visible list. fileList and seq keep growing, so files added
                // later get ids after the old ones.
                this.listView.Items.Clear();
                this.DataListView.Visibility = Visibility.Collapsed;
                this.DropArea.Visibility = Visibility.Visible;
            }
            else
            {
                Window window = Window.GetWindow(this);
                UserMessageBox userMessageBox = new UserMessageBox("当前有任务正在处理!");
                userMessageBox.Owner = window;
                userMessageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                userMessageBox.ShowDialog();
            }
        }

        private void PDF_Convert_Click(object sender, RoutedEventArgs e)
        {
            if (this.listView.Items.Count == 0)
            {
                Window window = Window.GetWindow(this);
                UserMessageBox userMessageBox = new UserMessageBox("请先添加文件!");
                userMessageBox.Owner = window;
                userMessageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                userMessageBox.ShowDialog();
                return;
            }

            if (this.listView.Items.Count > 0)
            {
                // 需要登录才能转换(不论free,vip,定制)
                UserManager userManager = UserManager.GetInstance();
                // Any conversion requires login.
                if (!userManager.isLogin())
                {
                    Window window = Window.GetWindow(this);
                    LoginDialog loginDlg = new LoginDialog(mainWindow);
                    loginDlg.Owner = window;
                    loginDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    loginDlg.ShowDialog();
                    return;
                }

                // 如果非VIP用户只能转换3页
                if (userManager.isVipAvailable != 1)
                {
                    // Non-VIP users are told that only the first three pages convert. Confirming
                    // opens payment or login and cancels this run. Declining continues.
                    Window window = Window.GetWindow(this);
                    VipComfirmBox vipDialog = new VipComfirmBox("非VIP会员只能转前三页!");
                    vipDialog.Owner = window;
                    vipDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    bool res = (bool)vipDialog.ShowDialog();
                    if (res == true)
                    {
                        if (userManager.isLogin())
                        {
                            window = Window.GetWindow(this);
                            PayDialog payDialog = new PayDialog(mainWindow);
                            payDialog.Owner = window;
                            payDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            payDialog.ShowDialog();
                        }
                        else
                        {
                            window = Window.GetWindow(this);
                            LoginDialog loginDlg = new LoginDialog(mainWindow);
                            loginDlg.Owner = window;
                            loginDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            loginDlg.ShowDialog();
                        }
                        return;
                    }
                }

                // Stays disabled until a finish or failed callback sees both lists empty.
                this.ConvertBtn.IsEnabled = false;

                // 添加任务列表,等待转换
                Monitor.Enter(this.taskList);
                // Queues every listed row under the lock. A seq already waiting in taskList is not
                // queued twice.
                for (int i = 0; i < this.listView.Items.Count; i++)
                {
                    UserFileInfo fileInfo = (UserFileInfo)this.listView.Items[i];
                    bool bExist = false;
                    UserTask task = new UserTask();
                    task.taskID = fileInfo.seq;
                    for (int j = 0; j < this.taskList.Count; j++)
                    {
                        if (this.taskList[j].taskID == task.taskID)
                        {
                            bExist = true;
                            break;
                        }
                    }

                    if (bExist == false)
                    {
                        this.taskList.Add(task);
                    }
                }
                Monitor.Exit(this.taskList);
            }
        }

        private void Button_Drop(object sender, DragEventArgs e)
        {
            // files is null when the drop carries no file list.
            string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
            if (files == null)
            {
                return;
            }

            int realFileCnt = 0;
            foreach (string file in files)
            {
                int pos = file.LastIndexOf('\\');
                string fileName = file.Substring(pos + 1);
                string filePath = file.Substring(0, pos);
                pos = fileName.LastIndexOf('.');
                int totalPages = 0;
                string ext = fileName.Substring(pos + 1);
                ext = ext.ToLower();

                // Files with unsupported extensions are skipped and not counted.
                if (ext != "xls" && ext != "xlsx" && ext != "doc" && ext != "docx" && ext != "ppt" && ext != "pptx")
                {
                    continue;
                }

                realFileCnt++;

                if (ext == "xls" || ext == "xlsx")
                {
                    Stream excelstr = Assembly.GetEntryAssembly().GetManifestResourceStream("NorneRio.License.key.lic");
                    Aspose.Cells.License excelLicense = new Aspose.Cells.License();
                    excelLicense.SetLicense(excelstr);

                    try
                    {
                        using (Aspose.Cells.Workbook workBook = new Aspose.Cells.Workbook(file))
                            totalPages = workBook.Worksheets.Count;
                    }
                    catch (Exception)
                    {
                    }
                }
                else if (ext == "doc" || ext == "docx")
                {
                    Stream wordstr = Assembly.GetEntryAssembly().GetManifestResourceStream("NorneRio.License.key.lic");
                    Aspose.Words.License wordLicense = new Aspose.Words.License();
                    wordLicense.SetLicense(wordstr);

                    try
                    {
                        Aspose.Words.Document document = new Aspose.Words.Document(file);
                        totalPages = document.PageCount;
                    }
                    catch (Exception)
                    {
                    }
                }
                else if (ext == "ppt" || ext == "pptx")
                {
                    Stream pptstr = Assembly.GetEntryAssembly().GetManifestResourceStream("NorneRio.License.key.lic");
                    Aspose.Slides.License pptLicense = new Aspose.Slides.License();
                    pptLicense.SetLicense(pptstr);

                    try
                    {
                        using (Aspose.Slides.Presentation presentation = new Aspose.Slides.Presentation(file))
                            totalPages = presentation.Slides.Count;
                    }
                    catch (Exception)
                    {
                    }
                }

                // 文件大小格式化1024为1KB
                string fileSize = FileTools.FileSizeFormat(FileTools.GetFileSize(file));

                int curPageStart = 1;
                int curPageEnd = totalPages;
                UserFileInfo fileInfo = new UserFileInfo(this.seq, fileName, filePath, fileSize, totalPages, curPageStart, curPageEnd);
                this.listView.Items.Add(fileInfo);
                this.fileList.Add(fileInfo);
                this.seq++;
            }

            // The list is shown only if at least one file was accepted.
            if (realFileCnt > 0)
            {
                this.DropArea.Visibility = Visibility.Collapsed;
                this.DataListView.Visibility = Visibility.Visible;
            }
        }

    }
}
