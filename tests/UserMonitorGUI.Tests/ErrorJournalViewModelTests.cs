/*
 * Checks ErrorJournalViewModel's date range and search over three error rows, which each test's
 * constructor adds after SignedInTest has cleared the tables and signed in.
 */
using System;
using System.Linq;
using UserMonitorGUI.ProjectPages.MenuPages;
using Xunit;

namespace UserMonitorGUI.Tests
{
    public class ErrorJournalViewModelTests : SignedInTest
    {
        public ErrorJournalViewModelTests()
        {
            Add("Errors", "ID", 11, "SID", 1, "ERROR_DATE", DateTime.Today.AddDays(-1).AddHours(10), "FULL_STR", "ORA-00054: resource busy");
            Add("Errors", "ID", 12, "SID", 2, "ERROR_DATE", DateTime.Today.AddHours(23), "FULL_STR", "ORA-00060: deadlock detected");
            Add("Errors", "ID", 13, "SID", 3, "ERROR_DATE", DateTime.Today.AddDays(-2).AddHours(23), "FULL_STR", "ORA-01403: no data found");
        }

        static long[] Ids(ErrorJournalViewModel vm)
        {
            return vm.ItemList.Select(e => e.ID).ToArray();
        }

        [Fact]
        public void ListsTheErrorsInTheRange()
        {
            var vm = new ErrorJournalViewModel(alias);

            // Only 11 and 12 show, so the default range covers yesterday and today but not two
            // days back.
            Assert.Equal(new long[] { 11, 12 }, Ids(vm));
            Assert.Equal("ORA-00054: resource busy", vm.ItemList[0].FULL_STR);
        }

        [Fact]
        public void SearchStringFindsByIdAndByText()
        {
            var vm = new ErrorJournalViewModel(alias);

            vm.SearchString = "11";
            Assert.Equal(new long[] { 11 }, Ids(vm));
            vm.SearchString = "deadlock";
            Assert.Equal(new long[] { 12 }, Ids(vm));
            // Moving the start back brings error 13 into range, yet the search text still leaves
            // only 12.
            vm.StartDate = DateTime.Today.AddDays(-2);
            Assert.Equal(new long[] { 12 }, Ids(vm));
        }
    }
}
