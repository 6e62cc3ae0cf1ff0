/*
 * Loads and filters the event log of one document over a date range. The constructor keeps the
 * alias and doc_id, sets the title from the document description, wires the query listener and
 * starts the first query; every later StartDate or FinishDate assignment calls GetData again. When
 * a query succeeds, GotEventLog takes the "res" table from the latest task and fills ListItems
 * either with all rows (GetList) or with the rows matching SearchString (SearchObjects).
 * OnActivity reports true when a query starts and false when it finishes.
 */
using CarabiServerAPI.SystemTasks;
using DesktopCore;
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;

namespace UserMonitorGUI.ProjectPages.MenuPages.DocumentDetails
{
    class DocumentDetailsViewModel : BindableBase
    {

        /// <summary>
        /// Raised with true at query start and false at finish; with no subscriber the calls do
        /// nothing.
        /// </summary>
        public delegate void ActivityDelegate(bool activity);
        public event ActivityDelegate OnActivity;


        /// <summary>
        /// Replaced with a new collection on each result rather than changed in place, so the
        /// property change is raised by hand.
        /// </summary>
        public ObservableCollection<DocumentDetailItem> ListItems { get; set; } = new ObservableCollection<DocumentDetailItem>();
        public ObservableCollection<DocumentDetailItem> SelectedItems { get; set; } = new ObservableCollection<DocumentDetailItem>();
        /// <summary>
        /// The default range runs from yesterday's midnight to today's midnight.
        /// </summary>
        DateTime _StartDate = DateTime.Today.AddDays(-1);
        public DateTime StartDate
        {
            get { return _StartDate; }
            // There is no equality or order check, so every assignment starts a new query, even
            // one with the same date or a start after the finish.
            set
            {
                _StartDate = value;
                RaisePropertyChanged("StartDate");
                GetData();
            }
        }

        DateTime _FinishDate = DateTime.Today;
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

        string _searchString = "";
        public string SearchString
        {
            get { return _searchString; }
            set
            {
                _searchString = value;
                RaisePropertyChanged("SearchString");
                // Before the first result arrives, eventLog is null and the search does nothing.
                SearchObjects();
            }
        }

        QueryTaskListener queryTaskListener = new QueryTaskListener();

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


        string alias;
        long doc_id;

        /// <summary>
        /// The query starts inside the constructor, so the list begins loading as soon as the
        /// object exists.
        /// </summary>
        public DocumentDetailsViewModel(string alias, DocumentItem documentItem)
        {
            this.alias = alias;
            doc_id = documentItem.doc_id;
            UserDisplayName = $"Активность - {documentItem.description}";

            // Handlers are attached before the first GetData so that its result reaches
            // GotEventLog.
            queryTaskListener.OnQueryTaskSuccess += GotEventLog;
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

        CarabiServerAPI.SystemTasks.QueryTask EventLogTsk;

        public void GetData()
        {
            
            // Dates are sent as DateTime.ToString() output, so their format follows the current
            // culture. Each call replaces EventLogTsk.
            EventLogTsk = new CarabiServerAPI.SystemTasks.QueryTask("MON_GET_DOC_EVENT_LOG", new CarabiServerAPI.SystemTasks.QueryParamList(new QueryParam[] { new QueryParam("doc_id", this.doc_id.ToString()), new QueryParam("date_from", StartDate.ToString()), new QueryParam("date_to", FinishDate.ToString()) }), 100, queryTaskListener);
            CoreService.StartTask(EventLogTsk, alias);

        }

        /// <summary>
        /// Stays null until the first successful result; GetList and SearchObjects both read it.
        /// </summary>
        System.Data.DataTable eventLog = null;
        private void GotEventLog(string QueryName, QueryParamList outParam)
        {
            // The table is read from EventLogTsk, the most recently started task, not from
            // outParam. If there is no output list, eventLog becomes null, ListItems keeps its old
            // rows and search stops working.
            eventLog = EventLogTsk.OutParamList?.GetParamByName("res").GetDataTable();

            if (eventLog == null) return;
            // A search already typed narrows the new rows too.
            if (string.IsNullOrEmpty(SearchString)) GetList();
            else SearchObjects();

        }

        private void GetList()
        {
            // Reads the table itself, not DefaultView, so a RowFilter left over from an earlier
            // search does not limit this list.
            var li_res = from UserDR in eventLog.AsEnumerable()
                         select new DocumentDetailItem()
                         {
                             // Numeric columns are parsed from their text, so a DBNull value
                             // (empty text) or a non-numeric value throws FormatException, and
                             // ListItems is not replaced.
                             SID = int.Parse(UserDR["SID"].ToString()),
                             EVENT_START_DATE = UserDR["EVENT_START_DATE"].ToString(),
                             FIO = UserDR["FIO"].ToString(),
                             CT_ITEM_ID = int.Parse(UserDR["CT_ITEM_ID"].ToString()),
                             ACTION_NAME = UserDR["ACTION_NAME"].ToString(),
                             OBJECT_NAME = UserDR["OBJECT_NAME"].ToString(),
                             DOCUMENT_ID = long.Parse(UserDR["DOCUMENT_ID"].ToString()),
                             CLIENT_INFO = UserDR["CLIENT_INFO"].ToString(),
                             ACTION = UserDR["ACTION"].ToString(),
                             STATUS = UserDR["STATUS"].ToString(),
                             ULOG_EVENT_ID = int.Parse(UserDR["ULOG_EVENT_ID"].ToString())
                         };

            ListItems = new ObservableCollection<DocumentDetailItem>(li_res);
            RaisePropertyChanged("ListItems");

        }

        private void SearchObjects()
        {
            if (eventLog == null) return;

            // DefaultView is the table's one shared view, so the filter set below stays on it
            // until the next search.
            System.Data.DataView view = eventLog.DefaultView;

            // Brackets around [, ], * and % make them literal in a DataView LIKE pattern, and
            // doubled quotes keep the text inside the string literal; for example, 50% becomes
            // 50[%] and O'Neil becomes O''Neil.
            string searchText = Regex.Replace(SearchString ?? "", @"[\[\]\*%]", "[$0]").Replace("'", "''");

            // Matches the text anywhere inside any of these five columns; an empty search gives
            // each column the pattern '%%'.
            string filter = $@"
                  (ACTION_NAME like '%{searchText}%') or 
                  (FIO like '%{searchText}%') or   
                  (OBJECT_NAME like '%{searchText}%') or 
                  (CLIENT_INFO like '%{searchText}%') or   
                  (STATUS like '%{searchText}%')";

            long tmp = 0;

            // Numeric text also matches the four id columns exactly. long.TryParse accepts
            // surrounding spaces and a sign, so " 42" and "-42" qualify, while "4.2" does not.
            if (long.TryParse(SearchString, out tmp))
            {
                filter += $@" or (SID = {tmp}) or 
                  (CT_ITEM_ID = {tmp}) or 
                  (DOCUMENT_ID = {tmp}) or 
                  (ULOG_EVENT_ID = {tmp})";
            }

            view.RowFilter = filter;

            // Enumerates the filtered view, so only matching rows are mapped, using the same field
            // mapping as GetList.
            var li_res = from UserDR in view.Cast<System.Data.DataRowView>()
                         select new DocumentDetailItem()
                         {
                             SID = int.Parse(UserDR["SID"].ToString()),
                             FIO = UserDR["FIO"].ToString(),
                             CT_ITEM_ID = int.Parse(UserDR["CT_ITEM_ID"].ToString()),
                             EVENT_START_DATE = UserDR["EVENT_START_DATE"].ToString(),
                             ACTION_NAME = UserDR["ACTION_NAME"].ToString(),
                             OBJECT_NAME = UserDR["OBJECT_NAME"].ToString(),
                             DOCUMENT_ID = long.Parse(UserDR["DOCUMENT_ID"].ToString()),
                             CLIENT_INFO = UserDR["CLIENT_INFO"].ToString(),
                             ACTION = UserDR["ACTION"].ToString(),
                             STATUS = UserDR["STATUS"].ToString(),
                             ULOG_EVENT_ID = int.Parse(UserDR["ULOG_EVENT_ID"].ToString())
                         };

            ListItems = new ObservableCollection<DocumentDetailItem>(li_res);
            RaisePropertyChanged("ListItems");
        }
    }
}
