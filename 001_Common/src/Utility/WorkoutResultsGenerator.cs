/*
 * Produces synthetic workout results by cloning a recorded workout XML tree, shifting every
 * timestamp so the workout appears to finish at a chosen time, and rescaling measured values
 * according to an accuracy percentage. Generate rewrites the raw tree in place.
 * FillResultsStatistics then builds a Results element with zipped, Base64-encoded resources, a
 * per-category summary, per-task point totals and the rewritten workout. The patient-panel and
 * research entry points wrap that Results element in a patient envelope or stamp research
 * attributes on it. When no resource list is supplied, built-in sample resources are used.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Evvanor.Common.Utility
{
	public static class WorkoutResultsGenerator
	{
        /// <summary>
        /// Builds a patient-panel document with the unfinished-state flag set and default
        /// resources, then tags it for a research run. The research attributes go only on the first
        /// descendant named Workout. Resources precedes the generated Workout, and Resources holds
        /// only Resource elements, so that first match is the Workout built from the results rather
        /// than anything inside the template.
        /// </summary>
        public static XElement CreateFakeResearchTaskResultsAsPatientPanel(XElement xBaseWorkoutResults, XElement xWorkoutTemplate, long researchId, int executionIndex, DateTime time, string adminId, string therapistId, string patientId, string patientFirstName, string patientLastName, int accuracy = 100)
        {
            var xPatientPanelResults = GenerateAsPatientPanel(xBaseWorkoutResults, xWorkoutTemplate, time, accuracy, adminId, therapistId, patientId, patientFirstName, patientLastName, null, true);
            var xWorkoutResults = xPatientPanelResults.Descendants("Workout").FirstOrDefault();
            xWorkoutResults.SetAttributeValue("ResearchId", researchId);
            xWorkoutResults.SetAttributeValue("ResearchExecutionIndex", executionIndex);
            return xPatientPanelResults;
        }

        /// <summary>
        /// Uses the same built-in template for every workoutIndex; only the results source varies
        /// with the index.
        /// </summary>
        public static XElement GenerateAsPatientPanel(int workoutIndex, DateTime newTimeFinished, int accuracy, string adminId, string therapistId, string patientId, string patientFirstName, string patientLastName)
        {
            var xWorkoutResults = GetWorkoutFromResources(workoutIndex);
            var xWorkoutTemplate = XElement.Parse(CommonResources.sampleWorkoutTemplate3);
            return GenerateAsPatientPanel(xWorkoutResults, xWorkoutTemplate, newTimeFinished, accuracy, adminId, therapistId, patientId, patientFirstName, patientLastName,  null, true);
        }

        /// <summary>
        /// Two steps: GenerateResults produces the Results tree, and CreateXElementForPatientPanel
        /// then wraps it in the data/patient envelope under the given ids and names.
        /// </summary>
        public static XElement GenerateAsPatientPanel(XElement xWorkoutResults, XElement xWorkoutTemplate, DateTime newTimeFinished, int accuracy, string adminId, string therapistId, string patientId, string patientFirstName, string patientLastName, List<Resource> resources = null, bool changeToUnfinishedState = true)
        {
            var results = GenerateResults(xWorkoutResults, xWorkoutTemplate, newTimeFinished, accuracy, patientId, resources, changeToUnfinishedState);
            return CreateXElementForPatientPanel(results, newTimeFinished, adminId, therapistId, patientId, patientFirstName, patientLastName);
        }
#region Research
        /// <summary>
        /// Same as GenerateResults, but tags the generated Workout element with the research id and
        /// execution index, stored as the strings passed in.
        /// </summary>
        public static XElement GenerateResearchResults(string researchId, string executionIndex, XElement xWorkoutResults, XElement xWorkoutTemplate, DateTime newTimeFinished, int accuracy, string patientId,  List<Resource> resources = null, bool changeToUnfinishedState = true)
        {
            var results = GenerateResults(xWorkoutResults, xWorkoutTemplate, newTimeFinished, accuracy, patientId, resources, changeToUnfinishedState);
            var xWorkoutResultsElement = results.Descendants("Workout").FirstOrDefault();
            xWorkoutResultsElement.SetAttributeValue("ResearchId", researchId);
            xWorkoutResultsElement.SetAttributeValue("ResearchExecutionIndex", executionIndex);
            return results;
        }

        /// <summary>
        /// Discards the summary half of GenerateResultsForSandbox and keeps only the Results tree.
        /// </summary>
        public static XElement GenerateResults(XElement xWorkoutResults, XElement xWorkoutTemplate, DateTime newTimeFinished, int accuracy, string patientId, List<Resource> resources = null, bool changeToUnfinishedState = true)
        {
            return GenerateResultsForSandbox(xWorkoutResults, xWorkoutTemplate, newTimeFinished, accuracy, patientId, resources, changeToUnfinishedState).results;
        }

        /// <summary>
        /// Returns both the Results tree and the uncompressed Summary element; inside Results the
        /// summary is only available zipped.
        /// </summary>
        public static (XElement results, XElement summary) GenerateResultsForSandbox(XElement xWorkoutResults, XElement xWorkoutTemplate, DateTime newTimeFinished, int accuracy, string patientId, List<Resource> resources = null, bool changeToUnfinishedState = true)
        {
            if (resources == null)
            {
                resources = GetCommonTestResources();
            }
            // Both inputs are deep-copied here because Generate and FillResultsStatistics modify
            // the trees they receive, so the caller's elements stay unchanged.
            var xResultsClone = new XElement(xWorkoutResults);
            var xTemplateClone = new XElement(xWorkoutTemplate);
            // Read from the untouched input before Generate runs, because Generate shifts
            // TimeFinished on the clone and may remove it. AdjustResource later needs this
            // original instant to shift resource timestamps by the same delta.
            var originalTimeFinished = new DateTime((long)xWorkoutResults.Attribute("TimeFinished"));

            var xWorkoutResultsClone = Generate(xResultsClone, newTimeFinished, accuracy, changeToUnfinishedState);
            return FillResultsStatistics(xWorkoutResultsClone, xTemplateClone, resources, patientId, newTimeFinished, originalTimeFinished, accuracy);
        }

        /// <summary>
        /// Indexes 0 to 4 select distinct embedded samples; any other value, negative ones
        /// included, falls back to the same sample as index 1.
        /// </summary>
        public static XElement GetWorkoutFromResources(int workoutIndex)
        {
            var sResults = "";
            switch (workoutIndex)
            {
                case 0:
                    sResults = CommonResources.sampleWorkoutResults;
                    break;
                case 1:
                    sResults = CommonResources.sampleWorkoutResults1;
                    break;
                case 2:
                    sResults = CommonResources.sampleWorkoutResults2;
                    break;
                case 3:
                    sResults = CommonResources.sampleWorkoutResults3;
                    break;
                case 4:
                    sResults = CommonResources.sampleWorkoutResults3a;
                    break;
                default:
                    sResults = CommonResources.sampleWorkoutResults1;
                    break;
            }

            return XElement.Parse(sResults);
        }

        /// <summary>
        /// Supplies one resource per category and statistic-type pair, each with an empty
        /// ResourceId. FillResultsStatistics therefore matches these by category and type, unless a
        /// statistic's own ResourceId is itself empty.
        /// </summary>
        public static List<Resource> GetCommonTestResources()
        {
            return new List<Resource>
            {
                new Resource {Category = VR.Shared.StatisticCategories.Statokinezyterapia, StatisticType = 1, ResourceId = "", Content = CommonResources.resourceRombergStatisticType1 },
                new Resource {Category = VR.Shared.StatisticCategories.Statokinezyterapia, StatisticType = 2, ResourceId = "", Content = CommonResources.resourceRombergStatisticType2 },
                new Resource {Category = VR.Shared.StatisticCategories.Statokinezyterapia, StatisticType = 3, ResourceId = "", Content = CommonResources.resourceRombergStatisticType3 },
                new Resource {Category = VR.Shared.StatisticCategories.Statokinezyterapia, StatisticType = 4, ResourceId = "", Content = CommonResources.resourceRombergStatisticType4 },

                new Resource {Category = VR.Shared.StatisticCategories.GaitAnalysis, StatisticType = 11, ResourceId = "", Content = CommonResources.resourceStabilityTestStatisticType11 },
                new Resource {Category = VR.Shared.StatisticCategories.GaitAnalysis, StatisticType = 12, ResourceId = "", Content = CommonResources.resourceStabilityTestStatisticType12 },

                new Resource {Category = VR.Shared.StatisticCategories.GaitAnalysis, StatisticType = 14, ResourceId = "", Content = CommonResources.resourcesStepsTestStatisticType14_2017_04_24_pp  },
                new Resource {Category = VR.Shared.StatisticCategories.GaitAnalysis, StatisticType = 15, ResourceId = "", Content = CommonResources.resourcesStepsTestStatisticType15_2017_04_24_pp  },

                new Resource {Category = VR.Shared.StatisticCategories.GaitAnalysis, StatisticType = 24, ResourceId = "", Content = CommonResources.resourcesECGStatisticType24_2020_02_17_johcar6566 },
                new Resource {Category = VR.Shared.StatisticCategories.GaitAnalysis, StatisticType = 25, ResourceId = "", Content = CommonResources.resourcesECGStatisticType25_2020_02_17_johcar6566 },
            };
        }

        /// <summary>
        /// Returns a new parsed tree on every call, so callers can modify it freely.
        /// </summary>
        public static XElement GetBaseWorkoutTemplateForResearch()
        {
            return XElement.Parse(CommonResources.singleTaskWorkoutTemplate_2024_05_21_zgredek);
        }

        public static XElement GetBaseWorkoutResultsForResearch()
        {
            return XElement.Parse(CommonResources.singleTaskWorkoutResults_2024_05_21_zgredek);
        }
#endregion
        /// <param name="workoutIndex">index of workout from Resources (0,1,2,3,4) </param>
        /// <param name="accuracy">in range 0-100</param>
        public static XElement Generate(int workoutIndex, DateTime newTimeFinished, int accuracy, bool changeToUnfinishedState = false)
        {
            // Parses a fresh copy of the embedded sample and then shifts and rescales it in place.
            var xWorkoutResults = GetWorkoutFromResources(workoutIndex);
            return Generate(xWorkoutResults, newTimeFinished, accuracy, changeToUnfinishedState);
        }

        /// <param name="accuracy">in range 0-100</param>
        public static XElement Generate(XElement xWorkoutResults, DateTime newTimeFinished, int accuracy, bool changeToUnfinishedState = false)
        {
            // The shift is the gap between the recorded finish and the requested one. For example,
            // a recording that finished at tick 1,000 moved to tick 5,000 gives a shift of 4,000,
            // which is added to every time attribute below.
            var originalTimeFinished = new DateTime((long)xWorkoutResults.Attribute("TimeFinished"));
            var delta = newTimeFinished.Subtract(originalTimeFinished);

            var tick_shift = delta.Ticks;
            // Elements met before the first statistic use default parameters. After that, each
            // statistic element replaces the parameters, and they apply to that statistic and to
            // every following element in document order until the next statistic.
            StatisticResultsGenerator.Params result_params = new StatisticResultsGenerator.Params();

            // Walks the root and all descendants in document order. Parameters are chosen at a
            // statistic element before its own attributes are handled, so its RepresentativeValue
            // and its child value items share the same parameters.
            foreach (var element in xWorkoutResults.DescendantsAndSelf())
            {
                if (element.Name.LocalName == "statistic")
                {
                    int category_id = (int)element.Attribute("CategoryId");
                    int statistic_type_id = (int)element.Attribute("Type");
                    result_params = StatisticResultsGenerator.GetParams((VR.Shared.StatisticCategories)category_id, statistic_type_id, accuracy);
                }

                foreach (var attribute in element.Attributes())
                {
                    switch (attribute.Name.LocalName)
                    {
                        case "TimeStarted":
                        case "TimePlanned":
                        case "TimeFinished":
                        case "t":
                            {
                                // Time attributes are read as tick counts, so each must parse as a
                                // long.
                                var attrValue = (long)attribute;
                                attribute.SetValue(attrValue + tick_shift);
                            }
                            break;
                        case "v":
                        case "RepresentativeValue":
                            {
                                // A value attribute that cannot be read as a float keeps its
                                // original text, and the walk goes on to the next attribute.
                                try
                                {
                                    var value = (float)attribute;
                                    var newValue = StatisticResultsGenerator.GenerateValue(value, result_params);
                                    // Rewritten with at most two decimal places and a dot
                                    // separator, whatever the current culture; for example 3.14159
                                    // becomes "3.14".
                                    attribute.SetValue(newValue.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture));
                                }
                                catch
                                {
                                }
                            }
                            break;
                    }
                }
            }

            // A missing AvgAccuracy counts as 0. The stored value is scaled by accuracy and
            // truncated: 90 at accuracy 75 gives 67.5, stored as 67.
            var avgAccuracy = xWorkoutResults.Attribute("AvgAccuracy") != null ? ((int)xWorkoutResults.Attribute("AvgAccuracy")) : 0;
            xWorkoutResults.SetAttributeValue("AvgAccuracy", (int) (avgAccuracy * (accuracy / 100.0)));
            // The new finish time in ticks becomes the workout Id, so two generations with the
            // same finish time share an Id.
            xWorkoutResults.SetAttributeValue("Id", newTimeFinished.Ticks);

            if (changeToUnfinishedState)
            {
                // Only the root element's TimeFinished is removed. Task-level TimeFinished
                // attributes stay, and FillResultsStatistics relies on them.
                xWorkoutResults.Attributes().Where(a => a.Name.LocalName == "TimeFinished").Remove();
            }

            return xWorkoutResults;
        }

        public static (XElement results, XElement summary) FillResultsStatistics(XElement xWorkoutResults, XElement xWorkoutTemplate, List<Resource> resources, string patientId, DateTime newTimeFinished, DateTime originalTimeFinished, int accuracy)
        {
            // Both attributes must exist on the root. Generate always sets Id and AvgAccuracy, so
            // trees that have passed through it satisfy this.
            var xWorkoutResultsNumber = (long)xWorkoutResults.Attribute("Id");
            var avgAccuracy = (int)xWorkoutResults.Attribute("AvgAccuracy");

            var xResults = new XElement("Results");
            // Summary is built uncompressed. It is returned to the caller as is and also stored
            // zipped inside Results at the end.
            var xSummary = new XElement("Summary",
                            new XAttribute("workoutId", xWorkoutResultsNumber),
                            new XAttribute("patientId", patientId));

            var xResources = new XElement("Resources");
            var xTotalPoints = new XElement("TotalPoints");

            // TimeFinished is written from the requested time even when Generate removed it from
            // the workout tree, so the wrapper always carries a finish time.
            var xWorkout = new XElement("Workout",
                            new XAttribute("Id", xWorkoutResultsNumber),
                            new XAttribute("TimeFinished", newTimeFinished.Ticks),
                            new XAttribute("AvgAccuracy", avgAccuracy));
            if (xWorkoutResults.Attribute("Completeness") != null)
            {
                int completeness = (int)xWorkoutResults.Attribute("Completeness");
                xWorkout.SetAttributeValue("Completeness", completeness);
            }

            xResults.Add(xResources);
            xResults.Add(xWorkout);
            // Results holds Resources, then Workout, then the template; later steps append
            // Summary, TotalPoints and possibly Tasks after these.
            xResults.Add(xWorkoutTemplate);

            
            // Each statistic is expected to sit under a parent that carries Config, ControlModeId,
            // TimeFinished and a parameters child. The grandparent carries TherapeuticTaskId, and
            // the great-grandparent carries HardwareType.
            var allStatistics = xWorkoutResults.Descendants("statistic");
            foreach (var statistic in allStatistics)
            {
                var categoryId = (int)statistic.Attribute("CategoryId");
                var config = (string)statistic.Parent.Attribute("Config");
                var statisticTypeId = (int)statistic.Attribute("Type");
                var therapeuticTaskId = (int)statistic.Parent.Parent.Attribute("TherapeuticTaskId");
                var controlModeId = (int)statistic.Parent.Attribute("ControlModeId");
                var hardwareType = (string)statistic.Parent.Parent.Parent.Attribute("HardwareType");
                // Level must exist on the parameters element for the summary attribute to carry a
                // value; a missing parameters child throws here.
                var level = (string)statistic.Parent.Element("parameters").Attribute("Level");

                var timeTaskFinished = (long)statistic.Parent.Attribute("TimeFinished");

                // The numeric category id is turned back into the enum through its string form,
                // which drives every category branch below.
                var categoryType = (VR.Shared.StatisticCategories)(Enum.Parse(typeof(VR.Shared.StatisticCategories), categoryId.ToString()));

                int duration = 0;
                if (statistic.Parent.Element("parameters").Element("Duration") != null)
                {
                    duration = (int)statistic.Parent.Element("parameters").Element("Duration");
                }

                List<double> values = new List<double>(); //For the representative value
                double representativeValue = 0;
                // Statistics without a ResourceId hold their values inline as i elements, and the
                // representative value is computed from those values directly.
                if (statistic.Attribute("ResourceId") == null)
                {
                    foreach (var statisticValue in statistic.Elements("i"))
                    {
                        double value = (double)statisticValue.Attribute("v");
                        values.Add(value);
                    }

                    representativeValue = StatisticHelpers.GetRepresentativeValue(categoryType, statisticTypeId, values);
                }
                else
                {
                    string resourceId = (string)statistic.Attribute("ResourceId");
                    //Match by CategoryId and Type will be a fallback for the expected scenario - matching by resourceId
                    Resource resource = resources.FirstOrDefault(r => r.ResourceId == resourceId) ??
                        resources.FirstOrDefault(r => r.Category == categoryType && r.StatisticType == statisticTypeId);

                    String newResourceContent = "";
                    List<double> resourcesValues = new List<double>(); //For the representative value

                    if (resource != null)
                    {
                        (string, List<double>) adjustValuesResult = AdjustResource(resource, originalTimeFinished, newTimeFinished, accuracy);
                        double newRepresentativeValue = StatisticHelpers.GetRepresentativeValue(categoryType, statisticTypeId, adjustValuesResult.Item2);
                        // The statistic's RepresentativeValue attribute is overwritten in the
                        // workout tree itself, so the zipped workout stored at the end carries the
                        // recomputed value.
                        statistic.Attribute("RepresentativeValue").SetValue(newRepresentativeValue);
                        newResourceContent = adjustValuesResult.Item1;
                        resourcesValues = adjustValuesResult.Item2;
                    }

                    var xResource = new XElement("Resource",
                            new XAttribute("Id", resourceId));

                    xResource.Value = Convert.ToBase64String(CompressionUtility.Zip(newResourceContent));

                    xResources.Add(xResource);

                    // Outside GaitAnalysis, the resource-backed statistic takes its summary value
                    // from the attribute, updated above when a resource matched, and its count
                    // from the regenerated resource values. GaitAnalysis statistics keep
                    // representativeValue at 0, but they never reach the summary.
                    if (categoryType != VR.Shared.StatisticCategories.GaitAnalysis)
                    {
                        representativeValue = (double)statistic.Attribute("RepresentativeValue");
                        values = resourcesValues;
                    }
                }

                // Summary nesting is CAT_category, then ST_type, then CFG_config, then v entries;
                // each level is created on first use and reused afterwards.
                if (categoryType != VR.Shared.StatisticCategories.GaitAnalysis)
                {
                    var xCategory = xSummary.Elements("CAT_" + categoryId).FirstOrDefault();
                    if (xCategory == null)
                    {
                        xCategory = new XElement("CAT_" + categoryId);
                        xSummary.Add(xCategory);
                    }

                    var xStatisticType = xCategory.Element("ST_" + statisticTypeId);
                    if (xStatisticType == null)
                    {
                        xStatisticType = new XElement("ST_" + statisticTypeId);
                        xCategory.Add(xStatisticType);
                    }

                    var xConfiguration = xStatisticType.Element("CFG_" + config);
                    if (xConfiguration == null)
                    {
                        xConfiguration = new XElement("CFG_" + config);
                        xConfiguration.Add(new XAttribute("ttId", therapeuticTaskId));
                        xConfiguration.Add(new XAttribute("cmId", controlModeId));
                        xConfiguration.Add(new XAttribute("htId", hardwareType));
                        // Set only when the configuration node is first created, so later
                        // statistics with the same config do not change these attributes.
                        xConfiguration.Add(new XAttribute("lId", level)); // adding Level to summary
                        xStatisticType.Add(xConfiguration);
                    }

                    // An entry is keyed by the task finish time. A second statistic with the same
                    // category, type and config and the same finish tick is skipped, so the first
                    // one wins.
                    var value = xConfiguration.Elements("v").FirstOrDefault(e => (long)e.Attribute("t") == timeTaskFinished);
                    if (value == null)
                    {
                        value = new XElement("v",
                               new XAttribute("c", values.Count),
                               new XAttribute("t", timeTaskFinished),
                               representativeValue);

                        // Duration is recorded only for points statistics, and only when the task
                        // parameters give a positive Duration.
                        if (categoryType == VR.Shared.StatisticCategories.PointsPerTask && duration > 0)
                        {
                            value.Add(new XAttribute("d", duration));
                        }

                        xConfiguration.Add(value);
                    }
                }

                // Points are collected independently of the summary branch above. Each points
                // statistic appends a value with no duplicate check, so repeated statistics add
                // repeated entries.
                if (categoryType == VR.Shared.StatisticCategories.PointsPerTask)
                {
                    // The cast truncates toward zero: a representative value of 42.9 is stored as
                    // 42.
                    var value = (int)representativeValue;
                    var xTaskType = xTotalPoints.Elements("TT_" + therapeuticTaskId).FirstOrDefault();
                    if (xTaskType == null)
                    {
                        xTaskType = new XElement("TT_" + therapeuticTaskId);
                        xTotalPoints.Add(xTaskType);
                    }

                    var xConfiguration = xTaskType.Elements("CFG_" + config).FirstOrDefault();
                    if (xConfiguration == null)
                    {
                        xConfiguration = new XElement("CFG_" + config);
                        xTaskType.Add(xConfiguration);
                    }
                    xConfiguration.Add(new XElement("v", value));
                }
            }

            // Summary and TotalPoints are stored as their serialized XML, zipped and
            // Base64-encoded, rather than as child elements.
            xResults.Add(new XElement("Summary", Convert.ToBase64String(CompressionUtility.Zip(xSummary.ToString()))));
            xResults.Add(new XElement("TotalPoints", Convert.ToBase64String(CompressionUtility.Zip(xTotalPoints.ToString()))));

            List<XElement> tasksForAnalysis = GetTaskForAnalysis(xWorkoutResults);

            // A Tasks element is added only when at least one task needs analysis.
            if (tasksForAnalysis.Count > 0)
            {
                xResults.Add(CreateTherapistTasks(tasksForAnalysis));
            }

            // Runs after the statistics loop, so the stored workout includes the
            // RepresentativeValue attributes rewritten for matched resources.
            xWorkout.Value = Convert.ToBase64String(CompressionUtility.Zip(xWorkoutResults.ToString()));

            return (xResults, xSummary);
        }

		/// <summary>
		/// Looks only at therapeutic tasks directly under the workoutSegment children of the root.
		/// TherapeuticTaskId is compared as text against the integer values of the two listed task
		/// kinds, so a task without that attribute throws.
		/// </summary>
		public static List<XElement> GetTaskForAnalysis(XElement xWorkoutResults)
		{
			//needsAnalysis list contains id of task that will be processed by analysis
			var needsAnalysis = new List<string>() {
			                                              ((int) VR.Shared.Tasks.FunctionalMusic).ToString(),
			                                              ((int) VR.Shared.Tasks.MultiplePursuit).ToString()
			                                       };

			return (from a in (from segment in xWorkoutResults.Elements("workoutSegment")
			                   from task in segment.Elements("therapeuticTask")
			                   select new {segment, task})
			        where needsAnalysis.Contains(a.task.Attribute("TherapeuticTaskId").Value)
			        select a.task).ToList();
		}

		/// <summary>
		/// Emits one Analize task per selected therapeutic task, keyed by that task's TimeStarted.
		/// When the tasks come from the generated tree, that value has already been shifted.
		/// </summary>
		public static XElement CreateTherapistTasks(List<XElement> tasksForAnalysis)
		{
			var xTasks = new XElement("Tasks");

			foreach (var xTaskForAnalysis in tasksForAnalysis)
			{
				// Each selected task must carry TimeStarted; reading its Value throws otherwise.
				var xTask = new XElement("Task",
				                         new XAttribute("Type", "Analize"),
				                         new XAttribute("TherapeuticTaskTimeStarted", xTaskForAnalysis.Attribute("TimeStarted").Value));
				xTasks.Add(xTask);
			}

			return xTasks;
		}

        /// <summary>
        /// A new PatientPanelId is generated on every call, so two envelopes built from the same
        /// results still differ. TimeStamp is the requested finish time in ticks.
        /// </summary>
        public static XElement CreateXElementForPatientPanel(XElement results, DateTime newTimeFinished, string adminId, string therapistId, string patientId, string patientFirstName, string patientLastName)
        {
            var xRoot = new XElement("data",
                        new XAttribute("Type", "statistics"),
                        new XAttribute("PatientPanelId", Guid.NewGuid()),
                        new XAttribute("TimeStamp", newTimeFinished.Ticks),
                        new XAttribute("AdminId", adminId),
                        new XAttribute("TherapistId", therapistId));

            var xPatient = new XElement("patient",
                        new XAttribute("Id", patientId),
                        new XAttribute("FirstName", patientFirstName),
                        new XAttribute("LastName", patientLastName));

            xPatient.Add(results);
            xRoot.Add(xPatient);

            return xRoot;
        }

        /// <summary>
        /// Returns the rewritten resource XML together with the new values in element order; the
        /// caller computes the representative value from those values.
        /// </summary>
        private static (string content, List<double> result_values) AdjustResource(Resource resource, DateTime originalTimeFinished, DateTime newTimeFinished, int accuracy)
        {
            // Same delta as Generate applies to the workout, so resource samples stay aligned with
            // the shifted task times.
            var tick_shift = newTimeFinished.Ticks - originalTimeFinished.Ticks;
            // A single parameter set, chosen by the resource's own category and type, applies to
            // every element.
            var parameters = StatisticResultsGenerator.GetParams(resource.Category, resource.StatisticType, accuracy);

            var xResource = XElement.Parse(resource.Content);

            var elements = xResource.Elements().ToList();
            double[] resultValues = new double[elements.Count];
            // Each iteration touches only its own element's attributes and its own array slot.
            // This keeps resultValues in element order even though iterations can run
            // concurrently.
            System.Threading.Tasks.Parallel.For(0, elements.Count, i =>
                    {
                        var element = elements[i];

                        var attrTime_t = element.Attribute("t");
                        var attrValue_v = element.Attribute("v");

                        // Every direct child must have a t attribute holding a long and a v
                        // attribute holding a float, or the iteration throws.
                        var time_t = (long) attrTime_t;
                        var value_v = (float) attrValue_v;
                        attrTime_t.SetValue(time_t + tick_shift);

                        var newValue_v = StatisticResultsGenerator.GenerateValue(value_v, parameters);
                        attrValue_v.SetValue(newValue_v.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture));
                        // The array keeps the unrounded generated value, while the attribute keeps
                        // the two-decimal text, so the two can differ slightly.
                        resultValues[i] = newValue_v;
                    });

            return (xResource.ToString(), resultValues.ToList());
        }
	}
}
