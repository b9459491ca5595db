/*
 * Abstract base for user rows in table storage, holding a salted password hash and a session token
 * with its expiry. Password checks and password changes both hash the input with the stored salt
 * through PasswordManager.CreateHash. A password change or a new session is not applied to this
 * object. Instead it is returned as an InsertOrMerge operation on a DynamicTableEntity with the
 * same keys, carrying only the changed columns; the caller must execute it. Subclasses supply the
 * user type, ID and conversion to a User, and may add columns to a password change.
 */
using System;
using Microsoft.WindowsAzure.Storage.Table;
using Evvanor.VR.Entities;
using Evvanor.VR.Shared.Utility;

using System.Security;
using System.Runtime.ConstrainedExecution;
using Evvanor.Common;
using Evvanor.Common.Utility;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;

namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    public abstract class BaseUserEntity : TableEntity, IBaseUserEntity, IUserEntityPassword, IUserEntitySession
    {
		public abstract UserType UserType { get; }
		public abstract string ID { get; }
		public abstract User ConvertToUser();

		public string PasswordHash { get; set; }
		public string PasswordSalt { get; set; }

        public BaseUserEntity()
        {
        }

        public BaseUserEntity(string partitionKey, string rowKey) : base(partitionKey, rowKey)
        {
        }

        private DateTime _lastTimePasswordChanged;
        public DateTime LastTimePasswordChanged
        {
            get
            {
                // A date that was never set or read is DateTime.MinValue; on first read it is
                // replaced by StaticHelpers.VeryOldDate and kept in the field, so callers never
                // see MinValue.
                if (_lastTimePasswordChanged == DateTime.MinValue) { _lastTimePasswordChanged = StaticHelpers.VeryOldDate; }
                return _lastTimePasswordChanged;
            }
            set
            {
                _lastTimePasswordChanged = value;
            }
        }

        public string SessionToken { get; set; }

        private DateTime _sessionValidTo;
        public DateTime SessionValidTo
        {
            get
            {
                // Same MinValue substitution as LastTimePasswordChanged.
                if (_sessionValidTo == DateTime.MinValue) { _sessionValidTo = StaticHelpers.VeryOldDate; }
                return _sessionValidTo;
            }
            set
            {
                _sessionValidTo = value;
            }
        }

		public virtual bool IsThisPasswordMine(string password)
		{
			// The password is checked by recomputing the hash with this row's salt and comparing
			// the strings.
			return PasswordManager.CreateHash(password, PasswordSalt) == PasswordHash;
		}


		public TableOperation GetUpdatePasswordTableOperation(string newPassword)
		{
            // The existing salt is reused, so the old and new hashes are comparable and the salt
            // column is not rewritten.
            string newPasswordHash = PasswordManager.CreateHash(newPassword, PasswordSalt);

			// Throws before any operation is built when the new password gives the current hash.
			if (PasswordHash == newPasswordHash)
			{
				throw new EvvanorException(EvvanorExceptionType.StorePasswordSameAsCurrent); // new password identical to old password
			}

			// Only the listed properties go into this entity, so InsertOrMerge updates just those
			// columns and leaves the rest of the stored row alone; this object's PasswordHash
			// keeps its old value.
			var e = new DynamicTableEntity(PartitionKey, RowKey);

			foreach (var property in GetUpdatePasswordPropertiesToAlterDictionary(newPasswordHash))
			{
				e.Properties.Add(property);
			}

			return TableOperation.InsertOrMerge(e);
		}


        /// <summary>
        /// Builds, but does not execute, a merge of the new token and expiry into this row; the
        /// in-memory SessionToken and SessionValidTo stay unchanged.
        /// </summary>
        public TableOperation GetUpdateSessionTableOperation(string newSessionToken, DateTime newSessionValidTo)
        {
            var e = new DynamicTableEntity(PartitionKey, RowKey);

            var propertiesToAlter = new Dictionary<string, EntityProperty>
            {
                { "SessionToken", new EntityProperty(newSessionToken) },
                { "SessionValidTo", new EntityProperty(newSessionValidTo) },
            };

            foreach (var property in propertiesToAlter)
            {
                e.Properties.Add(property);
            }

            return TableOperation.InsertOrMerge(e);
        }



        /// <summary>
        /// The base version writes the new hash and stamps LastTimePasswordChanged with the current
        /// UTC time; overrides can return more columns.
        /// </summary>
        protected virtual Dictionary<string, EntityProperty> GetUpdatePasswordPropertiesToAlterDictionary(string newPasswordHash)
		{
			return new Dictionary<string, EntityProperty>
			{
				{ "PasswordHash", new EntityProperty(newPasswordHash) },
				{ "LastTimePasswordChanged", new EntityProperty(DateTime.UtcNow) }
			};
		}

		/// <summary>
		/// Hash and salt are packed into an XML element and encrypted symmetrically with a fresh
		/// random key. That key's string form is then encrypted asymmetrically with
		/// Keys.secondaryKey. The result is an Info element whose Base attribute holds the
		/// encrypted key and whose Data attribute holds the Base64 ciphertext. A null hash or salt
		/// becomes an empty attribute.
		/// </summary>
		protected string createAdditionalUserInfo(string passwordHash, string passwordSalt)
		{

			var keyBytes = new byte[16];
			using (var rng = RandomNumberGenerator.Create())
			{
				rng.GetBytes(keyBytes);
			}
			// The 16 random bytes become a GUID, and that GUID's string form is the key text
			// passed to both encryptors.
			var key = new Guid(keyBytes);

			XElement x = new XElement("AdditionalInfo", new XAttribute("Hash", passwordHash??""), new XAttribute("Salt", passwordSalt ?? ""));
			string s = AsymmetricEncryptor.Encrypt(key.ToString(), Keys.secondaryKey);
			XElement r = new XElement("Info", new XAttribute("Base", s), new XAttribute("Data", Convert.ToBase64String(SymmetricEncryptor.FastEncrypt(Encoding.UTF8.GetBytes(x.ToString()), key.ToString()))));		
			return r.ToString();

		}
    }
}
