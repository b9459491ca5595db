/*
 * Maps a supplier between the shared Supplier object and its table row, in the same way as the
 * distributor entity but with an xAllowedModules field and no inventory. Building from a Supplier
 * marks the instance as new and stamps the password-change time. ConvertToSupplier reads the id
 * from the partition key and expands the stored agreements. WriteEntity keeps the password-change
 * time only on that first write and never writes session data, agreements, UserType or ID.
 */
using Microsoft.WindowsAzure.Storage.Table;
using System;
using System.Collections.Generic;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Evvanor.VR.Shared.Utility;
using System.Xml.Linq;
using Evvanor.Common.Utility;
using Evvanor.VR.Entities;

namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    public class SupplierEntity : BaseUserEntity, IUserWithAgreements
    {
        /// <summary>
        /// True only after the Supplier constructor. Instances read from storage stay false, which
        /// drops the password-change time from their writes.
        /// </summary>
        bool hasJustBeenCreated = false;
        public SupplierEntity()
            : base()
        { }
        public SupplierEntity(Supplier s)
            : base(s.ID, "supplier")
        {
            hasJustBeenCreated = true;
            AssignProperties(s);
            // Stamped with the current UTC time; this value reaches storage only because the
            // instance is flagged as new.
            LastTimePasswordChanged = System.DateTime.UtcNow;
        }
        public void AssignProperties(Supplier s)
        {
            // A blank password keeps any current hash and salt; a non-blank one gets a fresh salt,
            // then its hash.
            if (!String.IsNullOrEmpty(s.Password))
            {
                PasswordSalt = PasswordManager.CreateSalt();
                PasswordHash = PasswordManager.CreateHash(s.Password, PasswordSalt);
            }
            Address = s.Address;
            City = s.City;
            Country = s.Country;
            Department = s.Department;
            Email = s.Email;
            FirstName = s.FirstName;
            InstitutionName = s.InstitutionName;
            Language = s.Language;
            LastName = s.LastName;
            LogoPath = s.LogoPath;
            Mobile = s.Mobile;
            Phone = s.Phone;
            PostalCode = s.PostalCode;
            // xAllowedModules is stored and returned as the raw string taken from Supplier.
            xAllowedModules = s.xAllowedModules;
            IsPasswordChangeReminderEnabled = s.IsPasswordChangeReminderEnabled;
            PasswordChangeReminderTimeSpanInDays = s.PasswordChangeReminderTimeSpanInDays;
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
        public string xAllowedModules { get; set; }
        public bool IsPasswordChangeReminderEnabled { get; set; }
        public int PasswordChangeReminderTimeSpanInDays { get; set; }
        public string Agreements { get; set; }

        public override UserType UserType
        {
            get
            {
                return UserType.Supplier;
            }
        }

        public Supplier ConvertToSupplier()
        {
            var s = new Supplier();
            s.Address = Address;
            s.City = City;
            s.Country = Country;
            s.Department = Department;
            s.Email = Email;
            s.FirstName = FirstName;
            s.ID = ID;
            s.InstitutionName = InstitutionName;
            s.Language = Language;
            s.LastName = LastName;
            s.LogoPath = LogoPath;
            s.Mobile = Mobile;
            s.Phone = Phone;
            s.PostalCode = PostalCode;
            s.xAllowedModules = xAllowedModules;
            s.IsPasswordChangeReminderEnabled = IsPasswordChangeReminderEnabled;
            s.PasswordChangeReminderTimeSpanInDays = PasswordChangeReminderTimeSpanInDays;
            s.LastTimePasswordChanged = LastTimePasswordChanged;
            // Agreements are only read and expanded here, since WriteEntity never writes them.
            s.Agreements = AgreementAcceptance.DatabaseHelper.ExtractAgreements(Agreements);
            s.SessionToken = SessionToken;
            return s;
        }

        public override User ConvertToUser()
        {
            return ConvertToSupplier();
        }

        public override string ID
        {
            // The id is the partition key, which table storage does not let an existing row
            // change.
            get { return PartitionKey; }
        }

        public override IDictionary<string, EntityProperty> WriteEntity(OperationContext operationContext)
        {
            var properties = base.WriteEntity(operationContext);
            // An update from a loaded row leaves the stored password-change time alone by not
            // writing it.
            if (!hasJustBeenCreated)
            {
                properties.Remove("LastTimePasswordChanged");
            }
            // These fields are excluded from every write, new or not.
            properties.Remove("SessionToken");
            properties.Remove("SessionValidTo");
            properties.Remove("UserType");
            properties.Remove("ID");
            properties.Remove("Agreements");
            return properties;
        }
    }
}
