// Stand-in for the maker's DesktopCore library (CoreService): hands sign-ins and tasks to the
// server stand-in in stubs/Server, which runs in this process.
using CarabiServerAPI;
using CarabiServerAPI.SystemTasks;
using ServerStandIn;

namespace DesktopCore
{
    public static class CoreService
    {
        /// <summary>
        /// The address of the server that sign-ins go to: this machine.
        /// </summary>
        public static string CurrentServer { get; } = "localhost";

        public static void Login(Session session, LoginListener listener)
        {
            ApplicationServer.Instance.Login(session, listener);
        }

        /// <summary>
        /// Runs the task in the session with that alias.
        /// </summary>
        public static void StartTask(QueryTask task, string alias)
        {
            ApplicationServer.Instance.Run(task, alias);
        }
    }
}
