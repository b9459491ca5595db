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
        bool hasJustBeenCreated = false;
        public DistributorEntity()
            : base()
        { }

        public DistributorEntity(Distributor d)
            : base(((User)d).ID, "distributor")
        {
            AssignProperties(d);
            hasJustBeenCreated = true;
            xInventory = "<xInventory />";
            LastTimePasswordChanged = System.DateTime.UtcNow;
        }

        public void AssignProperties(Distributor d)
        {
            if (!String.IsNullOrEmpty(((User)d).Password))
            {
                PasswordSalt = PasswordManager.CreateSalt();
                PasswordHash = PasswordManager.CreateHash(((User)d).Password, PasswordSalt);
            }
            Address = ((Facility)d).Address;
            City = ((Facility)d).City;
            Country = ((User)d).Country;
            Department = ((Facility)d).Department;
            Email = ((User)d).Email;
            FirstName = ((User)d).FirstName;
            InstitutionName = ((Facility)d).InstitutionName;
            Language = ((User)d).Language;
            LastName = ((User)d).LastName;
            LogoPath = ((Facility)d).LogoPath;
            Mobile = ((User)d).Mobile;
            Phone = ((User)d).Phone;
            PostalCode = ((Facility)d).PostalCode;
            IsPasswordChangeReminderEnabled = ((User)d).IsPasswordChangeReminderEnabled;
            PasswordChangeReminderTimeSpanInDays = ((User)d).PasswordChangeReminderTimeSpanInDays;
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
            ((Facility)d).Address = Address;
            ((Facility)d).City = City;
            ((User)d).Country = Country;
            ((Facility)d).Department = Department;
            ((User)d).Email = Email;
            ((User)d).FirstName = FirstName;
            ((User)d).ID = ID;
            ((Facility)d).InstitutionName = InstitutionName;
            ((User)d).Language = Language;
            ((User)d).LastName = LastName;
            ((Facility)d).LogoPath = LogoPath;
            ((User)d).Mobile = Mobile;
            ((User)d).Phone = Phone;
            ((Facility)d).PostalCode = PostalCode;
            ((User)d).IsPasswordChangeReminderEnabled = IsPasswordChangeReminderEnabled;
            ((User)d).PasswordChangeReminderTimeSpanInDays = PasswordChangeReminderTimeSpanInDays;
            ((User)d).LastTimePasswordChanged = LastTimePasswordChanged;
            ((User)d).Agreements = AgreementAcceptance.DatabaseHelper.ExtractAgreements(Agreements);
            d.xInventory = xInventory;
            ((User)d).SessionToken = SessionToken;
            return d;
        }

        public override User ConvertToUser()
        {
            return ConvertToDistributor();
        }

        public override string ID
        {
            get { return PartitionKey; }
        }

        public override bool IsThisPasswordMine(string password)
        {
            return base.IsThisPasswordMine(password);
        }

        public override IDictionary<string, EntityProperty> WriteEntity(OperationContext operationContext)
        {
            var properties = base.WriteEntity(operationContext);

            if (!hasJustBeenCreated)
            {
                properties.Remove("xInventory");
                properties.Remove("LastTimePasswordChanged");
            }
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
