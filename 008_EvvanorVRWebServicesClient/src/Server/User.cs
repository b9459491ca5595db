using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Evvanor.Common.Utility;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// Base of every kind of user the server sends (twin of the server's User); raises PropertyChanged for the views.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    [KnownType(typeof(Admin))]
    [KnownType(typeof(Therapist))]
    [KnownType(typeof(Patient))]
    [KnownType(typeof(Distributor))]
    [KnownType(typeof(Supplier))]
    [KnownType(typeof(Producer))]
    public abstract class User : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// True for an id that exists only on the local (offline) server: such ids start with '@'.
        /// </summary>
        public static bool IsUserLocalOnly(string id)
        {
            return id != null && id.StartsWith("@");
        }

        /// <summary>
        /// The kind of user, named as the class is (Admin, Therapist, Patient ...).
        /// </summary>
        public virtual UserType UserType
        {
            get { return (UserType)Enum.Parse(typeof(UserType), GetType().Name); }
        }

        [DataMember]
        public string ID { get; set; }

        [DataMember]
        public string Password { get; set; }

        string _firstName;
        [DataMember]
        public string FirstName
        {
            get { return _firstName; }
            set { _firstName = value; RaisePropertyChanged("FirstName"); RaisePropertyChanged("FullName"); }
        }

        string _lastName;
        [DataMember]
        public string LastName
        {
            get { return _lastName; }
            set { _lastName = value; RaisePropertyChanged("LastName"); RaisePropertyChanged("FullName"); }
        }

        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public string Mobile { get; set; }

        [DataMember]
        public string Phone { get; set; }

        [DataMember]
        public string Language { get; set; }

        [DataMember]
        public string Country { get; set; }

        [DataMember]
        public bool IsPasswordChangeReminderEnabled { get; set; }

        [DataMember]
        public int PasswordChangeReminderTimeSpanInDays { get; set; }

        [DataMember]
        public DateTime LastTimePasswordChanged { get; set; }

        [DataMember]
        public DateTime GDPRConfirmationTime { get; set; }

        [DataMember]
        public ObservableCollection<AgreementAcceptance> Agreements { get; set; }

        [DataMember]
        public string SessionToken { get; set; }

        /// <summary>
        /// The login is the user's id.
        /// </summary>
        public string Login
        {
            get { return ID; }
            set { ID = value; }
        }

        public string FullName
        {
            get { return string.Format("{0} {1}", FirstName, LastName).Trim(); }
        }

        public bool HasPasswordExpired
        {
            get
            {
                return IsPasswordChangeReminderEnabled
                    && LastTimePasswordChanged.AddDays(PasswordChangeReminderTimeSpanInDays) < DateTime.UtcNow;
            }
        }

        public MinimalDataToIdentifyUserInDatabase MinimalDataToIdentifyUserInDatabase
        {
            get
            {
                return new MinimalDataToIdentifyUserInDatabase { UserType = UserType, Login = ID, SuperiorID = SuperiorID };
            }
        }

        /// <summary>
        /// Id of the user above this one (the admin of a therapist); none for the others.
        /// </summary>
        protected virtual string SuperiorID
        {
            get { return null; }
        }

        public virtual object Clone()
        {
            var cloned = (User)MemberwiseClone();
            cloned.PropertyChanged = null;
            return cloned;
        }

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// True when the user has not accepted the version in force of one of the agreements (AgreementsPresenter registered by the program).
        /// </summary>
        public bool AnyAcceptanceNeedsUpdating
        {
            get
            {
                var agreementsPresenter = Evvanor.Common.InstanceFactory.GetInstance<Evvanor.VR.Shared.Agreements.AgreementsPresenter>();
                if (agreementsPresenter == null)
                {
                    return false;
                }

                return agreementsPresenter.Agreements.Any(a => Agreements == null || !Agreements.Any(u => u.Type == a.Type && u.Version == a.Version));
            }
        }

        /// <summary>
        /// The first letters of the first and last name (JD).
        /// </summary>
        public string Initials
        {
            get { return (string.IsNullOrEmpty(FirstName) ? "" : FirstName.Substring(0, 1)) + (string.IsNullOrEmpty(LastName) ? "" : LastName.Substring(0, 1)); }
        }
    }
}
