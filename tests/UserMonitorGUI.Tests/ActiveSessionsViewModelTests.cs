using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using UserMonitorGUI.ProjectPages.MenuPages;
using Xunit;

namespace UserMonitorGUI.Tests
{
    public class ActiveSessionsViewModelTests : SignedInTest
    {
        static readonly DateTime today = DateTime.Today;

        /// <summary>
        /// Reduces the listed sessions to their SERVERSID values in list order, so one assert can
        /// compare the whole list.
        /// </summary>
        static string[] Sids(ActiveSessionsViewModel vm)
        {
            return vm.TreeItems.Select(s => s.SERVERSID).ToArray();
        }

        [Fact]
        public void ListsTheOpenSessions()
        {
            AddSession(1, "ivanov", today.AddHours(9));
            AddSession(2, "petrova", today.AddDays(-1).AddHours(9), today.AddDays(-1).AddHours(18));

            var vm = new ActiveSessionsViewModel(alias);

            Assert.Equal(new[] { "1" }, Sids(vm));
        }

        [Fact]
        public void ListsNothingFromAConnectionThatIsNotSignedIn()
        {
            AddSession(1, "ivanov", today.AddHours(9));

            // An alias with no session makes the server report a NoSession error; the view model
            // is expected to end with an empty list rather than throw.
            var vm = new ActiveSessionsViewModel("signed-out");

            Assert.Empty(vm.TreeItems);
        }

        [Fact]
        public void SearchStringNarrowsTheListAndTakesWildcardsAndQuotesLiterally()
        {
            // Row 2's client info differs from row 1's only by the percent sign, and row 1's
            // surname holds an apostrophe, so the searches below show whether those characters are
            // matched as plain text.
            AddSession(1, "oneil", today, lastName: "O'Neil", clientInfo: "100% load");
            AddSession(2, "smith", today, lastName: "Smith", clientInfo: "1000 load");
            AddSession(3, "ivanov", today, lastName: "Иванов");
            var vm = new ActiveSessionsViewModel(alias);

            // Lowercase "иван" finding "Иванов" shows that the match ignores case.
            vm.SearchString = "иван";
            Assert.Equal(new[] { "3" }, Sids(vm));
            vm.SearchString = "100%";
            Assert.Equal(new[] { "1" }, Sids(vm));
            vm.SearchString = "O'N";
            Assert.Equal(new[] { "1" }, Sids(vm));
            // Reloading from the server keeps the search filter in force.
            vm.GetData();
            Assert.Equal(new[] { "1" }, Sids(vm));
            vm.SearchString = "";
            Assert.Equal(new[] { "1", "2", "3" }, Sids(vm));
        }

        [Fact]
        public void IsArchiveTellsTheToggleAndListsTheRangeWithLoggedOffSessions()
        {
            AddSession(1, "ivanov", today.AddHours(9));
            AddSession(2, "petrova", today.AddDays(-1).AddHours(9), today.AddDays(-1).AddHours(18));
            // Session 3 lies five days back, so with archive on, the view model's default date
            // range must reach yesterday but not that day; the archive query filters only on
            // DATE_LOGON, so open session 1 is listed too.
            AddSession(3, "sidorov", today.AddDays(-5).AddHours(9), today.AddDays(-5).AddHours(18));
            var vm = new ActiveSessionsViewModel(alias);
            bool? toggled = null;
            vm.OnToggleSwitched += archive => toggled = archive;

            vm.IsArchive = true;

            Assert.True(toggled);
            Assert.Equal(new[] { "1", "2" }, Sids(vm));
        }

        [Fact]
        public void ItemCloseCommandEndsTheSelectedSession()
        {
            AddSession(1, "ivanov", today.AddHours(9));
            AddSession(2, "petrova", today.AddHours(10));
            var vm = new ActiveSessionsViewModel(alias);
            vm.SelectedItems.Add(vm.TreeItems[0]);

            vm.ItemCloseCommand.Execute(null);

            Assert.Equal(new[] { "2" }, Sids(vm));
            vm.GetData();
            Assert.Equal(new[] { "2" }, Sids(vm));
        }

        [Fact]
        public void ItemViewCommandShowsTheSelectedSession()
        {
            AddSession(1, "ivanov", today.AddHours(9));
            AddSession(2, "petrova", today.AddHours(10));
            var vm = new ActiveSessionsViewModel(alias);
            UserSession shown = null;
            vm.OnViewUserDetails += session => shown = session;
            vm.SelectedItems.Add(vm.TreeItems[1]);

            vm.ItemViewCommand.Execute(null);

            Assert.Same(vm.TreeItems[1], shown);
        }

        [Fact]
        public void WorkTimeCountsFromLogonAfterATickUntilTheListIsReloaded()
        {
            DateTime now = DateTime.Now;
            // Logon is cut to whole seconds and set 1 day, 2 hours and 3 minutes back, so the
            // first tick, due within five seconds, must show that span with any seconds value.
            DateTime logon = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second)
                .AddDays(-1).AddHours(-2).AddMinutes(-3);
            AddSession(1, "ivanov", logon);
            var vm = new ActiveSessionsViewModel(alias);
            UserSession session = vm.TreeItems.Single();
            var ticked = new ManualResetEventSlim();
            session.PropertyChanged += (s, e) => ticked.Set();

            Assert.True(ticked.Wait(5000));
            Assert.Matches(new Regex(@"^1 д 02 ч 03 м \d\d с$"), session.WORK_TIME);
            vm.GetData();
            // After a reload, the old session object is expected to get no further ticks within
            // 1.5 seconds.
            ticked.Reset();
            Assert.False(ticked.Wait(1500));
        }
    }
}
