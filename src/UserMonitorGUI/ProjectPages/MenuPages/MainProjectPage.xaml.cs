/*
 * Hosts one project's monitoring pages behind a sign-in step. When no session is passed in,
 * loading the page shows a ProjectLogin in ContentFrame and waits for its OnLogedIn callback.
 * LoadMenu then stores the session and its alias, swaps the login frame for the navigation menu,
 * and selects the first entry. Each menu selection lazily builds the matching page from the alias
 * once and reuses it in PagesFrame, so alias must be set before any selection happens.
 */
using CarabiServerAPI;
using System.Windows;
using System.Windows.Controls;
using WpfMonitorSup;

namespace UserMonitorGUI.ProjectPages.MenuPages
{
    /// <summary>
    /// Логика взаимодействия для MainProjectPage.xaml
    /// </summary>
    public partial class MainProjectPage
    {
        /// <summary>
        /// Set to true only together with a non-null session, either in the constructor or in
        /// LoadMenu.
        /// </summary>
        bool isLoggedIn;
        string projectName;
        Session session;
        private string alias;

        private UserPage up;
        private JOBPage jp;
        private ErrJournalPage ejp;
        private OpenedDocumentList openedDocs;
        private ArchivePage archive;


        /// <summary>
        /// Passing a session skips the login page; Window_Loaded then goes straight to LoadMenu.
        /// </summary>
        public MainProjectPage(string projectName, Session session = null)
        {
            InitializeComponent();
            this.projectName = projectName;
            this.session = session;

            if (session != null)
            {
                isLoggedIn = true;
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!isLoggedIn)
            {
                var projectLogin = new WpfMonitorSup.ProjectLogin(projectName);
                projectLogin.OnLogedIn += LoadMenu;
                projectLogin.Tag = this;
                ContentFrame.Navigate(projectLogin);
                return;
            }
            // After the check above, isLoggedIn is true, and that only happens with a session, so
            // this branch always runs.
            if (session != null)
            {
                LoadMenu(session);
            }
        }

        private void LoadMenu(Session session)
        {
            isLoggedIn = true;
            this.session = session;
            MonitorNavMenu.Visibility = Visibility.Visible;
            ContentFrame.Visibility = Visibility.Hidden;
            // Alias must be stored before the selection change below, because selecting an entry
            // constructs the page from alias.
            this.alias = session.SessionAlias;
            // Changing the selection raises MonitorNavMenu_SelectionChanged, which opens the first
            // page, UserPage.
            MonitorNavMenu.SelectedIndex = 0;
        }

        private void MonitorNavMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index order is fixed by the menu: 0 users, 1 jobs, 2 error journal, 3 opened
            // documents, 4 archive.
            switch ((e.Source as ListBox).SelectedIndex)
            {
                case 0:
                    // Each page is created once per MainProjectPage and kept, so its state
                    // survives switching; it keeps the alias it was built with even if LoadMenu
                    // runs again.
                    if (up == null)
                    {
                        up = new UserPage(alias);
                    }
                    PagesFrame.Navigate(up);
                    
                    break;
                case 1:
                    if (jp == null)
                    {
                        jp = new JOBPage(alias);
                    }
                    PagesFrame.Navigate(jp);
                    break;
                case 2:
                    if (ejp == null)
                    {
                        ejp = new ErrJournalPage(alias);
                    }
                    PagesFrame.Navigate(ejp);
                    break;
                case 3:
                    if (openedDocs == null)
                    {
                        openedDocs = new OpenedDocumentList(alias);
                    }
                    PagesFrame.Navigate(openedDocs);
                    break;
                case 4:
                    if (archive == null)
                    {
                        archive = new ArchivePage(alias);
                    }
                    PagesFrame.Navigate(archive);
                    break;

                // Any other index, such as -1 when nothing is selected, leaves PagesFrame
                // unchanged.
                default:
                    break;
            }
        }

        
    }
}
