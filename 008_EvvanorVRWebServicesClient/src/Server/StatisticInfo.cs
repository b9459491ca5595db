using Evvanor.Common.Utility;
using Evvanor.VR.Shared;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// Which statistic a score belongs to (its category and its type within the category), for comparing the scores of
    /// one statistic across workouts; two infos of the same statistic are equal.
    /// </summary>
    public class StatisticInfo
    {
        public StatisticInfo(Statistic statistic)
            : this((int)statistic.StatisticCategory, statistic.StatisticType)
        {
        }

        public StatisticInfo(int categoryId, int type)
        {
            Category = (StatisticCategories)categoryId;
            Type = type;
        }

        public StatisticCategories Category { get; private set; }

        public int Type { get; private set; }

        public string Unit
        {
            get { return StatisticHelpers.GetUnit(Category, Type); }
        }

        public string NameOfCategory
        {
            get { return ReportCategory.GetCategoryName(Category); }
        }

        public string NameOfStatistic
        {
            get { return StatisticHelpers.GetName(Category, Type); }
        }

        public string LogoPath
        {
            get { return StatisticHelpers.GetRelativeLogoPath(Category, Type); }
        }

        public bool HasLogo
        {
            get { return StatisticHelpers.HasLogo(LogoPath); }
        }

        public override bool Equals(object obj)
        {
            var other = obj as StatisticInfo;
            return other != null && other.Category == Category && other.Type == Type;
        }

        public override int GetHashCode()
        {
            return ((int)Category * 397) ^ Type;
        }
    }
}
