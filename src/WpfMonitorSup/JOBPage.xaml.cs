/*
 * Shows the job list through a JobViewModel built from the alias and used as DataContext. The view
 * model's OnActivity(bool) event passes through JobVMActivity to SetLoading. That method swaps the
 * list for a loading indicator and locks the inputs until loading ends.
 */
using System.Windows;
using UserMonitorGUI.ProjectPages.MenuPages;
using DevExpress.Xpf.Grid;

namespace WpfMonitorSup
{
    /// <summary>
    /// Логика взаимодействия для JOBPage.xaml
    /// </summary>
    public partial class JOBPage
    {
        JobViewModel jobVM;
        public JOBPage(string alias)
        {
            InitializeComponent();
            jobVM = new JobViewModel(alias);
            jobVM.OnActivity += JobVMActivity;
            DataContext = jobVM;
        }

        private void JobVMActivity(bool activity)
        {
            SetLoading(activity);
        }

        

        /// <summary>
        /// True hides JobList and shows the indicator; false restores the list.
        /// </summary>
        private void SetLoading(bool loading)
        {
            if (loading)
            {
                JobList.Visibility = Visibility.Hidden;
                LoadingIndicator.Visibility = Visibility.Visible;
            }
            else
            {
                JobList.Visibility = Visibility.Visible;
                LoadingIndicator.Visibility = Visibility.Hidden;
            }
            // Refresh, search and filter are disabled together while loading and enabled together
            // afterwards.
            btrefresh.IsEnabled = !loading;
            SearchTB.IsEnabled = !loading;
            JobFilter.IsEnabled = !loading;
        }

        private void JobList_CopyingToClipboard(object sender, CopyingToClipboardEventArgs e)
        {
            
        }
    }
}
