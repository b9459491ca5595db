/*
 * Represents the single producer account as one table row with fixed keys, holding name, language,
 * subscription plans and the password hash and salt. Unlike the other user entities it implements
 * IBaseUserEntity directly, so password checking, session updates and the write filter are defined
 * here. WriteEntity never writes the session token or expiry. They reach storage only through the
 * merge operation built by GetUpdateSessionTableOperation.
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
    public class ProducerEntity : TableEntity, IBaseUserEntity
    {
        public ProducerEntity()
            : base()
        { }

        /// <summary>
        /// Both keys are the constant "producer", so a table holds at most one producer row.
        /// </summary>
        public ProducerEntity(Producer p)
            : base("producer", "producer")
        {
            AssignProperties(p);
        }

        public void AssignProperties(Producer p)
        {
            // A blank password leaves the existing hash and salt as they are; otherwise a fresh
            // salt is made and the password hashed with it.
            if (!String.IsNullOrEmpty(p.Password))
            {
                PasswordSalt = PasswordManager.CreateSalt();
                PasswordHash = PasswordManager.CreateHash(p.Password, PasswordSalt);
            }
            FirstName = p.FirstName;
            LastName = p.LastName;
            Language = p.Language;
            xSubscriptionPlansDatabase = p.xSubscriptionPlansDatabase;
        }

        public UserType UserType
        {
            get
            {
                return UserType.Producer;
            }
        }

        public string ID
        {
            get { return "producer"; }
        }

        public Producer ConvertToProducer()
        {
            var p = new Producer();
            p.ID = this.PartitionKey;
            p.FirstName = this.FirstName;
            p.LastName = this.LastName;
            p.Language = this.Language;
            p.xSubscriptionPlansDatabase = this.xSubscriptionPlansDatabase;
            p.SessionToken = this.SessionToken;
            return p;
        }

        public User ConvertToUser()
        {
            return ConvertToProducer();
        }

        public bool IsThisPasswordMine(string password)
        {
            // Rehashes the candidate password with the stored salt and compares the two hash
            // strings.
            return PasswordManager.CreateHash(password, PasswordSalt) == PasswordHash;
        }

        public TableOperation GetUpdatePasswordTableOperation(string newPassword)
        {
            throw new InvalidOperationException();
        }

        public TableOperation GetUpdateSessionTableOperation(string newSessionToken, DateTime newSessionValidTo)
        {
            // Only the two session columns are put on a key-only entity. InsertOrMerge then
            // updates those columns and leaves the rest of the row untouched, or inserts a row
            // holding just them if none exists.
            var entity = new DynamicTableEntity(PartitionKey, RowKey);
            var properties = new Dictionary<string, EntityProperty>()
        {
          {"SessionToken", new EntityProperty(newSessionToken)},
          {"SessionValidTo", new EntityProperty(newSessionValidTo)}
        };
            foreach (var kvp in properties)
            {
                entity.Properties.Add(kvp);
            }
            return TableOperation.InsertOrMerge(entity);
        }

        public string PasswordHash { get; set; }
        public string PasswordSalt { get; set; }
        public string xSubscriptionPlansDatabase { get; set; }

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Language { get; set; }

        public string SessionToken { get; set; }
        DateTime _sessionValidTo;
        public DateTime SessionValidTo
        {
            get
            {
                // An unset expiry reads as StaticHelpers.VeryOldDate rather than
                // DateTime.MinValue, and is cached in the field.
                if (_sessionValidTo == DateTime.MinValue)
                {
                    _sessionValidTo = StaticHelpers.VeryOldDate;
                }
                return _sessionValidTo;
            }
            set
            {
                _sessionValidTo = value;
            }
        }

        public DateTime LastTimePasswordChanged
        {
            get
            {
                // Always StaticHelpers.VeryOldDate; the producer's password-change time is fixed
                // and never stored.
                return StaticHelpers.VeryOldDate;
            }
        }

        public override IDictionary<string, EntityProperty> WriteEntity(OperationContext operationContext)
        {
            var properties = base.WriteEntity(operationContext);
            // Session fields go only through GetUpdateSessionTableOperation, and the fixed
            // password-change time and UserType are derived, so none of them are stored by this
            // write.
            properties.Remove("SessionToken");
            properties.Remove("SessionValidTo");
            properties.Remove("LastTimePasswordChanged");
            properties.Remove("UserType");
            return properties;
        }
    }
}
