/*
 * Maps an ActivityLogMessage onto an Azure table row. The partition key is the message date turned
 * into reversed ticks. The row key is a prefix chosen by the performer's UserType, optionally
 * followed by an index. Both constructors set the keys before copying the payload through
 * AssignProperties. GetRowKeyPrefix and GetUserTypeFromRowKeyPrefix translate between UserType and
 * prefix, in both directions, for the seven listed types.
 */
using Evvanor.Common.Utility;
using Evvanor.VR.Entities;
using Microsoft.WindowsAzure.Storage.Table;

using System;

namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    public class ActivityLogMessageEntity : TableEntity
    {
        #region Constructors

        public ActivityLogMessageEntity()
        {
        }

        /// <summary>
        /// Two messages with the same Date and Performer get identical keys through this
        /// constructor.
        /// </summary>
        public ActivityLogMessageEntity(ActivityLogMessage alm)
		{
            PartitionKey = CreatePartitionKey(alm);
            RowKey = CreateRowKey(alm.Performer);

            AssignProperties(alm);
		}
        /// <summary>
        /// The index keeps several messages with the same Date and Performer apart within one
        /// partition.
        /// </summary>
        public ActivityLogMessageEntity(ActivityLogMessage alm, int index)
        {
            PartitionKey = CreatePartitionKey(alm);
            RowKey = CreateRowKey(alm.Performer, index);

            AssignProperties(alm);
        }

        #endregion  //Constructors


        #region Methods

        public static string CreateRowKey(UserType userType)
        {
            return GetRowKeyPrefix(userType);
        }
        /// <summary>
        /// The prefix already ends in an underscore, so Admin with index 3 gives "log_admin__3".
        /// </summary>
        public static string CreateRowKey(UserType userType, int index)
        {
            return GetRowKeyPrefix(userType) + "_" + index.ToString();
        }
        public static string GetRowKeyPrefix(UserType userType)
        {
            switch (userType)
            {
                case UserType.Admin:
                    return "log_admin_";

                case UserType.Supplier:
                    return "log_supplier_";

                case UserType.Distributor:
                    return "log_distributor_";

                case UserType.Patient:
                    return "log_patient_";

                case UserType.Producer:
                    return "log_producer_";

                case UserType.Therapist:
                    return "log_therapist_";

                case UserType.TopAdmin:
                    return "log_web_";
            }
            // Any other UserType, such as NotSpecified, has no prefix and yields null, so the
            // one-argument constructor then leaves RowKey null.
            return null;
        }
        /// <summary>
        /// Matches only a bare prefix. A full row key with an index suffix, or any unknown string,
        /// yields NotSpecified.
        /// </summary>
        public static UserType GetUserTypeFromRowKeyPrefix(string rowKeyPrefix)
        {
            switch (rowKeyPrefix)
            {
                case "log_admin_":
                    return UserType.Admin;

                case "log_supplier_":
                    return UserType.Supplier;

                case "log_distributor_":
                    return UserType.Distributor;

                case "log_patient_":
                    return UserType.Patient;

                case "log_producer_":
                    return UserType.Producer;

                case "log_therapist_":
                    return UserType.Therapist;

                case "log_web_":
                    return UserType.TopAdmin;

                default:
                    return UserType.NotSpecified;
            }
        }

        private string CreatePartitionKey(ActivityLogMessage alm)
        {
            return CalculateTicks(alm.Date).ToString();
        }
        /// <summary>
        /// Subtracting from DateTime.MaxValue.Ticks makes later dates give smaller numbers: a date
        /// one tick later yields a key one lower, so newer messages have lower partition keys.
        /// </summary>
        static long CalculateTicks(DateTime date)
        {
            return DateTime.MaxValue.Ticks - date.Ticks;
        }

        private void AssignProperties(ActivityLogMessage alm)
        {
            ID = alm.UserID;
            // Null action fields are stored as empty strings.
            ActionType = alm.ActionType ?? "";
            ActionParameters = alm.ActionParameters ?? "";
            Date = alm.Date;
        }
        #endregion  //Methods

        #region Properties

        

        public string ID { get; set; }
        public string ActionType { get; set; }
        public string ActionParameters { get; set; }

        DateTime _date;
        public DateTime Date
        {
            get
            {
                // An unset Date reads back as StaticHelpers.VeryOldDate, and the field keeps that
                // value, so the getter never returns DateTime.MinValue.
                if (_date == DateTime.MinValue)
                {
                    _date = StaticHelpers.VeryOldDate;
                }
                return _date;
            }
            set { _date = value; }
        }

        #endregion  //Properties
    }
}
