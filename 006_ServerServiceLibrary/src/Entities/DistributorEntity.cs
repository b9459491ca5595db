/*
 * Maps a distributor between the shared Distributor object and its table-storage row. The
 * Distributor constructor builds a fresh row: it copies fields through AssignProperties, starts an
 * empty inventory element, stamps the password-change time and flags the instance as newly
 * created. ConvertToDistributor goes the other way, reading the id from the partition key and
 * expanding the stored agreements string. WriteEntity decides which properties reach storage.
 * Inventory and password-change time are written only on the first write from a new instance.
 * Session data, agreements and the derived UserType and ID are never written.
 */
using Evvanor.VR.Entities;
using Evvanor.VR.Shared.Utility;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Table;
using System;
using System.Collections.Generic;

namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    public class DistributorEntity : BaseUserEntity, IUserWithAgreements
    {
        /// <summary>
        /// True only for instances built from a Distributor object. Entities read back from storage
        /// come through the parameterless constructor and stay false, so WriteEntity drops
        /// inventory and password-change time for them.
        /// </summary>
        bool hasJustBeenCreated = false;
        public DistributorEntity()
            : base()
        { }

        public DistributorEntity(Distributor d)
            : base(d.ID, "distributor")
        {
            AssignProperties(d);
            hasJustBeenCreated = true;
            xInventory = "<xInventory />";
            LastTimePasswordChanged = System.DateTime.UtcNow;
        }

        public void AssignProperties(Distributor d)
        {
            // A blank password leaves PasswordHash and PasswordSalt as they are, so profile edits
            // without a new password keep the current credentials. A non-blank password gets a
            // fresh salt before it is hashed.
            if (!String.IsNullOrEmpty(d.Password))
            {
                PasswordSalt = PasswordManager.CreateSalt();
                PasswordHash = PasswordManager.CreateHash(d.Password, PasswordSalt);
            }
            Address = d.Address;
            City = d.City;
            Country = d.Country;
            Department = d.Department;
            Email = d.Email;
            FirstName = d.FirstName;
            InstitutionName = d.InstitutionName;
            Language = d.Language;
            LastName = d.LastName;
            LogoPath = d.LogoPath;
            Mobile = d.Mobile;
            Phone = d.Phone;
            PostalCode = d.PostalCode;
            IsPasswordChangeReminderEnabled = d.IsPasswordChangeReminderEnabled;
            PasswordChangeReminderTimeSpanInDays = d.PasswordChangeReminderTimeSpanInDays;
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
        public string Agreements { get; set; }

        public override UserType UserType
        {
            get
            {
                return UserType.Distributor;
            }
        }

        public Distributor ConvertToDistributor()
        {
            var d = new Distributor();
            d.Address = Address;
            d.City = City;
            d.Country = Country;
            d.Department = Department;
            d.Email = Email;
            d.FirstName = FirstName;
            d.ID = ID;
            d.InstitutionName = InstitutionName;
            d.Language = Language;
            d.LastName = LastName;
            d.LogoPath = LogoPath;
            d.Mobile = Mobile;
            d.Phone = Phone;
            d.PostalCode = PostalCode;
            d.IsPasswordChangeReminderEnabled = IsPasswordChangeReminderEnabled;
            d.PasswordChangeReminderTimeSpanInDays = PasswordChangeReminderTimeSpanInDays;
            d.LastTimePasswordChanged = LastTimePasswordChanged;
            // The stored Agreements string is only ever read and expanded here, because
            // WriteEntity never writes it.
            d.Agreements = AgreementAcceptance.DatabaseHelper.ExtractAgreements(Agreements);
            d.xInventory = xInventory;
            d.SessionToken = SessionToken;
            return d;
        }

        public override User ConvertToUser()
        {
            return ConvertToDistributor();
        }

        public override string ID
        {
            // The id is the partition key, which table storage does not let an existing row
            // change.
            get { return PartitionKey; }
        }

        public override bool IsThisPasswordMine(string password)
        {
            return base.IsThisPasswordMine(password);
        }

        public override IDictionary<string, EntityProperty> WriteEntity(OperationContext operationContext)
        {
            var properties = base.WriteEntity(operationContext);

            // Rows that already exist keep their stored inventory and password-change time, since
            // both are left out unless this instance was built as a new distributor.
            if (!hasJustBeenCreated)
            {
                properties.Remove("xInventory");
                properties.Remove("LastTimePasswordChanged");
            }
            // Session fields, agreements and the derived UserType and ID are never part of this
            // write, new or not.
            properties.Remove("SessionToken");
            properties.Remove("SessionValidTo");
            properties.Remove("UserType");
            properties.Remove("ID");
            properties.Remove("Agreements");
            return properties;
        }

        public string xInventory { get; set; }
    }
}
