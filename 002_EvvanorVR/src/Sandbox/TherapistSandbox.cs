using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Evvanor.Common;
using Evvanor.Common.Utility;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.Business.Sandbox
{
    /// <summary>
    /// The data of the sandbox mode: the admin (with the subscription read from the server at the start), one sandbox
    /// therapist and whatever the therapist creates, held in memory in the Sandbox* containers for the session and
    /// handled as the offline server handles it. A missing entity gives EntityDoesntExistSandboxException.
    /// </summary>
    public class TherapistSandbox
    {
        private readonly SandboxAdmin admin;
        private readonly SandboxTherapist therapist;
        private readonly List<SandboxPatient> patients = new List<SandboxPatient>();
        private readonly List<SandboxPatientLight> patientLights = new List<SandboxPatientLight>();
        private readonly List<SandboxNote> notes = new List<SandboxNote>();
        private readonly Dictionary<string, List<SandboxMessage>> messages = new Dictionary<string, List<SandboxMessage>>();
        private readonly List<SandboxWorkout> workouts = new List<SandboxWorkout>();
        private readonly List<SandboxWorkoutTemplate> workoutTemplates = new List<SandboxWorkoutTemplate>();
        private readonly List<SandboxTrainingPlan> trainingPlans = new List<SandboxTrainingPlan>();
        private readonly List<SandboxProtocol> protocols = new List<SandboxProtocol>();
        private readonly List<SandboxResearch> researches = new List<SandboxResearch>();
        private readonly List<SandboxTherapistTask> therapistTasks = new List<SandboxTherapistTask>();

        /// <param name="language">The sandbox therapist's language: the one the sandbox was opened in.</param>
        public TherapistSandbox(string adminId, string xSubscription, string language)
        {
            admin = new SandboxAdmin(new Admin { ID = adminId, xSubscription = xSubscription });
            therapist = new SandboxTherapist(new Therapist(admin.GetContent()) { ID = "sandbox@" + adminId, Language = language });
        }

        #region Admin and therapist
        public Admin Admin => admin.GetContent();

        public Therapist LoggedInTherapist
        {
            get
            {
                var loggedInTherapist = therapist.GetContent();
                loggedInTherapist.Superior = Admin;
                return loggedInTherapist;
            }
        }

        public void RefreshAdmin(Admin refreshedAdmin)
        {
            admin.SetContent(refreshedAdmin);
        }

        public int GetAdminHomeSubscriptionDaysLeft()
        {
            return admin.HomeSubscriptionDaysLeft;
        }

        public bool CheckTherapistPassword(string therapistId, string password)
        {
            return FindTherapist(therapistId).Password == SymmetricEncryptor.Encrypt(password);
        }

        public void ChangeTherapistPassword(string therapistId, string password)
        {
            var sandboxTherapist = FindTherapist(therapistId);
            if (sandboxTherapist.Password == SymmetricEncryptor.Encrypt(password))
            {
                throw new NewPasswordMatchesOldPasswordSandboxException();
            }
            sandboxTherapist.Password = password;
            sandboxTherapist.LastTimePasswordChanged = DateTime.UtcNow;
        }

        public void UpdateTherapist(Therapist updatedTherapist)
        {
            FindTherapist(updatedTherapist.ID).SetContent(updatedTherapist);
        }

        public List<Therapist> GetAllTherapists()
        {
            return new List<Therapist> { LoggedInTherapist };
        }
        #endregion

        #region Patients
        public void CreatePatient(Patient patient, string assignedTherapistId)
        {
            CreatePatientWithAgreements(patient, assignedTherapistId, new List<AgreementAcceptanceInfo>());
        }

        public void CreatePatientWithAgreements(Patient patient, string assignedTherapistId, List<AgreementAcceptanceInfo> agreementAcceptanceInfos)
        {
            var sandboxPatient = new SandboxPatient(patient, agreementAcceptanceInfos.Select(a => a.AgreementAcceptance).ToList());
            if (patients.Any(p => p.ID == sandboxPatient.ID))
            {
                throw new LoginInUseSandboxException();
            }
            patients.Add(sandboxPatient);
            patientLights.Add(new SandboxPatientLight(sandboxPatient.GetContent(), assignedTherapistId));
        }

        public void UpdatePatient(Patient patient, string assignedTherapistId)
        {
            var sandboxPatient = FindPatient(patient.ID);
            sandboxPatient.SetContent(patient);
            FindPatientLight(patient.ID).AssignSharedProperties(sandboxPatient.GetContent(), assignedTherapistId);
        }

        public Patient GetPatient(string patientId)
        {
            return FindPatient(patientId).GetContent();
        }

        public PatientLight GetPatientLight(string patientId)
        {
            return FindPatientLight(patientId).GetContent();
        }

        public List<PatientLight> GetPatientLights(string therapistId, bool includeSuspendedAccounts)
        {
            return patientLights
                .Where(l => (string.IsNullOrEmpty(therapistId) || l.AssignedTherapistId == therapistId) && (includeSuspendedAccounts || !l.IsSuspended))
                .Select(l => l.GetContent()).ToList();
        }

        public void SetPatientSuspension(string patientId, bool state)
        {
            FindPatientLight(patientId).IsSuspended = state;
        }

        public string GetPatientAssignedTherapistId(string patientId)
        {
            return FindPatientLight(patientId).AssignedTherapistId;
        }

        public void ChangePatientPassword(Patient patient, string newPassword)
        {
            var sandboxPatient = FindPatient(patient.ID);
            if (sandboxPatient.Password == newPassword)
            {
                throw new NewPasswordMatchesOldPasswordSandboxException();
            }
            sandboxPatient.Password = newPassword;
            sandboxPatient.LastTimePasswordChanged = DateTime.UtcNow;
        }

        public void DeliverPatientAgreements(string patientId, List<AgreementAcceptanceInfo> agreements)
        {
            var sandboxPatient = FindPatient(patientId);
            sandboxPatient.Agreements = sandboxPatient.Agreements.Concat(agreements.Select(a => a.AgreementAcceptance)).ToList();
        }

        public void DismissFlag(string patientId, DateTime timeOfDismissing)
        {
            var patientLight = FindPatientLight(patientId);
            patientLight.IsFlagged = false;
            patientLight.FlagDismissedTime = timeOfDismissing;
        }
        #endregion

        #region Notes and messages
        public void CommitNote(string patientId, Note note)
        {
            notes.Add(new SandboxNote(note) { SubjectId = patientId });
        }

        public void EditNote(string patientId, Note note)
        {
            FindNote(patientId, note).SetContent(note);
        }

        public void RemoveNote(string patientId, Note note)
        {
            notes.Remove(FindNote(patientId, note));
        }

        public List<Note> GetNotes(string patientId)
        {
            return notes.Where(n => n.SubjectId == patientId).Select(n => n.GetContent()).ToList();
        }

        public void SendMessage(PatientLight patient, string messageText)
        {
            if (!messages.ContainsKey(patient.ID))
            {
                messages.Add(patient.ID, new List<SandboxMessage>());
            }
            messages[patient.ID].Add(new SandboxMessage(new Message(UserType.Therapist, LoggedInTherapist.FullName, patient.FirstName + " " + patient.LastName, DateTime.Now, messageText)));
        }

        public List<Message> GetMessages(string patientId, int messagesCount)
        {
            List<SandboxMessage> patientMessages;
            if (!messages.TryGetValue(patientId, out patientMessages))
            {
                return new List<Message>();
            }
            return patientMessages.Skip(Math.Max(0, patientMessages.Count - messagesCount)).Select(m => m.GetContent()).ToList();
        }
        #endregion

        #region Workouts and results
        public void CommitWorkout(Workout workout, string patientId)
        {
            workouts.Add(new SandboxWorkout(workout, patientId));
        }

        public void EditWorkout(Workout workout, string patientId)
        {
            FindWorkout(patientId, SandboxWorkout.GetWorkoutId(workout)).SetContent(workout);
        }

        public void RemoveWorkout(string patientId, long workoutId)
        {
            workouts.Remove(FindWorkout(patientId, workoutId));
        }

        public List<Workout> GetWorkoutsFromTo(string patientId, DateTime from, DateTime to)
        {
            return workouts.Where(w => w.PatientId == patientId && w.WorkoutId >= from.Ticks && w.WorkoutId <= to.Ticks)
                .Select(w => w.GetWorkout("summary")).ToList();
        }

        public Workout GetPatientWorkout(string patientId, long workoutId)
        {
            var workout = workouts.FirstOrDefault(w => w.PatientId == patientId && w.WorkoutId == workoutId);
            if (workout == null)
            {
                throw new SandboxException(EvvanorExceptionType.WorkoutDoesntExist);
            }
            return workout.GetWorkout("completed");
        }

        public List<byte[]> GetPatientResults(string patientId)
        {
            return workouts.Where(w => w.PatientId == patientId && w.IsFinished).Select(w => w.XResultsSummaryCompressed).ToList();
        }

        public byte[] GetResource(string patientId, long workoutId, string resourceId)
        {
            return FindWorkout(patientId, workoutId).GetResourceValue(resourceId);
        }

        /// <summary>
        /// Adds the results of an analysis to the workout's results and metadata, completes its therapist task and,
        /// for a research workout, keeps the results as the research's summary of the execution.
        /// </summary>
        public XElement CommitAnalysisResults(List<List<string>> results, XElement xMetadata, string patientId, long workoutId, long taskId, long therapeuticTaskStartTime, long therapeuticTaskTimeFinished, string configId, int therapeuticTaskId, int controlModeId, string hardwareTypeId, string levelId, int categoryId, long researchId, int researchExecutionIndex)
        {
            var workout = FindWorkout(patientId, workoutId);
            var xResults = ServersStaticHelpers.CreateUpdatedWorkoutXResultsAfterResultsAnalysis(workout.XResultsSummaryUnzipped, results, categoryId,
                therapeuticTaskTimeFinished, configId, therapeuticTaskId, controlModeId, hardwareTypeId, levelId);
            workout.SetXResults(Convert.ToBase64String(CompressionUtility.Zip(xResults)), "summary");
            var updatedMetadata = ServersStaticHelpers.CreateWorkoutXMetadataAfterResultsAnalysis(xMetadata, workout.xMetadata, therapeuticTaskStartTime);
            workout.xMetadata = updatedMetadata.ToString();

            var task = FindTherapistTask(taskId);
            task.TimeFinished = DateTime.UtcNow.Ticks;
            FindPatientLight(patientId).UpdateActiveTherapistTasks(tasksToRemove: new List<long> { taskId });

            if (researchId > 0)
            {
                var summaries = FindResearch(researchId).ResearchWorkoutSummaries;
                summaries.RemoveAll(s => s.PatientId == patientId && s.ExecutionIndex == researchExecutionIndex);
                summaries.Add(new SandboxResearchWorkoutSummary(new ResearchWorkoutSummary
                {
                    PatientId = patientId,
                    ExecutionIndex = researchExecutionIndex,
                    GroupId = FindResearch(researchId).ResearchMembers.FirstOrDefault(m => m.PatientId == patientId)?.GroupId,
                    xResultsSummary = workout.XResultsSummaryCompressed,
                }));
            }

            return updatedMetadata;
        }
        #endregion

        #region Workout templates, training plans and protocols
        public List<WorkoutTemplate> GetWorkoutTemplates(string adminId, string therapistId)
        {
            return workoutTemplates.Where(t => IsOwnedBy(t.AdminId, t.TherapistId, adminId, therapistId)).Select(t => t.GetContent()).ToList();
        }

        public int CommitWorkoutTemplate(WorkoutTemplate workoutTemplate, string adminId, string therapistId)
        {
            int id = workoutTemplates.Select(t => t.Id).DefaultIfEmpty(0).Max() + 1;
            workoutTemplates.Add(new SandboxWorkoutTemplate(workoutTemplate, id) { AdminId = adminId, TherapistId = therapistId });
            return id;
        }

        public void EditWorkoutTemplate(WorkoutTemplate workoutTemplate, string adminId, string therapistId)
        {
            var template = Find(workoutTemplates, t => t.Id == workoutTemplate.Id);
            template.SetContent(workoutTemplate);
            template.AdminId = adminId;
            template.TherapistId = therapistId;
        }

        public void RemoveWorkoutTemplate(long workoutTemplateId, string adminId, string therapistId)
        {
            workoutTemplates.Remove(Find(workoutTemplates, t => t.Id == workoutTemplateId && IsOwnedBy(t.AdminId, t.TherapistId, adminId, therapistId)));
        }

        public List<TrainingPlan> GetTrainingPlans(string adminId, string therapistId)
        {
            return trainingPlans.Where(p => IsOwnedBy(p.AdminId, p.TherapistId, adminId, therapistId)).Select(p => p.GetContent()).ToList();
        }

        public TrainingPlan GetTrainingPlan(int trainingPlanId, string adminId, string therapistId)
        {
            return Find(trainingPlans, p => p.ID == trainingPlanId && IsOwnedBy(p.AdminId, p.TherapistId, adminId, therapistId)).GetContent();
        }

        public int CommitTrainingPlan(TrainingPlan trainingPlan, string adminId, string therapistId)
        {
            int id = trainingPlans.Select(p => p.ID).DefaultIfEmpty(0).Max() + 1;
            trainingPlans.Add(new SandboxTrainingPlan(trainingPlan, id) { AdminId = adminId, TherapistId = therapistId });
            return id;
        }

        public void EditTrainingPlan(TrainingPlan trainingPlan, string adminId, string therapistId)
        {
            var plan = Find(trainingPlans, p => p.ID == trainingPlan.ID);
            plan.SetContent(trainingPlan);
            plan.AdminId = adminId;
            plan.TherapistId = therapistId;
        }

        public void RemoveTrainingPlan(int trainingPlanId, string adminId, string therapistId)
        {
            trainingPlans.Remove(Find(trainingPlans, p => p.ID == trainingPlanId && IsOwnedBy(p.AdminId, p.TherapistId, adminId, therapistId)));
        }

        public int CreateProtocol(string xProtocol)
        {
            int id = protocols.Select(p => p.Id).DefaultIfEmpty(0).Max() + 1;
            var protocol = XElement.Parse(xProtocol);
            protocol.SetAttributeValue("Id", id);
            protocols.Add(new SandboxProtocol(protocol));
            return id;
        }

        public void EditProtocol(string xProtocol, int protocolId)
        {
            var protocol = XElement.Parse(xProtocol);
            protocol.SetAttributeValue("Id", protocolId);
            Find(protocols, p => p.Id == protocolId).SetContent(protocol);
        }

        public void RemoveProtocol(int protocolId)
        {
            protocols.Remove(Find(protocols, p => p.Id == protocolId));
        }

        public XElement GetProtocols()
        {
            return new XElement("Protocols", protocols.Select(p => p.GetContent()));
        }
        #endregion

        #region Therapist tasks
        public List<TherapistTask> GetTherapistTasksByIds(List<long> taskIds)
        {
            return therapistTasks.Where(t => taskIds.Contains(t.ID)).Select(t => t.GetContent()).ToList();
        }

        public List<TherapistTask> GetUnfinishedTherapistsTasks(DateTime from, DateTime to, string assignedTherapistId)
        {
            return therapistTasks
                .Where(t => t.TimeFinished == 0 && t.ID >= from.Ticks && t.ID <= to.Ticks && (string.IsNullOrEmpty(assignedTherapistId) || t.TherapistId == assignedTherapistId))
                .Select(t => t.GetContent()).ToList();
        }

        public TherapistTask GetTherapistTask(long taskId)
        {
            return FindTherapistTask(taskId).GetContent();
        }

        public void RemoveTherapistTask(long taskId)
        {
            var task = FindTherapistTask(taskId);
            therapistTasks.Remove(task);
            patientLights.FirstOrDefault(l => l.ID == task.PatientId)?.UpdateActiveTherapistTasks(tasksToRemove: new List<long> { taskId });
        }
        #endregion

        #region Researches
        public List<Research> GetResearches(bool includeArchived)
        {
            return researches.Where(r => includeArchived || !r.IsArchived).Select(r => r.GetContent()).ToList();
        }

        public Research GetResearch(long researchId)
        {
            return FindResearch(researchId).GetContent();
        }

        public int CommitResearch(Research research)
        {
            long id = researches.Select(r => r.ID).DefaultIfEmpty(0).Max() + 1;
            researches.Add(new SandboxResearch(research, id));
            return (int)id;
        }

        public int EditResearch(Research research)
        {
            FindResearch(research.ID).SetContent(research);
            return (int)research.ID;
        }

        public void ArchiveResearch(long researchId)
        {
            FindResearch(researchId).IsArchived = true;
        }

        public void RestoreResearch(long researchId)
        {
            FindResearch(researchId).IsArchived = false;
        }

        /// <summary>
        /// Adds the patient to the group with the therapist task of the research's first execution, as the server does.
        /// </summary>
        public void AddPatientToResearchGroup(long researchId, string researchGroup, ResearchMember member)
        {
            var research = FindResearch(researchId);
            if (research.ResearchMembers.Any(m => m.PatientId == member.PatientId))
            {
                throw new SandboxException(EvvanorExceptionType.PatientIsAlreadyAdded);
            }

            long taskId = DateTime.UtcNow.Ticks;
            var sandboxMember = new SandboxResearchMember(member) { GroupId = researchGroup, xTasks = ServersStaticHelpers.AddTasksToResearchMember(null, new[] { taskId }) };
            sandboxMember.AssignSharedProperties(FindPatient(member.PatientId).GetContent());
            research.ResearchMembers.Add(sandboxMember);

            var xData = XmlGenerators.GenerateResearchTaskBody(researchId, 0, researchGroup, member.PatientId, 0).ToString();
            therapistTasks.Add(new SandboxTherapistTask(new TherapistTask(taskId, xData, nameof(TaskTypes.Research), false, 0))
            {
                TherapistId = LoggedInTherapist.ID,
                PatientId = member.PatientId,
            });
            FindPatientLight(member.PatientId).UpdateActiveTherapistTasks(tasksToAdd: new List<long> { taskId });
        }

        public void RemovePatientFromResearchGroup(long researchId, string patientId)
        {
            var research = FindResearch(researchId);
            var member = Find(research.ResearchMembers, m => m.PatientId == patientId);
            research.ResearchMembers.Remove(member);
            foreach (long taskId in member.GetAssignedTasksIds().Where(id => therapistTasks.Any(t => t.ID == id)))
            {
                RemoveTherapistTask(taskId);
            }
        }

        public List<ResearchMember> GetResearchMembersGroup(long researchId, string groupId)
        {
            return FindResearch(researchId).ResearchMembers.Where(m => m.GroupId == groupId).Select(m => m.GetContent()).ToList();
        }

        public List<ResearchWorkoutSummary> GetResearchResults(long researchId)
        {
            return FindResearch(researchId).ResearchWorkoutSummaries.Select(s => s.GetContent()).ToList();
        }
        #endregion

        #region Helpers
        private static bool IsOwnedBy(string ownerAdminId, string ownerTherapistId, string adminId, string therapistId)
        {
            return ownerAdminId == adminId && (string.IsNullOrEmpty(ownerTherapistId) || ownerTherapistId == therapistId);
        }

        private static T Find<T>(IEnumerable<T> containers, Func<T, bool> predicate)
        {
            var container = containers.FirstOrDefault(predicate);
            if (container == null)
            {
                throw new EntityDoesntExistSandboxException();
            }
            return container;
        }

        private SandboxTherapist FindTherapist(string therapistId) => Find(new[] { therapist }, t => t.ID == therapistId);

        private SandboxPatient FindPatient(string patientId) => Find(patients, p => p.ID == patientId);

        private SandboxPatientLight FindPatientLight(string patientId) => Find(patientLights, l => l.ID == patientId);

        private SandboxNote FindNote(string patientId, Note note) => Find(notes, n => n.SubjectId == patientId && n.Created == note.Created);

        private SandboxWorkout FindWorkout(string patientId, long workoutId) => Find(workouts, w => w.PatientId == patientId && w.WorkoutId == workoutId);

        private SandboxTherapistTask FindTherapistTask(long taskId) => Find(therapistTasks, t => t.ID == taskId);

        private SandboxResearch FindResearch(long researchId) => Find(researches, r => r.ID == researchId);
        #endregion
    }
}
