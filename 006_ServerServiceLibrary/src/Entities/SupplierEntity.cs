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
        bool hasJustBeenCreated = false;
        public SupplierEntity()
            : base()
        { }
        public SupplierEntity(Supplier s)
            : base(((User)s).ID, "supplier")
        {
            hasJustBeenCreated = true;
            AssignProperties(s);
            LastTimePasswordChanged = System.DateTime.UtcNow;
        }
        public void AssignProperties(Supplier s)
        {
            if (!String.IsNullOrEmpty(((User)s).Password))
            {
                PasswordSalt = PasswordManager.CreateSalt();
                PasswordHash = PasswordManager.CreateHash(((User)s).Password, PasswordSalt);
            }
            Address = ((Facility)s).Address;
            City = ((Facility)s).City;
            Country = ((User)s).Country;
            Department = ((Facility)s).Department;
            Email = ((User)s).Email;
            FirstName = ((User)s).FirstName;
            InstitutionName = ((Facility)s).InstitutionName;
            Language = ((User)s).Language;
            LastName = ((User)s).LastName;
            LogoPath = ((Facility)s).LogoPath;
            Mobile = ((User)s).Mobile;
            Phone = ((User)s).Phone;
            PostalCode = ((Facility)s).PostalCode;
            xAllowedModules = s.xAllowedModules;
            IsPasswordChangeReminderEnabled = ((User)s).IsPasswordChangeReminderEnabled;
            PasswordChangeReminderTimeSpanInDays = ((User)s).PasswordChangeReminderTimeSpanInDays;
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
            ((Facility)s).Address = Address;
            ((Facility)s).City = City;
            ((User)s).Country = Country;
            ((Facility)s).Department = Department;
            ((User)s).Email = Email;
            ((User)s).FirstName = FirstName;
            ((User)s).ID = ID;
            ((Facility)s).InstitutionName = InstitutionName;
            ((User)s).Language = Language;
            ((User)s).LastName = LastName;
            ((Facility)s).LogoPath = LogoPath;
            ((User)s).Mobile = Mobile;
            ((User)s).Phone = Phone;
            ((Facility)s).PostalCode = PostalCode;
            s.xAllowedModules = xAllowedModules;
            ((User)s).IsPasswordChangeReminderEnabled = IsPasswordChangeReminderEnabled;
            ((User)s).PasswordChangeReminderTimeSpanInDays = PasswordChangeReminderTimeSpanInDays;
            ((User)s).LastTimePasswordChanged = LastTimePasswordChanged;
            ((User)s).Agreements = AgreementAcceptance.DatabaseHelper.ExtractAgreements(Agreements);
            ((User)s).SessionToken = SessionToken;
            return s;
        }

        public override User ConvertToUser()
        {
            return ConvertToSupplier();
        }

        public override string ID
        {
            get { return PartitionKey; }
        }

        public override IDictionary<string, EntityProperty> WriteEntity(OperationContext operationContext)
        {
            var properties = base.WriteEntity(operationContext);
            if (!hasJustBeenCreated)
            {
                properties.Remove("LastTimePasswordChanged");
            }
            properties.Remove("SessionToken");
            properties.Remove("SessionValidTo");
            properties.Remove("UserType");
            properties.Remove("ID");
            properties.Remove("Agreements");
            return properties;
        }
    }
}
