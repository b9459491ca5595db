/*
 * Carries only the subscription id, customer id, card expiry and trial-end columns, the same names
 * AdminEntity leaves out when writing a loaded entity. No constructor sets the keys.
 */
using Evvanor.Common.Utility;
using Microsoft.WindowsAzure.Storage.Table;
using System;

namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    public class AdminZohoEntity : TableEntity
    {
        public string SubscriptionId { get; set; }
        public string CustomerId { get; set; }

        DateTime _creditCardValidThru;
        public DateTime CreditCardValidThru
        {
            get
            {
                // For both date properties, an unset value reads back as StaticHelpers.VeryOldDate
                // and is kept in the field.
                if (_creditCardValidThru == DateTime.MinValue)
                {
                    _creditCardValidThru = StaticHelpers.VeryOldDate;
                }
                return _creditCardValidThru;
            }
            set { _creditCardValidThru = value; }
        }

        DateTime _subscriptionPlanTrialUntil;
        public DateTime SubscriptionPlanTrialUntil
        {
            get
            {
                if (_subscriptionPlanTrialUntil == DateTime.MinValue)
                {
                    _subscriptionPlanTrialUntil = StaticHelpers.VeryOldDate;
                }
                return _subscriptionPlanTrialUntil;
            }
            set { _subscriptionPlanTrialUntil = value; }
        }
    }
}
