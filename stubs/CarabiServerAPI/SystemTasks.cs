// Stand-in for the maker's server API (CarabiServerAPI.SystemTasks): only the members this program calls.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace CarabiServerAPI.SystemTasks
{
    /// <summary>
    /// A named server query with its parameters; the server sets OutParamList before it reports
    /// success.
    /// </summary>
    public class QueryTask
    {
        public QueryTask(string queryName, QueryParamList inParams, int maxRows, QueryTaskListener listener)
        {
            QueryName = queryName;
            InParamList = inParams;
            MaxRows = maxRows;
            Listener = listener;
        }

        public string QueryName { get; }
        public QueryParamList InParamList { get; }

        /// <summary>
        /// The most rows a result set returns.
        /// </summary>
        public int MaxRows { get; }
        public QueryTaskListener Listener { get; }
        public QueryParamList OutParamList { get; set; }
    }

    public class QueryParamList
    {
        public QueryParamList(params QueryParam[] queryParams)
        {
            Params = new List<QueryParam>(queryParams);
        }

        public List<QueryParam> Params { get; }

        /// <summary>
        /// Names are compared without regard to case; null when there is no such parameter.
        /// </summary>
        public QueryParam GetParamByName(string name)
        {
            return Params.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// A parameter: text going in, text or a result set coming out.
    /// </summary>
    public class QueryParam
    {
        public QueryParam(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; }

        public DataTable GetDataTable()
        {
            return Value as DataTable;
        }
    }

    public enum TaskErrorReason
    {
        NoSession,
        UnknownQuery,
        QueryFailed
    }

    public enum LoginErrorReason
    {
        UnknownProject,
        WrongLoginOrPassword
    }

    /// <summary>
    /// Tells a task's start, its success or error, and its end.
    /// </summary>
    public class QueryTaskListener
    {
        public event Action OnTaskStart;
        public event Action<string, QueryParamList> OnQueryTaskSuccess;
        public event Action<TaskErrorReason, string> OnTaskError;
        public event Action OnTaskFinished;

        internal void TaskStarted() { OnTaskStart?.Invoke(); }
        internal void TaskSucceeded(string queryName, QueryParamList outParams) { OnQueryTaskSuccess?.Invoke(queryName, outParams); }
        internal void TaskFailed(TaskErrorReason reason, string message) { OnTaskError?.Invoke(reason, message); }
        internal void TaskFinished() { OnTaskFinished?.Invoke(); }
    }

    /// <summary>
    /// Tells a sign-in's start, its session or error, and its end.
    /// </summary>
    public class LoginListener
    {
        public event Action OnTaskStart;
        public event Action<Session> OnLogin;
        public event Action<LoginErrorReason, string> OnLoginError;
        public event Action OnTaskFinished;

        internal void TaskStarted() { OnTaskStart?.Invoke(); }
        internal void LoggedIn(Session session) { OnLogin?.Invoke(session); }
        internal void LoginFailed(LoginErrorReason reason, string message) { OnLoginError?.Invoke(reason, message); }
        internal void TaskFinished() { OnTaskFinished?.Invoke(); }
    }
}
