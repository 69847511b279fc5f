using Aspose.Pdf;
using NorneRio.Class;
using NorneRio.DataModel;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Image = System.Windows.Controls.Image;
using VerticalAlignment = System.Windows.VerticalAlignment;

namespace NorneRio.Views
{

    public partial class ImageToPdf : UserControl
    {
        // Main window 
        private MainWindow mainWindow;

        private Grid mainTab;
        // task sequence
        private int seq;

        // the view was left: the task thread ends
        private bool isExit;

        // mark if merge pdf docs
        public bool isMerge;

        // manage user info, transfer to another task
        private List<UserFileInfo> fileList = new List<UserFileInfo>();

        // manage task
        private List<UserTask> taskList = new List<UserTask>();

        //当前正在处理的任务列表
        private List<UserTask> busyList = new List<UserTask>();

        public ImageToPdf(MainWindow mainWindow,  object obj)
        {
            InitializeComponent();

            this.mainWindow = mainWindow;

            seq = 0;

            isMerge = false;

            mainTab = obj as Grid;

            // config output directory
            string outputDirConfig = ConfigTools.GetInstance().GetValue("Config.outputDir");
            // An empty setting falls back to a NorneRio folder under the user's Personal folder.
            if (0 == outputDirConfig.Length)
            {
                outputDirConfig = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                outputDirConfig += "\\NorneRio";   
            }
            if (!Directory.Exists(outputDirConfig))
            {
                Directory.CreateDirectory(outputDirConfig);
            }
            // Write the resolved folder back, because the worker thread reads the setting rather
            // than the text box.
            ConfigTools.GetInstance().SetValue("Config.outputDir", outputDirConfig);
            outputDir.Text = outputDirConfig;

            // A background thread does not keep the process alive after the window closes.
            new Thread(TaskThreadFunc) { IsBackground = true }.Start();

        }

        public void TaskThreadFunc()
        {
            while (true)
            {
                Monitor.Enter(taskList);
                // Sleep while the queue is empty or three conversions are already running. The
                // one-second timeout re-checks isExit and the counts, so the thread still wakes
                // without a Pulse.
                while (taskList.Count == 0 || busyList.Count >= 3)
                {
                    if (isExit)
                    {
                        Monitor.Exit(taskList);
                        return;
                    }
                    Monitor.Wait(taskList, 1000);
                }

                if (isMerge == false)
                {
                    //将任务分出去执行 使用任务队列
                    UserTask task = taskList.First();
                    // The task is moved to busyList while the lock is still held. That way the
                    // "busy < 3" check never sees a task that is in neither list.
                    busyList.Add(task);
                    for (int j = 0; j < taskList.Count; ++j)
                        if (task.taskID == taskList[j].taskID)
                        {
                            taskList.RemoveAt(j);
                            Console.WriteLine("taskList size: " + taskList.Count);
                            break;
                        }

                    // fileList is indexed by taskID. This holds because seq is used as the id and
                    // incremented with every fileList.Add, so seq always equals that item's
                    // position. Items are never removed from fileList, so the indexes stay valid.
                    UserFileInfo userFileInfo = fileList[task.taskID];
                    // Release the lock before converting. The UI thread takes the same lock to
                    // free busy slots, and the callbacks use Dispatcher.Invoke, which blocks until
                    // the UI thread has run them; holding the lock across them could stall both
                    // threads.
                    Monitor.Exit(taskList);
                    // The output folder is read when each task starts, so choosing a new folder
                    // affects tasks that have not yet started.
                    string destPath = ConfigTools.GetInstance().GetValue("Config.outputDir");
                    // The busy slot taken above is freed only when UpdateUIConvertFinshAction or
                    // UpdateUIConvertFailedAction runs for this taskID.
                    new ImageConvertPdf(this, userFileInfo, destPath);
                }
                else
                {
                    // Merge mode does not use busyList. All queued images go into one document,
                    // and the whole queue is cleared afterwards.
                    Monitor.Exit(taskList);

                    //读取嵌入的License资源
                    Stream stream = Assembly.GetEntryAssembly().GetManifestResourceStream("NorneRio.License.key.lic");

                    //构造License，并调用setLicense方法设置License文件
                    Aspose.Pdf.License license = new Aspose.Pdf.License();
                    // The licence is applied before the Document is created, on every merge.
                    license.SetLicense(stream);

                    string destPath = ConfigTools.GetInstance().GetValue("Config.outputDir");

                    //创建一个空的PDF文档
                    Document destDoc = new Document();
                    // The name is unique to the second. Two merges finishing within the same
                    // second would target the same file name.
                    string currentTime = DateTime.Now.ToString("yyyyMMddHHmmss");
                    string mergePDFName = "图片合并PDF-" + currentTime + ".pdf";

                    for (int i = 0; i < taskList.Count; ++i)
                    {
                        UserTask task = taskList[i];
                        UserFileInfo userFileInfo = fileList[task.taskID];
                        // Each row is shown as started and then finished as soon as its image is
                        // added to the document, before the document is saved.
                        SingleUIConvertStart(userFileInfo.seq);
                        Aspose.Pdf.Image destImage = new Aspose.Pdf.Image();
                        destImage.File = userFileInfo.filePath + "\\" + userFileInfo.fileName;
                        destDoc.Pages.Add().Paragraphs.Add(destImage);
                        SingleUIConvertFinsh(userFileInfo.seq);
                    }

                    //将合并后的文档并保存到输出目录
                    try
                    {
                        // If the save fails, every queued row is switched to the failed state. No
                        // merged file is produced.
                        destDoc.Save(destPath + "\\" + mergePDFName);
                    }
                    catch (Exception)
                    {
                        for (int i = 0; i < taskList.Count; ++i)
                            CallBackUIConvertFailed(taskList[i].taskID);
                    }
                    // The queue is cleared whether or not the save succeeded. The convert button
                    // is then re-enabled.
                    taskList.Clear();
                    MergeUIConvertFinsh();
                    destDoc.Dispose();
                    // stream is null when the embedded resource is not found, hence the
                    // null-conditional dispose.
                    stream?.Dispose();
                }
            }
        }

        /// <summary>
        /// 返回 MainWindow 页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Back_Click(object sender, RoutedEventArgs e)
        {
            //切换页面
            if (taskList.Count == 0 && busyList.Count == 0)
            {
                // Leaving is allowed only with nothing queued or running. isExit makes the worker
                // thread return at its next wake-up, within about a second.
                isExit = true;
                mainTab.Children.Clear();
                mainTab.Children.Add(new PdfHome(mainWindow, mainTab));
            }
            else
            {
                Window owner = Window.GetWindow(this);
                var messageBox = new UserMessageBox("当前有任务正在处理!")
                {
                    Owner = owner,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                messageBox.ShowDialog();

            }
        }

        private void Image_Convert_PDF_NOT_Merge_Type_Checked(object sender, RoutedEventArgs e)
        {
            isMerge = false;
        }

        private void Image_Convert_PDF_Merge_Type_Checked(object sender, RoutedEventArgs e)
        {
            isMerge = true;
        }

        /// <summary>
        /// 选择图片文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Add_PDF_File_Click(object sender, RoutedEventArgs e)
        {
            // Each chosen file gets the next seq as its id and is appended to both the list view
            // and fileList. This keeps seq equal to the file's fileList index.
            System.Windows.Forms.OpenFileDialog openFD = new System.Windows.Forms.OpenFileDialog();
            openFD.Filter = "支持文件|*.jpg;*.jpeg;*png;*bmp;*.tiff;*.emf";
            openFD.Multiselect = true;
            openFD.AddExtension = true;
            openFD.DereferenceLinks = true;
            if (openFD.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                foreach (string filePath in openFD.FileNames)
                {
                    // The path is split at its last backslash into folder and file name. This
                    // expects at least one backslash; LastIndexOf returns -1 without one.
                    int index = filePath.LastIndexOf('\\');
                    string fileName = filePath.Substring(index + 1);
                    string directory = filePath.Substring(0, index);
                    int pageCount = 0;
                    string fileSizeStr = FileTools.FileSizeFormat(FileTools.GetFileSize(filePath));


                    int startPage = 0;
                    int endPage = 0;
                    UserFileInfo userFileInfo = new UserFileInfo(seq, fileName, directory, fileSizeStr, pageCount, startPage, endPage);
                    listView.Items.Add(userFileInfo);
                    fileList.Add(userFileInfo);
                    ++seq;
                }
                DropArea.Visibility = Visibility.Hidden;
                DataListView.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 列表中往上移一列
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_MoveUp_Click(object sender, RoutedEventArgs e)
        {
            // Rows are matched by seq, not by reference. The first row cannot move up, so the
            // method returns early.
            UserFileInfo currentFile = (sender as System.Windows.Controls.Button).DataContext as UserFileInfo;
            UserFileInfo swapFile = null;
            UserFileInfo iterFile;
            UserFileInfo foundFile = null;
            bool isFind = false;
            int currentIndex = 0;
            for (int i = 0; i < listView.Items.Count; ++i)
            {
                iterFile = (UserFileInfo)listView.Items[i];
                if (currentFile.seq == iterFile.seq)
                {
                    isFind = true;
                    foundFile = iterFile;
                    currentIndex = i;
                    if (i == 0)
                    {
                        return;
                    }
                    swapFile = (UserFileInfo)listView.Items[i - 1];
                    break;
                }
            }
            if (isFind)
            {
                listView.Items[currentIndex] = swapFile;
                listView.Items[currentIndex - 1] = foundFile;
                listView.Items.Refresh();
            }
        }

        /// <summary>
        /// 列表中往下移一列
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_MoveDown_Click(object sender, RoutedEventArgs e)
        {
            UserFileInfo currentFile = (sender as System.Windows.Controls.Button).DataContext as UserFileInfo;
            UserFileInfo swapFile = null;
            UserFileInfo iterFile;
            UserFileInfo foundFile = null;
            bool isFind = false;
            int currentIndex = 0;
            for (int i = 0; i < listView.Items.Count; ++i)
            {
                iterFile = (UserFileInfo)listView.Items[i];
                if (currentFile.seq == iterFile.seq)
                {
                    isFind = true;
                    foundFile = iterFile;
                    currentIndex = i;
                    // Advancing i here means the last row returns unchanged, and swapFile is the
                    // following row.
                    if (++i == listView.Items.Count) { return; }
                    swapFile = (UserFileInfo)listView.Items[i];
                    break;
                }
            }
            if (isFind)
            {
                listView.Items[currentIndex] = swapFile;
                listView.Items[currentIndex + 1] = foundFile;
                listView.Items.Refresh();
            }

        }

        /// <summary>
        /// 选择转换后文件夹存放路径
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Choose_Folder_Click(object sender, RoutedEventArgs e)
        {
            //选择文件夹
            CommonOpenFileDialog dialog = new CommonOpenFileDialog();
            // A chosen folder is created if needed and saved to the setting, so later tasks write
            // there.
            dialog.IsFolderPicker = true;//是否选择文件夹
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

        /// <summary>
        /// 打开转换后文件夹
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Open_Folder_Click(object sender, RoutedEventArgs e)
        {
            if (Directory.Exists(outputDir.Text))
            {
                // 不要用explorer.exe来打开文件夹  其打开时自动有个curdir路径 
                Process.Start(outputDir.Text);
            }
        }

        /// <summary>
        /// 打开转换后文件夹
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Open_Dir_PDF_File_Click(object sender, RoutedEventArgs e)
        {
            if (Directory.Exists(outputDir.Text))
            {
                Process.Start(outputDir.Text);
            }
        }

        /// <summary>
        /// 移除列表中该PDF文件链接
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Remove_PDF_File_Click(object sender, RoutedEventArgs e)
        {
            // Rows can be removed only while idle. They leave the list view but stay in fileList,
            // so existing seq indexes remain valid.
            if (taskList.Count == 0 && busyList.Count == 0)
            {
                UserFileInfo userFileInfo = (sender as System.Windows.Controls.Button).DataContext as UserFileInfo;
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
                var messageBox = new UserMessageBox("当前有任务正在处理!")
                {
                    Owner = owner,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                messageBox.ShowDialog();
            }
        }

        /// <summary>
        /// 清空列表中所有文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Clear_PDF_File_Click(object sender, RoutedEventArgs e)
        {
            // Clearing is likewise allowed only while nothing is queued or running; fileList and
            // seq are not reset.
            if (taskList.Count == 0 && busyList.Count == 0)
            {
                listView.Items.Clear();
                DataListView.Visibility = Visibility.Hidden;
                DropArea.Visibility = Visibility.Visible;
            }
            else
            {
                Window owner = Window.GetWindow(this);
                var messageBox = new UserMessageBox("当前有任务正在处理!")
                {
                    Owner = owner,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                messageBox.ShowDialog();
            }
        }

        /// <summary>
        /// 开始转换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PDF_Convert_Click(object sender, RoutedEventArgs e)
        {
            if (listView.Items.Count == 0)
            {
                Window owner = Window.GetWindow(this);
                var messageBox = new UserMessageBox("请先添加文件!")
                {
                    Owner = owner,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                messageBox.ShowDialog();
            }
            else
            {
                if (listView.Items.Count > 0)
                {

                    UserManager um = UserManager.GetInstance();
                    if (!um.isLogin())
                    {
                        Window owner = Window.GetWindow(this);
                        new LoginDialog(mainWindow)
                        {
                            Owner = owner,
                            WindowStartupLocation = WindowStartupLocation.CenterOwner
                        }.ShowDialog();
                        return;
                    }
                    // Non-VIP users get a confirm box. Accepting opens payment, or login if the
                    // session has ended, and nothing is converted. Declining falls through and
                    // queues only the first two rows.
                    if (um.isVipAvailable != 1)
                    {
                        Window owner = Window.GetWindow(this);
                        var vipBox = new VipComfirmBox("非VIP会员只能转前2张图片!")
                        {
                            Owner = owner,
                            WindowStartupLocation = WindowStartupLocation.CenterOwner
                        };
                        var result = vipBox.ShowDialog();
                        if (result != null && (bool)result)
                        {
                            if (um.isLogin())
                            {
                                new PayDialog(mainWindow)
                                {
                                    Owner = owner,
                                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                                }.ShowDialog();
                                return;
                            }
                            else
                            {
                                new LoginDialog(mainWindow)
                                {
                                    Owner = owner,
                                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                                }.ShowDialog();
                                return;
                            }
                        }
                    }

                    // The button stays disabled until a finish or failure callback sees both lists
                    // empty, or a merge completes.
                    ConvertBtn.IsEnabled = false;

                    // Enqueue under the same lock the worker waits on, so it never sees a
                    // half-filled queue.
                    Monitor.Enter(taskList);
                    // Tasks are queued in the list's current order. The move-up and move-down
                    // buttons therefore set the conversion order and, in merge mode, the page
                    // order.
                    for (int i = 0; i < listView.Items.Count; ++i)
                    {
                        UserFileInfo userFileInfo = (UserFileInfo)listView.Items[i];
                        //创建任务
                        bool taskExist = false;
                        UserTask task = new UserTask();
                        task.taskID = userFileInfo.seq;
                        // Non-VIP limit: only list positions 0 and 1 are queued. With five rows,
                        // tasks for rows 0 and 1 are added and rows 2 to 4 are skipped.
                        if (um.isVipAvailable != 1 && i >= 2)
                        {
                            break;
                        }
                        // A row whose taskID is already queued is not added again.
                        for (int k = 0; k < taskList.Count; ++k)
                            if (taskList[k].taskID == task.taskID)
                            {
                                taskExist = true;
                                break;
                            }
                        if (!taskExist)
                        {
                            taskList.Add(task);
                        }

                    }
                    Monitor.Exit(taskList);
                }
            }
            return;

        }
        private delegate void UpdateUIConvertFailedDelegate(int taskID);

        /// <summary>
        /// 转换失败
        /// </summary>
        /// <param name="taskID"></param>
        public void CallBackUIConvertFailed(int taskID)
        {
            //在UI线程更新UI
            Console.WriteLine(taskID);
            // Dispatcher.Invoke runs the update on the UI thread and blocks the calling thread
            // until it returns.
            Dispatcher.Invoke(new UpdateUIConvertFailedDelegate(UpdateUIConvertFailedAction), taskID);
        }

        public void SingleUIConvertStart(int taskID)
        {
            Console.WriteLine(taskID);
            Dispatcher.Invoke(new UpdateUIConvertStartDelegate(UpdateUIConvertStartAction), taskID);
        }

        public void SingleUIConvertFinsh(int taskID)
        {
            Console.WriteLine(taskID);
            Dispatcher.Invoke(new UpdateUIConvertFinshDelegate(UpdateUISingleFinshAction), taskID);
        }

        public void MergeUIConvertFinsh()
        {
            Dispatcher.Invoke(new UpdateUIMergeConvertFinshDelegate(UpdateUIMergeFinshAction));
        }

        private delegate void UpdateUIMergeConvertFinshDelegate();
        public void UpdateUIMergeFinshAction()
        {
            ConvertBtn.IsEnabled = true;
        }

        public void UpdateUISingleFinshAction(int taskID)
        {
            UserFileInfo userFileInfo = null;
            bool isFind = false;

            //找到任务对应的表格行
            for (int i = 0; i < listView.Items.Count; ++i)
            {
                userFileInfo = (UserFileInfo)listView.Items[i];
                if (taskID == userFileInfo.seq)
                {
                    isFind = true;
                    break;
                }
            }

            //更新转换状态
            if (isFind)
            {

                // ContainerFromItem returns null when the row has no generated container.
                // FindChildByName returns null for a null parent.
                ListViewItem listViewItem = listView.ItemContainerGenerator.ContainerFromItem(userFileInfo) as ListViewItem;
                //获取控件
                Image statusImg = ImageToPdf.FindChildByName<Image>(listViewItem, "ConvertStatus");
                Image statusImgSuccess = ImageToPdf.FindChildByName<Image>(listViewItem, "ConvertStatusSuccess");
                Image statusImgFail = ImageToPdf.FindChildByName<Image>(listViewItem, "ConvertStatusFailed");
                //成功
                statusImg.Visibility = Visibility.Hidden;
                statusImgFail.Visibility = Visibility.Hidden;
                statusImgSuccess.Visibility = Visibility.Visible;
            }

        }

        private delegate void UpdateUIConvertStartDelegate(int taskID);

        /// <summary>
        /// 开始转换
        /// </summary>
        /// <param name="taskID"></param>
        public void CallBackUIConvertStart(int taskID)
        {
            //在UI线程更新UI
            Console.WriteLine(taskID);
            Dispatcher.Invoke(new UpdateUIConvertStartDelegate(UpdateUIConvertStartAction), taskID);
        }

        private delegate void UpdateUIConvertFinshDelegate(int taskID);
        /// <summary>
        /// 转换成功
        /// </summary>
        /// <param name="taskID"></param>
        public void CallBackUIConvertFinsh(int taskID)
        {
            //在UI线程更新UI
            Console.WriteLine(taskID);
            Dispatcher.Invoke(new UpdateUIConvertFinshDelegate(UpdateUIConvertFinshAction), taskID);
        }

        public void UpdateUIConvertStartAction(int taskID)
        {
            UserFileInfo userFileInfo = null;
            bool isFind = false;

            //找到任务对应的表格行
            for (int i = 0; i < listView.Items.Count; ++i)
            {
                userFileInfo = (UserFileInfo)listView.Items[i];
                if (taskID == userFileInfo.seq)
                {
                    isFind = true;
                    break;
                }
            }

            //开始转换
            if (isFind)
            {

                ListViewItem listViewItem = listView.ItemContainerGenerator.ContainerFromItem(userFileInfo) as ListViewItem;
                //获取控件
                Image statusImg = ImageToPdf.FindChildByName<Image>(listViewItem, "ConvertStatus");
                Image statusImgSuccess = ImageToPdf.FindChildByName<Image>(listViewItem, "ConvertStatusSuccess");
                Image statusImgFail = ImageToPdf.FindChildByName<Image>(listViewItem, "ConvertStatusFailed");
                //开始
                statusImgFail.Visibility = Visibility.Hidden;
                statusImgSuccess.Visibility = Visibility.Hidden;
                statusImg.Visibility = Visibility.Visible;
            }
        }

        public void UpdateUIConvertFinshAction(int taskID)
        {
            UserFileInfo userFileInfo = null;
            bool isFind = false;

            //找到任务对应的表格行
            for (int i = 0; i < listView.Items.Count; ++i)
            {
                userFileInfo = (UserFileInfo)listView.Items[i];
                if (taskID == userFileInfo.seq)
                {
                    isFind = true;
                    break;
                }
            }

            //更新转换状态
            if (isFind)
            {
                ListViewItem listViewItem = listView.ItemContainerGenerator.ContainerFromItem(userFileInfo) as ListViewItem;
                //获取控件
                Image statusImg = ImageToPdf.FindChildByName<Image>(listViewItem, "ConvertStatus");
                Image statusImgSuccess = ImageToPdf.FindChildByName<Image>(listViewItem, "ConvertStatusSuccess");
                Image statusImgFail = ImageToPdf.FindChildByName<Image>(listViewItem, "ConvertStatusFailed");
                //成功
                statusImg.Visibility = Visibility.Hidden;
                statusImgFail.Visibility = Visibility.Hidden;
                statusImgSuccess.Visibility = Visibility.Visible;

                //释放任务
                Monitor.Enter(taskList);
                // busyList is changed under the taskList lock because the worker reads
                // busyList.Count in its wait condition.
                for (int k = 0; k < busyList.Count; ++k)
                    if (taskID == busyList[k].taskID)
                    {
                        busyList.RemoveAt(k);
                        break;
                    }
                Monitor.Exit(taskList);

                Console.WriteLine("busyList size: " + busyList.Count);
            }

            //完成转换状态
            if (taskList.Count == 0 && busyList.Count == 0)
            {
                // Re-enable converting only when nothing is queued and nothing is running. A
                // single finished task leaves the button disabled while others remain.
                ConvertBtn.IsEnabled = true;
            }

        }

        public void UpdateUIConvertFailedAction(int taskID)
        {
            UserFileInfo userFileInfo = null;
            bool isFind = false;

            //找到任务对应的表格行
            for (int i = 0; i < listView.Items.Count; ++i)
            {
                userFileInfo = (UserFileInfo)listView.Items[i];
                if (taskID == userFileInfo.seq)
                {
                    isFind = true;
                    break;
                }
            }

            //更新转换状态
            if (isFind)
            {
                ListViewItem listViewItem = listView.ItemContainerGenerator.ContainerFromItem(userFileInfo) as ListViewItem;
                //获取控件
                Image statusImg = ImageToPdf.FindChildByName<Image>(listViewItem, "ConvertStatus");
                Image statusImgSuccess = ImageToPdf.FindChildByName<Image>(listViewItem, "ConvertStatusSuccess");
                Image statusImgFail = ImageToPdf.FindChildByName<Image>(listViewItem, "ConvertStatusFailed");
                //失败
                statusImg.Visibility = Visibility.Hidden;
                statusImgSuccess.Visibility = Visibility.Hidden;
                statusImgFail.Visibility = Visibility.Visible;

                //释放任务
                Monitor.Enter(taskList);
                for (int k = 0; k < busyList.Count; ++k)
                    if (taskID == busyList[k].taskID)
                    {
                        busyList.RemoveAt(k);
                        break;
                    }
                Monitor.Exit(taskList);

                Console.WriteLine("busyList size: " + busyList.Count);
            }

            //完成转换状态
            if (taskList.Count == 0 && busyList.Count == 0)
            {
                ConvertBtn.IsEnabled = true;
            }
        }
        //查找子控件
        public static T FindChildByName<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            // Depth-first search for the first element of type T whose Name equals childName; with
            // an empty childName, the first element of type T is returned.
            if (parent == null) return null;
            T childControl = null;

            int childNumber = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childNumber; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                childControl = child as T;

                if (childControl == null)
                {
                    childControl = FindChildByName<T>(child, childName);
                    if (childControl != null)
                        break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    // An element of type T with a different name is passed over without searching
                    // its own descendants.
                    var frameworkElement = child as FrameworkElement;
                    if (frameworkElement != null && frameworkElement.Name == childName)
                    {
                        childControl = (T)child;
                        break;
                    }
                    else
                        continue;
                }
                else
                {
                    childControl = (T)child;
                    break;
                }
            }

            return childControl;
        }

        //根据类型查找子控件
        private ChildType FindVisualChild<ChildType>(DependencyObject obj) where ChildType : DependencyObject
        {
            // Depth-first search that returns the first descendant of type ChildType, or null if
            // none is found.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);

                if (child != null && child is ChildType)
                {
                    return child as ChildType;
                }
                else
                {
                    var childOfChild = FindVisualChild<ChildType>(child);

                    if (childOfChild != null)
                    {
                        return childOfChild;
                    }
                }
            }

            return null;
        }

        //拖动文件到窗口中
        private void Button_Drop(object sender, System.Windows.DragEventArgs e)
        {
            //获取拖动的文件
            string[] filePathList = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop);
            // Drops that carry no file list are ignored.
            if (filePathList == null)
            {
                return;
            }

            int fileNum = 0;
            foreach (string filePath in filePathList)
            {
                int index = filePath.LastIndexOf('\\');
                string fileName = filePath.Substring(index + 1);
                string directory = filePath.Substring(0, index);

                // Only the text after the last dot is checked, lower-cased, so "Photo.JPG" gives
                // "jpg". A name with no dot keeps its whole name as the suffix, and so normally is
                // not accepted.
                index = fileName.LastIndexOf('.');
                string suffix = fileName.Substring(index + 1);
                suffix = suffix.ToLower();//全部变成小写 保证相同的后缀都是相同的大小写
                if (suffix == "jpg" || suffix == "jpeg" || suffix == "png" || suffix == "bmp" || suffix == "tiff" || suffix == "emf")
                {
                    fileNum += 1;
                    int pageCount = 0;
                    string fileSizeStr = FileTools.FileSizeFormat(FileTools.GetFileSize(filePath));
                    int startPage = 0;
                    int endPage = 0;
                    UserFileInfo userFileInfo = new UserFileInfo(seq, fileName, directory, fileSizeStr, pageCount, startPage, endPage);
                    listView.Items.Add(userFileInfo);
                    fileList.Add(userFileInfo);
                    ++seq;
                }
            }
            // The list view is shown only if at least one dropped file had an accepted extension.
            if (fileNum > 0)
            {
                DropArea.Visibility = Visibility.Hidden;
                DataListView.Visibility = Visibility.Visible;
            }
        }
    }
}
