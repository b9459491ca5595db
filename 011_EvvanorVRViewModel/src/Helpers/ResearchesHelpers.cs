/*
 * Helpers for research enrolment and research task lookup, all calling ITherapistService.
 * AddPatientToResearch checks eligibility first, and when the patient is refused it shows a dialog
 * and returns false. Task lookups take two steps. GetAllResearchMembers collects the members of
 * every group of a research. GetAllTherapistTasksForMember parses a member's xTasks XML into task
 * IDs and fetches each task, and the search methods then filter those tasks.
 */
using Evvanor.Common.Services;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Evvanor.VR.ViewModel.Helpers
{
    public static class ResearchesHelpers
    {
        #region Public Methods
        /// <summary>
        /// Returns true once the member built from the patient's name and ID has been sent to the
        /// named group. Service failures propagate as exceptions.
        /// </summary>
        public static async Task<bool> AddPatientToResearch(PatientLight patient, long researchId, ResearchGroup group, IDialogService dialogService, ITherapistService therapistService)
        {
            if (!CanPatientBeInResearch(patient, researchId))
            {
                await dialogService.ShowMessage("cannotAddLocalPatientToGlobalResearch", "", true);
                return false;
            }

            var member = new ResearchMember
            {
                FirstName = patient.FirstName,
                LastName = patient.LastName,
                PatientId = patient.ID
            };


            await therapistService.AddPatientToResearchGroup(researchId, group.Name, member, patient);
            return true;
        }

        /// <summary>
        /// Picks the unfinished research task, meaning TaskType "Research" with TimeFinished 0,
        /// that has the earliest DatePlanned; returns null when none are left.
        /// </summary>
        public static async Task<TherapistTask> GetNextResearchTaskToPerformForMember(ResearchMember member, ITherapistService therapistService)
        {
            var allMemberTasks = await GetAllTherapistTasksForMember(member, therapistService);

            return allMemberTasks
                    .Where(t => t.TaskType == "Research" && t.TimeFinished == 0)
                    .OrderBy(t => t.DatePlanned)
                    .FirstOrDefault();
        }

        /// <summary>
        /// A panel instance can run a local research only under an offline license, and a non-local
        /// research only under an online license.
        /// </summary>
        public static bool CanRunResearchOnPPI(PatientPanelInstance ppi, Research research)
        {
            return ppi.IsOfflineLicense && research.IsLocal
                || ppi.IsOnlineLicense && !research.IsLocal;
        }

        /// <summary>
        /// IDs up to and including the constant are accepted for any patient; above it the patient
        /// must not be local-only. For a local-only patient, ID 10001 passes and 10002 does not.
        /// </summary>
        public static bool CanPatientBeInResearch(PatientLight patient, long researchId)
        {
            const int maxLocalResearchID = 10001; 
            return researchId <= maxLocalResearchID || !patient.IsLocalOnly;
        }

        /// <summary>
        /// Returns null when research is null, when the patient is a member of no group, or when no
        /// task's WorkoutId attribute matches. A task without that attribute converts to null and
        /// so never matches.
        /// </summary>
        public static async Task<TherapistTask> FindTherapistTaskMatchingPatientWorkoutInResearch(Research research, string patientId, long workoutId, ITherapistService therapistService)
        {
            if (research == null)
            {
                return null;
            }

            var allMembers = await GetAllResearchMembers(research, therapistService);
            var patientResearchMember = allMembers.FirstOrDefault(m => m.PatientId == patientId);
            if (patientResearchMember == null)
            {
                return null;
            }

            var allMemberTasks = await GetAllTherapistTasksForMember(patientResearchMember, therapistService);
            return allMemberTasks.FirstOrDefault(t => (long?)t.XData.Attribute("WorkoutId") == workoutId);
        }

        /// <summary>
        /// The service is called once per group, one call after another. A patient who belongs to
        /// several groups appears once for each group.
        /// </summary>
        public static async Task<List<ResearchMember>> GetAllResearchMembers(Research research, ITherapistService therapistService)
        {
            var allMembers = new List<ResearchMember>();
            foreach (var group in research.ResearchGroups)
            {
                allMembers.AddRange(await therapistService.GetResearchMembersGroup(research.ID, group.Name));
            }

            return allMembers;
        }

        public static async Task<List<TherapistTask>> GetAllTherapistTasksForMember(ResearchMember member, ITherapistService therapistService)
        {
            var allTasks = new List<TherapistTask>();
            // Each Task child element holds one numeric ID; a root with Task elements 12 and 40
            // gives the list 12, 40. A malformed xTasks makes Parse throw, and a non-numeric value
            // makes Convert.ToInt64 throw. The tasks are then fetched one at a time in that order.
            var taskIds = System.Xml.Linq.XElement.Parse(member.xTasks).Elements("Task").Select(t => { return Convert.ToInt64(t.Value); }).ToList();
            foreach (var taskId in taskIds)
            {
                allTasks.Add(await therapistService.GetTherapistTask(taskId));
            }

            return allTasks;
        }

        #endregion
    }
}
