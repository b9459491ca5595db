/*
 * Maps a therapist between the shared Therapist model and an Azure table entity. The constructor
 * or AssignProperties copies fields in, hashing any supplied password with a fresh salt.
 * ConvertToTherapist builds the model back, taking AdminID from PartitionKey and ID from RowKey.
 * WriteEntity trims the stored property set, and only an instance built from a Therapist writes
 * its password-change and GDPR timestamps.
 */
using Evvanor.Common.Utility;
using Evvanor.VR.Entities;
using Evvanor.VR.Shared.Utility;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Table;
using System;
using System.Collections.Generic;

namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    public class TherapistEntity : BaseUserEntity, IUserEntityWithGDPRConfirmationNecessity, IUserWithAgreements
    {
        /// <summary>
        /// Only the Therapist constructor sets this to true. Instances made with the parameterless
        /// constructor keep false, which makes WriteEntity drop both timestamps.
        /// </summary>
        private bool hasJustBeenCreated = false;
        private DateTime _GDPRConfirmationTime;

        #region Constructors/Initializers
        public TherapistEntity() : base() { }
        /// <summary>
        /// The row key is the therapist ID with a "therapist_" prefix, so ID 42 gives
        /// "therapist_42", and the ID property strips it back off.
        /// </summary>
        public TherapistEntity(Therapist t) : base(t.AdminID, string.Format("therapist_{0}", t.ID))
        {
            hasJustBeenCreated = true;
            AssignProperties(t);
            LastTimePasswordChanged = DateTime.UtcNow;
            GDPRConfirmationTime = DateTime.UtcNow;
        }

        public void AssignProperties(Therapist t)
        {
            // A null or empty password keeps the current hash, salt and AdditionalInfo. Otherwise
            // a new salt is made and AdditionalInfo is rebuilt from the new hash.
            if (!string.IsNullOrEmpty(t.Password))
            {
                PasswordSalt = PasswordManager.CreateSalt();
                PasswordHash = PasswordManager.CreateHash(t.Password, PasswordSalt);
                AdditionalInfo = createAdditionalUserInfo(PasswordHash, PasswordSalt);
            }
            FirstName = t.FirstName;
            LastName = t.LastName;
            Language = t.Language;
            Mobile = t.Mobile;
            Phone = t.Phone;
            Email = t.Email;
            IsPasswordChangeReminderEnabled = t.IsPasswordChangeReminderEnabled;
            PasswordChangeReminderTimeSpanInDays = t.PasswordChangeReminderTimeSpanInDays;
        }
        #endregion

        #region Properties
        public override Evvanor.VR.Entities.UserType UserType
        {
            get
            {
                return Evvanor.VR.Entities.UserType.Therapist;
            }
        }
        public Therapist ConvertToTherapist()
        {
            // Agreements is parsed from its stored string form, and the password hash and salt are
            // not copied into the model.
            return new Therapist
            {
                AdminID = this.PartitionKey,
                FirstName = this.FirstName,
                ID = this.ID,
                Language = this.Language,
                LastName = this.LastName,
                Mobile = this.Mobile,
                Phone = this.Phone,
                Email = this.Email,
                SessionToken = this.SessionToken,
                AdditionalInfo = AdditionalInfo,
                IsPasswordChangeReminderEnabled = IsPasswordChangeReminderEnabled,
                PasswordChangeReminderTimeSpanInDays = PasswordChangeReminderTimeSpanInDays,
                LastTimePasswordChanged = LastTimePasswordChanged,
                GDPRConfirmationTime = GDPRConfirmationTime,
                Agreements = AgreementAcceptance.DatabaseHelper.ExtractAgreements(Agreements)
            };
        }

        public override User ConvertToUser()
        {
            return ConvertToTherapist();
        }
        public override string ID
        {
            get
            {
                // Replace removes every occurrence of the prefix, not only a leading one.
                return RowKey.Replace("therapist_", "");
            }
        }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Language { get; set; }
        public string Mobile { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string AdditionalInfo { get; set; }
        public bool IsPasswordChangeReminderEnabled { get; set; }
        public int PasswordChangeReminderTimeSpanInDays { get; set; }
        public string Agreements { get; set; }

        public override IDictionary<string, EntityProperty> WriteEntity(OperationContext operationContext)
        {
            var dictionary = base.WriteEntity(operationContext);

            // The timestamps set in the constructor are written only for a newly created
            // therapist, so later writes leave them out of the property set.
            if (!hasJustBeenCreated)
            {
                dictionary.Remove("LastTimePasswordChanged");
                dictionary.Remove("GDPRConfirmationTime");
            }

            // UserType and ID are derived from a constant and from RowKey, and Agreements is never
            // written through this entity.
            dictionary.Remove("UserType");
            dictionary.Remove("ID");
            dictionary.Remove("Agreements");

            return dictionary;
        }

        public DateTime GDPRConfirmationTime
        {
            get
            {
                // An unset value reads as StaticHelpers.VeryOldDate instead of DateTime.MinValue,
                // and that date is stored in the field on first read.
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

        protected override  Dictionary<string, EntityProperty> GetUpdatePasswordPropertiesToAlterDictionary(string newPasswordHash)
        {
            var dictionary = base.GetUpdatePasswordPropertiesToAlterDictionary(newPasswordHash);
            // AdditionalInfo is recomputed from the new hash and the current PasswordSalt, so it
            // stays consistent with the other altered properties.
            dictionary.Add("AdditionalInfo", new EntityProperty(createAdditionalUserInfo(newPasswordHash, PasswordSalt)));
            return dictionary;
        } 
        #endregion
    }
}
