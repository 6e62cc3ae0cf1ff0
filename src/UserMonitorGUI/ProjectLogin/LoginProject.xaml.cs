/*
 * Code-behind for the project login control. The constructor builds a LoginProjectViewModel from
 * the application-wide event aggregator and sets it as the DataContext. ProjectInputVisible shows
 * or hides the scheme icon and the project box together, and the password handler pushes each
 * change into the view model.
 */
using MaterialDesignThemes.Wpf;
using System.Windows;
using System.Windows.Controls;

namespace UserMonitorGUI.ProjectLogin
{
    /// <summary>
    /// Логика взаимодействия для LoginProject.xaml
    /// </summary>
    public partial class LoginProject : UserControl
    {
        public LoginProject()
        {
            InitializeComponent();
            // The password handler casts DataContext back to LoginProjectViewModel, so a
            // DataContext of any other type makes that cast throw.
            DataContext = new LoginProjectViewModel(UISystemBase.ApplicationService.Instance.EventAggregator);
        }




        bool _projectInputVisible = true;


        public bool ProjectInputVisible
        {
            get
            {
                return _projectInputVisible;
            }
            set
            {
                _projectInputVisible = value;
                if (_projectInputVisible)
                {
                    SchemeIcon.Visibility = Visibility.Visible;
                    ProjectTextBox.Visibility = Visibility.Visible;
                }
                else
                {
                    // Hidden, unlike Collapsed, keeps the space the two controls take in the
                    // layout.
                    SchemeIcon.Visibility = Visibility.Hidden;
                    ProjectTextBox.Visibility = Visibility.Hidden;
                }
            }
            
        }

        /// <summary>
        /// A PasswordBox's password cannot be bound, so it is handed to the view model here.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((LoginProjectViewModel)DataContext).Password = PasswordBox.Password;
        }

    }
}
