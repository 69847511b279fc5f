  using System;
  using System.Collections.Generic;
using System.IO;
using System.Linq;
  using System.Reflection;
  using System.Threading;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using System.Windows.Media;
  using UserTools;

  namespace NorneRio.Views
  {
      /// <summary>
      /// PdfMerge.xaml 的交互逻辑
      /// </summary>
      public partial class PdfMerge : System.Windows.Controls.UserControl
      {
          private MainWindow mainWindow;
          private System.Windows.Controls.Grid mainTab;
          /// <summary>
          /// Every file ever added stays here in add order, so an entry's index always equals its
          /// seq. Removing or clearing rows in the view does not touch this list.
          /// </summary>
          private List<DataModel.UserFileInfo> fileList = new List<DataModel.UserFileInfo>();
          private List<Class.UserTask> taskList = new List<Class.UserTask>();
          /// <summary>
          /// Next id to hand out. It is incremented right after each fileList.Add, so it stays
          /// equal to fileList.Count.
          /// </summary>
          private int seq;
          private bool isExit;

          public PdfMerge(MainWindow mainWindow, object obj)
          {
              InitializeComponent();
              this.mainWindow = mainWindow;

              seq = 0;

              mainTab = obj as System.Windows.Controls.Grid;

              //检查默认输出目录是否存在
              var outputDir = Class.ConfigTools.GetInstance().GetValue("Config.outputDir");
              // An empty setting falls back to the user's Documents folder plus "\NorneRio". The
              // resolved path is created if missing and written back to the config, which is where
              // the worker reads it from.
              if (outputDir.Length == 0)
              {
                  outputDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                  outputDir += "\\NorneRio";
              }
              if (!Directory.Exists(outputDir))
              {
                  //目录不存在
                  Directory.CreateDirectory(outputDir);
              }
              Class.ConfigTools.GetInstance().SetValue("Config.outputDir", outputDir);
              this.outputDir.Text = outputDir;

              // A background thread, so it does not keep the process alive after the window
              // closes.
              Thread thread = new Thread(TaskThreadFunc);
              thread.IsBackground = true;
              thread.Start();
          }

          private delegate void UpdateUIConvertStartDelegate(int taskID);
          private delegate void UpdateUIConvertFinshDelegate(int taskID);
          private delegate void UpdateUIConvertFailedDelegate(int taskID);
          private delegate void UpdateUIMergeFinshDelegate();

          /// <summary>
          /// Worker loop. It checks the queue once a second. When tasks are waiting, it merges all
          /// of them into one new PDF in the configured output directory and then empties the
          /// queue. It runs until isExit is set.
          /// </summary>
          public void TaskThreadFunc()
          {
              while (!isExit)
              {
                  // The lock covers only the emptiness check. The batch itself is processed after
                  // the lock has been released.
                  Monitor.Enter(taskList);
                  if (taskList.Count == 0)
                  {
                      Monitor.Exit(taskList);
                      Thread.Sleep(1000);
                      continue;
                  }
                  Monitor.Exit(taskList);

                  //设置Aspose授权
                  Assembly assembly = Assembly.GetEntryAssembly();
                  // The license is read from a resource embedded in the entry assembly and applied
                  // again before every batch.
                  System.IO.Stream stream = assembly.GetManifestResourceStream("NorneRio.License.key.lic");
                  new Aspose.Pdf.License().SetLicense(stream);

                  //执行合并任务
                  var outputPath = Class.ConfigTools.GetInstance().GetValue("Config.outputDir");
                  Aspose.Pdf.Document pdf = new Aspose.Pdf.Document();
                  //合并的页面保存前仍需要源文档
                  List<Aspose.Pdf.Document> inputs = new List<Aspose.Pdf.Document>();
                  // Local time to the second, as 14 digits in yyyyMMddHHmmss order.
                  string dateStr = DateTime.Now.ToString("yyyyMMddHHmmss");
                  string outputFileName = "PDF合并-" + dateStr + ".pdf";
                  // Files are merged in taskList order. That is the list view order at the moment
                  // Merge was clicked, so Move Up and Move Down decide the page order of the
                  // output.
                  for (int i = 0; i < taskList.Count; i++)
                  {
                      Class.UserTask task = taskList[i];
                      // taskID holds the file's seq. Because seq and fileList both start at zero
                      // and grow together, seq equals the file's index in fileList. Rows removed
                      // from the list view stay in fileList, so this index still points at the
                      // right file.
                      DataModel.UserFileInfo fileInfo = fileList[task.taskID];
                      CallBackUIConvertStart(fileInfo.seq);

                      try
                      {
                          Aspose.Pdf.Document indoc = new Aspose.Pdf.Document(fileInfo.filePath + "\\" + fileInfo.fileName);
                          inputs.Add(indoc);
                          pdf.Pages.Add(indoc.Pages);

                          CallBackUIConvertFinsh(fileInfo.seq);
                      }
                      catch (Exception)
                      {
                          CallBackUIConvertFailed(fileInfo.seq);
                      }
                  }
                  try
                  {
                      pdf.Save(outputPath + "\\" + outputFileName);
                  }
                  catch (Exception)
                  {
                      // If the save fails, every queued file is marked failed, including files
                      // whose pages were added without error. taskID equals seq here, so the rows
                      // are found the same way as in the loop above.
                      for (int i = 0; i < taskList.Count; i++)
                          CallBackUIConvertFailed(taskList[i].taskID);
                  }
                  pdf.Dispose();
                  // Sources are disposed only after Save.
                  inputs.ForEach(doc => doc.Dispose());

                  // Emptying the queue lets Back, Remove and Clear work again, since each of them
                  // tests taskList.Count.
                  taskList.Clear();
                  CallBackUIMergeFinsh();
              }
          }

          public void CallBackUIConvertStart(int taskID)
          {
              Console.WriteLine(taskID.ToString());
              // Dispatcher.Invoke blocks the worker until the UI thread has run the update, so row
              // icons change in merge order.
              this.Dispatcher.Invoke(new UpdateUIConvertStartDelegate(UpdateUIConvertStartAction), new object[] { taskID });
          }

          public void CallBackUIConvertFinsh(int taskID)
          {
              Console.WriteLine(taskID.ToString());
              this.Dispatcher.Invoke(new UpdateUIConvertFinshDelegate(UpdateUIConvertFinshAction), new object[] { taskID });
          }

          public void CallBackUIConvertFailed(int taskID)
          {
              Console.WriteLine(taskID.ToString());
              this.Dispatcher.Invoke(new UpdateUIConvertFailedDelegate(UpdateUIConvertFailedAction), new object[] { taskID });
          }

          public void CallBackUIMergeFinsh()
          {
              Console.WriteLine("Merge finsh!");
              // Re-enables the merge button that PDF_Merge_Click disabled when it queued the
              // tasks.
              this.Dispatcher.Invoke(new UpdateUIMergeFinshDelegate(UpdateUIMergeFinshAction));
          }

          public void UpdateUIMergeFinshAction()
          {
              this.mergeBtn.IsEnabled = true;
          }

          /// <summary>
          /// Shows the in-progress icon on the row whose seq equals taskID and hides the other two
          /// icons. Nothing happens if no row matches, for example after that row was removed.
          /// </summary>
          public void UpdateUIConvertStartAction(int taskID)
          {
              DataModel.UserFileInfo fileInfo = null;
              bool find = false;
              for (int i = 0; i < listView.Items.Count; i++)
              {
                  fileInfo = (DataModel.UserFileInfo)listView.Items[i];
                  if (taskID == fileInfo.seq)
                  {
                      find = true;
                      break;
                  }
              }

              if (find == true)
              {
                  ListViewItem listViewItem = listView.ItemContainerGenerator.ContainerFromItem(fileInfo) as ListViewItem;
                  var statusIcon = FindChildByName<Image>(listViewItem, "ConvertStatus");
                  var statusSuccess = FindChildByName<Image>(listViewItem, "ConvertStatusSuccess");
                  var statusFailed = FindChildByName<Image>(listViewItem, "ConvertStatusFailed");
                  statusSuccess.Visibility = System.Windows.Visibility.Hidden;
                  statusFailed.Visibility = System.Windows.Visibility.Hidden;
                  statusIcon.Visibility = System.Windows.Visibility.Visible;
              }
          }

          /// <summary>
          /// Same lookup as above, but shows only the success icon.
          /// </summary>
          public void UpdateUIConvertFinshAction(int taskID)
          {
              DataModel.UserFileInfo fileInfo = null;
              bool find = false;
              for (int i = 0; i < listView.Items.Count; i++)
              {
                  fileInfo = (DataModel.UserFileInfo)listView.Items[i];
                  if (taskID == fileInfo.seq)
                  {
                      find = true;
                      break;
                  }
              }

              if (find == true)
              {
                  ListViewItem listViewItem = listView.ItemContainerGenerator.ContainerFromItem(fileInfo) as ListViewItem;
                  var statusIcon = FindChildByName<Image>(listViewItem, "ConvertStatus");
                  var statusSuccess = FindChildByName<Image>(listViewItem, "ConvertStatusSuccess");
                  var statusFailed = FindChildByName<Image>(listViewItem, "ConvertStatusFailed");
                  statusIcon.Visibility = System.Windows.Visibility.Hidden;
                  statusFailed.Visibility = System.Windows.Visibility.Hidden;
                  statusSuccess.Visibility = System.Windows.Visibility.Visible;
              }
          }

          /// <summary>
          /// Same lookup as above, but shows only the failed icon.
          /// </summary>
          public void UpdateUIConvertFailedAction(int taskID)
          {
              DataModel.UserFileInfo fileInfo = null;
              bool find = false;
              for (int i = 0; i < listView.Items.Count; i++)
              {
                  fileInfo = (DataModel.UserFileInfo)listView.Items[i];
                  if (taskID == fileInfo.seq)
                  {
                      find = true;
                      break;
                  }
              }

              if (find == true)
              {
                  ListViewItem listViewItem = listView.ItemContainerGenerator.ContainerFromItem(fileInfo) as ListViewItem;
                  var statusIcon = FindChildByName<Image>(listViewItem, "ConvertStatus");
                  var statusSuccess = FindChildByName<Image>(listViewItem, "ConvertStatusSuccess");
                  var statusFailed = FindChildByName<Image>(listViewItem, "ConvertStatusFailed");
                  statusIcon.Visibility = System.Windows.Visibility.Hidden;
                  statusSuccess.Visibility = System.Windows.Visibility.Hidden;
                  statusFailed.Visibility = System.Windows.Visibility.Visible;
              }
          }

          /// <summary>
          /// Depth-first search for the first descendant of type T with the given Name. A null or
          /// empty name matches the first T found. Returns null for a null parent or when nothing
          /// matches. A child that is of type T but has a different name is not searched into.
          /// </summary>
          public static T FindChildByName<T>(DependencyObject parent, string childName)
              where T : DependencyObject
          {
              if (parent == null)
              {
                  return null;
              }

              T foundChild = null;
              int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
              for (int i = 0; i < childrenCount; i++)
              {
                  DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                  T childType = child as T;
                  if (childType == null)
                  {
                      foundChild = FindChildByName<T>(child, childName);
                      if (foundChild != null)
                      {
                          break;
                      }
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

          /// <summary>
          /// Returns the first descendant of type ChildType in depth-first pre-order, or null if
          /// there is none.
          /// </summary>
          private ChildType FindVisualChild<ChildType>(DependencyObject obj) where ChildType : DependencyObject
          {
              for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
              {
                  var child = VisualTreeHelper.GetChild(obj, i);
                  if (child != null && child is ChildType)
                  {
                      return child as ChildType;
                  }
                  var childOfChild = FindVisualChild<ChildType>(child);
                  if (childOfChild != null)
                      return childOfChild;
              }
              return null;
          }

          private void Btn_Back_Click(object sender, RoutedEventArgs e)
          {
              if (taskList.Count == 0)
              {
                  // Lets the worker loop end at its next check. This is only reached when nothing
                  // is queued.
                  isExit = true;
                  mainTab.Children.Clear();
                  mainTab.Children.Add(new PdfHome(mainWindow, mainTab));
              }
              else
              {
                  Window win = Window.GetWindow(this);
                  UserMessageBox msgBox = new UserMessageBox("当前有任务正在处理!");
                  msgBox.Owner = win;
                  msgBox.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                  msgBox.ShowDialog();
              }
          }

          private void Add_PDF_File_Click(object sender, RoutedEventArgs e)
          {
              System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
              // Only .pdf files are offered. Unlike the drop handler, there is no extension check
              // after selection.
              openFileDialog.Filter = "支持文件|*.pdf";
              openFileDialog.Multiselect = true;
              openFileDialog.AddExtension = true;
              openFileDialog.DereferenceLinks = true;//取消对快捷方式的引用
              System.Windows.Forms.DialogResult dialogResult = openFileDialog.ShowDialog();
              if (dialogResult == System.Windows.Forms.DialogResult.OK)
              {
                  foreach (string path in openFileDialog.FileNames)
                  {
                      // Splits at the last backslash: index 0 gets the file name and index 1 the
                      // directory. For "C:\a\b.pdf" that gives "b.pdf" and "C:\a".
                      int len = path.LastIndexOf('\\');
                      string[] sArray = { path.Substring(len + 1), path.Substring(0, len) };
                      //获取文件中的页数
                      int pagenum = 0;
                      try
                      {
                          using (Aspose.Pdf.Document doc = new Aspose.Pdf.Document(path))
                              pagenum = doc.Pages.Count();
                      }
                      catch (Exception)
                      {
                      }
                      //获取文件大小
                      string size = Class.FileTools.FileSizeFormat(Class.FileTools.GetFileSize(path));

                      int startPage = 0;
                      int endPage = 0;
                      DataModel.UserFileInfo userFile = new DataModel.UserFileInfo(seq, sArray[0], sArray[1], size, pagenum, startPage, endPage);
                      listView.Items.Add(userFile);
                      fileList.Add(userFile);
                      seq++;
                  }

                  DropArea.Visibility = Visibility.Hidden;
                  DataListView.Visibility = Visibility.Visible;
              }
          }

          private void Btn_MoveUp_Click(object sender, RoutedEventArgs e)
          {
              DataModel.UserFileInfo fileInfo = (sender as System.Windows.Controls.Button).DataContext as DataModel.UserFileInfo;
              DataModel.UserFileInfo swapItem = null;
              DataModel.UserFileInfo foundItem = null;
              bool find = false;
              int findIndex = 0;
              for (int i = 0; i < listView.Items.Count; i++)
              {
                  DataModel.UserFileInfo currentFile = (DataModel.UserFileInfo)listView.Items[i];
                  if (fileInfo.seq == currentFile.seq)
                  {
                      find = true;
                      foundItem = currentFile;
                      findIndex = i;

                      // The first row cannot move up.
                      if (i == 0)
                      {
                          return;
                      }
                      swapItem = (DataModel.UserFileInfo)listView.Items[i - 1];
                      break;
                  }
              }

              if (find == true)
              {
                  listView.Items[findIndex] = swapItem;
                  listView.Items[findIndex - 1] = foundItem;
                  // Refresh so the rows are redrawn in their new positions.
                  listView.Items.Refresh();
              }
          }

          private void Btn_MoveDown_Click(object sender, RoutedEventArgs e)
          {
              DataModel.UserFileInfo fileInfo = (sender as System.Windows.Controls.Button).DataContext as DataModel.UserFileInfo;
              DataModel.UserFileInfo foundItem = null;
              DataModel.UserFileInfo swapItem = null;
              bool find = false;
              int findIndex = 0;
              for (int i = 0; i < listView.Items.Count; i++)
              {
                  DataModel.UserFileInfo currentFile = (DataModel.UserFileInfo)listView.Items[i];
                  if (fileInfo.seq == currentFile.seq)
                  {
                      find = true;
                      foundItem = currentFile;
                      findIndex = i;

                      // The last row cannot move down.
                      if ((i + 1) == listView.Items.Count)
                      {
                          return;
                      }
                      swapItem = (DataModel.UserFileInfo)listView.Items[i + 1];
                      break;
                  }
              }

              if (find == true)
              {
                  listView.Items[findIndex] = swapItem;
                  listView.Items[findIndex + 1] = foundItem;
                  listView.Items.Refresh();
              }
          }

          private void Choose_Folder_Click(object sender, RoutedEventArgs e)
          {
              var dialog = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog();
              dialog.IsFolderPicker = true;
              if (dialog.ShowDialog() == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
              {
                  outputDir.Text = dialog.FileName;
                  if (!Directory.Exists(dialog.FileName))
                  {
                      System.IO.Directory.CreateDirectory(dialog.FileName);
                  }
                  Class.ConfigTools.GetInstance().SetValue("Config.outputDir", dialog.FileName);
              }
          }

          private void Open_Folder_Click(object sender, RoutedEventArgs e)
          {
              // Opens the output folder in the shell, but only if it exists.
              if (Directory.Exists(outputDir.Text))
              {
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

          private void Remove_PDF_File_Click(object sender, RoutedEventArgs e)
          {
              if (taskList.Count == 0)
              {
                  DataModel.UserFileInfo fileInfo = (sender as System.Windows.Controls.Button).DataContext as DataModel.UserFileInfo;
                  // Only the view row is removed. Its fileList entry stays, so seq lookups keep
                  // indexing correctly.
                  listView.Items.Remove(fileInfo);

                  if (listView.Items.IsEmpty)
                  {
                      this.DataListView.Visibility = System.Windows.Visibility.Hidden;
                      DropArea.Visibility = System.Windows.Visibility.Visible;
                  }
              }
              else
              {
                  Window win = Window.GetWindow(this);
                  UserMessageBox msgBox = new UserMessageBox("当前有任务正在处理!");
                  msgBox.Owner = win;
                  msgBox.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                  msgBox.ShowDialog();
              }
          }

          private void Clear_PDF_File_Click(object sender, RoutedEventArgs e)
          {
              if (taskList.Count == 0)
              {
                  // Clears only the view. fileList keeps its entries, and seq keeps counting from
                  // where it was.
                  listView.Items.Clear();
                  this.DataListView.Visibility = System.Windows.Visibility.Hidden;
                  DropArea.Visibility = System.Windows.Visibility.Visible;
              }
              else
              {
                  Window win = Window.GetWindow(this);
                  UserMessageBox msgBox = new UserMessageBox("当前有任务正在处理!");
                  msgBox.Owner = win;
                  msgBox.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                  msgBox.ShowDialog();
              }
          }

          private void PDF_Merge_Click(object sender, RoutedEventArgs e)
          {
              if (listView.Items.Count == 0)
              {
                  Window win = Window.GetWindow(this);
                  UserMessageBox msgBox = new UserMessageBox("请先添加文件!");
                  msgBox.Owner = win;
                  msgBox.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                  msgBox.ShowDialog();
                  return;
              }

              if (listView.Items.Count > 0)
              {
                  /*验证 VIP权限*/
                  var user = Class.UserManager.GetInstance();
                  // When not logged in, only the login dialog is shown and nothing is queued.
                  if (!user.isLogin())
                  {
                      Window win = Window.GetWindow(this);
                      LoginDialog dialog = new LoginDialog(mainWindow);
                      dialog.Owner = win;
                      dialog.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                      dialog.ShowDialog();
                  }
                  else
                  {
                      // Only isVipAvailable == 1 can queue a merge. Any other value shows the box,
                      // which can lead to the payment dialog or the login dialog.
                      if (user.isVipAvailable != 1)
                      {
                          Window win = Window.GetWindow(this);
                          VipCancelBox dialog = new VipCancelBox("该功能需要开能VIP!");
                          dialog.Owner = win;
                          dialog.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                          // true means the user chose to buy.
                          bool buy = (bool)dialog.ShowDialog();
                          if (buy)
                          {
                              if (user.isLogin())
                              {
                                  win = Window.GetWindow(this);
                                  PayDialog pay = new PayDialog(mainWindow);
                                  pay.Owner = win;
                                  pay.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                                  pay.ShowDialog();
                              }
                              else
                              {
                                  win = Window.GetWindow(this);
                                  LoginDialog login = new LoginDialog(mainWindow);
                                  login.Owner = win;
                                  login.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                                  login.ShowDialog();
                              }
                          }
                      }
                      else
                      {
                          // The button stays disabled until the worker reports the batch done
                          // through CallBackUIMergeFinsh.
                          mergeBtn.IsEnabled = false;
                          Monitor.Enter(taskList);
                          for (int i = 0; i < listView.Items.Count; i++)
                          {
                              DataModel.UserFileInfo fileInfo = (DataModel.UserFileInfo)listView.Items[i];

                              bool find = false;
                              Class.UserTask task = new Class.UserTask();
                              task.taskID = fileInfo.seq;
                              // A file whose seq is already queued is not added a second time.
                              for (int j = 0; j < taskList.Count; j++)
                              {
                                  if (taskList[j].taskID == task.taskID)
                                  {
                                      find = true;
                                      break;
                                  }
                              }

                              if (find == false)
                              {
                                  taskList.Add(task);
                              }
                          }
                          Monitor.Exit(taskList);
                      }
                  }
              }
          }

          private void Button_Drop(object sender, DragEventArgs e)
          {
              string[] paths = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop);
              if (paths == null)
              {
                  return;
              }
              int pdfFileNum = 0;

              for (int i = 0; i < paths.Length; i++)
              {
                  var path = paths[i];
                  int len = path.LastIndexOf('\\');

                  string[] sArray = { path.Substring(len + 1), path.Substring(0, len) };

                  // The extension check ignores case. A name with no dot is compared as a whole.
                  // Dropped files that are not PDFs are ignored.
                  len = sArray[0].LastIndexOf('.');
                  string fileType = sArray[0].Substring(len + 1).ToLower();
                  if (fileType == "pdf")
                  {
                      pdfFileNum++;

                      //获取文件中的页数
                      int pagenum = 0;
                      try
                      {
                          using (Aspose.Pdf.Document doc = new Aspose.Pdf.Document(path))
                              pagenum = doc.Pages.Count();
                      }
                      catch (Exception)
                      {
                      }
                      //获取文件大小
                      string size = Class.FileTools.FileSizeFormat(Class.FileTools.GetFileSize(path));

                      int startPage = 0;
                      int endPage = 0;
                      DataModel.UserFileInfo userFile = new DataModel.UserFileInfo(seq, sArray[0], sArray[1], size, pagenum, startPage, endPage);
                      listView.Items.Add(userFile);
                      fileList.Add(userFile);
                      seq++;
                  }
              }

              // The list replaces the drop area only if at least one PDF was added.
              if (pdfFileNum > 0)
              {
                  DropArea.Visibility = Visibility.Hidden;
                  DataListView.Visibility = Visibility.Visible;
              }
          }
      }
  }
