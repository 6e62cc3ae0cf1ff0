/*
 * Fetches a user archive for a date range and a login through the MON_GET_ARCHIVE_USER query and
 * exposes the result table as Items. Callers set the bound fields and then call GetList. The
 * listener's start and finish events are relayed as OnActivityStart and OnActivityDone. GotArchive
 * replaces Items and raises its notification. The dates start at yesterday through today.
 */
using CarabiServerAPI.SystemTasks;
using DesktopCore;
using Prism.Mvvm;
using System;
using System.Data;
using System.Windows;

namespace UserMonitorGUI.ProjectPages.MenuPages
{
  public class UserArchiveViewModel : BindableBase
  {
    /// <summary>
    /// These use the parameterless ActivityDelegate nested in this class, not the bool-taking one
    /// of the other view models.
    /// </summary>
    public event ActivityDelegate OnActivityStart;
    public event ActivityDelegate OnActivityDone;

    /// <summary>
    /// Replaced whole by each result and announced by name; it stays null until the first one
    /// arrives.
    /// </summary>
    public DataTable Items { get; set; }

    string _userSearchString;
    public string UserSearchString
    {
      get { return _userSearchString; }
      set
      {
        _userSearchString = value;
        RaisePropertyChanged("UserSearchString");
      }
    }

    DateTime _StartDate;
    public DateTime StartDate
    {
      get
      {
        return _StartDate;
      }

      set
      {
        _StartDate = value;
        RaisePropertyChanged("StartDate");
      }
    }
    DateTime _FinishDate;
    public DateTime FinishDate
    {
      get
      {
        return _FinishDate;
      }

      set
      {
        _FinishDate = value;
        RaisePropertyChanged("FinishDate");
      }
    }

    QueryTaskListener archiveListener = new QueryTaskListener();
    string alias;
    public UserArchiveViewModel(string alias)
    {
      this.alias = alias;
      archiveListener.OnQueryTaskSuccess += GotArchive;
      archiveListener.OnTaskStart += ActivityStarted;
      archiveListener.OnTaskFinished += ActivityEnded;

      // The defaults go through the setters, so they raise notifications but start no query.
      StartDate = DateTime.Today.AddDays(-1);
      FinishDate = DateTime.Today;
    }

    void ActivityEnded()
    {
      OnActivityDone?.Invoke();
    }

    void ActivityStarted()
    {
      OnActivityStart?.Invoke();
    }

    void GotArchive(string QueryName, QueryParamList OutParams)
    {
      // Takes the first output parameter by position, not by name.
      Items = OutParams.Params[0].GetDataTable();
      RaisePropertyChanged("Items");
    }

    public void GetList()
    {
      // Dates are sent as DateTime.ToString() text in the current culture; the login is sent as it
      // stands and is null if nothing was typed.
      CoreService.StartTask(new QueryTask("MON_GET_ARCHIVE_USER",
                                          new QueryParamList(
                                          new QueryParam("start_date", StartDate.ToString()),
                                          new QueryParam("finish_date", FinishDate.ToString()),
                                          new QueryParam("login", UserSearchString)),
                                          100, archiveListener), alias);
    }

    public delegate void ActivityDelegate();
  }
}
