/*
 * Reads and writes a small subset of admin columns: home subscription days, the subscription
 * string and two dates. No constructor sets the keys, so they come from the caller or from the
 * table read.
 */
using Evvanor.Common.Utility;
using Microsoft.WindowsAzure.Storage.Table;
using System;

namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    public class AdminInventoryEntity : TableEntity
    {
        public int HomeSubscriptionDaysLeft { get; set; }

        public string xSubscription { get; set; }

        DateTime _subscriptionPlanTrialUntil;
        public DateTime SubscriptionPlanTrialUntil
        {
            get
            {
                // Both date getters turn an unset DateTime.MinValue into StaticHelpers.VeryOldDate
                // and keep that value in the field.
                if (_subscriptionPlanTrialUntil == DateTime.MinValue)
                {
                    _subscriptionPlanTrialUntil = StaticHelpers.VeryOldDate;
                }
                return _subscriptionPlanTrialUntil;
            }
            set { _subscriptionPlanTrialUntil = value; }
        }

        DateTime _faceRecognitionActiveTo;
        public DateTime FaceRecognitionActiveTo
        {
            get
            {
                if (_faceRecognitionActiveTo == DateTime.MinValue)
                {
                    _faceRecognitionActiveTo = StaticHelpers.VeryOldDate;
                }
                return _faceRecognitionActiveTo;
            }
            set { _faceRecognitionActiveTo = value; }
        }

        public AdminInventoryEntity() { }
    }
}
