using System.Windows;

namespace NorneRio
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // The main window is created and shown here, after base startup has run.
            new MainWindow().Show();
        }
    }
}
