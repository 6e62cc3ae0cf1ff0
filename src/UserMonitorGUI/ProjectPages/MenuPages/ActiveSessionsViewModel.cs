/*
 * Backs two monitor pages with view models that fetch rows through a named server query and
 * rebuild a bound collection from them. In each, changing a date (or the archive switch, for
 * sessions) calls GetData, which starts a QueryTask through DesktopCore.CoreService under the
 * stored alias. The listener's start and finish events raise OnActivity with true and false, and
 * its success handler keeps the returned DataTable. That table is either converted whole or, when
 * search text is present, filtered through its DefaultView with a LIKE expression built from text
 * escaped by RowFilterEscaper. Session commands act on the first selected row only: closing starts
 * a kill query and drops the row locally, and viewing hands the row to OnViewUserDetails.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Input;

using CarabiServerAPI.SystemTasks;

namespace UserMonitorGUI.ProjectPages.MenuPages
{
    public class ActiveSessionsViewModel : Prism.Mvvm.BindableBase
    {
        private DateTime _StartDate;
        private DateTime _FinishDate;
        private bool _isArchive;

        /// <summary>
        /// Holds the most recently started list query; GetUsers reads the result from this task, so
        /// each GetData call replaces it.
        /// </summary>
        private QueryTask ActiveUsersTsk;
        string alias;
        /// <summary>
        /// Last table returned by the server, null until the first successful load; both GetList
        /// and SearchObjects build rows from it.
        /// </summary>
        private System.Data.DataTable usrs;

        /// <summary>
        /// Replaced as a whole on each load or search, so views pick up the new instance through
        /// the TreeItems change notification.
        /// </summary>
        public ObservableCollection<UserSession> TreeItems { get; set; }
        /// <summary>
        /// Commands read only index 0, so with several rows selected they act on the first one.
        /// </summary>
        public ObservableCollection<UserSession> SelectedItems { get; set; }

        public DateTime StartDate
        {
            get { return _StartDate; }
            set
            {
                _StartDate = value;
                RaisePropertyChanged("StartDate");
                // Every date change starts a new query at once, so setting both dates in turn
                // starts two.
                GetData();
            }
        }
        public DateTime FinishDate
        {
            get { return _FinishDate; }
            set
            {
                _FinishDate = value;
                RaisePropertyChanged("FinishDate");
                GetData();
            }
        }
        public bool IsArchive
        {
            get { return _isArchive; }
            set
            {
                _isArchive = value;
                RaisePropertyChanged("IsArchive");
                // OnToggleSwitched fires with the new value before the new query starts.
                OnToggleSwitched?.Invoke(_isArchive);
                GetData();
            }
        }

        private string _searchString = "";
        public string SearchString
        {
            get { return _searchString; }
            set
            {
                _searchString = value;
                RaisePropertyChanged("SearchString");
                // Filtering runs against the table already loaded, so typing starts no server
                // query.
                SearchObjects();
            }
        }

        /// <summary>
        /// One listener serves every list query this model starts, so its handlers run for each of
        /// them.
        /// </summary>
        private QueryTaskListener queryTaskListener = new QueryTaskListener();

        public delegate void ActivityDelegate(bool activity);
        public delegate void ViewDelegate(UserSession userSession);

        public event ActivityDelegate OnActivity;
        public event ActivityDelegate OnToggleSwitched;
        public event ViewDelegate OnViewUserDetails;

        public ActiveSessionsViewModel(string alias)
        {
            TreeItems = new ObservableCollection<UserSession>();
            SelectedItems = new ObservableCollection<UserSession>();
            ItemCloseCommand = new Prism.Commands.DelegateCommand(_ItemCloseCommand);
            ItemViewCommand = new Prism.Commands.DelegateCommand(_ItemViewCommand);

            // Default range is yesterday to today; the fields are set directly so that only the
            // single GetData at the end of the constructor queries the server.
            _StartDate = DateTime.Today.AddDays(-1);
            _FinishDate = DateTime.Today;

            this.alias = alias;

            // Handlers are attached before GetData so the first load reports its start, finish and
            // result.
            queryTaskListener.OnQueryTaskSuccess += GetUsers;
            queryTaskListener.OnTaskStart += QueryTaskStart;
            queryTaskListener.OnTaskFinished += QueryTaskFinished;
            GetData();
        }


        private void QueryTaskFinished()
        {
            OnActivity?.Invoke(false);
        }

        private void QueryTaskStart()
        {
            OnActivity?.Invoke(true);
        }

        public void GetData()
        {
            // The archive flag goes as "1" or "0" (Convert.ToInt16 of the bool), and both dates go
            // as DateTime.ToString text in the current culture.
            ActiveUsersTsk = new QueryTask("MON_GET_USER_LIST",
                                    new QueryParamList(
                                        new QueryParam("arch",System.Convert.ToInt16(IsArchive).ToString()),
                                        new QueryParam("date_from",StartDate.ToString()),
                                        new QueryParam("date_to",FinishDate.ToString())),
                                    100,
                                    queryTaskListener);
            // Runs under the alias given to the constructor; on success queryTaskListener calls
            // GetUsers.
            DesktopCore.CoreService.StartTask(ActiveUsersTsk, alias);
        }

        public ICommand ItemCloseCommand { get; }
        public ICommand ItemViewCommand { get; }

        void _ItemCloseCommand()
        {
            if (SelectedItems.Count == 0)
                return;

            UserSession UserDataRow = SelectedItems[0];

            // No listener is passed, so the list is not reloaded after the kill; the row is
            // removed locally right after StartTask returns.
            QueryTask KillTask = new QueryTask("MON_KILL_SESSION",
                                new QueryParamList(new QueryParam("sid", UserDataRow.SERVERSID)),
                                1, null);
            DesktopCore.CoreService.StartTask(KillTask, alias);

            TreeItems.Remove(UserDataRow);
            // The removed row is disposed here, because GetList and SearchObjects dispose only
            // rows still in TreeItems.
            UserDataRow.Dispose();
        }

        void _ItemViewCommand()
        {
            if (SelectedItems.Count == 0)
                return;

            UserSession UserDataRow = SelectedItems[0];
            // Only the first selected session is handed to subscribers; nothing is queried here.
            OnViewUserDetails?.Invoke(UserDataRow);
        }

        void GetUsers(string QueryName, QueryParamList outParam)
        {
            // Reads the output from the most recently started task rather than from the outParam
            // argument; if its OutParamList is null, the ?. chain yields null and the handler
            // returns without changing the list.
            usrs = ActiveUsersTsk.OutParamList?.GetParamByName("RESULT").GetDataTable();
            if (usrs == null)
                return;
            // A search already typed narrows the new rows too.
            if (string.IsNullOrEmpty(SearchString))
                GetList();
            else
                SearchObjects();
        }

        private void GetList()
        {
            // The query is deferred: rows are built when the new ObservableCollection enumerates
            // it below, after the old rows are disposed. ULOG_ID goes through int.Parse, so an
            // empty or non-numeric value throws; every other column is kept as text, with DBNull
            // giving an empty string.
            var objects = from UserDR in usrs.AsEnumerable()
                              select new UserSession
                              {
                                  SERVERSID = UserDR["SERVERSID"].ToString(),
                                  CT_ITEM_ID = UserDR["CT_ITEM_ID"].ToString(),
                                  IP = UserDR["IP"].ToString(),
                                  DATE_LOGON = UserDR["DATE_LOGON"].ToString(),
                                  DATE_LOGOFF = UserDR["DATE_LOGOFF"].ToString(),
                                  LOGIN = UserDR["LOGIN"].ToString(),
                                  NOTES = UserDR["NOTES"].ToString(),
                                  LAST_NAME = UserDR["LAST_NAME"].ToString(),
                                  FIRST_NAME = UserDR["FIRST_NAME"].ToString(),
                                  MIDDLE_NAME = UserDR["MIDDLE_NAME"].ToString(),
                                  ROLE_NAME = UserDR["ROLE_NAME"].ToString(),
                                  CLIENT_INFO = UserDR["CLIENT_INFO"].ToString(),
                                  ULOG_ID = int.Parse(UserDR["ULOG_ID"].ToString())
                              };
            // The rows replaced stop counting their work time.
            foreach (UserSession old in TreeItems)
                old.Dispose();
            // A new collection instance replaces the old one, so the change notification below is
            // what refreshes the bound tree.
            TreeItems = new ObservableCollection<UserSession>(objects);
            RaisePropertyChanged("TreeItems");
        }

        private void SearchObjects()
        {
            if (usrs == null)
                return;
            // The table's DefaultView is reused, so its RowFilter stays set until the next search
            // or until a new table arrives.
            System.Data.DataView view = usrs.DefaultView;
            // Escaping keeps wildcards and quotes in the typed text literal; for example, 50%
            // becomes 50[%] inside the pattern.
            string searchValue = RowFilterEscaper.EscapeLikeValue(SearchString);
            // A row matches when any of the six text columns contains the search text; an empty
            // search yields the pattern '%%'.
            view.RowFilter = $@"
                  (LOGIN like '%{searchValue}%') or 
                  (LAST_NAME like '%{searchValue}%') or 
                  (FIRST_NAME like '%{searchValue}%') or   
                  (MIDDLE_NAME like '%{searchValue}%') or 
                  (ROLE_NAME like '%{searchValue}%') or   
                  (CLIENT_INFO like '%{searchValue}%')
                    ";

            // Same mapping as GetList but over the filtered view, so the same ULOG_ID parsing rule
            // applies.
            var objects = from UserDR in view.Cast<System.Data.DataRowView>()
                          select new UserSession
                          {
                              SERVERSID = UserDR["SERVERSID"].ToString(),
                              CT_ITEM_ID = UserDR["CT_ITEM_ID"].ToString(),
                              IP = UserDR["IP"].ToString(),
                              DATE_LOGON = UserDR["DATE_LOGON"].ToString(),
                              DATE_LOGOFF = UserDR["DATE_LOGOFF"].ToString(),
                              LOGIN = UserDR["LOGIN"].ToString(),
                              NOTES = UserDR["NOTES"].ToString(),
                              LAST_NAME = UserDR["LAST_NAME"].ToString(),
                              FIRST_NAME = UserDR["FIRST_NAME"].ToString(),
                              MIDDLE_NAME = UserDR["MIDDLE_NAME"].ToString(),
                              ROLE_NAME = UserDR["ROLE_NAME"].ToString(),
                              CLIENT_INFO = UserDR["CLIENT_INFO"].ToString(),
                              ULOG_ID = int.Parse(UserDR["ULOG_ID"].ToString())
                          };
            // The rows replaced stop counting their work time.
            foreach (UserSession old in TreeItems)
                old.Dispose();
            TreeItems = new ObservableCollection<UserSession>(objects);
            RaisePropertyChanged("TreeItems");
        }
    }

    /// <summary>
    /// Prepares user text for use inside a single-quoted LIKE pattern in a DataColumn expression.
    /// </summary>
    internal static class RowFilterEscaper
    {
        public static string EscapeLikeValue(string value)
        {
            // Null search text becomes empty, so the callers' patterns turn into '%%'.
            if (value == null)
                return "";
            StringBuilder sb = new StringBuilder();
            foreach (char c in value)
            {
                // Wildcard and bracket characters are wrapped in brackets so the filter matches
                // them literally, so "a*b" becomes "a[*]b". A single quote is doubled, so O'Neil
                // becomes O''Neil and the quoted literal does not end early.
                if (c == '*' || c == '%' || c == '[' || c == ']')
                    sb.Append('[').Append(c).Append(']');
                else if (c == '\'')
                    sb.Append("''");
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// One row of the error log; JournalTaskSuccess and SearchObjects fill it by parsing the row's
    /// text columns.
    /// </summary>
    class ErrorJournalItem
    {
        public long ID { get; set; }
        public int SID { get; set; }
        public DateTime ERROR_DATE { get; set; }
        public string FULL_STR { get; set; }
    }

    /// <summary>
    /// Error log view model that loads the log for a date range, lets the user filter it, and
    /// copies the full text of one entry.
    /// </summary>
    class ErrorJournalViewModel :Prism.Mvvm.BindableBase
    {
        DateTime _StartDate;
        DateTime _FinishDate;

        QueryTask JournalTsk;

        QueryTaskListener JournalListener = new QueryTaskListener(); 

        /// <summary>
        /// Starts null; EscapeLikeValue and long.TryParse both accept null, so a search before any
        /// typing still builds a filter.
        /// </summary>
        string _searchString;

        public delegate void ActivityDelegate(bool activity);

        public event ActivityDelegate OnActivity;    //Изменение активности загрузки данных

        string alias;

        /// <summary>
        /// Last table from the server, null until the first success; SearchObjects does nothing
        /// while it is null.
        /// </summary>
        System.Data.DataTable data;

        public ErrorJournalViewModel(string alias)
        {
            this.alias = alias;
            SelectedList = new ObservableCollection<ErrorJournalItem>();
            RefreshCommand = new Prism.Commands.DelegateCommand(_RefreshCommand);
            CopyToClipboardCommand = new Prism.Commands.DelegateCommand(_CopyToClipboardCommand);

            JournalListener.OnQueryTaskSuccess += JournalTaskSuccess;
            JournalListener.OnTaskFinished += JournalTaskFinished;
            JournalListener.OnTaskStart += JournalTaskStart;

            // Default range is yesterday to today, set through the fields so that only the GetData
            // call below queries.
            _StartDate = DateTime.Today.AddDays(-1);
            _FinishDate = DateTime.Today;

            GetData();
        }

        /// <summary>
        /// Stays null until the first successful load, since the constructor does not create it.
        /// </summary>
        public ObservableCollection<ErrorJournalItem> ItemList { get; set; }
        public ObservableCollection<ErrorJournalItem> SelectedList { get; set; }
        public System.Windows.Input.ICommand RefreshCommand { get; }
        public System.Windows.Input.ICommand CopyToClipboardCommand { get; }
        public DateTime StartDate
        {
            get { return _StartDate; }
            set
            {
                _StartDate = value;
                RaisePropertyChanged("StartDate");
                GetData();
            }
        }
        public DateTime FinishDate
        {
            get { return _FinishDate; }
            set
            {
                _FinishDate = value;
                RaisePropertyChanged("FinishDate");
                GetData();
            }
        }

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

        void _RefreshCommand()
        {
            GetData();
        }

        /// <summary>
        /// Copies FULL_STR of the first selected entry only; Clear runs first so the clipboard
        /// holds just that text.
        /// </summary>
        void _CopyToClipboardCommand()
        {
            if (SelectedList.Count == 0)
                return;

            ErrorJournalItem item = SelectedList[0];
            System.Windows.Clipboard.Clear();
            System.Windows.Clipboard.SetText( item.FULL_STR );
        }

        public void GetData()
        {
            // Unlike the session query, no archive flag is sent; dates go as DateTime.ToString
            // text in the current culture.
            JournalTsk = new QueryTask("MON_GET_ERROR_LOG",
                        new QueryParamList(
                            new QueryParam("date_from", StartDate.ToString()),
                            new QueryParam("date_to", FinishDate.ToString())),
                        1000,
                        JournalListener);
            DesktopCore.CoreService.StartTask(JournalTsk,alias);
        }

        private void JournalTaskStart()
        {
            OnActivity?.Invoke(true);
        }

        private void JournalTaskFinished()
        {
            OnActivity?.Invoke(false);
        }

        void JournalTaskSuccess(string QueryName, QueryParamList OutParams)
        {
            // Unlike GetUsers, this reads the table from the output list passed to the handler.
            data = OutParams.GetParamByName("RESULT").GetDataTable();
            // A search already typed narrows the new rows too.
            if (!string.IsNullOrEmpty(SearchString))
            {
                SearchObjects();
                return;
            }
            // ID, SID and ERROR_DATE are parsed from their text, so an empty or malformed value
            // throws while the collection is built below.
            var objects = from ErrDR in data.AsEnumerable()
                          select new ErrorJournalItem
                          {
                              ID = long.Parse(ErrDR["ID"].ToString()),
                              SID = int.Parse(ErrDR["SID"].ToString()),
                              ERROR_DATE = DateTime.Parse(ErrDR["ERROR_DATE"].ToString()),
                              FULL_STR = ErrDR["FULL_STR"].ToString(),
                          };
            ItemList = new ObservableCollection<ErrorJournalItem>(objects);
            RaisePropertyChanged("ItemList");
        }

        private void SearchObjects()
        {
            if (data == null)
                return;

            System.Data.DataView view = data.DefaultView;
            long long_val = 0;
            string row_filter;
            string searchValue = RowFilterEscaper.EscapeLikeValue(SearchString);
            // Only text that parses whole as a long adds an ID match. "42" filters on (ID = 42) or
            // FULL_STR containing 42, while "42a" searches FULL_STR only. The ID clause uses the
            // raw SearchString because it has just parsed as a number.
            if(long.TryParse(SearchString, out long_val)) 
            {
                row_filter = $@"(ID = {SearchString}) or                   
                  (FULL_STR like '%{searchValue}%')";
            }
            else
            {
                row_filter = $@"(FULL_STR like '%{searchValue}%')";
            }

            // Setting RowFilter applies the filter to DefaultView at once, so the view enumerated
            // next holds only matching rows.
            view.RowFilter = row_filter;

            var objects = from ErrDR in view.Cast<System.Data.DataRowView>()
                          select new ErrorJournalItem
                          {
                              ID = long.Parse(ErrDR["ID"].ToString()),
                              SID = int.Parse(ErrDR["SID"].ToString()),
                              ERROR_DATE = DateTime.Parse(ErrDR["ERROR_DATE"].ToString()),
                              FULL_STR = ErrDR["FULL_STR"].ToString(),
                          };
            ItemList = new ObservableCollection<ErrorJournalItem>(objects);
            RaisePropertyChanged("ItemList");
        }

      
    }
}
