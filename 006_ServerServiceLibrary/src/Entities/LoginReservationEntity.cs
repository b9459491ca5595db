/*
 * Reserves a login name for one owner. Every reservation lives in partition "L" with the login as
 * its row key, so each login string maps to at most one owner row.
 */
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.Table;

namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    public class LoginReservationEntity : TableEntity
    {
        public LoginReservationEntity()
            : base()
        { }

        public LoginReservationEntity(string login, string ownerType, string ownerId)
             : base("L", login)
        {
            OwnerId = ownerId;
            OwnerType = ownerType;
        }

        public string OwnerType { get; set; }
        public string OwnerId { get; set; }
    }
}
