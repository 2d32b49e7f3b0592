using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using ProtoBuf;

namespace AbpiMdApp.mRECORDS
{
    /// <summary>
    /// State of the mRECORDS account: credentials, session token, working group and the online or
    /// offline state. The tokens of signed-in users are stored, so a token that has not expired
    /// signs in again at the next start without asking for the password.
    /// </summary>
    public class mRECORDSLoginViewModel : INotifyPropertyChanged
    {
        private List<UsernameTokenLink> tokens = new List<UsernameTokenLink>();
        private string userName;
        private string password;
        private string smsCode;
        private string userToken;
        private string tempToken;
        private DateTime dateOfExpiry;
        private bool requiresTFA;
        private bool loggingIn;
        private string errorString;
        private int selectedIndex;
        private bool isOffline;
        private bool hasInternet;
        private bool hasBeenPutOffline;
        private bool canBePutOffline;
        private Guid? unknownPatientId;
        private CurrentUserViewModel currentUserViewModel = new CurrentUserViewModel();
        private SelectWorkingGroupViewModel workingGroupViewModel = new SelectWorkingGroupViewModel();
        private RegistrationViewModel registrationViewModel = new RegistrationViewModel();
        private GoingOfflineViewModel goingOfflineViewModel = new GoingOfflineViewModel();

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler UserLoggedIn;

        public event EventHandler UserLoggedOut;

        /// <summary>
        /// The service address is read from the program's settings file.
        /// </summary>
        public static Uri BaseAddress { get; set; } = new Uri(Properties.Settings.Default.mrecords_base_address);

        public string UserName
        {
            get { return userName; }
            set { SetField(ref userName, value, "UserName"); }
        }

        public string Password
        {
            get { return password; }
            set { SetField(ref password, value, "Password"); }
        }

        public string SmsCode
        {
            get { return smsCode; }
            set { SetField(ref smsCode, value, "SmsCode"); }
        }

        public string UserToken
        {
            get { return userToken; }
            set { SetField(ref userToken, value, "UserToken"); }
        }

        public string TempToken
        {
            get { return tempToken; }
            set { SetField(ref tempToken, value, "TempToken"); }
        }

        public DateTime DateOfExpiry
        {
            get { return dateOfExpiry; }
            set { SetField(ref dateOfExpiry, value, "DateOfExpiry"); }
        }

        public bool RequiresTFA
        {
            get { return requiresTFA; }
            set { SetField(ref requiresTFA, value, "RequiresTFA"); }
        }

        public bool LoggingIn
        {
            get { return loggingIn; }
            set { SetField(ref loggingIn, value, "LoggingIn"); }
        }

        public string ErrorString
        {
            get { return errorString; }
            set { SetField(ref errorString, value, "ErrorString"); }
        }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set { SetField(ref selectedIndex, value, "SelectedIndex"); }
        }

        /// <summary>
        /// True while the session runs on a token made on this machine (offline sign-in), which the
        /// service does not know; measurements are then not uploaded.
        /// </summary>
        public bool IsOffline
        {
            get { return isOffline; }
            set { SetField(ref isOffline, value, "IsOffline"); }
        }

        public bool HasInternet
        {
            get { return hasInternet; }
            set { SetField(ref hasInternet, value, "HasInternet"); }
        }

        public bool HasBeenPutOffline
        {
            get { return hasBeenPutOffline; }
            set { SetField(ref hasBeenPutOffline, value, "HasBeenPutOffline"); }
        }

        public bool CanBePutOffline
        {
            get { return canBePutOffline; }
            set { SetField(ref canBePutOffline, value, "CanBePutOffline"); }
        }

        public Guid? UnknownPatientId
        {
            get { return unknownPatientId; }
            set { SetField(ref unknownPatientId, value, "UnknownPatientId"); }
        }

        public CurrentUserViewModel CurrentUserViewModel
        {
            get { return currentUserViewModel; }
            set { SetField(ref currentUserViewModel, value, "CurrentUserViewModel"); }
        }

        public SelectWorkingGroupViewModel WorkingGroupViewModel
        {
            get { return workingGroupViewModel; }
            set { SetField(ref workingGroupViewModel, value, "WorkingGroupViewModel"); }
        }

        public RegistrationViewModel RegistrationViewModel
        {
            get { return registrationViewModel; }
            set { SetField(ref registrationViewModel, value, "RegistrationViewModel"); }
        }

        public GoingOfflineViewModel GoingOfflineViewModel
        {
            get { return goingOfflineViewModel; }
            set { SetField(ref goingOfflineViewModel, value, "GoingOfflineViewModel"); }
        }

        /// <summary>
        /// HasInternet tells whether the mRECORDS service can be reached. Any answer, even an error
        /// status, counts as reached.
        /// </summary>
        public void CheckInternet()
        {
            try
            {
                using (HttpClient httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(5) })
                {
                    httpClient.GetAsync(BaseAddress).Wait();
                }
                HasInternet = true;
            }
            catch (Exception)
            {
                HasInternet = false;
            }
        }

        /// <summary>
        /// Loads the stored tokens and drops the expired ones. The one that expires last signs in
        /// when the service can be reached (CheckInternet has run by then). A token the service
        /// refuses is logged out, which also removes it from the store.
        /// </summary>
        public void LoadTokenData()
        {
            tokens = DataSerializer.LoadFileOrDefault<List<UsernameTokenLink>>("tokens", silent: true) ?? new List<UsernameTokenLink>();
            tokens.RemoveAll(t => t.Expires <= DateTime.UtcNow);
            UsernameTokenLink tokenlink = tokens.OrderByDescending(t => t.Expires).FirstOrDefault();
            if (tokenlink != null && HasInternet)
            {
                this.Login(tokenlink);
            }
        }

        /// <summary>
        /// Keeps one token per user name. An offline token is made on this machine and is unknown to
        /// the service, so it only marks the session offline and is not stored.
        /// </summary>
        public void AddUserToken(string userName, string token, DateTime expires, bool offline)
        {
            IsOffline = offline;
            if (offline)
            {
                return;
            }
            tokens.RemoveAll(t => t.UserName == userName);
            tokens.Add(new UsernameTokenLink { UserName = userName, Token = token, Expires = expires });
            DataSerializer.SaveObject(tokens, "tokens", "");
        }

        public void LogoutToken(string token)
        {
            IsOffline = false;
            if (tokens.RemoveAll(t => t.Token == token) > 0)
            {
                DataSerializer.SaveObject(tokens, "tokens", "");
            }
        }

        public void OnUserLoggedIn()
        {
            UserLoggedIn?.Invoke(this, EventArgs.Empty);
        }

        public void OnUserLoggedOut()
        {
            UserLoggedOut?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetField<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// A stored token. Expires is in UTC, as Login computes it.
        /// </summary>
        [ProtoContract]
        public class UsernameTokenLink
        {
            [ProtoMember(1)]
            public string UserName { get; set; }

            [ProtoMember(2)]
            public string Token { get; set; }

            [ProtoMember(3)]
            public DateTime Expires { get; set; }
        }
    }
}
