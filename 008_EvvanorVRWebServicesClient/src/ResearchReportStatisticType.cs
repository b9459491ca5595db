/*
 * Holds one statistic type within a ResearchReportCategory, together with the configs under it.
 * AddResults builds those configs by splitting each statistic element into its config children.
 * Changing the selection tells the parent category to refresh its config binding, and the average
 * properties combine the averages of the configs.
 */
using System;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;

using Evvanor.Common.Infrastructure;
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;

using Evvanor.VR.Shared;

using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.WebServicesClient
{
    public class ResearchReportStatisticType : ObservableObject
    {
        ResearchReportCategory _parent;
        int _statisticTypeId;
        List<ResearchReportConfig> _configs;
        /// <summary>
        /// A newly created type counts as selected until IsSelected is set to false.
        /// </summary>
        bool _isSelected = true;

        public ResearchReportStatisticType(ResearchReportCategory parent, int statisticTypeId)
        {
            _configs = new List<ResearchReportConfig>();
            _parent = parent;
            _statisticTypeId = statisticTypeId;
        }

        #region BINDINGS

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Returning on an unchanged value avoids a notification and a parent refresh when
                // nothing changed.
                if (value == _isSelected)
                    return;

                _isSelected = value;
                RaisePropertyChanged("IsSelected");

                Parent.RefreshConfigs();
            }
        }

        public ResearchReportCategory Parent
        {
            get
            {
                return _parent;
            }
        }

        public List<ResearchReportConfig> Configs
        {
            get
            {
                return _configs;
            }
        }

        public int StatisticTypeId
        {
            get
            {
                return _statisticTypeId;
            }
        }


        public string LogoPath
        {
            get
            {
                return StatisticHelpers.GetRelativeLogoPath(Parent.CategoryType, _statisticTypeId);
            }
        }

        public string Unit
        {
            get
            {
                return StatisticHelpers.GetUnit((StatisticCategories)Parent.CategoryId, _statisticTypeId);
            }
        }

        public string Name
        {
            get
            {
                // A text name is returned only when the logo path ends in empty.png; otherwise the
                // result is an empty string.
                if (LogoPath.EndsWith("empty.png") && (Parent != null))
                {
                    return StatisticTypeResults.GetName(Parent.CategoryType, _statisticTypeId);
                }
                else
                    return "";
            }
        }

        #endregion

        public void AddResults(XElement xStatisticType, string groupId, string patientId, int executionIndex, long workoutId)
        {
            foreach (XElement xConfig in xStatisticType.Elements())
            {
                // Configs are matched by this ID, so results from several calls with the same ID
                // merge into one config.
                string configId = "";
                if (xConfig.Attribute("wops") == null) // report older than 0.992
                    configId = xConfig.Name.LocalName.Replace("CFG_", "");
                else // report newer than 0.991
                    configId = (string)xConfig.Attribute("wops");
                
                ResearchReportConfig cfg = _configs.FirstOrDefault(e=>e.ConfigId==configId);
                if (cfg == null)
                {
                    // These attributes are read only when a config is first created. The int casts
                    // throw if ttId or cmId is missing, while a missing htId or lId gives null.
                    int ttId = (int)xConfig.Attribute("ttId");
                    int cmId = (int)xConfig.Attribute("cmId");
                    string htId = (string)xConfig.Attribute("htId");
                    string lId = (string)xConfig.Attribute("lId");

                    cfg = new ResearchReportConfig(this, configId, ttId, cmId, htId, lId);
                    _configs.Add(cfg);
                }
                cfg.AddResults(xConfig, groupId, patientId, executionIndex, workoutId);
            }
        }

        public double AvgResultInStatisticType
        {
            get
            {
                // Enumerable.Average throws when there are no configs.
                return Configs.Average(e => e.AvgResultInConfig);
            }
        }

        public double AvgResultInStatisticTypeRelativelyTo(int indexOfFirstExecution)
        {
            // Unlike AvgResultInStatisticType, this leaves missing config values out of the
            // average by using the shared helper.
            return ResearchReportGroup.AverageOmittingMissing(Configs.Select(e => e.AvgResultInConfigRelativelyTo(indexOfFirstExecution)));
        }
    }
}
