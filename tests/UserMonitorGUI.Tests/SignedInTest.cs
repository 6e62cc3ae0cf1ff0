using CarabiServerAPI;
using CarabiServerAPI.SystemTasks;
using DesktopCore;
using ServerStandIn;
using System;
using System.Data;
using Xunit;

// The server stand-in is one for the whole program, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UserMonitorGUI.Tests
{
    /// <summary>
    /// Empties the server stand-in's tables, lets each test fill them, and signs in through
    /// CoreService as the sign-in form does.
    /// </summary>
    public abstract class SignedInTest
    {
        protected string alias;

        protected SignedInTest()
        {
            ApplicationServer.Instance.Data.Clear();
            Add("Users", "login", "admin", "password", "secret", "project", "demo");
            var listener = new LoginListener();
            listener.OnLogin += session => alias = session.SessionAlias;
            CoreService.Login(new Session { login = "admin", passwordEncoded = "secret", projectName = "demo" }, listener);
        }

        /// <summary>
        /// Adds a row from column names and values in turn.
        /// </summary>
        protected static void Add(string table, params object[] namesAndValues)
        {
            DataRow row = ApplicationServer.Instance.Data.Tables[table].NewRow();
            for (int i = 0; i < namesAndValues.Length; i += 2)
                row[(string)namesAndValues[i]] = namesAndValues[i + 1];
            row.Table.Rows.Add(row);
        }

        protected static void AddSession(int sid, string login, DateTime logon, DateTime? logoff = null,
            string lastName = "", string clientInfo = "")
        {
            Add("Sessions", "SERVERSID", sid, "CT_ITEM_ID", sid * 10, "LOGIN", login, "DATE_LOGON", logon,
                "DATE_LOGOFF", (object)logoff ?? DBNull.Value, "LAST_NAME", lastName, "CLIENT_INFO", clientInfo, "ULOG_ID", sid + 500);
        }
    }
}
