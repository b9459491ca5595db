/*
 * Defines the Azure Table Storage shapes of user records: password data, session data, and a base
 * entity that combines both with a user type, an ID and conversion to a User. Two further
 * interfaces extend that base with a GDPR confirmation time and an agreements string. The update
 * members return a TableOperation for a caller to execute, so each change reaches storage only
 * through that returned operation.
 */
using Evvanor.VR.Entities;
using System;
using System.ServiceModel;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.Table;


namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    public interface IUserEntityPassword : ITableEntity
    {
        string PasswordHash { get; set; }

        string PasswordSalt { get; set; }

        DateTime LastTimePasswordChanged { get; }

        bool IsThisPasswordMine(string password);

        TableOperation GetUpdatePasswordTableOperation(string newPassword);
    }

    /// <summary>
    /// Interfejs dla przechowania informacji o czasie oraz aktualnym tokenie sesji.
    /// </summary>
    public interface IUserEntitySession : ITableEntity
    {
        /// <summary>
        /// Token sesji
        /// </summary>
        string SessionToken { get; set; }
        /// <summary>
        /// Read-only here, unlike SessionToken; it changes together with the token through
        /// GetUpdateSessionTableOperation.
        /// </summary>
        DateTime SessionValidTo { get; }

        TableOperation GetUpdateSessionTableOperation(string newSessionToken, DateTime newSessionValidTo);
    }

    public interface IBaseUserEntity : IUserEntityPassword, ITableEntity, IUserEntitySession
    {
        UserType UserType { get; }
        User ConvertToUser();
        string ID { get; }
    }


    public interface IUserEntityWithGDPRConfirmationNecessity : IBaseUserEntity
    {
        DateTime GDPRConfirmationTime { get; }
    }

    public interface IUserWithAgreements : IBaseUserEntity
    {
        string Agreements { get; }
    }
}
