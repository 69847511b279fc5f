using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using NorneRio.Class;
using System.Windows.Forms;
using MessageBox = System.Windows.Forms.MessageBox;
using NorneRio.DataModel;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace NorneRio.Views
{
    /// <summary>
    /// PdfToFile.xaml 的交互逻辑
    /// </summary>
    public partial class PdfToFile : System.Windows.Controls.UserControl
    {
        private MainWindow mainWindow;
        private Grid mainTab;

        /// <summary>
        /// Entries are only ever appended, never removed, so an entry's index equals its seq. The
        /// worker relies on this when it reads fileList[taskID].
        /// </summary>
        private List<UserFileInfo> fileList = new List<UserFileInfo>();
        /// <summary>
        /// taskList is also the lock object that guards busyList. Any code touching either list
        /// takes Monitor on taskList.
        /// </summary>
        private List<UserTask> taskList = new List<UserTask>();
        /// <summary>
        /// Holds tasks handed to a converter that have not yet reported back. The worker keeps at
        /// most 3 here, and only the finish and failed UI callbacks remove entries.
        /// </summary>
        private List<UserTask> busyList = new List<UserTask>();

        /// <summary>
        /// Id for the next added file. It starts at 0, goes up by one per listed file and is never
        /// reused, even after the rows are removed.
        /// </summary>
        private int seq;
        /// <summary>
        /// Set only by the back button. The worker checks it once per pass, so an idle worker stops
        /// within about one 1000 ms sleep.
        /// </summary>
        private bool isExit;

        /// <summary>
        /// Read by the worker when a task is dequeued, not when it is queued. Switching the type
        /// mid-batch changes the format of the files not yet started.
        /// </summary>
        public string docFormat;

        /// <summary>
        /// Builds the view, shows the Word options to match the "doc" default, resolves the output
        /// folder and starts the queue worker.
        /// </summary>
        public PdfToFile(MainWindow mainWindow, Object obj)
        {
            this.InitializeComponent();

            this.mainWindow = mainWindow;

            //默认类型为doc
            ConvertTypeTab.Children.Clear();
            ConvertTypeTab.Children.Add(new Pdf2WordType(this));

            seq = 0;
            docFormat = "doc";

            mainTab = obj as Grid;

            //配置文件初始化
            string outputDirVal = ConfigTools.GetInstance().GetValue("Config.outputDir");
            // An empty setting falls back to a NorneRio folder under the user's documents folder,
            // which is then created and saved.
            if (outputDirVal.Length == 0)
            {
                // For example, a documents path of C:\Users\x\Documents gives
                // C:\Users\x\Documents\NorneRio.
                string outputDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                outputDir += "\\NorneRio";

                if (!Directory.Exists(outputDir))
                {
                    Directory.CreateDirectory(outputDir);
                }

                ConfigTools.GetInstance().SetValue("Config.outputDir", outputDir);

                this.outputDir.Text = outputDir;
            }
            else
            {
                // A saved folder that was deleted since is recreated, so the converter always gets
                // an existing directory.
                if (!Directory.Exists(outputDirVal))
                {
                    Directory.CreateDirectory(outputDirVal);
                }
                ConfigTools.GetInstance().SetValue("Config.outputDir", outputDirVal);

                this.outputDir.Text = outputDirVal;
            }

            // A background thread, so it does not keep the process alive once the UI closes.
            Thread thread = new Thread(new ThreadStart(TaskThreadFunc));
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Queue worker. It takes the oldest waiting task, marks it busy and starts a converter,
        /// with at most 3 running at once. When there is no work or no free slot it sleeps and
        /// polls again.
        /// </summary>
        public void TaskThreadFunc()
        {
            while (!isExit)
            {
                Monitor.Enter(taskList);
                // The lock is released before sleeping so the UI thread can queue tasks and free
                // busy slots in the meantime.
                if (taskList.Count == 0 || busyList.Count >= 3)
                {
                    Monitor.Exit(taskList);
                    Thread.Sleep(1000);
                    continue;
                }

                //摘取第一个任务
                UserTask nowTask = taskList.First();
                // The task is added to busyList before it leaves taskList, both under the same
                // lock. This way the back and remove checks never see both lists empty while a
                // file is in flight.
                busyList.Add(nowTask);
                for (int i = 0; i < taskList.Count; i++)
                {
                    if (nowTask.taskID == taskList[i].taskID)
                    {
                        taskList.RemoveAt(i);
                        Console.WriteLine("taskList size: " + taskList.Count.ToString());
                        break;
                    }
                }

                // Looked up by index while the lock is still held. This works only because
                // fileList index equals seq.
                UserFileInfo fileInfo = fileList[nowTask.taskID];
                // Released before the conversion starts, because the UI callbacks need this lock
                // to free the busy slot.
                Monitor.Exit(taskList);
                // Read per task, so an output folder changed mid-batch applies to the files
                // dequeued after the change.
                string toDir = ConfigTools.GetInstance().GetValue("Config.outputDir");

                // The worker keeps no reference to the converter. Its busy slot is freed only when
                // the converter calls CallBackUIConvertFinsh or CallBackUIConvertFailed.
                new PdfConvertFile(this, fileInfo, toDir, docFormat);
            }
        }

        //后退
        private void Btn_Back_Click(object sender, RoutedEventArgs e)
        {
            // Leaving is allowed only with no queued or running task. Setting isExit ends the
            // worker loop before this view is replaced.
            if(taskList.Count == 0 && busyList.Count == 0){
                isExit = true;
                mainTab.Children.Clear();
                mainTab.Children.Add(new PdfHome(mainWindow, mainTab));
            }
            else
            {

                Window window = Window.GetWindow(this);
                UserMessageBox ubox = new UserMessageBox("当前有任务正在处理!");
                ubox.Owner = window;
                ubox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                ubox.ShowDialog();
            }
        }

        //拖拽文件区响应
        private void Drop_file_event(object sender, RoutedEventArgs e)
        {

        }

        //点击选择文件夹
        private void Choose_Folder_Click(object sender, RoutedEventArgs e)
        {
            CommonOpenFileDialog dialogOpenDir = new CommonOpenFileDialog();
            dialogOpenDir.IsFolderPicker = true;

            // A chosen folder is shown, created if needed and saved. The worker reads the saved
            // value, not the text box.
            if (dialogOpenDir.ShowDialog() == CommonFileDialogResult.Ok)
            {
                this.outputDir.Text = dialogOpenDir.FileName;

                if (!Directory.Exists(dialogOpenDir.FileName))
                {
                    Directory.CreateDirectory(dialogOpenDir.FileName);
                }

                ConfigTools.GetInstance().SetValue("Config.outputDir", dialogOpenDir.FileName);
            }
        }

        //点击打开文件夹
        private void Open_Folder_Click(object sender, RoutedEventArgs e)
        {
            // Passing a directory path to Process.Start opens it in the shell.
            if (Directory.Exists(outputDir.Text))
            {
                System.Diagnostics.Process.Start(outputDir.Text);
            }
        }

        //添加PDF文件按钮
        private void Add_PDF_File_Click(object sender, RoutedEventArgs ev)
        {
            OpenFileDialog dialog = new OpenFileDialog();

            dialog.Filter = "支持文件|*.pdf";
            dialog.Multiselect = true;
            dialog.AddExtension = true;
            dialog.DereferenceLinks = true;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string[] files = dialog.FileNames;
                int count = files.Length;
                if (count != 0)
                {
                    foreach (var filePath in files)
                    {
                        // Splits at the last backslash: C:\a\b.pdf gives the name b.pdf and the
                        // folder C:\a.
                        int pos = filePath.LastIndexOf('\\');
                        string fileName = filePath.Substring(pos + 1);
                        string fileDir = filePath.Substring(0, pos);
                        // Stays 0 if Aspose cannot open the file. Such a file is still listed,
                        // with the page range 1..0.
                        int pageSum = 0;
                        try
                        {
                            using (Aspose.Pdf.Document doc = new Aspose.Pdf.Document(filePath))
                                pageSum = doc.Pages.Count();
                        }
                        catch (Exception)
                        {
                        }
                        string fileSize = FileTools.FileSizeFormat(FileTools.GetFileSize(filePath));
                        int fromPage = 1, toPage = pageSum;

                        UserFileInfo fileInfo = new UserFileInfo(seq, fileName, fileDir, fileSize, pageSum, fromPage, toPage);

                        // Added to both lists under the same seq, which keeps fileList index equal
                        // to seq.
                        listView.Items.Add(fileInfo);
                        fileList.Add(fileInfo);
                        seq++;
                    }

                    DropArea.Visibility = Visibility.Hidden;
                    DataListView.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Depth-first search for the first T whose Name equals childName, or the first T at all
        /// when childName is null or empty. Returns null when there is no match or the parent is
        /// null.
        /// </summary>
        public static T FindChildByName<T>(DependencyObject parent, string childName)
                       where T : DependencyObject
        {
            if (parent == null)
                return null;

            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                // Only elements that are not T are searched further down. A T with a different
                // name is skipped together with everything inside it.
                if (!(child is T))
                {
                    foundChild = FindChildByName<T>(child, childName);

                    if (foundChild != null)
                        break;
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

        //根据TYPE查找子控件
        private ChildType FindVisualChild<ChildType>(DependencyObject obj)
              where ChildType : DependencyObject
        {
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

        //转换前ui
        public void CallBackUIConvertStart(int taskID)
        {
            Console.WriteLine(taskID);
            this.Dispatcher.Invoke(new UpdateUIConvertStartDelegate(this.UpdateUIConvertStartAction), new object[] { taskID });
        }

        //转换后ui成功
        public void CallBackUIConvertFinsh(int taskID)
        {
            //taskID作为更新ui的回调参数
            Console.WriteLine(taskID);
            this.Dispatcher.Invoke(new UpdateUIConvertFinshDelegate(this.UpdateUIConvertFinshAction), new object[] { taskID });

        }

        //转换后ui失败
        public void CallBackUIConvertFailed(int taskID)
        {
            //taskID作为更新ui的回调参数
            Console.WriteLine(taskID);
            this.Dispatcher.Invoke(new UpdateUIConvertFailedDelegate(this.UpdateUIConvertFailedAction), new object[] { taskID });

        }

        //转换开始更新ui
        public void UpdateUIConvertStartAction(int taskID)
        {
            UserFileInfo nowObject = null;
            bool flag = false;
            for (int i = 0; i < listView.Items.Count; i++)
            {
                nowObject = (UserFileInfo)listView.Items[i];
                if (taskID == nowObject.seq)
                {
                    flag = true;
                    break;
                }
            }
            if (flag)
            {
                System.Windows.Controls.ListViewItem listViewItem = listView.ItemContainerGenerator.ContainerFromItem(nowObject) as System.Windows.Controls.ListViewItem;
                Image statusImg = FindChildByName<Image>(listViewItem, "ConvertStatus");
                Image statusImgSuccess = FindChildByName<Image>(listViewItem, "ConvertStatusSuccess");
                Image statusImgFailed = FindChildByName<Image>(listViewItem, "ConvertStatusFailed");

                statusImgSuccess.Visibility = Visibility.Hidden;
                statusImgFailed.Visibility = Visibility.Hidden;

                statusImg.Visibility = Visibility.Visible;
            }
        }

        //转换结束更新ui成功
        public void UpdateUIConvertFinshAction(int taskID)
        {
            UserFileInfo nowObject = null;
            bool flag = false;
            for (int i = 0; i < listView.Items.Count; i++)
            {
                nowObject = (UserFileInfo)listView.Items[i];
                if (taskID == nowObject.seq)
                {
                    flag = true;
                    break;
                }
            }
            if (flag)
            {
                System.Windows.Controls.ListViewItem listViewItem = listView.ItemContainerGenerator.ContainerFromItem(nowObject) as System.Windows.Controls.ListViewItem;
                Image statusImg = FindChildByName<Image>(listViewItem, "ConvertStatus");
                Image statusImgSuccess = FindChildByName<Image>(listViewItem, "ConvertStatusSuccess");
                Image statusImgFailed = FindChildByName<Image>(listViewItem, "ConvertStatusFailed");

                statusImg.Visibility = Visibility.Hidden;
                statusImgFailed.Visibility = Visibility.Hidden;

                statusImgSuccess.Visibility = Visibility.Visible;

                // Same lock as the worker, since busyList is shared with it.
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
            // The convert button comes back only once nothing is waiting or running.
            if (taskList.Count == 0 && busyList.Count == 0)
            {
                ConvertBtn.IsEnabled = true;
            }
        }

        //转换结束更新ui失败
        public void UpdateUIConvertFailedAction(int taskID)
        {
            UserFileInfo nowObject = null;
            bool flag = false;
            for (int i = 0; i < listView.Items.Count; i++)
            {
                nowObject = (UserFileInfo)listView.Items[i];
                if (taskID == nowObject.seq)
                {
                    flag = true;
                    break;
                }
            }
            if (flag)
            {
                System.Windows.Controls.ListViewItem listViewItem = listView.ItemContainerGenerator.ContainerFromItem(nowObject) as System.Windows.Controls.ListViewItem;
                Image statusImg = FindChildByName<Image>(listViewItem, "ConvertStatus");
                Image statusImgSuccess = FindChildByName<Image>(listViewItem, "ConvertStatusSuccess");
                Image statusImgFailed = FindChildByName<Image>(listViewItem, "ConvertStatusFailed");

                statusImg.Visibility = Visibility.Hidden;
                statusImgSuccess.Visibility = Visibility.Hidden;

                statusImgFailed.Visibility = Visibility.Visible;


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
        /// <summary>
        /// Typed delegates so that Dispatcher.Invoke can bind the int argument.
        /// </summary>
        private delegate void UpdateUIConvertStartDelegate(int taskID);
        private delegate void UpdateUIConvertFinshDelegate(int taskID);
        private delegate void UpdateUIConvertFailedDelegate(int taskID);

        //点击选择页面
        private void Choose_PDF_Page_Click(object sender, RoutedEventArgs e)
        {
            UserManager userManager = UserManager.GetInstance();
            if (userManager.isVipAvailable != 1)
            {
                Window window = Window.GetWindow(this);
                VipCancelBox vbox = new VipCancelBox("该功能需要VIP会员才能使用!");
                vbox.Owner = window;
                vbox.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                if (vbox.ShowDialog().Value == true)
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
                        LoginDialog loginDialog = new LoginDialog(mainWindow);
                        loginDialog.Owner = window;
                        loginDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        loginDialog.ShowDialog();
                    }

                }
            }
            else
            {
                Window window = Window.GetWindow(this);
                UserFileInfo nowObject = (sender as System.Windows.Controls.Button).DataContext as UserFileInfo;

                PdfPageChooseDialog pageDialog = new PdfPageChooseDialog(nowObject);
                pageDialog.Owner = window;
                pageDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                if (pageDialog.ShowDialog().Value == true)
                {
                    // The dialog's result replaces the entry with the same seq in both listView
                    // and fileList. This keeps fileList index equal to seq.
                    nowObject = pageDialog.fileInfo;

                    for (int i = 0; i < listView.Items.Count; i++)
                    {
                        UserFileInfo nowFile = listView.Items[i] as UserFileInfo;
                        if (nowObject.seq == nowFile.seq)
                        {
                            listView.Items[i] = nowObject;
                            break;
                        }
                    }

                    for (int i = 0; i < fileList.Count; i++)
                    {
                        UserFileInfo nowFile = fileList[i];
                        if (nowObject.seq == nowFile.seq)
                        {
                            fileList[i] = nowObject;
                            break;
                        }
                    }
                    listView.Items.Refresh();
                }
            }
        }

        //打开指定文件单
        private void Open_Dir_PDF_File_Click(object sender, RoutedEventArgs e)
        {
            if (Directory.Exists(outputDir.Text))
            {
                System.Diagnostics.Process.Start(outputDir.Text);
            }
        }

        //删除单个文件
        private void Remove_PDF_File_Click(object sender, RoutedEventArgs e)
        {
            // Rows can change only when no task is queued or running, because the callbacks find
            // rows by seq. Only listView loses the entry; fileList keeps it, so indexes stay
            // aligned.
            if (taskList.Count == 0 && busyList.Count == 0)
            {
                UserFileInfo nowObject = (sender as System.Windows.Controls.Button).DataContext as UserFileInfo;
                listView.Items.Remove(nowObject);
                if (listView.Items.IsEmpty)
                {

                    DataListView.Visibility = Visibility.Hidden;
                    DropArea.Visibility = Visibility.Visible;

                }
            }
            else
            {

                Window window = Window.GetWindow(this);
                UserMessageBox ubox = new UserMessageBox("当前有任务正在处理!");
                ubox.Owner = window;
                ubox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                ubox.ShowDialog();
            }

        }

        //删除全部文件
        private void Clear_PDF_File_Click(object sender, RoutedEventArgs e)
        {
            // Same rule as single removal: the list is cleared only when idle, and fileList keeps
            // its entries.
            if (taskList.Count == 0 && busyList.Count == 0)
            {
                listView.Items.Clear();
                DataListView.Visibility = Visibility.Hidden;
                DropArea.Visibility = Visibility.Visible;
            }

            else
            {
                Window window = Window.GetWindow(this);
                UserMessageBox ubox = new UserMessageBox("当前有任务正在处理!");
                ubox.Owner = window;
                ubox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                ubox.ShowDialog();
            }

        }

        private void PDF_Convert_Word_Checked(object sender, RoutedEventArgs e)
        {
            // This guard covers a Checked event raised while InitializeComponent runs, before
            // ConvertTypeTab is assigned.
            if (ConvertTypeTab != null)
            {
                this.docFormat = "doc";

                ConvertTypeTab.Children.Clear();
                ConvertTypeTab.Children.Add(new Pdf2WordType(this));
            }
        }

        private void PDF_Convert_Excel_Checked(object sender, RoutedEventArgs e)
        {
            if (ConvertTypeTab != null)
            {
                this.docFormat = "xls";

                ConvertTypeTab.Children.Clear();
                ConvertTypeTab.Children.Add(new Pdf2ExcelType(this));
            }
        }

        private void PDF_Convert_PPT_Checked(object sender, RoutedEventArgs e)
        {
            if (ConvertTypeTab != null)
            {
                this.docFormat = "ppt";

                ConvertTypeTab.Children.Clear();
                ConvertTypeTab.Children.Add(new Pdf2PptType(this));
            }
        }

        private void PDF_Convert_TXT_Checked(object sender, RoutedEventArgs e)
        {
            if (ConvertTypeTab != null)
            {
                this.docFormat = "txt";

                ConvertTypeTab.Children.Clear();
                ConvertTypeTab.Children.Add(new Pdf2TxtType(this));
            }
        }

        private void PDF_Convert_Html_Checked(object sender, RoutedEventArgs e)
        {
            if (ConvertTypeTab != null)
            {
                this.docFormat = "html";

                ConvertTypeTab.Children.Clear();
                ConvertTypeTab.Children.Add(new Pdf2HtmlType(this));
            }
        }

        private void PDF_Convert_Click(object sender, RoutedEventArgs e)
        {
            // An empty list is refused before any login or VIP check.
            if (listView.Items.Count == 0)
            {
                Window window = Window.GetWindow(this);
                UserMessageBox ubox = new UserMessageBox("请先添加文件!");
                ubox.Owner = window;
                ubox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                ubox.ShowDialog();
            }
            else
            {
                //判断用户是否登陆或者是VIP会员
                UserManager userManager = UserManager.GetInstance();
                if (!userManager.isLogin())
                {
                    Window window = Window.GetWindow(this);
                    LoginDialog loginDialog = new LoginDialog(mainWindow);
                    loginDialog.Owner = window;
                    loginDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    loginDialog.ShowDialog();
                    // Without a login nothing is queued.
                    return;
                }
                // For non-VIP users, confirming the prompt opens payment or login and stops here.
                // Declining falls through and queues the files.
                if (userManager.isVipAvailable != 1)
                {
                    Window window = Window.GetWindow(this);
                    VipComfirmBox vbox = new VipComfirmBox("非VIP会员只能转前三页!");
                    vbox.Owner = window;
                    vbox.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                    if (vbox.ShowDialog().Value == true)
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
                            LoginDialog loginDialog = new LoginDialog(mainWindow);
                            loginDialog.Owner = window;
                            loginDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            loginDialog.ShowDialog();
                        }

                        return;
                    }
                }

                // The button stays disabled until both lists drain, so only one batch is queued at
                // a time.
                ConvertBtn.IsEnabled = false;
                Monitor.Enter(taskList);
                for (int i = 0; i < listView.Items.Count; i++)
                {
                    UserFileInfo fileInfo = (UserFileInfo)listView.Items[i];
                    bool flag = false;
                    UserTask task = new UserTask();
                    task.taskID = fileInfo.seq;
                    // Skips a file whose seq is already waiting in taskList, so a file is not
                    // queued twice.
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
                        this.taskList.Add(task);
                    }
                }
                Monitor.Exit(taskList);

            }
        }




        private void Button_Drop(object sender, System.Windows.DragEventArgs e)
        {
            // GetData returns null when the dragged data is not a file list.
            string[] files = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop);
            if (files == null)
            {
                return;
            }

            int legalCount = 0;

            foreach (var filePath in files)
            {
                int pos = filePath.LastIndexOf('\\');
                string fileName = filePath.Substring(pos + 1);
                string fileDir = filePath.Substring(0, pos);
                pos = fileName.LastIndexOf('.');
                // Case-insensitive extension check: Report.PDF is accepted and a.docx is skipped
                // without a message.
                if (fileName.Substring(pos + 1).ToLower() == "pdf")
                {
                    legalCount++;

                    int pageSum = 0;
                    try
                    {
                        using (Aspose.Pdf.Document doc = new Aspose.Pdf.Document(filePath))
                            pageSum = doc.Pages.Count();
                    }
                    catch (Exception)
                    {
                    }
                    string fileSize = FileTools.FileSizeFormat(FileTools.GetFileSize(filePath));
                    int fromPage = 1, toPage = pageSum;

                    UserFileInfo fileInfo = new UserFileInfo(seq, fileName, fileDir, fileSize, pageSum, fromPage, toPage);

                    listView.Items.Add(fileInfo);
                    fileList.Add(fileInfo);
                    seq++;
                }

            }
            // The drop area is hidden only if at least one PDF was added.
            if (legalCount > 0)
            {
                DropArea.Visibility = Visibility.Hidden;
                DataListView.Visibility = Visibility.Visible;
            }
        }
    }
}
