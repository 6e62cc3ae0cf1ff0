// Stand-in for the application server that the program signs in to. It runs in this process,
// keeps the monitored project's data in a DataSet, loaded from MonitorData.xml beside the
// program, and answers the sign-in and the MON_* queries from it. Tasks run to their end
// before StartTask returns.
using CarabiServerAPI;
using CarabiServerAPI.SystemTasks;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace ServerStandIn
{
    public class ApplicationServer
    {
        /// <summary>
        /// The server that CoreService hands its work to.
        /// </summary>
        public static ApplicationServer Instance { get; } =
            new ApplicationServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MonitorData.xml"));

        readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();

        ApplicationServer(string dataFile)
        {
            if (File.Exists(dataFile))
                Data.ReadXml(dataFile);
        }

        /// <summary>
        /// The tables Sessions, Jobs, Errors, Documents, Events and Users (login, password,
        /// project).
        /// </summary>
        public DataSet Data { get; } = new DataSet("MonitorData");

        /// <summary>
        /// A user whose login, password and project match gets a session with a new alias.
        /// </summary>
        public void Login(Session session, LoginListener listener)
        {
            listener.TaskStarted();
            var users = Data.Tables["Users"].AsEnumerable().Where(u => u["project"].ToString() == session.projectName).ToList();
            if (users.Count == 0)
            {
                listener.LoginFailed(LoginErrorReason.UnknownProject, $"Проект \"{session.projectName}\" не найден");
            }
            else if (string.IsNullOrEmpty(session.login) || string.IsNullOrEmpty(session.passwordEncoded) ||
                     !users.Any(u => u["login"].ToString() == session.login && u["password"].ToString() == session.passwordEncoded))
            {
                listener.LoginFailed(LoginErrorReason.WrongLoginOrPassword, "Неверный логин или пароль");
            }
            else
            {
                session.SessionAlias = Guid.NewGuid().ToString("N");
                sessions.Add(session.SessionAlias, session);
                listener.LoggedIn(session);
            }
            listener.TaskFinished();
        }

        /// <summary>
        /// Runs the task in the session with that alias; without one, or for a query it does not
        /// know or parameters it cannot read, the task ends in an error.
        /// </summary>
        public void Run(QueryTask task, string alias)
        {
            QueryTaskListener listener = task.Listener;
            listener?.TaskStarted();
            if (alias == null || !sessions.ContainsKey(alias))
            {
                listener?.TaskFailed(TaskErrorReason.NoSession, $"Сессия \"{alias}\" не найдена");
            }
            else
            {
                QueryParamList result = null;
                string failure = null;
                try
                {
                    result = Answer(task);
                }
                catch (FormatException e)
                {
                    failure = e.Message;
                }
                catch (ArgumentException e)
                {
                    failure = e.Message;
                }

                if (failure != null)
                {
                    listener?.TaskFailed(TaskErrorReason.QueryFailed, failure);
                }
                else if (result == null)
                {
                    listener?.TaskFailed(TaskErrorReason.UnknownQuery, $"Запрос \"{task.QueryName}\" не найден");
                }
                else
                {
                    task.OutParamList = result;
                    listener?.TaskSucceeded(task.QueryName, result);
                }
            }
            listener?.TaskFinished();
        }

        /// <summary>
        /// The query's output parameters, or null for a query that does not exist.
        /// </summary>
        QueryParamList Answer(QueryTask task)
        {
            switch (task.QueryName)
            {
                case "MON_GET_USER_LIST":
                    if (Text(task, "arch") == "1")
                        return Result(task, "RESULT", "Sessions", Within(task, "DATE_LOGON", "date_from", "date_to"));
                    return Result(task, "RESULT", "Sessions", r => r.IsNull("DATE_LOGOFF"));
                case "MON_KILL_SESSION":
                    foreach (DataRow row in Rows("Sessions", "SERVERSID", Text(task, "sid")))
                        row["DATE_LOGOFF"] = DateTime.Now;
                    return new QueryParamList();
                case "MON_GET_JOB_LIST":
                    switch (Text(task, "type"))
                    {
                        case "RUNNING":
                            return Result(task, "RESULT", "Jobs", r => !r.IsNull("THIS_DATE"));
                        case "BROKEN":
                            return Result(task, "RESULT", "Jobs", r => r["BROKEN"].ToString() == "Y");
                        default:
                            return Result(task, "RESULT", "Jobs", r => true);
                    }
                case "MON_JOB_STOP":
                    foreach (DataRow row in Rows("Jobs", "JOB", Text(task, "job")))
                        row["BROKEN"] = "Y";
                    return new QueryParamList();
                case "MON_JOB_REMOVE":
                    foreach (DataRow row in Rows("Jobs", "JOB", Text(task, "job")))
                        Data.Tables["Jobs"].Rows.Remove(row);
                    return new QueryParamList();
                case "MON_GET_ERROR_LOG":
                    return Result(task, "RESULT", "Errors", Within(task, "ERROR_DATE", "date_from", "date_to"));
                case "MON_GET_DOC_LIST":
                    if (Text(task, "type") == "open")
                        return Result(task, "RESULT", "Documents", r => (int)r["IS_LOCKED"] != 0);
                    return Result(task, "RESULT", "Documents", r => true);
                case "MON_UNLOCK_DOC":
                    foreach (DataRow row in Rows("Documents", "DOC_ID", Text(task, "doc_id")))
                        row["IS_LOCKED"] = 0;
                    return new QueryParamList();
                case "MON_UNLOCK_ALL_DOCS":
                    foreach (DataRow row in Data.Tables["Documents"].Rows)
                        row["IS_LOCKED"] = 0;
                    return new QueryParamList();
                case "MON_GET_USER_EVENT_LOG":
                    return Events(task, "CT_ITEM_ID", "user_id");
                case "MON_GET_DOC_EVENT_LOG":
                    return Events(task, "DOCUMENT_ID", "doc_id");
                case "MON_GET_ARCHIVE_USER":
                    var logon = Within(task, "DATE_LOGON", "start_date", "finish_date");
                    string login = Text(task, "login") ?? "";
                    return Result(task, "RESULT", "Sessions",
                        r => !r.IsNull("DATE_LOGOFF") && logon(r) && r["LOGIN"].ToString().Contains(login));
                default:
                    return null;
            }
        }

        QueryParamList Events(QueryTask task, string column, string param)
        {
            var when = Within(task, "EVENT_START_DATE", "date_from", "date_to");
            string id = Text(task, param);
            return Result(task, "res", "Events", r => r[column].ToString() == id && when(r));
        }

        /// <summary>
        /// A copy of the table's rows that match, at most the task's MaxRows of them.
        /// </summary>
        QueryParamList Result(QueryTask task, string name, string table, Func<DataRow, bool> match)
        {
            DataTable source = Data.Tables[table];
            DataTable result = source.Clone();
            foreach (DataRow row in source.AsEnumerable().Where(match).Take(task.MaxRows))
                result.ImportRow(row);
            return new QueryParamList(new QueryParam(name, result));
        }

        List<DataRow> Rows(string table, string column, string value)
        {
            return Data.Tables[table].AsEnumerable().Where(r => r[column].ToString() == value).ToList();
        }

        /// <summary>
        /// Matches the rows whose date lies in the range of the two parameters, whole days from the
        /// first one's day to the second one's day.
        /// </summary>
        Func<DataRow, bool> Within(QueryTask task, string column, string from, string to)
        {
            DateTime start = DateTime.Parse(Text(task, from)).Date;
            DateTime end = DateTime.Parse(Text(task, to)).Date.AddDays(1);
            return r => !r.IsNull(column) && (DateTime)r[column] >= start && (DateTime)r[column] < end;
        }

        static string Text(QueryTask task, string name)
        {
            QueryParam param = task.InParamList?.GetParamByName(name);
            if (param == null)
                throw new ArgumentException($"Нет параметра \"{name}\"");
            return param.Value?.ToString();
        }
    }
}
