/*
 * Shows the error journal through an ErrorJournalViewModel built from the alias and used as
 * DataContext. A single OnActivity(bool) event from the view model switches between the list and a
 * loading indicator.
 */
using System.Windows;
using UserMonitorGUI.ProjectPages.MenuPages;

namespace WpfMonitorSup
{
    /// <summary>
    /// Логика взаимодействия для ErrJournalPage.xaml
    /// </summary>
    public partial class ErrJournalPage
    {
        ErrorJournalViewModel errJournalVM;
        private readonly string alias;

        public ErrJournalPage(string alias)
        {
            InitializeComponent();
            this.alias = alias;
            errJournalVM = new ErrorJournalViewModel(alias);
            // True means loading has started and false means it has finished; both go to
            // SetLoading.
            errJournalVM.OnActivity += SetLoading;
            DataContext = errJournalVM;

            
        }


        private void SetLoading(bool loading)
        {
            if (loading)
            {
                errjournalTreeListControl.Visibility = Visibility.Hidden;
                LoadingIndicator.Visibility = Visibility.Visible;
            }
            else 
            {
                errjournalTreeListControl.Visibility = Visibility.Visible;
                LoadingIndicator.Visibility = Visibility.Hidden;
            }
            // The Controls panel stays disabled for as long as loading lasts.
            Controls.IsEnabled = !loading;
        }


    }
}
