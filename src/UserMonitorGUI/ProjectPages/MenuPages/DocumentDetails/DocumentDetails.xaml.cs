/*
 * Shows the details of one document in a panel. SetModel builds a DocumentDetailsViewModel for a
 * connection alias and document, subscribes to its activity event and makes it the binding source.
 * While that model reports activity, the loading indicator shows and the whole control is
 * disabled. The cancel button hides the panel and raises OnCloseDetails so the host can react.
 * DocumentDetailItem is a plain settable row class with one property per column.
 */
using DevExpress.Xpf.Grid;
using System.Windows;
using System.Windows.Controls;

namespace UserMonitorGUI.ProjectPages.MenuPages.DocumentDetails
{
  public partial class DocumentDetails : UserControl
  {
    DocumentDetailsViewModel documentDetailsViewModel;
    public delegate void CloseDetails();
    public event CloseDetails OnCloseDetails;

    public DocumentDetails()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Each call replaces the model and DataContext, so bindings switch to the new document at
    /// once.
    /// </summary>
    public void SetModel(string alias, DocumentItem documentItem)
    {
      documentDetailsViewModel = new DocumentDetailsViewModel(alias, documentItem);
      documentDetailsViewModel.OnActivity += setActivity;
      this.DataContext = documentDetailsViewModel;
    }

    void setActivity(bool act)
    {
      LoadingIndicator.Visibility = act ? Visibility.Visible : Visibility.Collapsed;
      // Disabling the control blocks user input until the model reports that its query has ended.
      this.IsEnabled = !act;
    }

    private void btCancelProd_Click(object sender, RoutedEventArgs e)
    {
      // The panel hides itself first; subscribers to OnCloseDetails only get told afterwards, and
      // nothing is raised when there are none.
      this.Visibility = Visibility.Collapsed;
      OnCloseDetails?.Invoke();
    }
  }

  public class DocumentDetailItem
  {
    public int SID
    {
      get;
      set;
    }

    public int CT_ITEM_ID
    {
      get;
      set;
    }

    public string EVENT_START_DATE
    {
      get;
      set;
    }

    public string FIO
    {
      get;
      set;
    }

    public string ACTION_NAME
    {
      get;
      set;
    }

    public string OBJECT_NAME
    {
      get;
      set;
    }

    public long DOCUMENT_ID
    {
      get;
      set;
    }

    public string CLIENT_INFO
    {
      get;
      set;
    }

    public string ACTION
    {
      get;
      set;
    }

    public string STATUS
    {
      get;
      set;
    }

    public int ULOG_EVENT_ID
    {
      get;
      set;
    }
  }
}
