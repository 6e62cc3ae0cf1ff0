/*
 * Checks the user details page as it is reached from the active sessions page. The constructor
 * selects the added session and runs the view command, and the handler builds the details model
 * for that session. The tests then expect events to be filtered by owner, by a start-date range,
 * and by a search string that matches action text or document number.
 */
using System;
using System.Linq;
using UserMonitorGUI.ProjectPages.MenuPages;
using UserMonitorGUI.ProjectPages.MenuPages.UserDetails;
using Xunit;

namespace UserMonitorGUI.Tests
{
    public class UserDetailsViewModelTests : SignedInTest
    {
        UserDetailsViewModel vm;
        UserSession shown;

        public UserDetailsViewModelTests()
        {
            AddSession(7, "ivanov", DateTime.Today.AddHours(9));
            AddEvent(70, DateTime.Today.AddDays(-1).AddHours(12), "Открытие документа", 4001, 1);
            AddEvent(70, DateTime.Today.AddHours(23), "Сохранение документа", 4002, 2);
            AddEvent(70, DateTime.Today.AddDays(-3), "Открытие документа", 4003, 3);
            AddEvent(80, DateTime.Today.AddHours(10), "Открытие документа", 4001, 4);

            // The session page hands the selected session to the details.
            var sessions = new ActiveSessionsViewModel(alias);
            sessions.OnViewUserDetails += session => { shown = session; vm = new UserDetailsViewModel(alias, session); };
            // A row must be selected before the view command runs so that the handler receives a
            // session.
            sessions.SelectedItems.Add(sessions.TreeItems[0]);
            sessions.ItemViewCommand.Execute(null);
        }

        /// <summary>
        /// Writes one Events row with a fixed SID, object name and status. Ids reads the id back
        /// from ULOG_EVENT_ID.
        /// </summary>
        static void AddEvent(int user, DateTime start, string actionName, long document, int id)
        {
            Add("Events", "SID", 1, "CT_ITEM_ID", user, "EVENT_START_DATE", start, "ACTION_NAME", actionName,
                "OBJECT_NAME", "Документ", "DOCUMENT_ID", document, "STATUS", "OK", "ULOG_EVENT_ID", id);
        }

        int[] Ids()
        {
            return vm.ListItems.Select(e => e.ULOG_EVENT_ID).ToArray();
        }

        [Fact]
        public void ListsTheUsersEventsInTheRange()
        {
            // Event 3 is older than the default start and event 4 has another CT_ITEM_ID, which
            // leaves events 1 and 2. Event 2, at 23:00 today, shows that the range covers the end
            // of today.
            Assert.Equal(new[] { 1, 2 }, Ids());
        }

        [Fact]
        public void ListsNothingFromAConnectionThatIsNotSignedIn()
        {
            // Reuses the captured session on an alias that is not signed in, and expects an empty
            // list rather than an exception.
            vm = new UserDetailsViewModel("signed-out", shown);

            Assert.Empty(vm.ListItems);
        }

        [Fact]
        public void SearchStringFindsByTextAndByNumber()
        {
            vm.SearchString = "Сохранение";
            Assert.Equal(new[] { 2 }, Ids());
            // "4001" is the DOCUMENT_ID of events 1 and 4, but only event 1 belongs to the shown
            // user.
            vm.SearchString = "4001";
            Assert.Equal(new[] { 1 }, Ids());
            vm.SearchString = "Открытие";
            // Moving StartDate back three days brings event 3 into range.
            vm.StartDate = DateTime.Today.AddDays(-3);
            Assert.Equal(new[] { 1, 3 }, Ids());
        }
    }
}
