/*
 * Shows the archive list through a UserArchiveViewModel built from the project alias and used as
 * DataContext. The view model's start and done events swap the tree list for a loading indicator
 * and back. A reload through GetList is requested when the page loads, when Enter is pressed in
 * the search box, and when the refresh button is clicked.
 */
using System.Windows;
using UserMonitorGUI.ProjectPages.MenuPages;

namespace WpfMonitorSup
{
    /// <summary>
    /// Логика взаимодействия для ArchivePage.xaml
    /// </summary>
    public partial class ArchivePage
    {
        private readonly string alias;
        UserArchiveViewModel archiveViewModel;
        public ArchivePage(string alias)
        {
            InitializeComponent();
            this.alias = alias;
            archiveViewModel = new UserArchiveViewModel(alias);
            DataContext = archiveViewModel;
            // Start hides the list and shows the indicator; done reverses it.
            archiveViewModel.OnActivityStart += LoadingListStarted;
            archiveViewModel.OnActivityDone += LoadingDone;
        }
        private void LoadingDone()
        {
            archiveTreeListControl.Visibility = Visibility.Visible;
            LoadingIndicator.Visibility = Visibility.Hidden;
        }
        private void LoadingListStarted()
        {
            archiveTreeListControl.Visibility = Visibility.Hidden;
            LoadingIndicator.Visibility = Visibility.Visible;
        }




        /// <summary>
        /// Loaded fires each time the page enters the visual tree, so returning to this reused page
        /// reloads the list.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            archiveViewModel.GetList();
        }

        private void SearchTB_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Only Return starts a search; all other keys are ignored here.
                case System.Windows.Input.Key.Return:
                    archiveViewModel.GetList();
                    break;
            }
        }

        private void btrefresh_Click(object sender, RoutedEventArgs e)
        {
            archiveViewModel.GetList();
        }
    }
}
