/*
 * Maps a patient between the shared Patient object and its table row, covering password hashing,
 * inventory and agreement setup, and which fields each write may carry. Creation goes through the
 * Patient constructor. It hashes the password, copies profile fields, stamps the password-change
 * and GDPR times and marks the instance as new. The three-argument constructor then replaces the
 * inventory with an admin-specific starting inventory and fills in the accepted agreements. Rows
 * read back use the parameterless constructor, so WriteEntity on them leaves out the creation-only
 * fields. The date getters turn the default DateTime.MinValue into StaticHelpers.VeryOldDate.
 */
using Evvanor.Common.Utility;
using Evvanor.VR.Entities;
using Evvanor.VR.Shared.Utility;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Table;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    public class PatientEntity : BaseUserEntity, IUserEntityWithGDPRConfirmationNecessity, IUserWithAgreements
    {
        /// <summary>
        /// Set only by the Patient constructor; it controls whether WriteEntity keeps the
        /// creation-only fields.
        /// </summary>
        private bool hasJustBeenCreated = false;
        private DateTime _GDPRConfirmationTime;
        private DateTime _lastTimeMessageRead;
        private DateTime _lastTimeMessageRecived;
        private string _xSettings;

        #region Constructors/Initializers
        public PatientEntity() : base() { }
        public PatientEntity(Patient p) : base(p.ID, "patient")
        {
            AssignPasswordRelatedStuff(p);
            AssignProperties(p);
            hasJustBeenCreated = true;
            xInventory = p.xInventory;
            // Both message times start at StaticHelpers.VeryOldDate, while the password-change and
            // GDPR times are stamped with the current UTC time.
            LastTimeMessageRead = StaticHelpers.VeryOldDate; 
            LastTimeMessageRecived = StaticHelpers.VeryOldDate;
            LastTimePasswordChanged = DateTime.UtcNow;
            GDPRConfirmationTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Runs the Patient constructor first. It then overwrites the xInventory taken from p with
        /// one naming adminId, and fills Agreements, which the single-argument constructor leaves
        /// unset.
        /// </summary>
        public PatientEntity(Patient p, string adminId, IEnumerable<AgreementAcceptance> agreementAcceptances) : this(p)
        {
            xInventory = GetInitialXInventory(adminId);
            Agreements = GetInitialAgreements(agreementAcceptances);
        }

        public static string GetInitialAgreements(IEnumerable<AgreementAcceptance> agreementAcceptances)
        {
            return AgreementAcceptance.DistinctAndSerializeAcceptances(agreementAcceptances);
        }
        
        /// <summary>
        /// Produces an xInventory element with one HomeTherapy child carrying AdminId and an
        /// ActiveTo of StaticHelpers.VeryOldDate, serialized as an XML string.
        /// </summary>
        private static string GetInitialXInventory(string adminId)
        {
            return 
            new XElement("xInventory", 
                new XElement("HomeTherapy", 
                    new XAttribute("AdminId", adminId),
                    new XAttribute("ActiveTo", StaticHelpers.VeryOldDate)))
            .ToString();
        }

        public void AssignPasswordRelatedStuff(Patient p)
        {
            // A new salt is made on every call, even when no password is given. The hash is
            // computed only for a non-empty password, so a patient created without one has no hash
            // and HasNeverSetPassword returns true.
            PasswordSalt = PasswordManager.CreateSalt();
            if (!string.IsNullOrEmpty(p.Password))
            {
                PasswordHash = PasswordManager.CreateHash(p.Password, PasswordSalt);
            }
            // AdditionalInfo is derived from the current hash and salt, so it has to be recomputed
            // whenever either changes; GetUpdatePasswordPropertiesToAlterDictionary does that on
            // password updates.
            AdditionalInfo = createAdditionalUserInfo(PasswordHash, PasswordSalt);
        }

        public void AssignProperties(Patient p)
        {
            BirthDate = p.BirthDate;
            BodyHeight = p.BodyHeight;
            BodyWeight = p.BodyWeight;
            Email = p.Email;
            FirstName = p.FirstName;
            Language = p.Language;
            LastName = p.LastName;
            Mobile = p.Mobile;
            Phone = p.Phone;
            // Sex is stored as the enum name and parsed back in ConvertToPatient.
            Sex = p.Sex.ToString();
            Country = p.Country;
            xSettings = p.xSettings;
            ExtId = p.ExtId;
            ExtId2 = p.ExtId2;
            IsPasswordChangeReminderEnabled = p.IsPasswordChangeReminderEnabled;
            PasswordChangeReminderTimeSpanInDays = p.PasswordChangeReminderTimeSpanInDays;
            EncryptedPatientOnlyData = p.EncryptedPatientOnlyData;
            EncryptedSharedData = p.EncryptedSharedData;
        }
        #endregion

        #region Properties
        /// <summary>
        /// IgnoreProperty keeps this derived value out of the stored columns.
        /// </summary>
        [IgnoreProperty]
        public override Evvanor.VR.Entities.UserType UserType
        {
            get
            {
                return Evvanor.VR.Entities.UserType.Patient;
            }
        }
        public Patient ConvertToPatient()
        {
            return new Patient
            {
                BirthDate = BirthDate,
                BodyHeight = BodyHeight,
                BodyWeight = BodyWeight,
                Email = Email,
                FirstName = FirstName,
                ID = ID,
                ExtId = ExtId,
                ExtId2 = ExtId2,
                Language = Language,
                LastName = LastName,
                Mobile = Mobile,
                Phone = Phone,
                Sex = StaticHelpers.ParseEnum<Sex>(Sex),
                xInventory = xInventory,
                LastTimeMessageRead = LastTimeMessageRead,
                LastTimeMessageRecived = LastTimeMessageRecived,
                LastTimePasswordChanged = LastTimePasswordChanged,
                GDPRConfirmationTime = GDPRConfirmationTime,
                SessionToken = SessionToken,
                AdditionalInfo = AdditionalInfo,
                Country = Country,
                xSettings = xSettings,
                IsPasswordChangeReminderEnabled = IsPasswordChangeReminderEnabled,
                PasswordChangeReminderTimeSpanInDays = PasswordChangeReminderTimeSpanInDays,
                EncryptedPatientOnlyData = EncryptedPatientOnlyData,
                EncryptedSharedData = EncryptedSharedData,
                SockInfo = SockInfo,
                Agreements = AgreementAcceptance.DatabaseHelper.ExtractAgreements(Agreements)
            };
        }

        public override User ConvertToUser()
        {
            return ConvertToPatient();
        }

        /// <summary>
        /// The id is the partition key and is not stored as a column of its own.
        /// </summary>
        [IgnoreProperty]
        public override string ID
        {
            get
            {
                return PartitionKey;
            }
        }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string ExtId { get; set; }

        public string ExtId2 { get; set; }

        public string Email { get; set; }

        public string Mobile { get; set; }

        public string Phone { get; set; }

        public string Language { get; set; }

        public string Sex { get; set; }

        public DateTime BirthDate { get; set; }

        public int BodyHeight { get; set; }

        public double BodyWeight { get; set; }

        public string Country { get; set; }

        public string AdditionalInfo { get; set; }

        public bool IsPasswordChangeReminderEnabled { get; set; }

        public int PasswordChangeReminderTimeSpanInDays { get; set; }

        public string EncryptedPatientOnlyData { get; set; }

        public string EncryptedSharedData { get; set; }

        public string Agreements { get; set; }

        public string xSettings
        {
            get
            {
                // An empty or null stored value reads as "<Settings/>". Because writes read
                // through this getter too, such a row is written back with that default.
                if (string.IsNullOrEmpty(_xSettings)) return "<Settings/>";
                else return _xSettings;
            }
            set
            {
                _xSettings = value;
            }
        }
        public string xInventory { get; set; }

        public Guid ForcedLoginToken { get; set; }
        public Guid SmartCardToken { get; set; }

        public string SockInfo { get; set; }

        public DateTime LastTimeMessageRead
        {
            get
            {
                // DateTime.MinValue, the default when the row carries no value, is replaced by
                // StaticHelpers.VeryOldDate and cached in the field.
                if (_lastTimeMessageRead == DateTime.MinValue)
                {
                    _lastTimeMessageRead = StaticHelpers.VeryOldDate;
                }
                return _lastTimeMessageRead;
            }
            set
            {
                _lastTimeMessageRead = value;
            }
        }

        public DateTime LastTimeMessageRecived
        {
            get
            {
                if (_lastTimeMessageRecived == DateTime.MinValue)
                {
                    _lastTimeMessageRecived = StaticHelpers.VeryOldDate;
                }
                return _lastTimeMessageRecived;
            }
            set
            {
                _lastTimeMessageRecived = value;
            }
        }

        public DateTime GDPRConfirmationTime
        {
            get
            {
                if (_GDPRConfirmationTime == DateTime.MinValue)
                {
                    _GDPRConfirmationTime = StaticHelpers.VeryOldDate;
                }
                return _GDPRConfirmationTime;
            }
            set
            {
                _GDPRConfirmationTime = value;
            }
        }
        public bool IsThisForcedLoginTokenMine(Guid forcedLoginToken)
        {
            // Guid.Empty never matches, so passing an empty Guid cannot match a patient whose
            // token was never set.
            return ((this.ForcedLoginToken == forcedLoginToken) && (forcedLoginToken != Guid.Empty));
        }

        public bool IsThisSmartCardTokenMine(Guid smartCardToken)
        {
            // Same rule as the forced-login token: an empty Guid is always rejected.
            return ((this.SmartCardToken == smartCardToken) && (smartCardToken != Guid.Empty));
        }

        public bool HasNeverSetPassword()
        {
            // True when no hash was ever stored, for example a patient created without a password.
            return (string.IsNullOrEmpty(PasswordHash));
        }

        public override IDictionary<string, EntityProperty> WriteEntity(OperationContext operationContext)
        {
            var dictionary = base.WriteEntity(operationContext);

            // For rows that already exist these fields are left out of the write. Profile updates
            // therefore do not overwrite the inventory, message times, password-change time or
            // GDPR time.
            if (!hasJustBeenCreated)
            {
                dictionary.Remove("xInventory");
                dictionary.Remove("LastTimeMessageRead");
                dictionary.Remove("LastTimeMessageRecived");
                dictionary.Remove("LastTimePasswordChanged");
                dictionary.Remove("GDPRConfirmationTime");
                dictionary.Remove("Agreements");    //Only can be set on entity creation
            }

            // Session, login-token, socket and session-expiry fields are never written by this
            // method, whether the instance is new or not.
            dictionary.Remove("SessionToken");
            dictionary.Remove("ForcedLoginToken");
            dictionary.Remove("SmartCardToken");
            dictionary.Remove("SockInfo");
            dictionary.Remove("SessionValidTo");

            return dictionary;
        }

        protected override Dictionary<string, EntityProperty> GetUpdatePasswordPropertiesToAlterDictionary(string newPasswordHash)
        {
            // Adds AdditionalInfo, recomputed from the new hash and the current salt, to the
            // base's update set. Dictionary.Add throws if the base already contains that key.
            var dictionary = base.GetUpdatePasswordPropertiesToAlterDictionary(newPasswordHash);
            dictionary.Add("AdditionalInfo", new EntityProperty(createAdditionalUserInfo(newPasswordHash, PasswordSalt)));
            return dictionary;
        } 
        #endregion
    }
}
