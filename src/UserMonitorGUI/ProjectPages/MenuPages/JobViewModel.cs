/*
 * Shows the server's scheduled job list and lets the user act on one job. JobViewModel loads the
 * list through MON_GET_JOB_LIST with a type chosen by JobListType and raises OnActivity around the
 * load. It maps the returned table into JobItem rows, filtered by SearchString when one is set.
 * The mark and stop commands start single-job queries on a separate listener, whose finish handler
 * reloads the list with the current type. JobItem derives StopButtonVisibility from its BROKEN
 * text.
 */
using CarabiServerAPI.SystemTasks;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace UserMonitorGUI.ProjectPages.MenuPages
{
    /// <summary>
    /// One job row; every field is a text copy of a result column except FAILURES.
    /// </summary>
    public class JobItem : Prism.Mvvm.BindableBase
    {
        public string JOB { get; set; }
        public string SCHEMA_USER { get; set; }
        public string THIS_DATE { get; set; }
        public string NEXT_DATE { get; set; }
        public string LAST_DATE { get; set; }
        public string WHAT { get; set; }
        public string INTERVAL { get; set; }
        public string TOTAL_TIME { get; set; }
        string _broken;
        /// <summary>
        /// Exactly "N" hides the stop button; any other text, including empty, shows it. Because
        /// BROKEN is set in an object initializer, each loaded row gets its visibility when it is
        /// constructed.
        /// </summary>
        public string BROKEN
        {
            get
            {
                return _broken;
            }
            set
            {
                _broken = value;
                if (_broken == "N")
                {
                    StopButtonVisibility = Visibility.Collapsed;
                }
                else
                {
                    StopButtonVisibility = Visibility.Visible;
                }
                RaisePropertyChanged("BROKEN");
            }

        }
        public int FAILURES { get; set; }

        Visibility _stopButtonVisibility;
        public Visibility StopButtonVisibility
        {
            get
            {
                return _stopButtonVisibility;
            }
            set
            {
                _stopButtonVisibility = value;
                RaisePropertyChanged("StopButtonVisibility");
            }
        }

        /// <summary>
        /// Visible by default, so a row whose BROKEN is never set still shows the button.
        /// </summary>
        public JobItem()
        {
            StopButtonVisibility = Visibility.Visible;
        }
    }

    public class JobViewModel : Prism.Mvvm.BindableBase
    {
        string alias;

        int _jobListType;
        /// <summary>
        /// Choosing a type reloads at once; the list query starts before the change notification is
        /// raised.
        /// </summary>
        public int JobListType
        {
            get
            {
                return _jobListType;
            }
            set
            {
                _jobListType = value;
                GetList(_jobListType);
                RaisePropertyChanged("JobListType");
            }
        }

        public ObservableCollection<JobItem> ListItems { get; set; }
        /// <summary>
        /// Commands use only index 0, so with several jobs selected they act on the first.
        /// </summary>
        public ObservableCollection<JobItem> SelectedItems { get; set; }

        public ICommand MarkAsBrokenCommand { get; }
        public ICommand StopCommand { get; }
        public ICommand RefreshCommand { get; }

        System.Data.DataTable data;

        string _searchString;
        public string SearchString
        {
            get
            {
                return _searchString;
            }
            set
            {
                _searchString = value;
                RaisePropertyChanged("SearchString");
                SearchObjects();
            }
        }

        /// <summary>
        /// False only while the BROKEN list is requested; GetList sets it on every call.
        /// </summary>
        bool _stopColumnVisibility;
        public bool StopColumnVisibility
        {
            get { return _stopColumnVisibility; }
            set
            {
                _stopColumnVisibility = value;
                RaisePropertyChanged("StopColumnVisibility");
            }
        }

        public delegate void ActivityDelegate(bool activity);

        public event ActivityDelegate OnActivity;    //Изменение активности загрузки данных

        /// <summary>
        /// List loads and job commands use separate listeners. Only list loads drive OnActivity and
        /// refill the list, while a finished command triggers a reload.
        /// </summary>
        QueryTaskListener JobListListener = new QueryTaskListener();
        QueryTaskListener JobCommandListener = new QueryTaskListener();

        public JobViewModel(string alias)
        {
            this.alias = alias;

            JobListListener.OnQueryTaskSuccess += JobListTaskSuccess;
            JobListListener.OnTaskStart += JobListStart;
            JobListListener.OnTaskFinished += JobListFinished;
            JobCommandListener.OnTaskFinished += JobCommandFinished;


            MarkAsBrokenCommand = new Prism.Commands.DelegateCommand(_MarkAsBrokenCommand);
            StopCommand = new Prism.Commands.DelegateCommand(_StopCommand);
            RefreshCommand = new Prism.Commands.DelegateCommand(_RefreshCommand);

            ListItems = new ObservableCollection<JobItem>();
            SelectedItems = new ObservableCollection<JobItem>();



            // Starts with the full list; _jobListType already defaults to 0, so this matches
            // JobListType.
            GetList(0);
        }

        /// <summary>
        /// Reloads after any command finishes, keeping the chosen list type, so the shown rows
        /// reflect the server after the change.
        /// </summary>
        private void JobCommandFinished()
        {
            GetList(JobListType);
        }

        private void JobListFinished()
        {
            OnActivity?.Invoke(false);
        }

        private void JobListStart()
        {
            OnActivity?.Invoke(true);
        }

        void JobListTaskSuccess(string QueryName, QueryParamList OutParams)
        {
            // The table is read under the lower-case name "result" from the output passed to the
            // handler.
            data = OutParams.GetParamByName("result").GetDataTable();
            // A search already typed narrows the new rows too.
            if (!string.IsNullOrEmpty(SearchString))
            {
                SearchObjects();
                return;
            }
            // Every column is kept as text except FAILURES: empty text becomes 0, and anything
            // else goes through int.Parse, which throws on non-numeric values.
            var objects = from JobDR in data.AsEnumerable()
                          select new JobItem
                          {
                              JOB = JobDR["JOB"].ToString(),
                              SCHEMA_USER = JobDR["SCHEMA_USER"].ToString(),
                              THIS_DATE = JobDR["THIS_DATE"].ToString(),
                              NEXT_DATE = JobDR["NEXT_DATE"].ToString(),
                              LAST_DATE = JobDR["LAST_DATE"].ToString(),
                              WHAT = JobDR["WHAT"].ToString(),
                              INTERVAL = JobDR["INTERVAL"].ToString(),
                              TOTAL_TIME = JobDR["TOTAL_TIME"].ToString(),
                              BROKEN = JobDR["BROKEN"].ToString(),
                              FAILURES = (JobDR["FAILURES"].ToString() != "") ? int.Parse(JobDR["FAILURES"].ToString()) : 0
                          };
            // A new collection replaces the old one, so the change notification below refreshes
            // the binding.
            ListItems = new ObservableCollection<JobItem>(objects);
            RaisePropertyChanged("ListItems");
        }
        private void SearchObjects()
        {
            if (data == null)
                return;
            // Reuses the table's DefaultView, whose filter persists until the next search or the
            // next loaded table.
            System.Data.DataView view = data.DefaultView;
            string searchValue = RowFilterEscaper.EscapeLikeValue(SearchString);
            // Matches jobs whose schema user or job text contains the escaped search text.
            view.RowFilter = $@"
                  (SCHEMA_USER like '%{searchValue}%') or                   
                  (WHAT like '%{searchValue}%') 
                    ";

            var objects = from JobDR in view.Cast<System.Data.DataRowView>()
                          select new JobItem
                          {
                              JOB = JobDR["JOB"].ToString(),
                              SCHEMA_USER = JobDR["SCHEMA_USER"].ToString(),
                              THIS_DATE = JobDR["THIS_DATE"].ToString(),
                              NEXT_DATE = JobDR["NEXT_DATE"].ToString(),
                              LAST_DATE = JobDR["LAST_DATE"].ToString(),
                              WHAT = JobDR["WHAT"].ToString(),
                              INTERVAL = JobDR["INTERVAL"].ToString(),
                              TOTAL_TIME = JobDR["TOTAL_TIME"].ToString(),
                              BROKEN = JobDR["BROKEN"].ToString(),
                              FAILURES = (JobDR["FAILURES"].ToString() != "") ? int.Parse(JobDR["FAILURES"].ToString()) : 0
                          };
            ListItems = new ObservableCollection<JobItem>(objects);
            RaisePropertyChanged("ListItems");
        }

        public void GetList(int listType)
        {
            // 0 or any unknown value asks for ALL, 1 for RUNNING and 2 for BROKEN. Only BROKEN
            // hides the stop column, which is reset to visible first.
            string jobType = "ALL";
            StopColumnVisibility = true;
            switch (listType)
            {
                case 0:
                    jobType = "ALL";
                    break;
                case 1:
                    jobType = "RUNNING";
                    break;
                case 2:
                    jobType = "BROKEN";
                    StopColumnVisibility = false;
                    break;
                default:
                    jobType = "ALL";
                    break;
            }

            QueryTask MonJobListTask = new QueryTask("MON_GET_JOB_LIST",
                                        new QueryParamList(
                                            new QueryParam("type", jobType)),
                                        100,
                                        JobListListener);
            DesktopCore.CoreService.StartTask(MonJobListTask, alias);
        }

        private void _MarkAsBrokenCommand()
        {
            if (SelectedItems.Count == 0)
                return;
            JobItem item = SelectedItems[0];

            // Sends MON_JOB_STOP for the first selected job; the list is not edited here and
            // changes only on the reload when the command finishes.
            QueryTask MonJobStopTask = new QueryTask("MON_JOB_STOP",
                                        new QueryParamList(
                                            new QueryParam("job", item.JOB)),
                                        1,
                                        JobCommandListener);
            DesktopCore.CoreService.StartTask(MonJobStopTask, alias);
        }

        private void _StopCommand()
        {
            if (SelectedItems.Count == 0)
                return;
            JobItem item = SelectedItems[0];

            // Sends MON_JOB_REMOVE and drops the row at once; the reload after the command
            // finishes then replaces the list with the server's.
            QueryTask MonJobRemoveTask = new QueryTask("MON_JOB_REMOVE",
                                        new QueryParamList(
                                            new QueryParam("job", item.JOB)),
                                        1,
                                        JobCommandListener);
            DesktopCore.CoreService.StartTask(MonJobRemoveTask, alias);
            ListItems.Remove(item);
        }

        private void _RefreshCommand()
        {
            // Reloads with the current type, unlike the constructor's fixed 0.
            GetList(JobListType);
        }
    }
}
