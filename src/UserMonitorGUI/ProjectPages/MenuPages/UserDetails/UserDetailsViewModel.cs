/*
 * Loads one user's event log for a date range through the MON_GET_USER_EVENT_LOG query and exposes
 * it as ListItems with a text search. The constructor takes the user id from the session, seeds
 * the dates through their backing fields and then calls GetData once. A later change to either
 * date runs the query again. The listener reports activity, and GotEventLog keeps the table in
 * eventLog and rebuilds the rows, either all of them via GetList or filtered via SearchObjects.
 * ListItems is replaced on each rebuild and announced by name.
 */
using CarabiServerAPI.SystemTasks;
using DesktopCore;
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text;

namespace UserMonitorGUI.ProjectPages.MenuPages.UserDetails
{
  /// <summary>
  /// One event-log row; SID, DOCUMENT_ID and ULOG_EVENT_ID are parsed as numbers and the other
  /// fields are kept as text.
  /// </summary>
  class UserDetailItem
  {
    public int SID
    {
      get;
      set;
    }

    public string EVENT_START_DATE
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

  class UserDetailsViewModel : BindableBase
  {
    public delegate void ActivityDelegate(bool activity);
    public event ActivityDelegate OnActivity;

    public ObservableCollection<UserDetailItem> ListItems { get; set; }
    public ObservableCollection<UserDetailItem> SelectedItems { get; set; }

    DateTime _StartDate;
    /// <summary>
    /// The setter queries the server at once, so changing both dates runs two queries.
    /// </summary>
    public DateTime StartDate
    {
      get
      {
        return _StartDate;
      }

      set
      {
        _StartDate = value;
        RaisePropertyChanged("StartDate");
        GetData();
      }
    }

    DateTime _FinishDate;
    public DateTime FinishDate
    {
      get
      {
        return _FinishDate;
      }

      set
      {
        _FinishDate = value;
        RaisePropertyChanged("FinishDate");
        GetData();
      }
    }

    string _searchString = "";
    /// <summary>
    /// Filters the last loaded log without a server call; before the first log arrives it does
    /// nothing.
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

    string _userDisplayName = "";
    public string UserDisplayName
    {
      get { return _userDisplayName; }
      set
      {
        _userDisplayName = value;
        RaisePropertyChanged("UserDisplayName");
      }
    }

    QueryTaskListener queryTaskListener = new QueryTaskListener();
    /// <summary>
    /// Parsed from the session's CT_ITEM_ID with Int32.Parse, which throws on null or non-numeric
    /// text.
    /// </summary>
    int user_id = 0;
    /// <summary>
    /// Replaced by each GetData; GotEventLog reads this field, so it sees the most recently started
    /// task.
    /// </summary>
    QueryTask EventLogTsk;
    string alias;
    public UserDetailsViewModel(string alias, UserSession userSession)
    {
      ListItems = new ObservableCollection<UserDetailItem>();
      SelectedItems = new ObservableCollection<UserDetailItem>();
      // The backing fields are set directly so the setters' GetData does not fire; the constructor
      // then issues a single query at its end.
      _StartDate = DateTime.Today.AddDays(-1);
      _FinishDate = DateTime.Today;
      this.alias = alias;
      user_id = Int32.Parse(userSession.CT_ITEM_ID);
      // The title reads as a fixed prefix followed by " - LOGIN (FULLNAME)".
      UserDisplayName = string.Format("Активность - {0} ({1})", userSession.LOGIN, userSession.FULLNAME);

      queryTaskListener.OnQueryTaskSuccess += GotEventLog;
      queryTaskListener.OnTaskStart += QueryTaskStart;
      queryTaskListener.OnTaskFinished += QueryTaskFinished;
      GetData();
    }

    void QueryTaskFinished()
    {
      OnActivity?.Invoke(false);
    }

    void QueryTaskStart()
    {
      OnActivity?.Invoke(true);
    }

    DataTable eventLog;
    /// <summary>
    /// Dates are sent as DateTime.ToString() text in the current culture.
    /// </summary>
    public void GetData()
    {
      EventLogTsk = new QueryTask("MON_GET_USER_EVENT_LOG",
        new QueryParamList(
          new QueryParam("user_id", user_id.ToString()),
          new QueryParam("date_from", StartDate.ToString()),
          new QueryParam("date_to", FinishDate.ToString())), 100, queryTaskListener);
      CoreService.StartTask(EventLogTsk, alias);
    }

    void GotEventLog(string QueryName, QueryParamList outParam)
    {
      // Reads the result from the task held in EventLogTsk, not from outParam. A missing "res"
      // parameter returns before GetList, leaving the last list in place.
      eventLog = EventLogTsk.OutParamList?.GetParamByName("res").GetDataTable();
      if (eventLog == null)
      {
        return;
      }
      // A search already typed narrows the new rows too.
      if (string.IsNullOrEmpty(SearchString))
      {
        GetList();
      }
      else
      {
        SearchObjects();
      }
    }

    void GetList()
    {
      // AsEnumerable reads the table's rows directly, so no RowFilter left on DefaultView applies
      // here; an empty or non-numeric SID, DOCUMENT_ID or ULOG_EVENT_ID makes Parse throw.
      var itms = from UserDR in eventLog.AsEnumerable()
                 select new UserDetailItem()
                 {
                   SID = Int32.Parse(UserDR["SID"].ToString()),
                   EVENT_START_DATE = UserDR["EVENT_START_DATE"].ToString(),
                   ACTION_NAME = UserDR["ACTION_NAME"].ToString(),
                   OBJECT_NAME = UserDR["OBJECT_NAME"].ToString(),
                   DOCUMENT_ID = Int64.Parse(UserDR["DOCUMENT_ID"].ToString()),
                   CLIENT_INFO = UserDR["CLIENT_INFO"].ToString(),
                   ACTION = UserDR["ACTION"].ToString(),
                   STATUS = UserDR["STATUS"].ToString(),
                   ULOG_EVENT_ID = Int32.Parse(UserDR["ULOG_EVENT_ID"].ToString())
                 };

      ListItems = new ObservableCollection<UserDetailItem>(itms);
      RaisePropertyChanged("ListItems");
    }

    /// <summary>
    /// Same escaping as the document list: "a%b'c" becomes "a[%]b''c", and null gives "".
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
      if (eventLog == null)
      {
        return;
      }

      DataView dv = eventLog.DefaultView;
      string filterValue = EscapeFilterValue(SearchString);
      // The text columns are always searched, whatever the input.
      string sql = string.Format(@"
                  (ACTION_NAME like '%{0}%') or 
                  (OBJECT_NAME like '%{0}%') or 
                  (CLIENT_INFO like '%{0}%') or   
                  (STATUS like '%{0}%')", filterValue);

      long id = 0;
      // Input that parses as Int64 also matches the three id columns exactly; "42" appends " or
      // (SID = 42) or (DOCUMENT_ID = 42) or (ULOG_EVENT_ID = 42)".
      if (Int64.TryParse(SearchString, out id))
      {
        sql += string.Format(@" or (SID = {0}) or 
                  (DOCUMENT_ID = {0}) or 
                  (ULOG_EVENT_ID = {0})", filterValue);
      }

      // The filter sits on the table's shared DefaultView and stays there until it is set again.
      dv.RowFilter = sql;
      var itms = from UserDR in dv.Cast<DataRowView>()
                 select new UserDetailItem()
                 {
                   SID = Int32.Parse(UserDR["SID"].ToString()),
                   EVENT_START_DATE = UserDR["EVENT_START_DATE"].ToString(),
                   ACTION_NAME = UserDR["ACTION_NAME"].ToString(),
                   OBJECT_NAME = UserDR["OBJECT_NAME"].ToString(),
                   DOCUMENT_ID = Int64.Parse(UserDR["DOCUMENT_ID"].ToString()),
                   CLIENT_INFO = UserDR["CLIENT_INFO"].ToString(),
                   ACTION = UserDR["ACTION"].ToString(),
                   STATUS = UserDR["STATUS"].ToString(),
                   ULOG_EVENT_ID = Int32.Parse(UserDR["ULOG_EVENT_ID"].ToString())
                 };

      ListItems = new ObservableCollection<UserDetailItem>(itms);
      RaisePropertyChanged("ListItems");
    }
  }
}
