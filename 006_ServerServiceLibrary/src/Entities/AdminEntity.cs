/*
 * Maps an Admin user to and from its table row on top of BaseUserEntity. The Admin constructor
 * copies profile fields through AssignProperties, seeds the subscription, payment and timestamp
 * columns, and sets hasJustBeenCreated. ConvertToAdmin turns a stored row back into an Admin.
 * WriteEntity uses the flag so that only a freshly built entity writes the subscription, payment,
 * password-time, GDPR and email columns. Entities made with the parameterless constructor, as when
 * read from the table, leave those columns out, and the session, type, ID and Agreements columns
 * are never written from here.
 */
using Evvanor.Common.Utility;
using static Evvanor.Common.Utility.ActiveTherapistTasks;
using Evvanor.VR.Entities;
using static Evvanor.VR.Entities.AgreementAcceptance;
using Evvanor.VR.Shared.Utility;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Table;
using System;
using System.Collections.Generic;

namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    public class AdminEntity : BaseUserEntity, IUserEntityWithGDPRConfirmationNecessity
    {
        /// <summary>
        /// True only for entities made by the Admin constructor; WriteEntity reads it to decide
        /// which columns to send.
        /// </summary>
        bool hasJustBeenCreated;
        DateTime _GDPRConfirmationTime;
        public AdminEntity() { }
        /// <summary>
        /// Passes a.ID and the literal "admin" to the base constructor; ID later reads back
        /// PartitionKey.
        /// </summary>
        public AdminEntity(Admin a)
            : base(a.ID, "admin")
        {
            AssignProperties(a);
            hasJustBeenCreated = true;

            // An empty xSubscription is replaced by
            // ServersStaticHelpers.GetClearSubscriptionForAdmin for this admin's ID, converted to
            // a string.
            xSubscription = string.IsNullOrEmpty(a.xSubscription)
                ? Evvanor.Common.Utility.ServersStaticHelpers.GetClearSubscriptionForAdmin(a.ID).ToString()
                : a.xSubscription;
            HomeSubscriptionDaysLeft = 0;
            FaceRecognitionActiveTo = StaticHelpers.VeryOldDate;

            CreditCardValidThru = StaticHelpers.VeryOldDate;
            // Clamps the trial date: an unset DateTime.MinValue, or anything earlier than
            // StaticHelpers.VeryOldDate, is stored as VeryOldDate.
            SubscriptionPlanTrialUntil = a.SubscriptionPlanTrialUntil < StaticHelpers.VeryOldDate ? StaticHelpers.VeryOldDate : a.SubscriptionPlanTrialUntil;

            OfflineServerHardwareId = 0;

            // Both timestamps start at the moment of creation, in UTC.
            LastTimePasswordChanged = DateTime.UtcNow;
            GDPRConfirmationTime = DateTime.UtcNow;
        }

        public void AssignProperties(Admin a)
        {
            // A new salt and hash are made only for a non-empty password. An empty Password keeps
            // the stored hash, and setting the same password twice gives a different salt and
            // hash.
            if (!string.IsNullOrEmpty(a.Password))
            {
                PasswordSalt = PasswordManager.CreateSalt();
                PasswordHash = PasswordManager.CreateHash(a.Password, PasswordSalt);
            }

            Address = a.Address;
            City = a.City;
            Country = a.Country;
            Department = a.Department;
            Email = a.Email;
            FirstName = a.FirstName;
            InstitutionName = a.InstitutionName;
            Language = a.Language;
            LastName = a.LastName;
            LogoPath = a.LogoPath;
            Mobile = a.Mobile;
            Phone = a.Phone;
            PostalCode = a.PostalCode;
            IsPasswordChangeReminderEnabled = a.IsPasswordChangeReminderEnabled;
            PasswordChangeReminderTimeSpanInDays = a.PasswordChangeReminderTimeSpanInDays;
            SubscriptionId = a.SubscriptionId;
            CustomerId = a.CustomerId;
        }



        public string Address { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string Department { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string InstitutionName { get; set; }
        public string Language { get; set; }
        public string LastName { get; set; }
        public string LogoPath { get; set; }
        public string Mobile { get; set; }
        public string Phone { get; set; }
        public string PostalCode { get; set; }
        public bool IsPasswordChangeReminderEnabled { get; set; }
        public int PasswordChangeReminderTimeSpanInDays { get; set; }
        /// <summary>
        /// AssignProperties never sets Agreements and WriteEntity removes it; ConvertToAdmin only
        /// parses what the stored row already holds.
        /// </summary>
        public string Agreements { get; set; }
        public string SubscriptionId { get; set; }
        public string CustomerId { get; set; }


        /// <summary>
        /// Fixed to Admin, whatever the stored data.
        /// </summary>
        public override UserType UserType
        {
            get { return UserType.Admin; }
        }

        /// <summary>
        /// Agreements is the only field not copied as is: the stored string goes through
        /// DatabaseHelper.ExtractAgreements.
        /// </summary>
        public Admin ConvertToAdmin()
        {
            return new Admin
            {
                Address = Address,
                City = City,
                Country = Country,
                Department = Department,
                Email = Email,
                FirstName = FirstName,
                ID = ID,
                InstitutionName = InstitutionName,
                Language = Language,
                LastName = LastName,
                LogoPath = LogoPath,
                Mobile = Mobile,
                Phone = Phone,
                PostalCode = PostalCode,
                IsPasswordChangeReminderEnabled = IsPasswordChangeReminderEnabled,
                PasswordChangeReminderTimeSpanInDays = PasswordChangeReminderTimeSpanInDays,
                LastTimePasswordChanged = LastTimePasswordChanged,
                GDPRConfirmationTime = GDPRConfirmationTime,

                CreditCardValidThru = CreditCardValidThru,
                SubscriptionPlanTrialUntil = SubscriptionPlanTrialUntil,
                SubscriptionId = SubscriptionId,
                CustomerId = CustomerId,

                Agreements = DatabaseHelper.ExtractAgreements(Agreements),

                xSubscription = xSubscription,
                HomeSubscriptionDaysLeft = HomeSubscriptionDaysLeft,
                FaceRecognitionActiveTo = FaceRecognitionActiveTo,

                SessionToken = SessionToken,
                OfflineServerHardwareId = OfflineServerHardwareId
            };
        }

        public override User ConvertToUser()
        {
            return ConvertToAdmin();
        }


        public override string ID
        {
            get { return this.PartitionKey; }
        }

        public override IDictionary<string, EntityProperty> WriteEntity(OperationContext operationContext)
        {
            IDictionary<string, EntityProperty> properties = base.WriteEntity(operationContext);
            // For a loaded entity these columns are left out of the write, so with a merge they
            // keep their stored values even if the properties were changed in memory; an Email set
            // by AssignProperties is dropped here too.
            if (!hasJustBeenCreated)
            {
                properties.Remove(nameof(HomeSubscriptionDaysLeft));
                properties.Remove(nameof(FaceRecognitionActiveTo));
                properties.Remove(nameof(OfflineServerHardwareId));

                properties.Remove(nameof(xSubscription));

                properties.Remove(nameof(LastTimePasswordChanged));
                properties.Remove(nameof(GDPRConfirmationTime));

                properties.Remove(nameof(CreditCardValidThru));
                properties.Remove(nameof(SubscriptionPlanTrialUntil));
                properties.Remove(nameof(SubscriptionId));
                properties.Remove(nameof(CustomerId));
                properties.Remove(nameof(Email));
            }

            // These names are dropped on every write, whether the entity is new or not.
            properties.Remove("SessionToken");
            properties.Remove("SessionValidTo");
            properties.Remove("UserType");
            properties.Remove("ID");

            properties.Remove("Agreements");

            return properties;
        }


        public int HomeSubscriptionDaysLeft { get; set; }
        public DateTime FaceRecognitionActiveTo { get; set; }

        public DateTime CreditCardValidThru { get; set; }
        public DateTime SubscriptionPlanTrialUntil { get; set; }

        public string xSubscription { get; set; }
        public long OfflineServerHardwareId { get; set; }


        public DateTime GDPRConfirmationTime
        {
            get
            {
                // An unset confirmation time reads back as StaticHelpers.VeryOldDate, and the
                // field keeps that value.
                if (_GDPRConfirmationTime == DateTime.MinValue)
                {
                    _GDPRConfirmationTime = StaticHelpers.VeryOldDate;
                }
                return _GDPRConfirmationTime;
            }
            set { _GDPRConfirmationTime = value; }
        }
    }
}
