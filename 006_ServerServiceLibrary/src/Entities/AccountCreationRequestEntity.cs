/*
 * Table-storage row for a request to create an account. The constructor puts every request in the
 * fixed partition "requestAccountAdmin" and uses the request GUID's string as the row key. As a
 * result, all requests can be read from one partition, and each GUID addresses one row. The other
 * properties hold contact and address fields copied as given.
 */
using Microsoft.WindowsAzure.Storage.Table;
using System;

namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    public class AccountCreationRequestEntity : TableEntity
    { 
        /// <summary>
        /// The storage client needs a parameterless constructor to build the entity when it reads
        /// rows.
        /// </summary>
        public AccountCreationRequestEntity()
        {
        }  
        public AccountCreationRequestEntity(Guid guid, string firstname, string lastname, string institution, string email, string countrycode, string city,string postalcode,string address) : base("requestAccountAdmin", guid.ToString())
        {
            FirstName = firstname;
            LastName = lastname;
            Institution= institution;
            Email = email;
            CountryCode = countrycode;
            City = city;
            PostalCode = postalcode;
            Address = address;
        }
        public string FirstName { get; set; }
        public string LastName { get; set; }

        public string Institution { get; set; }
        public string Email { get; set; }
        public string CountryCode { get; set; }
        public string City { get; set; }
        public string PostalCode { get; set; }
        public string Address { get; set; }
    }
}
