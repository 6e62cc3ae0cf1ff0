/*
 * Shows one user session's activity in a panel. SetModel creates a UserDetailsViewModel for the
 * alias and session, whose constructor starts the first query. It shows the loading indicator and
 * disables the control while queries run, and binds the model as DataContext. The cancel button
 * hides the panel and raises OnCloseDetails.
 */
using DevExpress.Xpf.Grid;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace UserMonitorGUI.ProjectPages.MenuPages.UserDetails
{
  public partial class UserDetails : UserControl
  {
    UserDetailsViewModel userDetailsViewModel;
    public delegate void CloseDetails();
    public event CloseDetails OnCloseDetails;

    public UserDetails()
    {
      InitializeComponent();
    }
    
    public void SetModel(string alias, UserSession userSession)
    {
      userDetailsViewModel = new UserDetailsViewModel(alias, userSession);
      userDetailsViewModel.OnActivity += setActivity;
      this.DataContext = userDetailsViewModel;
    }

    /// <summary>
    /// Disabling the control blocks all input until the model reports that the query has ended.
    /// </summary>
    void setActivity(bool act)
    {
      LoadingIndicator.Visibility = act ? Visibility.Visible : Visibility.Collapsed;
      this.IsEnabled = !act;
    }

    private void btCancelProd_Click(object sender, RoutedEventArgs e)
    {
      this.Visibility = Visibility.Collapsed;
      OnCloseDetails?.Invoke();
    }

    /// <summary>
    /// A press inside the details stops here, so the page under them does not close them.
    /// </summary>
    private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
    {
      e.Handled = true;
    }
  }
}
