using System.Xml.Linq;
using Evvanor.VR.Shared;

namespace Evvanor.Common.Utility
{
    /// <summary>
    /// Gives the XML databases: the copy registered in InstanceFactory under the element's name, else the file.
    /// </summary>
    public static class DocumentProvider
    {
        public static XDocument GetDocument(InstanceFactoryElements element)
        {
            if (InstanceFactory.HasRegistered<XDocument>(element.ToString()))
            {
                return InstanceFactory.GetInstance<XDocument>(element.ToString());
            }

            switch (element)
            {
                case InstanceFactoryElements.TherapeuticTasks:
                    return XDocument.Load(PathProvider.TherapeuticTasksDatabasePath);
                case InstanceFactoryElements.ControlMode:
                    return XDocument.Load(PathProvider.ControlModeDatabasePath);
                case InstanceFactoryElements.Statistics:
                    return XDocument.Load(PathProvider.StatisticsDatabasePath);
                case InstanceFactoryElements.Devices:
                    return XDocument.Load(PathProvider.DevicesDatabasePath);
                default:
                    return InstanceFactory.GetInstance<XDocument>(element.ToString());
            }
        }
    }
}
