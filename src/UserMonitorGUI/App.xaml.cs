using System.Windows;
using UserMonitorGUI.ProjectPages.MenuPages;

namespace UserMonitorGUI
{
    /// <summary>
    /// Opens one window with the project page; the first command-line argument names the project.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            string projectName = e.Args.Length > 0 ? e.Args[0] : "";
            new Window { Title = "UserMonitorGUI", Content = new MainProjectPage(projectName) }.Show();
        }
    }
}
