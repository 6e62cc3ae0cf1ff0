/*
 * Lists active user sessions through an ActiveSessionsViewModel built from the alias and used as
 * DataContext. The view model's events drive the view. Activity toggles a loading state, the
 * archive toggle shows or hides the date range pickers, and a details request opens the
 * UserActivityDetails overlay over a blurred, disabled Controls panel. The overlay's close event
 * or a mouse press on the main area removes the blur and hides it again. A row double-click runs
 * the view model's item view command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using DevExpress.Xpf.Grid;
using UserMonitorGUI.ProjectPages.MenuPages;
using UserMonitorGUI.ProjectPages.MenuPages.UserDetails;

namespace WpfMonitorSup
{
    /// <summary>
    /// Логика взаимодействия для UserPage.xaml
    /// </summary>
    public partial class UserPage
    {
        ActiveSessionsViewModel ActiveSessionsVM;
        private readonly string alias;

        public UserPage(string alias)
        {
            InitializeComponent();
            this.alias = alias;
            ActiveSessionsVM = new ActiveSessionsViewModel(alias);
            ActiveSessionsVM.OnActivity += ActiveSessionsVMActivity;
            ActiveSessionsVM.OnToggleSwitched += ToggleSwitched;
            ActiveSessionsVM.OnViewUserDetails += ViewUserDetails;
            DataContext = ActiveSessionsVM;

            // The details overlay raises this event to close itself and restore the page.
            UserActivityDetails.OnCloseDetails += UserActivityCloseDetails;
        }

        private void ViewUserDetails(UserSession userSession)
        {
            // The blur and the disabled state stay until UserActivityCloseDetails or
            // ControlsMain_MouseDown undoes them.
            Controls.Effect = new BlurEffect() { Radius = 15 };
            Controls.IsEnabled = false;
            // The overlay gets the page's alias along with the chosen session.
            UserActivityDetails.SetModel(alias, userSession);
            UserActivityDetails.Visibility = Visibility.Visible;
        }

        private void ActiveSessionsVMActivity(bool activity)
        {
            SetLoading(activity);
        }

        private void SetLoading(bool loading) 
        {
            if (loading)
            {
                usersTreeListView.Visibility = Visibility.Hidden;
                LoadingIndicator.Visibility = Visibility.Visible;
            }
            else
            {
                usersTreeListView.Visibility = Visibility.Visible;
                LoadingIndicator.Visibility = Visibility.Hidden;
            }
            // Refresh and search are locked for the whole time the indicator is visible.
            btrefresh.IsEnabled = !loading;
            SearchTextBox.IsEnabled = !loading;
        }

        private void Refresh()
        {
            ActiveSessionsVM.GetData();
        }

        private void refreshButton_Click(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// True means archive mode and shows the start and end dates. Hidden rather than Collapsed
        /// keeps their layout space.
        /// </summary>
        private void ToggleSwitched(bool isArchive) 
        {
            if (isArchive)
            {
                dateStart.Visibility = Visibility.Visible;
                dateEnd.Visibility = Visibility.Visible;
            }
            else 
            {
                dateStart.Visibility = Visibility.Hidden;
                dateEnd.Visibility = Visibility.Hidden;
            }
        }

        private void TableView_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            // The command gets a null parameter, so it works from the view model's own state and
            // not from the clicked row passed in the event args.
            ActiveSessionsVM.ItemViewCommand.Execute(null);
        }

        private void UserActivityCloseDetails() 
        {
            Controls.Effect = null;
            Controls.IsEnabled = true;
            UserActivityDetails.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Closes the overlay the same way as the details close event; it does nothing visible if
        /// the overlay is already hidden.
        /// </summary>
        private void ControlsMain_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Controls.Effect = null;
            Controls.IsEnabled = true;
            UserActivityDetails.Visibility = Visibility.Hidden;
        }
    }
}
