namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// A statistic a therapeutic task or control mode collects: its category and its type within the category.
    /// </summary>
    public class StatisticInfoEx
    {
        public StatisticInfoEx(int category, int type)
        {
            Category = category;
            Type = type;
        }

        public int Category { get; private set; }

        public int Type { get; private set; }

        public string FullDescription
        {
            get { return Evvanor.Common.Utility.StatisticHelpers.GetFullDescription((Evvanor.VR.Shared.StatisticCategories)Category, Type); }
        }
    }
}
