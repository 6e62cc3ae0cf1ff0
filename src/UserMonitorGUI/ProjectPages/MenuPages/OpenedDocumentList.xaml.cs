/*
 * Page that hosts the opened-document list. It binds DocumentListViewModel, swaps the grid for a
 * loading indicator while data loads, and shows a details panel over a blurred, disabled main grid
 * until the panel signals close.
 */
using System.Windows.Controls;
using System.Windows.Media.Effects;



namespace UserMonitorGUI.ProjectPages.MenuPages
{
    public partial class OpenedDocumentList : Page
    {
        DocumentListViewModel DocumentListVM;

        string alias; 

        public OpenedDocumentList(string alias)
        {
            InitializeComponent();
            this.alias = alias;
            DocumentListVM = new DocumentListViewModel(alias);
            DocumentListVM.OnActivity += SetLoading;
            DocumentListVM.OnViewDocumentDetails += ViewDocumentDetails;
            DataContext = DocumentListVM;
            DocumentActivityDetails.OnCloseDetails += DocumentActivityCloseDetails;
        }

        private void ViewDocumentDetails(DocumentItem documentItem)
        {
            // Blur and IsEnabled are undone together in DocumentActivityCloseDetails, the handler
            // for the panel's close event.
            MainGrid.Effect = new BlurEffect() { Radius = 15 };
            MainGrid.IsEnabled = false;
            DocumentActivityDetails.SetModel(alias, documentItem);
            DocumentActivityDetails.Visibility = System.Windows.Visibility.Visible;
        }


        private void SetLoading(bool loading)
        {
            // Hidden rather than Collapsed keeps the list's layout space while the indicator
            // shows.
            if (loading)
            {
                tvDocumentList.Visibility = System.Windows.Visibility.Hidden;
                LoadingIndicator.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                tvDocumentList.Visibility = System.Windows.Visibility.Visible;
                LoadingIndicator.Visibility = System.Windows.Visibility.Hidden;
            }
        }
        private void TableView_RowDoubleClick(object sender, DevExpress.Xpf.Grid.RowDoubleClickEventArgs e)
        {
            DocumentListVM.ItemViewCommand.Execute(null);
        }

        private void DocumentActivityCloseDetails()
        {
            MainGrid.Effect = null;
            MainGrid.IsEnabled = true;
        }

    }
}
