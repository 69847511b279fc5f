using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading;
using Microsoft.WindowsAPICodePack.Dialogs;
using NorneRio.Class;
using NorneRio.DataModel;
using System.Diagnostics;

namespace NorneRio.Views
{
    public partial class PdfToImage : UserControl
    {
        private MainWindow mainWindow;
        private Grid mainTab;

        /// <summary>
        /// Entries are only ever appended, so an entry's index equals its seq, which the worker
        /// uses as fileList[taskID].
        /// </summary>
        private List<DataModel.UserFileInfo> fileList = new List<UserFileInfo>();
        /// <summary>
        /// Also the lock object for busyList; both lists are touched only inside Monitor on
        /// taskList.
        /// </summary>
        private List<UserTask> taskList = new List<UserTask>();
        /// <summary>
        /// Tasks handed to a converter that have not yet reported back. Capped at 3 by the worker.
        /// </summary>
        private List<UserTask> busyList = new List<UserTask>();
        // 编号
        private int seq;
        /// <summary>
        /// Set by the back button. The worker sees it within about one 1000 ms sleep.
        /// </summary>
        private bool isExit;
        /// <summary>
        /// Image type read by the worker at dequeue time, so changing it mid-batch affects the
        /// files not yet started.
        /// </summary>
        public string docFormat;

        public PdfToImage(MainWindow mainWindow, object obj)
		{
            this.InitializeComponent();
            this.mainWindow = mainWindow;
            seq = 0;
            docFormat = "png";
            this.mainTab = obj as Grid;
            // An empty setting falls back to documents\NorneRio. Either way the folder is created
            // if missing and the value is saved back.
            string outputDir = ConfigTools.GetInstance().GetValue("Config.outputDir");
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
            // A background thread, so it does not keep the process alive.
            Thread thread = new Thread(new ThreadStart(this.TaskThreadFunc));
            thread.IsBackground = true;
            thread.Start();
        }

        private delegate void UpdateUIConvertStartDelegate(int taskID);
        private delegate void UpdateUIConvertFinshDelegate(int taskID);
        private delegate void UpdateUIConvertFailedDelegate(int taskID);

        /// <summary>
        /// Queue worker. It takes the oldest task, keeps at most 3 running, and polls once a second
        /// when idle or full.
        /// </summary>
        public void TaskThreadFunc()
        {
            while(!isExit)
            {
                Monitor.Enter(taskList);
                if(taskList.Count == 0 || busyList.Count >= 3)
                {
                    Monitor.Exit(taskList);
                    Thread.Sleep(1000);
                    continue;
                }
                UserTask userTask = taskList.First();
                // The task is marked busy before it leaves taskList, under one lock, so it is
                // never absent from both lists.
                busyList.Add(userTask);
                for(int i = 0;i < taskList.Count;i++)
                {
                    if(userTask.taskID == taskList[i].taskID)
                    {
                        taskList.RemoveAt(i);
                        Console.WriteLine("taskList size: " + taskList.Count);
                        break;
                    }
                }
                // Index lookup that depends on fileList index equal to seq.
                UserFileInfo userFileInfo = fileList[userTask.taskID];
                // Released before the conversion starts, because the UI callbacks take this lock
                // to free the busy slot.
                Monitor.Exit(taskList);
                String rootOutput = ConfigTools.GetInstance().GetValue("Config.outputDir");
                // The busy slot is freed only by the converter's finish or failed callback.
                new PdfConvertImage(this, userFileInfo, rootOutput, docFormat);
            }
        }

        /// <summary>
        /// Depth-first search for the first T named childName, or the first T when the name is
        /// empty. A T with another name is not searched inside.
        /// </summary>
        public static T FindChildByName<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null) return null;

            T childObj = null;

            int childCount = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < childCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                if (child is T)
                {
                    if (!string.IsNullOrEmpty(childName))
                    {
                        if ((child is FrameworkElement) && ((child as FrameworkElement).Name == childName))
                        {
                            childObj = (T)child;

                            break;
                        }
                        else
                        {
                            continue;
                        }
                    }

                    childObj = (T)child;

                    break;
                }
                else
                {
                    childObj = FindChildByName<T>(child, childName);

                    if (childObj != null)
                    {
                        break;
                    }
                }
            }

            return childObj;
        }

        /// <summary>
        /// Returns the first descendant of type ChildType in depth-first, pre-order, or null.
        /// </summary>
        private ChildType FindVisualChild<ChildType>(DependencyObject obj)
            where ChildType : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is ChildType)
                {
                    return (ChildType)child;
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
        /// Called from the converter's thread. Invoke blocks it until the UI update has run.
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
        /// Finds the row for taskID by seq and shows only the in-progress icon.
        /// </summary>
        public void UpdateUIConvertStartAction(int taskID)
        {
            UserFileInfo userFileInfo = null;
            Boolean findFile = false;
            for (int i = 0;i < listView.Items.Count;i++)
            {
                userFileInfo = (UserFileInfo)listView.Items[i];
                if (taskID == userFileInfo.seq)
                {
                    findFile = true;
                    break;
                }
            }
            if(findFile)
            {
                ListViewItem listItem = listView.ItemContainerGenerator.ContainerFromItem(userFileInfo) as ListViewItem;
                Image ConvertStatus = PdfToImage.FindChildByName<Image>(listItem, "ConvertStatus");
                Image ConvertStatusSuccess = PdfToImage.FindChildByName<Image>(listItem, "ConvertStatusSuccess");
                Image ConvertStatusFailed = PdfToImage.FindChildByName<Image>(listItem, "ConvertStatusFailed");

                ConvertStatusSuccess.Visibility = Visibility.Hidden;
                ConvertStatusFailed.Visibility = Visibility.Hidden;
                ConvertStatus.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Shows the success icon and frees the busy slot under the worker's lock.
        /// </summary>
        public void UpdateUIConvertFinshAction(int taskID)
        {
            UserFileInfo userFileInfo = null;
            Boolean findFile = false;
            for (int i = 0; i < listView.Items.Count; i++)
            {
                userFileInfo = (UserFileInfo)listView.Items[i];
                if (taskID == userFileInfo.seq)
                {
                    findFile = true;
                    break;
                }
            }
            if (findFile)
            {
                ListViewItem listItem = listView.ItemContainerGenerator.ContainerFromItem(userFileInfo) as ListViewItem;
                Image ConvertStatus = PdfToImage.FindChildByName<Image>(listItem, "ConvertStatus");
                Image ConvertStatusSuccess = PdfToImage.FindChildByName<Image>(listItem, "ConvertStatusSuccess");
                Image ConvertStatusFailed = PdfToImage.FindChildByName<Image>(listItem, "ConvertStatusFailed");

                ConvertStatus.Visibility = Visibility.Hidden;
                ConvertStatusFailed.Visibility = Visibility.Hidden;
                ConvertStatusSuccess.Visibility = Visibility.Visible;
                Monitor.Enter(taskList);
                for (int i = 0;i < busyList.Count;i++)
                {
                    if(taskID == busyList[i].taskID)
                    {
                        busyList.RemoveAt(i);
                        break;
                    }
                }
                Monitor.Exit(taskList);
                Console.WriteLine("busyList size: " + busyList.Count);
            }
            // The convert button is re-enabled only when no task is waiting or running.
            if(taskList.Count == 0 && busyList.Count == 0)
            {
                ConvertBtn.IsEnabled = true;
            }
        }

        /// <summary>
        /// Shows the failed icon and frees the busy slot under the worker's lock, the same way as
        /// the success path.
        /// </summary>
        public void UpdateUIConvertFailedAction(int taskID)
        {
            UserFileInfo userFileInfo = null;
            Boolean findFile = false;
            for (int i = 0; i < listView.Items.Count; i++)
            {
                userFileInfo = (UserFileInfo)listView.Items[i];
                if (taskID == userFileInfo.seq)
                {
                    findFile = true;
                    break;
                }
            }
            if (findFile)
            {
                ListViewItem listItem = listView.ItemContainerGenerator.ContainerFromItem(userFileInfo) as ListViewItem;
                Image ConvertStatus = PdfToImage.FindChildByName<Image>(listItem, "ConvertStatus");
                Image ConvertStatusSuccess = PdfToImage.FindChildByName<Image>(listItem, "ConvertStatusSuccess");
                Image ConvertStatusFailed = PdfToImage.FindChildByName<Image>(listItem, "ConvertStatusFailed");

                ConvertStatus.Visibility = Visibility.Hidden;
                ConvertStatusSuccess.Visibility = Visibility.Hidden;
                ConvertStatusFailed.Visibility = Visibility.Visible;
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


        private void Btn_Back_Click(object sender, RoutedEventArgs e)
		{
            // Leaving is allowed only when idle. isExit ends the worker loop.
            if (taskList.Count == 0 && busyList.Count == 0)
            {
                this.isExit = true;
                this.mainTab.Children.Clear();
                this.mainTab.Children.Add(new Views.PdfHome(this.mainWindow, this.mainTab));
            }
            else
            {
                Window owner = Window.GetWindow(this);
                new UserMessageBox("当前有任务正在处理!") { Owner = owner, WindowStartupLocation = WindowStartupLocation.CenterOwner }.ShowDialog();
            }
		}


        /// <summary>
        /// These handlers only set the extension passed to the converter. The worker picks it up
        /// per task.
        /// </summary>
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

        private void PDF_Convert_Image_GIF_Checked(object sender, RoutedEventArgs e)
        {
            docFormat = "gif";
        }

        private void PDF_Convert_Image_TIFF_Checked(object sender, RoutedEventArgs e)
        {
            docFormat = "tiff";
        }

        private void PDF_Convert_Image_EMF_Checked(object sender, RoutedEventArgs e)
        {
            docFormat = "emf";
        }


        /// <summary>
        /// VIP only. For others, confirming the prompt opens payment or login and nothing else
        /// happens.
        /// </summary>
        private void Choose_PDF_Page_Click(object sender, RoutedEventArgs e)
        {
            UserManager userManager = UserManager.GetInstance();
            if (userManager.isVipAvailable != 1)
            {
                Window owner = Window.GetWindow(this);
                if (new VipCancelBox("该功能需要VIP会员才能使用!") { Owner = owner, WindowStartupLocation = WindowStartupLocation.CenterOwner }.ShowDialog().Value)
                {
                    if (userManager.isLogin())
                    {
                        owner = Window.GetWindow(this);
                        new PayDialog(this.mainWindow) { Owner = owner, WindowStartupLocation = WindowStartupLocation.CenterOwner }.ShowDialog();
                    }
                    else
                    {
                        owner = Window.GetWindow(this);
                        new LoginDialog(this.mainWindow) { Owner = owner, WindowStartupLocation = WindowStartupLocation.CenterOwner }.ShowDialog();
                    }
                }
                return;
            }
            Window window = Window.GetWindow(this);
            UserFileInfo fileInfo = (sender as Button).DataContext as UserFileInfo;
            PdfPageChooseDialog pdfPageChooseDialog = new PdfPageChooseDialog(fileInfo);
            pdfPageChooseDialog.Owner = window;
            pdfPageChooseDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (pdfPageChooseDialog.ShowDialog().Value)
            {
                // The edited info replaces the same seq in listView and fileList, keeping fileList
                // index equal to seq.
                fileInfo = pdfPageChooseDialog.fileInfo;
                for(int i = 0;i < listView.Items.Count;i++)
                {
                    UserFileInfo tmp = listView.Items[i] as UserFileInfo;
                    if(fileInfo.seq == tmp.seq)
                    {
                        listView.Items[i] = fileInfo;
                        break;
                    }
                }
                for(int i = 0;i < fileList.Count;i++)
                {
                    UserFileInfo tmp = fileList[i];
                    if(fileInfo.seq == tmp.seq)
                    {
                        fileList[i] = fileInfo;
                        break;
                    }
                }
                this.listView.Items.Refresh();
            }
        }

        /// <summary>
        /// Adds the picked files with seq ids. A file Aspose cannot open is listed with 0 pages and
        /// the range 1..0.
        /// </summary>
        private void Add_PDF_File_Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
			openFileDialog.Filter = "支持文件|*.pdf";
            openFileDialog.Multiselect = true;
            openFileDialog.AddExtension = true;
            openFileDialog.DereferenceLinks = true;
			if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
                foreach (String item in openFileDialog.FileNames)
                {
                    // Splits at the last backslash: C:\a\b.pdf gives b.pdf and C:\a.
                    int pos = item.LastIndexOf('\\');
                    String fileName = item.Substring(pos + 1);
                    String filePath = item.Substring(0, pos);
                    pos = fileName.LastIndexOf('.');
                    int totalPage = 0;
                    // A name not ending in pdf, compared case-insensitively, is still listed, with
                    // its page count left at 0.
                    if (fileName.Substring(pos + 1).ToLower() == "pdf")
                    {
                        try
                        {
                            using (Aspose.Pdf.Document doc = new Aspose.Pdf.Document(item))
                                totalPage = doc.Pages.Count;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    String fileSize = FileTools.FileSizeFormat(FileTools.GetFileSize(item));
                    int startPage = 1, endPage = totalPage;
                    UserFileInfo userFileInfo = new UserFileInfo(seq, fileName, filePath, fileSize, totalPage, startPage, endPage);
                    listView.Items.Add(userFileInfo);
                    fileList.Add(userFileInfo);
                    seq++;
                }
                this.DropArea.Visibility = Visibility.Hidden;
                this.DataListView.Visibility = Visibility.Visible;
            }
		}

        /// <summary>
        /// The picked folder is shown, created if needed and saved. The worker reads the saved
        /// setting for each task.
        /// </summary>
        private void Choose_Folder_Click(object sender, RoutedEventArgs e)
        {
            CommonOpenFileDialog cofd = new CommonOpenFileDialog();
            cofd.IsFolderPicker = true;

            if (cofd.ShowDialog() == CommonFileDialogResult.Ok)
            {
                this.outputDir.Text = cofd.FileName;
                if (!Directory.Exists(cofd.FileName))
                {
                    Directory.CreateDirectory(cofd.FileName);
                }
                ConfigTools.GetInstance().SetValue("Config.outputDir", cofd.FileName);
            }
        }

        private void Open_Folder_Click(object sender, RoutedEventArgs e)
        {
            if (Directory.Exists(this.outputDir.Text))
            {
                Process.Start(this.outputDir.Text);
            }
        }

        private void Open_Dir_PDF_File_Click(object sender, RoutedEventArgs e)
        {
            if (Directory.Exists(this.outputDir.Text))
            {
                Process.Start(this.outputDir.Text);
            }
        }

        private void Remove_PDF_File_Click(object sender, RoutedEventArgs e)
        {
            // Removal is blocked while tasks exist because callbacks locate rows by seq. fileList
            // keeps the entry.
            if (taskList.Count == 0 && busyList.Count == 0)
            {
                UserFileInfo userFileInfo = (sender as Button).DataContext as UserFileInfo;
                this.listView.Items.Remove(userFileInfo);
                if (this.listView.Items.IsEmpty)
                {
                    this.DataListView.Visibility = Visibility.Hidden;
                    this.DropArea.Visibility = Visibility.Visible;
                }
            }
            else
            {
                Window owner = Window.GetWindow(this);
                new UserMessageBox("当前有任务正在处理!") { Owner = owner, WindowStartupLocation = WindowStartupLocation.CenterOwner }.ShowDialog();
            }
        }

        private void Clear_PDF_File_Click(object sender, RoutedEventArgs e)
		{
            // Clearing touches only listView and is allowed only when idle.
            if (taskList.Count == 0 && busyList.Count == 0)
            {
                this.listView.Items.Clear();
                this.DataListView.Visibility = Visibility.Hidden;
                this.DropArea.Visibility = Visibility.Visible;
            }
            else
            {
                Window owner = Window.GetWindow(this);
                new UserMessageBox("当前有任务正在处理!") { Owner = owner, WindowStartupLocation = WindowStartupLocation.CenterOwner }.ShowDialog();
            }
        }

        private void PDF_Convert_Click(object sender, RoutedEventArgs e)
		{
			if (this.listView.Items.Count == 0)
			{
                Window owner = Window.GetWindow(this);
                new UserMessageBox("请先添加文件!") { Owner = owner, WindowStartupLocation = WindowStartupLocation.CenterOwner }.ShowDialog();
            }
            else if (this.listView.Items.Count > 0)
			{
                UserManager userManager = UserManager.GetInstance();
                // Without a login nothing is queued.
                if (!userManager.isLogin())
                {
                    Window owner = Window.GetWindow(this);
                    new LoginDialog(mainWindow) { Owner = owner, WindowStartupLocation = WindowStartupLocation.CenterOwner }.ShowDialog();
                    return;
                }
                // For non-VIP users, confirming the prompt opens payment or login and returns.
                // Declining goes on to queue the files.
                if (userManager.isVipAvailable != 1)
                {
                    Window owner = Window.GetWindow(this);
                    if (new VipComfirmBox("非VIP会员只能转前三页!") { Owner = owner, WindowStartupLocation = WindowStartupLocation.CenterOwner }.ShowDialog().Value)
                    {
                        if (userManager.isLogin())
                        {
                            owner = Window.GetWindow(this);
                            new PayDialog(mainWindow) { Owner = owner, WindowStartupLocation = WindowStartupLocation.CenterOwner }.ShowDialog();
                        }
                        else
                        {
                            owner = Window.GetWindow(this);
                            new LoginDialog(mainWindow) { Owner = owner, WindowStartupLocation = WindowStartupLocation.CenterOwner }.ShowDialog();
                        }
                        return;
                    }
                }
                // Kept disabled until both lists drain, so only one batch is queued at a time.
                ConvertBtn.IsEnabled = false;
                Monitor.Enter(taskList);
                for (int i = 0;i < listView.Items.Count;i++)
                {
                    UserFileInfo userFileInfo = (UserFileInfo)listView.Items[i];
                    Boolean existTask = false;
                    UserTask task = new UserTask();
                    task.taskID = userFileInfo.seq;
                    // Skips a seq that is already waiting in taskList.
                    for(int j = 0;j < taskList.Count;j++)
                    {
                        if(taskList[j].taskID == task.taskID)
                        {
                            existTask = true;
                            break;
                        }
                    }
                    if(!existTask)
                    {
                        taskList.Add(task);
                    }
                }
                Monitor.Exit(taskList);
            }
		}

        private void Button_Drop(object sender, System.Windows.DragEventArgs e)
        {
            // Null when the dragged data is not a file list.
            string[] fileNameList = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop);
            if (fileNameList == null)
            {
                return;
            }
            int validFile = 0;
            foreach (String item in fileNameList)
            {
                int pos = item.LastIndexOf('\\');
                String fileName = item.Substring(pos + 1);
                String filePath = item.Substring(0, pos);
                pos = fileName.LastIndexOf('.');
                int totalPage = 0;
                // Only names ending in pdf, in any case, are added. Other dropped files are
                // skipped silently.
                if (fileName.Substring(pos + 1).ToLower() == "pdf")
                {
                    validFile += 1;
                    try
                    {
                        using (Aspose.Pdf.Document doc = new Aspose.Pdf.Document(item))
                            totalPage = doc.Pages.Count;
                    }
                    catch (Exception)
                    {
                    }
                    String fileSize = FileTools.FileSizeFormat(FileTools.GetFileSize(item));
                    int startPage = 1, endPage = totalPage;
                    UserFileInfo userFileInfo = new UserFileInfo(seq, fileName, filePath, fileSize, totalPage, startPage, endPage);
                    listView.Items.Add(userFileInfo);
                    fileList.Add(userFileInfo);
                    seq++;
                }
            }
            // The drop area is hidden only if at least one PDF was added.
            if(validFile > 0)
            {
                this.DropArea.Visibility = Visibility.Hidden;
                this.DataListView.Visibility = Visibility.Visible;
            }
        }
	}
}
