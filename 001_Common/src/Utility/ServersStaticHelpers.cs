/*
 * Static helpers that build and update the XML trees and id lists used for workout results,
 * workout metadata and research task schedules. Results are merged into an existing tree under
 * CAT_, ST_ and CFG_ elements, with one v element per finish time, so repeating a call for the
 * same time overwrites instead of duplicating. Research task ids are tick counts:
 * CreateRemainedTasksForResearch derives them from a date,
 * CalculateDeviationFromPlanForResearchTask turns them back into a date, and
 * AddTasksToResearchMember appends them to the member task string that
 * GetAllTaskIdsForResearchMember parses. No method keeps state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Evvanor.Common.Utility
{
    public class ServersStaticHelpers
    {
        /// <summary>
        /// Returns a new subscription element that carries the admin id and an empty
        /// PatientPanelInstances child.
        /// </summary>
        public static XElement GetClearSubscriptionForAdmin(string adminId)
        {
            return new XElement("Subscription", new XAttribute("AdminId", adminId), new XElement("PatientPanelInstances"));

        }
        /// <summary>
        /// Changes xResults in place and returns the same instance. Each inner list must hold at
        /// least three strings, in this order: stage id, outcome value and calibration type. A
        /// shorter list throws. Existing category, stage and config elements are reused, so the
        /// tree only grows by elements that did not exist yet.
        /// </summary>
        public static XElement CreateUpdatedWorkoutXResultsAfterResultsAnalysis(XElement xResults, List<List<string>> results, 
            int categoryId, long therapeuticTaskTimeFinished, string configId, int therapeuticTaskId, int controlModeId,
            string hardwareTypeId, string levelId)
        {
            var xCategory = xResults.Elements("CAT_" + categoryId).FirstOrDefault();
            
            if(xCategory == null)
            {
                xCategory = new XElement("CAT_" + categoryId);
                xResults.Add(xCategory); 
            }

            foreach(var result in results)
            {
                var stageTherapeuticTaskId = result[0];
                var outcomeValue = result[1];
                var calibrationType = result[2];

                var xStage = xCategory.Element("ST_" + stageTherapeuticTaskId);
                if (xStage == null)
                {
                    xStage = new XElement("ST_" + stageTherapeuticTaskId);
                    xCategory.Add(xStage);
                }

                // The ttId, cmId, htId and lId attributes are written only when the config element
                // is first created. Later calls with different values leave them unchanged.
                var xConfig = xStage.Element("CFG_" + configId);
                if(xConfig == null)
                {
                    xConfig = new XElement("CFG_" + configId);
                    xConfig.Add(new XAttribute("ttId", therapeuticTaskId));
                    xConfig.Add(new XAttribute("cmId", controlModeId));
                    xConfig.Add(new XAttribute("htId", hardwareTypeId));
                    xConfig.Add(new XAttribute("lId", levelId));
                    xStage.Add(xConfig);
                }

                // Matching on finish time means re-running the same analysis overwrites the
                // earlier v entry. The explicit long cast throws if an existing v element has no t
                // attribute.
                var xResult = xConfig.Elements("v").FirstOrDefault(e => (long)e.Attribute("t") == therapeuticTaskTimeFinished);

                if(xResult == null)
                {
                    xResult = new XElement("v", new XAttribute("t", therapeuticTaskTimeFinished));
                    xConfig.Add(xResult);
                }

                xResult.SetAttributeValue("c", calibrationType);
                xResult.Value = outcomeValue;                
            }

            return xResults;
        }

        public static XElement CreateWorkoutXMetadataAfterResultsAnalysis(XElement newXMetadata, string oldMetadata,
            long therapeuticTaskStartTime)
        {
            // A null or empty string is treated as an empty data root, so Parse never receives
            // blank input.
            if(string.IsNullOrEmpty(oldMetadata))
                oldMetadata = "<data />";

            var xOldMetadata = XElement.Parse(oldMetadata);

            var xTherapeuticTaskMetadata = xOldMetadata.Elements("therapeuticTask").FirstOrDefault(e => (long)e.Attribute("TimeStarted") == therapeuticTaskStartTime);

            if(xTherapeuticTaskMetadata == null)
            {
                xTherapeuticTaskMetadata = new XElement("therapeuticTask", new XAttribute("TimeStarted", therapeuticTaskStartTime));
                xOldMetadata.Add(xTherapeuticTaskMetadata);
            }

            // Setting Value to an empty string removes the entry's earlier child content but keeps
            // its TimeStarted attribute. The new metadata therefore replaces the old content
            // instead of adding to it.
            xTherapeuticTaskMetadata.Value = "";            

            xTherapeuticTaskMetadata.Add(newXMetadata);


            return xOldMetadata;
        }

        public static XElement CreateXResultsSummary(XElement xWorkoutResults)
        {
            var xWorkoutResult = xWorkoutResults.Element("Workout");
            if (xWorkoutResult == null)
                throw new ArgumentNullException();

            var xResultsSummary = new XElement("data");
            var xAvgAccuracy = xWorkoutResult.Attribute("AvgAccuracy");
            var xCompleteness = xWorkoutResult.Attribute("Completeness");
            var xTasks = xWorkoutResults.Element("Tasks");
            // The attributes and the Tasks element already belong to the input tree, so LINQ to
            // XML attaches copies and leaves xWorkoutResults unchanged.
            if (xAvgAccuracy != null)
                xResultsSummary.Add(xAvgAccuracy);

            if(xCompleteness != null)
                xResultsSummary.Add(xCompleteness);

            if(xTasks != null)
                xResultsSummary.Add(xTasks);

            return xResultsSummary;
        }

        public static bool IsResearchWorkoutCompleted(string xResultsCompleted, string researchXWorkoutTemplate)
        {
            var xResults = CompressionUtility.Unzip(xResultsCompleted);
            var tasksExpected = XElement.Parse(researchXWorkoutTemplate).Descendants("therapeuticTask").ToList();
            var tasksCompleted = xResults.Descendants("therapeuticTask").ToList();

            // Completion is judged only by count. The unzipped results must contain as many
            // therapeuticTask descendants as the template, whichever tasks they are.
            return tasksExpected.Count == tasksCompleted.Count;
        }

        public static int CalculateDeviationFromPlanForResearchTask(long taskId, DateTime dateCompleted)
        {
            // The task id is read as a tick count. TimeSpan.Days truncates toward zero, so
            // finishing 36 hours late gives 1 and finishing early gives a negative number. The
            // index offset added in CreateRemainedTasksForResearch is only a few ticks and does
            // not change the day count.
            var taskDate = new DateTime(taskId);
            return dateCompleted.Subtract(taskDate).Days;
        }

        public static bool IsNeedOfNewResearchTasks(int finishedTaskExecutionIndex, string researchMemberXTasks)
        {
            var taskIds = GetAllTaskIdsForResearchMember(researchMemberXTasks);

            // True only when the first execution (index 0) has just finished and the member holds
            // exactly one Task id.
            return finishedTaskExecutionIndex == 0 && taskIds.Count == 1;
        }

        public static List<long> GetAllTaskIdsForResearchMember(string memberXTasks)
        {
            return XElement.Parse(memberXTasks).Elements("Task").Select(t => Convert.ToInt64(t.Value)).ToList();
        }

        public static List<(long, int, XElement)> CreateRemainedTasksForResearch(long researchId, XElement xExecutions, 
            string groupId, DateTime firstTaskEndTime, string patientId)
        {
            // Executions whose nextWorkoutDay is missing or not positive are dropped. The nullable
            // cast yields null for a missing attribute, and null > 0 is false.
            var cumulativeDays = StaticHelpers.CumulativeSum(xExecutions.Elements("execution")
            .Where(e => (int?)e.Attribute("nextWorkoutDay") > 0)
            .Select(e => (int)e.Attribute("nextWorkoutDay")));

            return cumulativeDays.Select((d, index) =>
            {
                // Adding the index keeps ids distinct even when two entries fall on the same day.
                // executionId counts from 1.
                var taskId = firstTaskEndTime.AddDays(d).Ticks + index;
                var executionId = index + 1;
                var xWorkoutBody = XmlGenerators.GenerateResearchTaskBody(researchId, executionId, groupId, patientId, 0L);
                return (taskId, executionId, xWorkoutBody);
            }).ToList();
        }

        public static string AddTasksToResearchMember(string xTasks, IEnumerable<long> therapistTaskIds)
        {
            // Ids are inserted by text replacement just before the closing tag. For example,
            // "<xTasks></xTasks>" with ids 5 and 7 becomes
            // "<xTasks><Task>5</Task><Task>7</Task></xTasks>". Each replacement puts the closing
            // tag back, so the next id lands after the previous one.
            var xTasksUpdated = string.IsNullOrEmpty(xTasks) ? "<xTasks></xTasks>" : xTasks;

            foreach(var taskId in therapistTaskIds)
            {
                var taskResult = string.Format("<Task>{0}</Task></xTasks>", taskId);
                xTasksUpdated = xTasksUpdated.Replace("</xTasks>", taskResult);
            }

            return xTasksUpdated;
        }
    }
}
