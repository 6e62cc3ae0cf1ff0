/*
 * Sign-in page that talks to the sign-in form through the application-wide event aggregator. On
 * load it publishes LoginInProject with the project name. The ProjectLoggedIn subscription made in
 * the constructor forwards the resulting session to OnLogedIn.
 */
using AdminMonitor.Events;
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
        /// <summary>
        /// A plain delegate field, not an event; MainProjectPage attaches LoadMenu to it with +=.
        /// </summary>
        public LogedInDelegate OnLogedIn;
        string projectName;
        public ProjectLogin(string projectName)
        {
            InitializeComponent();
            this.projectName = projectName;
            // Subscribing here, before Page_Loaded publishes, means no login result is missed.
            // Every ProjectLoggedIn message reaches this page whatever its project, because
            // nothing filters on projectName.
            UISystemBase.ApplicationService.Instance.EventAggregator.GetEvent<ProjectLoggedIn>().Subscribe(LoggedIn);
        }

        private void LoggedIn(Session session) 
        {
            // With no handler attached, the session is dropped.
            if (OnLogedIn != null)
            {
                OnLogedIn(session);
            }
        }



        /// <summary>
        /// Prefills the sign-in form with the project name.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            UISystemBase.ApplicationService.Instance.EventAggregator.GetEvent<LoginInProject>().Publish(projectName);
        }
    }
}
