using CarabiServerAPI;
using System.Windows;

namespace WpfMonitorSup
{
    /// <summary>
    /// Логика взаимодействия для ProjectLogin.xaml
    /// </summary>
    /// 
    public partial class ProjectLogin 
    {
        public delegate void LogedInDelegate(Session session);
        public LogedInDelegate OnLogedIn;
        string projectName;
        public ProjectLogin(string projectName)
        {
            InitializeComponent();
            this.projectName = projectName;
        }

        private void LoggedIn(Session session) 
        {
            // Null means no one has subscribed; the event is then dropped.
            if (OnLogedIn != null)
            {
                OnLogedIn(session);
            }
        }



        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
