/*
 * Drives a sign-in screen. The constructor loads users from the device data service and fills a
 * bindable name list that leaves out the user named Engineer. The selected name and a password
 * SecureString together enable the login command. Running the command checks the password against
 * the stored user's SecureString through unmanaged copies, sets the current user on success, and
 * publishes a NewLogin event carrying the service's current user.
 */
using BelroLia.Model.Users;
using BelroLia.UI.DataServices;
using BelroLia.UI.Event;
using BelroLia.UI.UtilityFunctions;
using BelroLia.UI.Views.Services;
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Input;

namespace BelroLia.UI.ViewModels
{
    public class SignInViewModel : BaseViewModel
    {
        private string _userName;
        private SecureString _password;
        private readonly List<User> _users;
        private string _selectedUser;

        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                // Names that differ only in case count as unchanged, so no change notification is
                // raised for them, but the command state is refreshed either way.
                if (!(string.Equals(value.ToString(), _userName, StringComparison.OrdinalIgnoreCase)))
                {
                    _userName = value;
                    OnPropertyChanged(nameof(UserName));
                }
                ((DelegateCommand)LoginCommand).RaiseCanExecuteChanged();
            }
        }

        public SecureString PasswordSecureString
        {
            get
            {
                return _password;
            }
            set
            {
                // A null assignment is ignored and the previous SecureString is kept, so the
                // Length and Clear calls elsewhere are not handed null by this setter.
                if (value != null)
                {
                    _password = value;
                    OnPropertyChanged(nameof(PasswordSecureString));
                }

                ((DelegateCommand)LoginCommand).RaiseCanExecuteChanged();
            }
        }

        private ObservableCollection<String> _userNames;
        public IEnumerable<String> UserNames
        {
            get { return _userNames; }
        }

        public string SelectedUser
        {
            get { return _selectedUser; }
            // LoginCommand's CanExecute is re-evaluated whenever the selection changes.
            set { _selectedUser = value; OnPropertyChanged("SelectedUser"); ((DelegateCommand)LoginCommand).RaiseCanExecuteChanged(); }
        }

        /// <summary>
        /// Acts only while nothing is selected: a typed name that exactly matches a known user,
        /// case-sensitively, is appended to the name list and selected. Engineer can be reached
        /// this way even though the initial list leaves it out.
        /// </summary>
        public string NewUser
        {
            get { return SelectedUser; }
            set
            {
                if (SelectedUser != null)
                    return;
                if (!string.IsNullOrEmpty(value) && _users != null)
                {
                    foreach (var user in _users)
                    {
                        if (user.UserName == value)
                        {
                            _userNames.Add(value);
                            SelectedUser = value;
                        }
                    }
                }
            }
        }

        public ICommand LoginCommand { get; private set; }
        //constructor
        public SignInViewModel(IDeviceDataService deviceDataService,
            ISerialCommsDataService serialCommsDataService,
            IMessageDialogService messageDialogService,
            IEventAggregator eventAggregator,
            Communications.Serial.UsbSerial.UsbSerialComms serialPort, string portNumber) : base(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator)
        {
            Utilities.CurrentScreen = this.GetType().Name;
            LoginCommand = new DelegateCommand(ExecuteLogin, CanExcuteLogin);
            _userNames = new ObservableCollection<String>();
            // This copy keeps every user, Engineer included, and is the list ValidateLogin
            // searches.
            _users = new List<User>(_deviceDataService.GetUsers());
            PasswordSecureString = new SecureString();
            foreach (var item in _deviceDataService.GetUsers())
            {
                if (item.UserName != "Engineer")
                    _userNames.Add(item.UserName);
            }
        }

        /// <summary>
        /// Login is enabled only when a non-blank user is selected and at least one password
        /// character has been entered.
        /// </summary>
        private bool CanExcuteLogin()
        {
            if (string.IsNullOrWhiteSpace(SelectedUser)) return false;
            if (PasswordSecureString == null || PasswordSecureString.Length == 0) return false;
            return true;
        }

        private void ExecuteLogin()
        {
            // The password is cleared on both outcomes. Clear does not pass through the property
            // setter, so the RaiseCanExecuteChanged call at the end is what disables the command
            // until a new password is typed.
            if (!ValidateLogin())
            {
                _messageDialogService.ShowAlertDialog(SelectedUser + " Login failed", "Login Fail", MessageIcon.Exclamation);
                PasswordSecureString.Clear();
            }
            else
            {
                PasswordSecureString.Clear();
                _eventAggregator.GetEvent<NewLogin>().Publish(new NewLoginEventArgs() { newUser = _deviceDataService.GetCurrentUser() });
            }
            ((DelegateCommand)LoginCommand).RaiseCanExecuteChanged();

        }

        private bool ValidateLogin()
        {
            // Finds the first user whose name exactly matches the selection; no match fails
            // without touching the current user.
            var userIndex = _users.FindIndex(x => x.UserName == SelectedUser);

            if (userIndex != -1)
            {
                // Unequal lengths fail early, which also keeps the loop below from reading past
                // the end of the stored copy.
                if (PasswordSecureString.Length != _users[userIndex].Password.Length)
                    return false;

                var ptr = IntPtr.Zero;
                var ptrCompare = IntPtr.Zero;

                try
                {
                    ptr = Marshal.SecureStringToBSTR(PasswordSecureString);
                    ptrCompare = Marshal.SecureStringToBSTR(_users[userIndex].Password);

                    // The copies are compared one UTF-16 unit at a time, so neither password is
                    // held in a managed string. Ordinal, case-sensitive comparison; the current
                    // user changes only on an exact match.
                    bool match = true;
                    // Each UTF-16 unit is two bytes, so a three-character password reads offsets
                    // 0, 2 and 4; the &= keeps reading after a mismatch.
                    for (int offset = 0; offset < PasswordSecureString.Length * 2; offset += 2)
                        match &= Marshal.ReadInt16(ptr, offset) == Marshal.ReadInt16(ptrCompare, offset);

                    if (match)
                    {
                        _deviceDataService.SetCurrentUser(_users[userIndex]);
                        return true;
                    }
                    else
                        return false;
                }

                finally
                {
                    // Each unmanaged copy is zeroed and freed even if the comparison throws; the
                    // IntPtr.Zero checks skip any copy that was never allocated.
                    if (ptr != IntPtr.Zero)
                        Marshal.ZeroFreeBSTR(ptr);
                    if (ptrCompare != IntPtr.Zero)
                        Marshal.ZeroFreeBSTR(ptrCompare);
                }

            }
            else return false;

        }
    }
}
