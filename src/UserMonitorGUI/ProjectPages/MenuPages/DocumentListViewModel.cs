/*
 * Loads the server's list of documents through the MON_GET_DOC_LIST query and exposes it as
 * ItemList for a grid. It also offers text search, refresh, unlock-one, unlock-all and
 * view-details commands. GetList starts the task, and the shared listener raises OnActivity true
 * and then false around it. OpenedDocsTaskSuccess keeps the returned DataTable in data and builds
 * DocumentItems from it, either directly or through SearchObjects when a search is typed. ItemList
 * is replaced on each build rather than edited, so views follow it only through the "ItemList"
 * notification.
 */
using CarabiServerAPI.SystemTasks;
using DesktopCore;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace UserMonitorGUI.ProjectPages.MenuPages
{
  /// <summary>
  /// Bindable row for one document; each setter raises a notification under a hand-written name
  /// string, so renaming a property means renaming that string too.
  /// </summary>
  public class DocumentItem : BindableBase
  {
    long _doc_id;
    public long doc_id
    {
      get { return _doc_id; }
      set
      {
        _doc_id = value;
        RaisePropertyChanged("doc_id");
      }
    }

    DateTime _start_date;
    public DateTime start_date
    {
      get { return _start_date; }
      set
      {
        _start_date = value;
        RaisePropertyChanged("start_date");
      }
    }

    DateTime _finish_date;
    public DateTime finish_date
    {
      get { return _finish_date; }
      set
      {
        _finish_date = value;
        RaisePropertyChanged("finish_date");
      }
    }

    string _description;
    public string description
    {
      get { return _description; }
      set
      {
        _description = value;
        RaisePropertyChanged("description");
      }
    }

    string _user_info;
    public string user_info
    {
      get { return _user_info; }
      set
      {
        _user_info = value;
        RaisePropertyChanged("user_info");
      }
    }

    int _islocked;
    /// <summary>
    /// Setting IsLocked also sets CloseButtonVisibility: 0 collapses the close button and any other
    /// value, such as 1, shows it; that notification fires before the one for IsLocked.
    /// </summary>
    public int IsLocked
    {
      get { return _islocked; }
      set
      {
        _islocked = value;
        if (_islocked == 0)
        {
          CloseButtonVisibility = Visibility.Collapsed;
        }
        else
        {
          CloseButtonVisibility = Visibility.Visible;
        }

        RaisePropertyChanged("IsLocked");
      }
    }

    Visibility _closeButtonVisibility;
    public Visibility CloseButtonVisibility
    {
      get { return _closeButtonVisibility; }
      set
      {
        _closeButtonVisibility = value;
        RaisePropertyChanged("CloseButtonVisibility");
      }
    }
  }

  public class DocumentListViewModel : BindableBase
  {
    public delegate void ActivityDelegate(bool activity);
    public event ActivityDelegate OnActivity;
    public delegate void ViewDelegate(DocumentItem documentItem);
    /// <summary>
    /// Raised by ItemViewCommand with the first selected item only.
    /// </summary>
    public event ViewDelegate OnViewDocumentDetails;

    public ObservableCollection<DocumentItem> ItemList { get; set; }
    /// <summary>
    /// Filled by the view's selection; the close and view commands act only on element 0 and ignore
    /// the rest.
    /// </summary>
    public ObservableCollection<DocumentItem> SelectedItems { get; set; }

    string _searchString;
    /// <summary>
    /// Each change reruns the filter at once on the rows already loaded, without a server call;
    /// before the first load it does nothing.
    /// </summary>
    public string SearchString
    {
      get { return _searchString; }
      set
      {
        _searchString = value;
        RaisePropertyChanged("SearchString");
        SearchObjects();
      }
    }

    int _docListType = 0;
    /// <summary>
    /// The setter loads the list before raising its notification: 0 gives open documents, 1 gives
    /// all documents with the lock column shown and the close column hidden, and any other value
    /// gives all documents with the default columns.
    /// </summary>
    public int DocListType
    {
      get { return _docListType; }
      set
      {
        _docListType = value;
        GetList(_docListType);
        RaisePropertyChanged("DocListType");
      }
    }

    bool _closeColumnVisibility = false;
    public bool CloseColumnVisibility
    {
      get { return _closeColumnVisibility; }
      set
      {
        _closeColumnVisibility = value;
        RaisePropertyChanged("CloseColumnVisibility");
      }
    }

    bool _isLockedColumnVisibility = false;
    public bool IsLockedColumnVisibility
    {
      get { return _isLockedColumnVisibility; }
      set
      {
        _isLockedColumnVisibility = value;
        RaisePropertyChanged("IsLockedColumnVisibility");
      }
    }

    /// <summary>
    /// One listener serves every GetList call, so results of overlapping requests all land in the
    /// same handlers and the last one to arrive wins.
    /// </summary>
    QueryTaskListener openedDocsListener = new QueryTaskListener();

    string alias;

    /// <summary>
    /// Last table returned by the server; it stays null until the first success, and SearchObjects
    /// reads it.
    /// </summary>
    DataTable data;
    public DocumentListViewModel(string alias)
    {
      ItemList = new ObservableCollection<DocumentItem>();
      SelectedItems = new ObservableCollection<DocumentItem>();
      ItemCloseCommand = new DelegateCommand(_ItemCloseCommand);
      ItemCloseAllCommand = new DelegateCommand(_ItemCloseAllCommand);
      RefreshCommand = new DelegateCommand(_RefreshCommand);
      ItemViewCommand = new DelegateCommand(_ItemViewCommand);
      
      this.alias = alias;
      openedDocsListener.OnTaskFinished += OpenedDocsFinished;
      openedDocsListener.OnQueryTaskSuccess += OpenedDocsTaskSuccess;
      openedDocsListener.OnTaskStart += OpenedDocsTaskStart;
      openedDocsListener.OnTaskError += OpenedDocsError;

      // The constructor asks for open documents at once, matching _docListType's starting value of
      // 0.
      GetList(0);
    }

    public ICommand ItemCloseCommand { get; }
    public ICommand ItemCloseAllCommand { get; }
    public ICommand RefreshCommand { get; }
    public ICommand ItemViewCommand { get; }

    /// <summary>
    /// Column flags are reset to their defaults on every call and only type 1 overrides them.
    /// </summary>
    void GetList(int listType)
    {
      string docListType = "ALL";
      IsLockedColumnVisibility = false;
      CloseColumnVisibility = true;

      switch (listType)
      {
        // открытые документы
        case 0:
          docListType = "open";
          break;
        //все
        case 1:
          docListType = "ALL";
          IsLockedColumnVisibility = true;
          CloseColumnVisibility = false;
          break;

        default:
          docListType = "ALL";
          break;
      }

      CoreService.StartTask(new QueryTask("MON_GET_DOC_LIST",
                                           new QueryParamList(new QueryParam("type", docListType)),
                                           1000, openedDocsListener), alias);
    }
        
    void OpenedDocsTaskStart()
    {
      OnActivity?.Invoke(true);
    }

    void OpenedDocsFinished()
    {
      OnActivity?.Invoke(false);
    }

    void OpenedDocsError(TaskErrorReason code, string message)
    {

    }

    void OpenedDocsTaskSuccess(string QueryName, QueryParamList OutParams)
    {
      // Each row is parsed from its text form, so an empty or non-numeric DOC_ID or IS_LOCKED, or
      // an unparsable START_DATE, makes Parse throw; DateTime.Parse follows the current culture.
      data = OutParams.GetParamByName("RESULT").GetDataTable();
      // A search already typed narrows the new rows too.
      if (!string.IsNullOrEmpty(SearchString))
      {
        SearchObjects();
        return;
      }
      // The query is lazy; rows are parsed only when the ObservableCollection constructor
      // enumerates it.
      var itms = from dr in data.AsEnumerable()
                 select new DocumentItem()
                 {
                   doc_id = Int64.Parse(dr["DOC_ID"].ToString()),
                   start_date= DateTime.Parse(dr["START_DATE"].ToString()),
                   IsLocked = Int32.Parse(dr["IS_LOCKED"].ToString()),
                   description= dr["DESCRIPTION"].ToString(),
                   user_info= dr["USER_INFO"].ToString()
                 };

      ItemList = new ObservableCollection<DocumentItem>(itms);
      RaisePropertyChanged("ItemList");
    }

    /// <summary>
    /// Makes search text literal inside a quoted LIKE pattern of a DataView RowFilter: wildcard and
    /// bracket characters are wrapped in brackets and a single quote is doubled, so "50%'s" becomes
    /// "50[%]''s"; null gives "".
    /// </summary>
    static string EscapeFilterValue(string value)
    {
      if (value == null)
      {
        return "";
      }

      StringBuilder sb = new StringBuilder();
      foreach (char c in value)
      {
        if (c == '*' || c == '%' || c == '[' || c == ']')
        {
          sb.Append('[').Append(c).Append(']');
        }
        else if (c == '\'')
        {
          sb.Append("''");
        }
        else
        {
          sb.Append(c);
        }
      }
      return sb.ToString();
    }

    void SearchObjects()
    {
      if (data == null)
      {
        return;
      }

      DataView dv = data.DefaultView;
      Int32 id = 0;
      string sql = "";
      string filterValue = EscapeFilterValue(SearchString);

      // A search that parses as Int32 also matches DOC_ID exactly; "123" gives (DOC_ID = 123) or
      // (DESCRIPTION like '%123%') or (USER_INFO like '%123%').
      if (Int32.TryParse(SearchString, out id))
      {
        sql = string.Format(@"
                  (DOC_ID = {0}) or                   
                  (DESCRIPTION like '%{0}%') or
                    (USER_INFO like '%{0}%')
                    ", filterValue);
      }
      else
      {
        sql = string.Format(@"                                   
                  (DESCRIPTION like '%{0}%') or
                    (USER_INFO like '%{0}%')
                    ", filterValue);
      }

      // Sets the filter on the table's shared DefaultView; the next server result is filtered
      // again.
      dv.RowFilter = sql;
      // Enumerating the view yields only the rows that pass the filter.
      var itms = from dr in dv.Cast<DataRowView>()
                 select new DocumentItem()
                 {
                   doc_id = Int64.Parse(dr["DOC_ID"].ToString()),
                   start_date = DateTime.Parse(dr["START_DATE"].ToString()),
                   IsLocked = Int32.Parse(dr["IS_LOCKED"].ToString()),
                   description = dr["DESCRIPTION"].ToString(),
                   user_info = dr["USER_INFO"].ToString()
                 };

      ItemList = new ObservableCollection<DocumentItem>(itms);
      RaisePropertyChanged("ItemList");
    }
    
    /// <summary>
    /// Reloads the list type currently selected, keeping the column flags it implies.
    /// </summary>
    void _RefreshCommand()
    {
      GetList(DocListType);
    }

    /// <summary>
    /// Sends MON_UNLOCK_DOC for the first selected document without a listener, then removes the
    /// item from the grid at once without waiting for the server's answer.
    /// </summary>
    void _ItemCloseCommand()
    {
      if(this.SelectedItems.Count==0)
      {
        return;
      }

      DocumentItem item = SelectedItems[0];

      CoreService.StartTask(new QueryTask("MON_UNLOCK_DOC",
                                            new QueryParamList(
                                          new QueryParam("doc_id", item.doc_id.ToString())), 1, null), alias);
      // Only ItemList changes; data still holds the row, so a later search rebuilds it until the
      // next load.
      ItemList.Remove(item);
    }

    /// <summary>
    /// Empties the grid first, then asks the server to unlock all documents without a listener;
    /// data is left as it was, so a later search shows the old rows again.
    /// </summary>
    void _ItemCloseAllCommand()
    {
      ItemList.Clear();
      CoreService.StartTask(new QueryTask("MON_UNLOCK_ALL_DOCS", null, 1, null), alias);
    }

    void _ItemViewCommand()
    {
      if (this.SelectedItems.Count == 0)
      {
        return;
      }
      var item = SelectedItems[0];
      OnViewDocumentDetails?.Invoke(item);
    }
  }
}
