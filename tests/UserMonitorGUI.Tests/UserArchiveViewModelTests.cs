/*
 * Checks that the user archive page, searched by part of a login, lists only finished sessions of
 * matching users within its default date range.
 */
using System;
using System.Data;
using System.Linq;
using UserMonitorGUI.ProjectPages.MenuPages;
using Xunit;

namespace UserMonitorGUI.Tests
{
    public class UserArchiveViewModelTests : SignedInTest
    {
        [Fact]
        public void GetListFillsItemsWithTheUsersLoggedOffSessionsInTheRange()
        {
            DateTime yesterday = DateTime.Today.AddDays(-1);
            AddSession(1, "ivanov", yesterday.AddHours(9), yesterday.AddHours(18));
            // Sessions 2, 3 and 4 each fail one condition: session 2 has no end time, session 3 is
            // another user, and session 4 lies five days back.
            AddSession(2, "ivanov", DateTime.Today.AddHours(9));
            AddSession(3, "petrova", yesterday.AddHours(9), yesterday.AddHours(18));
            AddSession(4, "ivanov", yesterday.AddDays(-4), yesterday.AddDays(-4).AddHours(8));
            var vm = new UserArchiveViewModel(alias) { UserSearchString = "ivan" };

            vm.GetList();

            Assert.Equal(new[] { 1 }, vm.Items.AsEnumerable().Select(r => r.Field<int>("SERVERSID")).ToArray());
        }
    }
}
