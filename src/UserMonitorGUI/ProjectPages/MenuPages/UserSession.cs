/*
 * Holds one user session row whose WORK_TIME text updates itself every second while the object
 * lives. The constructor starts a repeating timer. Each tick measures the time since DATE_LOGON
 * and assigns the result to WORK_TIME, which raises PropertyChanged so bound views refresh.
 * Dispose stops the timer. Items can hold nested rows of the same type.
 */
using System;
using System.Collections.ObjectModel;
using System.Timers;
using Prism.Mvvm;

namespace UserMonitorGUI.ProjectPages.MenuPages
{
    public class UserSession : BindableBase, IDisposable
    {
        public string DATE_LOGON { get; set; }
        public string DATE_LOGOFF { get; set; }              
        public string LOGIN { get; set; }
        public string NOTES { get; set; }
        public string LAST_NAME { get; set; }
        public string FIRST_NAME { get; set; }
        public string MIDDLE_NAME { get; set; }
        public string ROLE_NAME { get; set; }
        public string CLIENT_INFO { get; set; }
        public string CT_ITEM_ID { get; set; }
        public string SERVERSID { get; set; }
        public int ULOG_ID { get { return ulogid; } set { ulogid = value; } }
        public string IP { get; set; }
        /// <summary>
        /// Joins the three name parts with single spaces; a null part formats as empty, so
        /// LAST_NAME "A", FIRST_NAME "B" and a null MIDDLE_NAME give "A B " with a trailing space.
        /// </summary>
        public string FULLNAME
        {
            get
            {
                return string.Format("{0} {1} {2}", LAST_NAME, FIRST_NAME, MIDDLE_NAME);
            }
        }
        private int ulogid = 0;

        private System.Timers.Timer WorkingTimeTick;

        private string _worktime;
        /// <summary>
        /// The setter raises the change notification on every assignment, even when the text is
        /// unchanged, so it fires once per tick.
        /// </summary>
        public string WORK_TIME 
        {
            get 
            {
                return _worktime;
            }
            set 
            {
                _worktime = value;
                
                RaisePropertyChanged("WORK_TIME");
            }
        }
         
        
        /// <summary>
        /// Created empty in the constructor, so it is never null unless a caller replaces it.
        /// </summary>
        public ObservableCollection<UserSession> Items { get; set; }

        public UserSession()
        {
            Items = new ObservableCollection<UserSession>();
            // Ticks every 1000 ms from the moment the row is created until it is disposed, on a
            // thread-pool thread rather than the UI thread.
            WorkingTimeTick = new Timer(1000);
            WorkingTimeTick.Elapsed += Tick;
            WorkingTimeTick.AutoReset = true;
            WorkingTimeTick.Enabled = true;
        }

        /// <summary>
        /// Stops the work time clock of a row that the list no longer shows.
        /// </summary>
        public void Dispose()
        {
            WorkingTimeTick.Dispose();
        }

        private void Tick(object source, ElapsedEventArgs e) 
        {
            var currentTime = DateTime.Now;
            // DATE_LOGON must hold a date that DateTime.Parse can read under the current culture
            // by the first tick, about one second after construction.
            var loginTime = DateTime.Parse(DATE_LOGON);

            var worktime = currentTime - loginTime;

            // Days are not padded; the other parts use two digits, so 1 day 2 h 3 min 4 s gives "1
            // д 02 ч 03 м 04 с".
            WORK_TIME = string.Format("{0} д {1:00} ч {2:00} м {3:00} с",
                worktime.Days, worktime.Hours, worktime.Minutes, worktime.Seconds);
        }
    }
   
}
