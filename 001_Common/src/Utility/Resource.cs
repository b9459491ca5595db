/*
 * Holds one statistic resource entry: numeric type, category, id and content; Copy builds a new
 * instance with the same four property values, so reassigning a copy's properties leaves the
 * source unchanged.
 */
using Evvanor.VR.Shared;

namespace Evvanor.Common.Utility
{
    public class Resource
    {
        public int StatisticType { get; set; }
        public StatisticCategories Category { get; set; }
        public string ResourceId { get; set; }
        public string Content { get; set; }
        public Resource Copy()
        {
            return new Resource { StatisticType = this.StatisticType, Category = this.Category, ResourceId = this.ResourceId, Content = this.Content };
        }
    }
}
