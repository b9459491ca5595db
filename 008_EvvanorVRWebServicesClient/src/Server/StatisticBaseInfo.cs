/*
 * Pairs a statistic category with a numeric type id. Most properties pass that pair to
 * StatisticHelpers every time they are read, with nothing cached. The four Is flags instead check
 * the pair directly against particular Supplier statistic types.
 */
using Evvanor.Common.Utility;
using Evvanor.VR.Shared;

namespace Evvanor.VR.WebServicesClient.Server
{
    public class StatisticBaseInfo
    {
        /// <summary>
        /// Both values are fixed at construction, because the setters are private and nothing else
        /// in the class assigns them.
        /// </summary>
        public StatisticBaseInfo(StatisticCategories statisticCategory, int statisticType)
        {
            StatisticCategory = statisticCategory;
            StatisticType = statisticType;
        }

        #region Properties

        public StatisticCategories StatisticCategory { get; private set; }
        public int StatisticType { get; private set; }

        /// <summary>
        /// Each read calls StatisticHelpers again, so the returned text follows whatever that
        /// helper returns at the moment of the read.
        /// </summary>
        public string Name
        {
            get { return StatisticHelpers.GetName(StatisticCategory, StatisticType); }
        }

        public string Unit
        {
            get { return StatisticHelpers.GetUnit(StatisticCategory, StatisticType); }
        }

        public string LogoPath
        {
            get { return StatisticHelpers.GetRelativeLogoPath(StatisticCategory, StatisticType); }
        }

        public string FullDescription
        {
            get { return StatisticHelpers.GetFullDescription(StatisticCategory, StatisticType); }
        }

        public int GroupingId
        {
            get { return StatisticHelpers.GetGroupingId(StatisticCategory, StatisticType); }
        }

        public bool IsSingleValue
        {
            get { return StatisticHelpers.IsSingleValue(StatisticCategory, StatisticType); }
        }

        public CalculationMethods CalculationMethod
        {
            get { return StatisticHelpers.GetRepresentativeValueCalculationMethod(StatisticCategory, StatisticType); }
        }

        public bool IsECG
        {
            get { return StatisticHelpers.IsECG(StatisticCategory, StatisticType); }
        }

        public bool IsMovie
        {
            get
            {
                // StatisticType is a plain int, so it is compared against the enum member cast to
                // int. The check holds only when the category is also Supplier.
                return StatisticCategory == StatisticCategories.Supplier &&
                       StatisticType == (int)SupplierStatisticTypes.MyoMovieFile;
            }
        }

        public bool IsSkeleton
        {
            get
            {
                return StatisticCategory == StatisticCategories.Supplier &&
                       StatisticType == (int)SupplierStatisticTypes.Skeleton;
            }
        }

        public bool IsAudio
        {
            get
            {
                return StatisticCategory == StatisticCategories.Supplier &&
                       StatisticType == (int)SupplierStatisticTypes.Audio;
            }
        }

        public bool IsJSON
        {
            get
            {
                return StatisticCategory == StatisticCategories.Supplier &&
                       StatisticType == (int)SupplierStatisticTypes.Json;
            }
        }

        #endregion
    }
}
