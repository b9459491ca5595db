/*
 * Loads the application's XML data files from PathProvider locations and registers each parsed
 * XDocument with InstanceFactory, keyed by the name of an InstanceFactoryElements value. Callers
 * can then read the statistics and therapeutic-task databases from that registry.
 * RegisterInstanceFactoryElements registers all eight documents unconditionally, using
 * RegisterXmlDatabases for the four databases. RegisterInstanceFactoryElementsIfNotRegistered
 * loads only the documents whose key is still absent. The two getters read the file directly when
 * nothing is registered, so they also work before registration has run.
 */
using Evvanor.Common;
using Evvanor.VR.Shared;
using System.Collections.Generic;
using System.Management.Automation;
using System.Xml.Linq;
using Evvanor.Common.Services;

namespace Evvanor.Common.Utility
{
    public static class SystemHelpers
    {
        /// <summary>
        /// Registers the four databases first, then the four text documents. XDocument.Load throws
        /// if a file is missing or not well-formed. Documents registered before the failing one
        /// stay registered.
        /// </summary>
        public static void RegisterInstanceFactoryElements()
        {
            var path = PathProvider.FormalTextsPath;
            var pathDictionary = PathProvider.DictionaryPath;
            var pathTermsOfUse = PathProvider.TermsOfUsePath;
            var pathPrivacyPolicy = PathProvider.PrivacyPolicyPath;

            RegisterXmlDatabases();

            // Keys are the enum member names produced by ToString, which is how HasRegistered and
            // GetInstance find these documents later.
            InstanceFactory.RegisterInstance(XDocument.Load(path), InstanceFactoryElements.FormalTexts.ToString());
            InstanceFactory.RegisterInstance(XDocument.Load(pathDictionary), InstanceFactoryElements.Dictionary.ToString());
            InstanceFactory.RegisterInstance(XDocument.Load(pathTermsOfUse), InstanceFactoryElements.TermsOfUse.ToString());
            InstanceFactory.RegisterInstance(XDocument.Load(pathPrivacyPolicy), InstanceFactoryElements.PrivacyPolicy.ToString());
        }

        /// <summary>
        /// Can be called on its own to register only the database documents, without the text
        /// documents.
        /// </summary>
        public static void RegisterXmlDatabases()
        {
            var pathTherapeuticTasks = PathProvider.TherapeuticTasksDatabasePath;
            var pathControlMode = PathProvider.ControlModeDatabasePath;
            var pathStatistics = PathProvider.StatisticsDatabasePath;
            var pathDevices = PathProvider.DevicesDatabasePath;

            InstanceFactory.RegisterInstance(XDocument.Load(pathTherapeuticTasks), InstanceFactoryElements.TherapeuticTasks.ToString());
            InstanceFactory.RegisterInstance(XDocument.Load(pathControlMode), InstanceFactoryElements.ControlMode.ToString());           
            InstanceFactory.RegisterInstance(XDocument.Load(pathStatistics), InstanceFactoryElements.Statistics.ToString());
            InstanceFactory.RegisterInstance(XDocument.Load(pathDevices), InstanceFactoryElements.Devices.ToString());
        }

        /// <summary>
        /// Each key is checked separately, so a partial earlier registration is completed without
        /// reloading documents that are already present. All eight paths are read from PathProvider
        /// up front, even when nothing needs loading.
        /// </summary>
        public static void RegisterInstanceFactoryElementsIfNotRegistered()
        {
            var pathTherapeuticTasks = PathProvider.TherapeuticTasksDatabasePath;
            var pathControlMode = PathProvider.ControlModeDatabasePath;
            var pathStatistics = PathProvider.StatisticsDatabasePath;
            var pathDevices = PathProvider.DevicesDatabasePath;
            var path = PathProvider.FormalTextsPath;
            var pathDictionary = PathProvider.DictionaryPath;
            var pathTermsOfUse = PathProvider.TermsOfUsePath;
            var pathPrivacyPolicy = PathProvider.PrivacyPolicyPath;

            if (!InstanceFactory.HasRegistered<XDocument>(InstanceFactoryElements.TherapeuticTasks.ToString()))
            {
                InstanceFactory.RegisterInstance(XDocument.Load(pathTherapeuticTasks), InstanceFactoryElements.TherapeuticTasks.ToString());
            }
            if (!InstanceFactory.HasRegistered<XDocument>(InstanceFactoryElements.ControlMode.ToString())) 
            { 
                InstanceFactory.RegisterInstance(XDocument.Load(pathControlMode), InstanceFactoryElements.ControlMode.ToString()); 
            }
            if (!InstanceFactory.HasRegistered<XDocument>(InstanceFactoryElements.Statistics.ToString())) 
            { 
                InstanceFactory.RegisterInstance(XDocument.Load(pathStatistics), InstanceFactoryElements.Statistics.ToString()); 
            }
            if (!InstanceFactory.HasRegistered<XDocument>(InstanceFactoryElements.Devices.ToString())) 
            { 
                InstanceFactory.RegisterInstance(XDocument.Load(pathDevices), InstanceFactoryElements.Devices.ToString()); 
            }
            if (!InstanceFactory.HasRegistered<XDocument>(InstanceFactoryElements.FormalTexts.ToString())) 
            { 
                InstanceFactory.RegisterInstance(XDocument.Load(path), InstanceFactoryElements.FormalTexts.ToString()); 
            }
            if (!InstanceFactory.HasRegistered<XDocument>(InstanceFactoryElements.Dictionary.ToString())) 
            { 
                InstanceFactory.RegisterInstance(XDocument.Load(pathDictionary), InstanceFactoryElements.Dictionary.ToString()); 
            }
            if (!InstanceFactory.HasRegistered<XDocument>(InstanceFactoryElements.TermsOfUse.ToString())) 
            { 
                InstanceFactory.RegisterInstance(XDocument.Load(pathTermsOfUse), InstanceFactoryElements.TermsOfUse.ToString()); 
            }
            if (!InstanceFactory.HasRegistered<XDocument>(InstanceFactoryElements.PrivacyPolicy.ToString())) 
            { 
                InstanceFactory.RegisterInstance(XDocument.Load(pathPrivacyPolicy), InstanceFactoryElements.PrivacyPolicy.ToString()); 
            }
        }
        
        /// <summary>
        /// When nothing is registered, the file is parsed again on every call and the resulting
        /// tree is not registered, so edits to it are not seen by later callers. Otherwise the Root
        /// of the registered document is returned.
        /// </summary>
        public static XElement GetStatisticsDatabase()
        {
            if (!InstanceFactory.HasRegistered<XDocument>(InstanceFactoryElements.Statistics.ToString()))
            {
                return XElement.Load(PathProvider.StatisticsDatabasePath);
            }
            else
            {
                return InstanceFactory.GetInstance<XDocument>(InstanceFactoryElements.Statistics.ToString()).Root;
            }
        }

        /// <summary>
        /// Uses the same fallback pattern as GetStatisticsDatabase, applied to the therapeutic
        /// tasks file.
        /// </summary>
        public static XElement GetTherapeuticTasksDatabase()
        {
            if (!InstanceFactory.HasRegistered<XDocument>(InstanceFactoryElements.TherapeuticTasks.ToString()))
            {
                return XElement.Load(PathProvider.TherapeuticTasksDatabasePath);

            }
            else
            {
                return InstanceFactory.GetInstance<XDocument>(InstanceFactoryElements.TherapeuticTasks.ToString()).Root;
            }
        }
    }

}
