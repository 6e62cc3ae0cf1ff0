/*
 * Holds the login form's state and runs a login against the current server. A LoginInProject event
 * calls Init, which stores the project name and raises the focus flag of the first empty field.
 * The LoginProject command packs Login, Password, ProjectName and CoreService.CurrentServer into a
 * Session and passes it, with one shared listener, to CoreService.Login. The listener's start,
 * finish and error events switch the indicator, the controls and the error message, and a
 * successful login is republished as ProjectLoggedIn.
 */
using AdminMonitor.Events;
using CarabiServerAPI.SystemTasks;
using DesktopCore;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Windows;
using System.Windows.Input;

namespace UserMonitorGUI.ProjectLogin
{
    public class LoginProjectViewModel : BindableBase
    {
        private string _errorMsg;
        public string ErrorMsg
        {
            get
            {
                return _errorMsg;
            }
            set
            {
                // This setter and every other setter in the class return early on an equal value,
                // so no change notification is raised when nothing changed.
                if (_errorMsg == value) { return; }
                _errorMsg = value;
                RaisePropertyChanged("ErrorMsg");
            }
        }

        private string _projectName;
        public string ProjectName
        {
            get
            {
                return _projectName;
            }
            set
            {
                if (_projectName == value) { return; }
                _projectName = value;
                RaisePropertyChanged("ProjectName");
            }
        }

        private string _password;
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                if (_password == value) { return; }
                _password = value;
                RaisePropertyChanged("Password");
            }
        }

        private string _login;
        public string Login
        {
            get
            {
                return _login;
            }
            set
            {
                if (_login == value) { return; }
                _login = value;
                RaisePropertyChanged("Login");
            }
        }

        private Visibility _indicatorVisibility;
        public Visibility IndicatorVisibility
        {
            get
            {
                return _indicatorVisibility;
            }
            set
            {
                if (_indicatorVisibility == value) { return; }
                _indicatorVisibility = value;
                RaisePropertyChanged("IndicatorVisibility");
            }
        }

        private Visibility _errorVisibility;
        public Visibility ErrorVisibility
        {
            get
            {
                return _errorVisibility;
            }
            set
            {
                if (_errorVisibility == value) { return; }
                _errorVisibility = value;
                RaisePropertyChanged("ErrorVisibility");
            }
        }

        private Visibility _controlsVisibility;
        public Visibility ControlsVisibility
        {
            get
            {
                return _controlsVisibility;
            }
            set
            {
                if (_controlsVisibility == value) { return; }
                _controlsVisibility = value;
                RaisePropertyChanged("ControlsVisibility");
            }
        }

        private bool _isLoginFocused;
        public bool IsLoginFocused
        {
            get
            {
                return _isLoginFocused;
            }
            set
            {
                if (_isLoginFocused == value) { return; }
                _isLoginFocused = value;
                RaisePropertyChanged("IsLoginFocused");
            }
        }

        private bool _isPasswordFocused;
        public bool IsPasswordFocused
        {
            get
            {
                return _isPasswordFocused;
            }
            set
            {
                if (_isPasswordFocused == value) { return; }
                _isPasswordFocused = value;
                RaisePropertyChanged("IsPasswordFocused");
            }
        }

        private bool _isProjectFocused;
        public bool IsProjectFocused
        {
            get
            {
                return _isProjectFocused;
            }
            set
            {
                if (_isProjectFocused == value) { return; }
                _isProjectFocused = value;
                RaisePropertyChanged("IsProjectFocused");
            }
        }

        /// <summary>
        /// Created with no canExecute delegate, so it can run even while the fields are empty.
        /// </summary>
        public ICommand LoginProject { get; }

        protected readonly IEventAggregator _eventAggregator;

        public LoginProjectViewModel(IEventAggregator _eventAggregator)
        {
            this._eventAggregator = _eventAggregator;

            // The event's string goes straight to Init; a null payload leaves ProjectName null, so
            // if login and password are filled the project box gets focus.
            this._eventAggregator.GetEvent<LoginInProject>().Subscribe((item) => { Init(item); });
            this.LoginProject = new DelegateCommand(_loginProject);

            // Field initializers run before the constructor body, so userLoginListener already
            // exists when these handlers are attached.
            userLoginListener.OnLogin += UserLoginListener_OnLogin;
            userLoginListener.OnLoginError += UserLoginListener_OnLoginError;
            userLoginListener.OnTaskStart += UserLoginListener_OnTaskStart;
            userLoginListener.OnTaskFinished += UserLoginListener_OnTaskFinished;

            // ControlsVisibility is not set here and stays at its default, Visible, which is the
            // enum's zero value.
            IndicatorVisibility = Visibility.Collapsed;
            ErrorVisibility = Visibility.Collapsed;
        }


        private void _loginProject()
        {


            // Password is passed unchanged as passwordEncoded, and no field is checked for null or
            // empty before sending.
            CarabiServerAPI.Session SessionArg = new CarabiServerAPI.Session()
            {
                login = this.Login,
                passwordEncoded = this.Password,
                projectName = this.ProjectName,
                address = CoreService.CurrentServer
            };
            // The same listener goes with every attempt, so each attempt drives the same handlers
            // on this view model.
            DesktopCore.CoreService.Login(SessionArg, userLoginListener);
        }


        LoginListener userLoginListener = new LoginListener();

        private void UserLoginListener_OnTaskStart()
        {
            // The previous attempt's error is cleared before the indicator replaces the controls.
            ErrorMsg = "";
            ErrorVisibility = Visibility.Collapsed;
            ControlsVisibility = Visibility.Hidden;
            IndicatorVisibility = Visibility.Visible;
        }

        /// <summary>
        /// ErrorVisibility is left alone here, so a message set during the attempt stays shown
        /// after the controls return.
        /// </summary>
        private void UserLoginListener_OnTaskFinished()
        {
            ControlsVisibility = Visibility.Visible;
            IndicatorVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Only the message is shown; loginErrorReason is not used.
        /// </summary>
        private void UserLoginListener_OnLoginError(LoginErrorReason loginErrorReason, string Message)
        {
            ErrorVisibility = Visibility.Visible;
            ErrorMsg = Message;
        }

        private void UserLoginListener_OnLogin(CarabiServerAPI.Session session)
        {
            
            // The form itself changes nothing on success; subscribers to ProjectLoggedIn receive
            // the session.
            _eventAggregator.GetEvent<ProjectLoggedIn>().Publish(session);
        }

        private void Init(string projectName = "")
        {
            ProjectName = projectName;
            // Cleared first, so that a flag still true from an earlier request focuses its box again.
            IsLoginFocused = IsPasswordFocused = IsProjectFocused = false;

            // The checks run in form order and stop at the first empty field, so at most one flag
            // ends up true; for example, an empty login with no password focuses only the login
            // box.
            if (Login == "" || Login == null)
            {
                IsLoginFocused = true;
                return;
            }
            if (Password == "" || Password == null)
            {
                IsPasswordFocused = true;
                return;
            }
            // Only null counts here, unlike the two checks above: Init("") with login and password
            // filled sets no focus flag.
            if (ProjectName == null)
            {
                IsProjectFocused = true;
                return;
            }
        }
    }
}
