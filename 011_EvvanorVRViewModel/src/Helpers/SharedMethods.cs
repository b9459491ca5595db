/*
 * Static helpers that run modal flows for the view models: re-asking a therapist for their
 * password, editing any kind of user, choosing a patient panel instance, and opening the screen
 * for a therapist task. Each flow resolves its services from InstanceFactory, builds a model,
 * awaits AwaitableNavigate until the view closes, and then reads the result the view left in that
 * model. User editing works in three steps: snapshot the user, open the type-specific manager
 * view, then send the update through a service picked by user type and by whether users are
 * editing themselves.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.VR.Business.AppTherapist;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppAdmin;
using Evvanor.VR.Contracts.AppDistributor;
using Evvanor.VR.Contracts.AppProducer;
using Evvanor.VR.Contracts.AppSupplier;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel.AppTherapist;
using Evvanor.VR.ViewModel.Helpers.AnalyzeHelpers;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.ViewModel.ViewModels;
using Evvanor.VR.WebServicesClient.Server;
using Admin = Evvanor.VR.WebServicesClient.Server.Admin;
using Distributor = Evvanor.VR.WebServicesClient.Server.Distributor;
using Supplier = Evvanor.VR.WebServicesClient.Server.Supplier;
using Therapist = Evvanor.VR.WebServicesClient.Server.Therapist;


namespace Evvanor.VR.ViewModel.Helpers
{
    public static class SharedMethods
    {
        #region Public methods

        /// <summary>
        /// Loops until the password is accepted or the user cancels, and returns the decrypted
        /// password. It returns null on cancel and also when the check throws EvvanorException, so
        /// callers cannot tell the two apart.
        /// </summary>
        public static async Task<string> CheckTherapistPassword(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService, NavigationKeys Key)
        {
            while (true)
            {
                // A fresh model on each pass, so a previous attempt's Canceled flag or password is
                // never read again.
                var tpcm = new TherapistPasswordCheckerModel();
                await navigationService.AwaitableNavigate("Views/TherapistPasswordCheckerView.xaml", tpcm, Key);

                if (tpcm.Canceled)
                {
                    return null;
                }

                // The view returns the password encrypted, and it is decrypted here before
                // checking.
                string decryptedPassword = SymmetricEncryptor.Decrypt(tpcm.EncryptedPassword);

                try
                {
                    if (!await therapistService.CheckTherapistPassword(decryptedPassword))
                    {
                        await dialogService.ShowMessage("wrongPasswordEntered", "", DialogButton.OK, DialogImage.Information);
                        // A wrong password shows a message and reopens the password view instead
                        // of returning.
                        continue;
                    }
                }
                catch (EvvanorException)
                {
                    return null;
                }

                return decryptedPassword;
            }
        }

        /// <summary>
        /// Patients are refused because the patient branches of NavigateToUserManagerView and
        /// UpdateUser need an EditablePatient, not a plain EditableUser wrapper.
        /// </summary>
        public static async Task EditUser(User user, NavigationKeys Key)
        {
            if (user is Patient)
            {
                throw new Exception("For patient use different method");
            }

            await EditUser(new EditableUser(user), Key);
        }

        /// <summary>
        /// If the edit is canceled, the snapshot is restored and nothing is sent. If the save
        /// throws EvvanorException, the language is reverted, the snapshot restored and the page
        /// and menu refreshed. Other exceptions propagate to the caller.
        /// </summary>
        public static async Task EditUser(EditableUser editableUser, NavigationKeys Key)
        {
            var navigationService = InstanceFactory.GetInstance<INavigationService>();
            var sharedService = InstanceFactory.GetInstance<ISharedService>();
            var settingsService = InstanceFactory.GetInstance<ISettingsService>();
            var dialogService = InstanceFactory.GetInstance<IDialogService>();

            // Captured before the editor opens so RevertChanges can put the dialog language back
            // if saving fails.
            var languageBeforeModification = dialogService.LanguageId;
            // The snapshot must be taken before navigation, since the manager views edit the user
            // object in place.
            editableUser.CreateSnapshot();
            // True when the edited user's type matches the running panel, for example a therapist
            // editing from the therapist panel. This picks the service in UpdateUser and whether
            // the language is reverted.
            var isSelfEditing = sharedService.PanelType == editableUser.User.UserType;
            await NavigateToUserManagerView(editableUser, navigationService, Key);

            if (editableUser.CanceledEdit)
            {
                editableUser.RestoreToSnapshot();
                return;
            }

            try
            {
                await UpdateUser(editableUser, isSelfEditing);
            }
            catch (EvvanorException)
            {
                // The language is reverted first, then the data is restored, and only then are
                // page and menu refreshed, so the redraw shows the restored state.
                RevertChanges(isSelfEditing, dialogService, editableUser, settingsService, languageBeforeModification);

                editableUser.RestoreToSnapshot();
                navigationService.RequestPageRefresh();
                navigationService.RequestMenuRefresh();
            }
        }

        /// <summary>
        /// With more than one instance in the subscription, a selector view is shown. Otherwise the
        /// single instance is used only if IsInstanceAccessible confirms it. If a template is given
        /// and the instance cannot run it, a message is shown. With several instances the selector
        /// reopens; with one, null is returned.
        /// </summary>
        public static async Task<PatientPanelInstance> ChoosePPI(IPatient patient, NavigationKeys Key, WorkoutTemplate workoutTemplate = null, PatientPanelSelectorVisualStates state = PatientPanelSelectorVisualStates.StartWorkout)
        {
            var navigationService = InstanceFactory.GetInstance<INavigationService>();
            var therapistService = InstanceFactory.GetInstance<ITherapistService>();
            var trainingRoomService = InstanceFactory.GetInstance<ITrainingRoomService>();
            var dialogService = InstanceFactory.GetInstance<IDialogService>();

            bool retry;
            do
            {
                retry = false;
                PatientPanelInstance instanceToBeUsed;

                // For example, 3 instances open the selector, while 1 takes the FirstOrDefault
                // path.
                if ((therapistService.LoggedInTherapist.Superior.Subscription.PatientPanelInstances.Count > 1))
                {
                    var ppism = new PatientPanelInstanceSelectorModel(patient.ID);

                    if (workoutTemplate != null)
                    {
                        // The template's required device ids are handed to the selector so it
                        // knows which hardware the workout needs.
                        ppism.HardwareToBeUsed = workoutTemplate.RequiredDevices.Select(dev => dev.Id).ToList(); 
                    }

                    await navigationService.AwaitableNavigate("Views/PatientPanelInstanceSelectorView.xaml", ppism, state.ToString(), Key);
                    // Null when the selector closes without a chosen instance; this null is
                    // returned directly below.
                    instanceToBeUsed = ppism.InstanceToBeUsed?.BaseData;
                }
                else
                {
                    var patientPanelInstanceToBeUsed = therapistService.LoggedInTherapist.Superior.Subscription.PatientPanelInstances.FirstOrDefault();
                    instanceToBeUsed = await trainingRoomService.IsInstanceAccessible(patientPanelInstanceToBeUsed, patient.ID) ? patientPanelInstanceToBeUsed : null;
                }

                // A null instance or a null template skips the CanRun check and is returned as is.
                if ((instanceToBeUsed != null) && (workoutTemplate != null) && !instanceToBeUsed.CanRun(workoutTemplate))
                {
                    await dialogService.ShowMessage("thisItemIsNotAvailableForSelectedPatientPanelInstance", "info", true);

                    // Retrying with a single instance would pick the same instance again, so the
                    // loop ends and null is returned.
                    if (therapistService.LoggedInTherapist.Superior.Subscription.PatientPanelInstances.Count > 1)
                    {
                        retry = true;
                    }
                }
                else
                {
                    return instanceToBeUsed;
                }

            } while (retry);

            // Reached only when the single available instance cannot run the template.
            return null;
        }

        /// <summary>
        /// Opens the view that matches the task type and waits for it to close. Task types not
        /// listed here do nothing.
        /// </summary>
        public static async Task RunTherapistTask(TherapistTask task, NavigationKeys key)
        {
            var therapistService = InstanceFactory.GetInstance<ITherapistService>();
            var navigationService = InstanceFactory.GetInstance<INavigationService>();

            switch (task.Type)
            {
                case TaskTypes.TaskAnalisys:
                    var patient = await therapistService.GetPatient(task.PatientID);
                    var workoutReport = new WorkoutReport(await therapistService.GetPatientWorkout(patient.ID, task.AnalysisWorkoutID));
                    // AnalysisTaskID holds DateTime ticks matched against each task's start time.
                    // The last match wins, and ttr is null when none matches.
                    var ttr = workoutReport.TherapeuticTasks.LastOrDefault(tt => tt.TaskTimeStarted == new DateTime(task.AnalysisTaskID));
                    // Missing movie and resources are filled in before the analyze model is built
                    // from this result.
                    await therapistService.UpdateMissingMovieInTherapeuticTaskResults(ttr, patient.ID);
                    await therapistService.UpdateMissingResourcesInTherapeuticTaskResults(ttr, patient.ID);
                    var bam = BaseAnalyzeModel.CreateUsingAdapterToOldConstructor(ttr, patient);
                    await navigationService.AwaitableNavigate("Views/AnalyzeTestsView.xaml", bam, key);
                    break;
                case TaskTypes.Research:
                    var research = await therapistService.GetResearch(task.ResearchID);
                    var researchTaskModel = new ResearchTaskModel(task, research);
                    await navigationService.AwaitableNavigate("Views/ResearchTaskView.xaml", researchTaskModel, key);
                    break;
                case TaskTypes.Survey:
                    var model = new SurveyRedirectionModel(await therapistService.GetPatient(task.PatientID));
                    await navigationService.AwaitableNavigate("Views/SurveyRedirectionView.xaml", model, key);
                    break;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Opens the manager view for the user's type in Edit mode. CanceledEdit is set when the
        /// model's managed object is null after the view closes. Unknown types throw.
        /// </summary>
        private static async Task NavigateToUserManagerView(EditableUser editableUser, INavigationService navigationService, NavigationKeys Key)
        {
            switch (editableUser.User.UserType)
            {
                case UserType.Admin:
                    var amm = new AdminManagerModel(editableUser.User as Admin);
                    await navigationService.AwaitableNavigate("SharedViews/AdminManagerView.xaml", amm, UserActions.Edit.ToString(), Key);
                    editableUser.CanceledEdit = amm.AdminToManage == null;
                    break;
                case UserType.Distributor:
                    var dem = new DistributorManagerModel { DistributorToManage = editableUser.User as Distributor };
                    await navigationService.AwaitableNavigate("SharedViews/DistributorManagerView.xaml", dem, UserActions.Edit.ToString(), Key);
                    editableUser.CanceledEdit = dem.DistributorToManage == null;
                    break;
                case UserType.Patient:
                    var editablePatient = editableUser as EditablePatient;
                    var pmm = new PatientManagerModel(editablePatient.Patient);
                    await navigationService.AwaitableNavigate("Views/PatientManagerView.xaml", pmm, UserActions.Edit.ToString(), Key);
                    // The light patient record is synced with the edited patient and the chosen
                    // therapist id, because UpdateUser later sends and commits both.
                    editablePatient.PatientLight.AssignedTherapistId = pmm.AssignedTherapistId;
                    editablePatient.PatientLight.FirstName = editablePatient.Patient.FirstName;
                    editablePatient.PatientLight.LastName = editablePatient.Patient.LastName;
                    editablePatient.PatientLight.ExtId = editablePatient.Patient.ExtId;
                    editablePatient.PatientLight.ExtId2 = editablePatient.Patient.ExtId2;
                    editableUser.CanceledEdit = pmm.PatientToManage == null;
                    break;
                case UserType.Therapist:
                    var tem = new TherapistManagerModel(editableUser.User as Therapist);
                    await navigationService.AwaitableNavigate("SharedViews/TherapistManagerView.xaml", tem, UserActions.Edit.ToString(), Key);
                    editableUser.CanceledEdit = tem.TherapistToManage == null;
                    break;
                case UserType.Supplier:
                    var smm = new SupplierManagerModel { SupplierToManage = editableUser.User as Supplier };
                    await navigationService.AwaitableNavigate("SharedViews/SupplierManagerView.xaml", smm, UserActions.Edit.ToString(), Key);
                    editableUser.CanceledEdit = smm.SupplierToManage == null;
                    break;
                default:
                    throw new Exception($"Cannot edit this user");
            }
        }

        /// <summary>
        /// Only self-editing reverts anything, and only the language. For therapists the language
        /// is also written back to the per-login user setting.
        /// </summary>
        private static void RevertChanges(bool isSelfEditing, IDialogService dialogService, EditableUser editableUser, ISettingsService settingsService, string languageBeforeModification)
        {
            if (isSelfEditing)
            {
                dialogService.LanguageId = languageBeforeModification;

                if (editableUser.User.UserType == UserType.Therapist)
                {
                    settingsService.SetUserSettingByName(editableUser.User.Login, "LanguageId", languageBeforeModification);
                }
            }
        }

        /// <summary>
        /// Self-edits go through the user's own role service; edits of another user go through the
        /// managing role's service. Admins are saved by distributors, distributors by suppliers,
        /// therapists by admins and suppliers by producers. Patients always go through the
        /// therapist service.
        /// </summary>
        private static async Task UpdateUser(EditableUser editableUser, bool isSelfEditing)
        {
            switch (editableUser.User.UserType)
            {
                case UserType.Admin:
                    {
                        if (isSelfEditing)
                        {
                            var adminService = InstanceFactory.GetInstance<IAdminService>();
                            await adminService.UpdateAdmin(editableUser.User as Admin);
                        }
                        else
                        {
                            var distributorService = InstanceFactory.GetInstance<IDistributorService>();
                            await distributorService.UpdateAdmin(editableUser.User as Admin);
                        }
                        break;
                    }
                case UserType.Distributor:
                    {
                        if (isSelfEditing)
                        {
                            var distributorService = InstanceFactory.GetInstance<IDistributorService>();
                            // The self-update overload takes no user argument, unlike the others.
                            await distributorService.UpdateDistributor();
                        }
                        else
                        {
                            var supplierService = InstanceFactory.GetInstance<ISupplierService>();
                            await supplierService.UpdateDistributor(editableUser.User as Distributor);
                        }
                        break;
                    }
                case UserType.Patient:
                    {
                        var editablePatient = editableUser as EditablePatient;
                        var therapistService = InstanceFactory.GetInstance<ITherapistService>();
                        await therapistService.UpdatePatient(editablePatient.Patient, editablePatient.PatientLight.AssignedTherapistId);
                        // The local commit runs only after the server update succeeds; if
                        // UpdatePatient throws, it is skipped.
                        await therapistService.CommitLocalPatient(editablePatient.Patient, editablePatient.PatientLight);
                        break;
                    }
                case UserType.Therapist:
                    {
                        if (isSelfEditing)
                        {
                            var therapistService = InstanceFactory.GetInstance<ITherapistService>();
                            await therapistService.UpdateTherapist();
                        }
                        else
                        {
                            var adminService = InstanceFactory.GetInstance<IAdminService>();
                            await adminService.UpdateTherapist(editableUser.User as Therapist);
                        }
                        break;
                    }
                case UserType.Supplier:
                    {
                        if (isSelfEditing)
                        {
                            var supplierService = InstanceFactory.GetInstance<ISupplierService>();
                            await supplierService.UpdateSupplier(editableUser.User as Supplier);
                        }
                        else
                        {
                            var producerService = InstanceFactory.GetInstance<IProducerService>();
                            await producerService.UpdateSupplier(editableUser.User as Supplier);
                        }
                        break;
                    }
                default:
                    {
                        throw new Exception($"Cannot edit this user");
                    }
            }
        }
        #endregion
    }
}
