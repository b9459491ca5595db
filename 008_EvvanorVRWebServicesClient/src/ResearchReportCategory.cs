/*
 * Gathers research report results for one statistic category and an optional subcategory, exposed
 * as display bindings. AddResults keeps each raw category element in an archive and hands each ST_
 * child to a ResearchReportStatisticType, which splits it further into configs. The binding
 * properties filter that tree: statistic types whose configs cover every archived patient in every
 * archived execution count as comparable, and selection flags narrow them further. The min and max
 * relative values span the comparable data. Clone rebuilds a fresh tree by replaying the archive,
 * and child statistic types call RefreshConfigs when their selection changes.
 */
using Evvanor.Common;
using Evvanor.Common.Infrastructure;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;

using Evvanor.VR.WebServicesClient.Server;

using Evvanor.VR.Shared;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Evvanor.VR.WebServicesClient
{
    public class ResearchReportCategory : ObservableObject
    {
        List<ResearchReportStatisticType> _statisticTypes;
        int _categoryId;
        int _subCategoryId;

        /// <summary>
        /// Stores the arguments of one AddResults call unchanged, so the whole category can be
        /// rebuilt from the archive.
        /// </summary>
        public class Result
        {
            XElement xCategory;
            string groupId;
            string patientId;
            int executionIndex;
            long workoutId;

            public Result(XElement xCategory, string groupId, string patientId, int executionIndex, long workoutId)
            {
                this.xCategory = xCategory;
                this.groupId = groupId;
                this.patientId = patientId;
                this.executionIndex = executionIndex;
                this.workoutId = workoutId;
            }

            public XElement XCategory { get { return xCategory; } }
            public string GroupId { get { return groupId; } }
            public string PatientId { get { return patientId; } }
            public int ExecutionIndex { get { return executionIndex; } }
            public long WorkoutId { get { return workoutId; } }
        }

        public ResearchReportCategory(int categoryId, int subId = 0)
        {
            _statisticTypes = new List<ResearchReportStatisticType>();
            _categoryId = categoryId;
            _subCategoryId = subId;
        }

        #region BINDINGS

        /// <summary>
        /// Recomputed on every read. A statistic type is dropped if, for any execution index and
        /// any patient seen in the archive, one of its configs has no patient with that ID among
        /// its executions' groups at that index. For example, with patients A and B archived for
        /// executions 0 and 1, a config whose execution 1 lists only A excludes its whole type.
        /// </summary>
        public List<ResearchReportStatisticType> ComparableStatisticTypes
        {
            get
            {
                List<ResearchReportStatisticType> res = new List<ResearchReportStatisticType>();

                var usedExecutions = archive.Select(e => e.ExecutionIndex).Distinct();
                var usedPatients = archive.Select(e => e.PatientId).Distinct();

                foreach (var ST in _statisticTypes)
                {
                    bool isComparable = true;
                    foreach (var cfg in ST.Configs)
                    {
                        var presentExecutions = cfg.Executions;
                        foreach (int executionIndex in usedExecutions)
                        {
                            var executions = presentExecutions.Where(e => e.ExecutionIndex == executionIndex).SelectMany(e => e.Groups);
                            var patientsOnRound = executions.SelectMany(e => e.Patients);
                            var currentPatientIds = patientsOnRound.Select(e => e.PatientId);
                            foreach (string pID in usedPatients)
                                if (!currentPatientIds.Contains(pID))
                                    isComparable = false;
                        }
                    }
                    if (isComparable)
                    {
                        res.Add(ST);
                    }
                }
                return res;
            }
        }

        public List<ResearchReportStatisticType> StatisticTypes
        {
            get
            {
                return _statisticTypes;
            }
        }

        public IEnumerable<ResearchReportStatisticType> SelectedStatisticTypes
        {
            get
            {
                // Selection applies only within comparable types, so a selected type that is not
                // comparable is left out.
                return ComparableStatisticTypes.Where(e => e.IsSelected);
            }
        }

        public List<ResearchReportConfig> ConfigsInSelectedStatisticTypes
        {
            get
            {
                // Keeps the first config for each pair of ConfigId and parent statistic type ID,
                // so configs with equal IDs under different statistic types are both listed.
                List<ResearchReportConfig> configs = new List<ResearchReportConfig>();

                var selectedConfigs = SelectedStatisticTypes.SelectMany(e => e.Configs);

                foreach (ResearchReportConfig cfg in selectedConfigs)
                {
                    if (!configs.Any(e => (e.ConfigId == cfg.ConfigId) && (e.Parent.StatisticTypeId == cfg.Parent.StatisticTypeId)))
                        configs.Add(cfg);
                }

                return configs;
            }
        }

        public IEnumerable<ResearchReportConfig> SelectedConfigs
        {
            get
            {
                return ConfigsInSelectedStatisticTypes.Where(e => e.IsSelected);
            }
        }

        public StatisticCategories CategoryType
        {
            get
            {
                return (StatisticCategories)_categoryId;
            }
        }

        public int CategoryId
        {
            get
            {
                return _categoryId;
            }
        }

        public string Name
        {
            get
            {
                // The text key is built from the category ID: category 3 looks up
                // therapeuticTaskCategory3Name, and a nonzero subcategory such as 2 then appends "
                // (2)".
                string name = InstanceFactory.GetInstance<IDialogService>().GetText("therapeuticTaskCategory" + _categoryId.ToString() + "Name");
                if (_subCategoryId != 0)
                    name += string.Format(" ({0})", _subCategoryId);
                return name;
            }
        }

        public string LogoPath
        {
            get
            {
                return PathProvider.GetCategoryLogoPath(_categoryId);
            }
        }

        public int SubCategoryId
        {
            get
            {
                return _subCategoryId;
            }
        }

        public double MaxRelativeValue
        {
            get
            {
                // Starting at 0 means the result is never below 0, even when every relative
                // average is negative. Values equal to int.MinValue are skipped.
                double max = 0;
                foreach (var ST in ComparableStatisticTypes)
                {
                    foreach (var cfg in ST.Configs)
                    {
                        foreach (var e in cfg.Executions)
                        {
                            foreach (var g in e.Groups)
                            {
                                double val = g.AvgResultInGroupRelativelyTo(0);
                                if (val != int.MinValue)
                                    max = Math.Max(max, val);
                            }
                        }
                    }
                }

                return max;
            }
        }
        public double MinRelativeValue
        {
            get
            {
                // Mirrors MaxRelativeValue from the other side. Starting at 0 keeps the result at
                // or below 0, so the two values together always span zero.
                double min = 0;
                foreach (var ST in ComparableStatisticTypes)
                {
                    foreach (var cfg in ST.Configs)
                    {
                        foreach (var e in cfg.Executions)
                        {
                            foreach (var g in e.Groups)
                            {
                                double val = g.AvgResultInGroupRelativelyTo(0);
                                if (val != int.MinValue)
                                    min = Math.Min(min, val);
                            }
                        }
                    }
                }

                return min;
            }
        }

        /// <summary>
        /// Filled only by AddResults and read by the comparability check and by Clone.
        /// </summary>
        List<Result> archive = new List<Result>();
        public List<Result> Archive { get { return archive; } }

        #endregion



        public void AddResults(XElement xCategory, string groupId, string patientId, int executionIndex, long workoutId)
        {
            // The raw element is archived before parsing, so it stays in the archive even if a
            // later child name fails to parse.
            archive.Add(new Result(xCategory, groupId, patientId, executionIndex, workoutId));

            foreach (XElement xStatisticType in xCategory.Elements())
            {
                // The type ID comes from the element name with "ST_" removed, so ST_12 gives 12. A
                // name that is not a number throws, as does one outside the Int16 range.
                int statisticTypeId = Convert.ToInt16(xStatisticType.Name.LocalName.Replace("ST_", ""));

                // A statistic type is created the first time its ID appears and reused afterwards,
                // so results from many calls accumulate in one object.
                ResearchReportStatisticType stType = _statisticTypes.FirstOrDefault(e => e.StatisticTypeId == statisticTypeId);
                if (stType == null)
                {
                    stType = new ResearchReportStatisticType(this, statisticTypeId);
                    _statisticTypes.Add(stType);
                }
                stType.AddResults(xStatisticType, groupId, patientId, executionIndex, workoutId);
            }
        }

        public ResearchReportCategory Clone()
        {
            // Replays each archived call through AddResults. The copy therefore builds new
            // statistic types and configs from the same XElement instances, and its statistic
            // types start selected instead of keeping this instance's selection.
            ResearchReportCategory newInstance = new ResearchReportCategory(this._categoryId, this._subCategoryId);
            foreach (var i in archive)
            {
                newInstance.AddResults(i.XCategory, i.GroupId, i.PatientId, i.ExecutionIndex, i.WorkoutId);
            }
            return newInstance;
        }

        public void RefreshConfigs()
        {
            // A child statistic type calls this after its IsSelected changes, because the configs
            // list depends on which types are selected.
            RaisePropertyChanged("ConfigsInSelectedStatisticTypes");
        }
    }
}
