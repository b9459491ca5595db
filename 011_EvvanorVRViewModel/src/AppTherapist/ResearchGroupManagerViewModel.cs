/*
 * Drives a screen that manages one research group's patients: it shows the members and lets the
 * therapist add or remove a patient, open a patient's details, or start a member's first workout.
 * Initialize receives the group and research ID, then RefreshResearchMembers loads the members
 * from the therapist service. Each command sets IsBusy around its awaited service calls and
 * navigation, and refreshes the list where membership changes. The IsNewlyAdded marker is held
 * only in memory and is carried across refreshes by patient ID.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Xml.Linq;
using Evvanor.VR.Contracts;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ResearchGroupManagerViewModel : BaseViewModel, IViewModel
    {
        private INavigationService navigationService;
        private IDialogService dialogService;
        private ITherapistService therapistService;

        private bool _isBusy;
        private ResearchGroupManagerModel _model;
        private ObservableCollection<ResearchMember> _members;
        private ResearchMember _selectedMember;

        /// <summary>
        /// Builds sample data from ResearchViewModel.FakeResearch plus two hard-coded members, with
        /// the last one selected. No navigation or therapist service is set and no commands are
        /// created, so only the display properties are usable.
        /// </summary>
        public ResearchGroupManagerViewModel()
        {
            dialogService = InstanceFactory.GetInstance<IDialogService>();

            Research r = ResearchViewModel.FakeResearch();
            Model = new ResearchGroupManagerModel(r.ResearchGroups[0], r.ID);

            Members = new ObservableCollection<ResearchMember>();
            Members.Add(new ResearchMember() { FirstName = "Sam", LastName = "Smith", PatientId = "sam", IsSelected = true, IsNewlyAdded = false });
            Members.Add(new ResearchMember() { FirstName = "Ann", LastName = "Tasioni", PatientId = "ann", IsSelected = false, IsNewlyAdded = false });
            SelectedMember = Members.Last();
        }
        /// <summary>
        /// Commands are created only in this constructor, so they exist only when the services are
        /// supplied.
        /// </summary>
        public ResearchGroupManagerViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;

            InitializeCommands();
            RegisterMe<ResearchGroupManagerViewModel>(this);
        }

        public string Title
        {
            get
            {
                // Reading Title needs Model to be set, because it dereferences the group name; the
                // localized "manageGroup" text comes first, then a colon, then the name.
                return string.Format("{0}: {1}",
                    dialogService.GetText("manageGroup"),
                    _model.Group.Name);
            }
        }

        public string SubTitle
        {
            get
            {
                return dialogService.GetText("researchGroupManager");
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        public ResearchGroupManagerModel Model
        {
            get
            {
                return _model;
            }
            set
            {
                _model = value;
                RaisePropertyChanged(nameof(Model));
            }
        }

        public ObservableCollection<ResearchMember> Members
        {
            get
            {
                // A null field yields a fresh empty collection that is not stored, so readers such
                // as the Select in RefreshResearchMembers see no items instead of null.
                return _members == null ? new ObservableCollection<ResearchMember>() : _members;

            }
            set
            {
                _members = value;
                RaisePropertyChanged(nameof(Members));
            }
        }

        public ResearchMember SelectedMember
        {
            get
            {
                return _selectedMember;
            }
            set
            {
                _selectedMember = value;
                RaisePropertyChanged(nameof(SelectedMember));
                // Both derived properties depend only on SelectedMember, so they are raised here
                // for bindings to re-read them.
                RaisePropertyChanged(nameof(IsAnyMemberSelected));
                RaisePropertyChanged(nameof(IsSelectedMemberNewlyAdded));
            }
        }

        public bool IsSelectedMemberNewlyAdded
        {
            get
            {
                // IsAnyMemberSelected is checked first, so a null selection yields false instead
                // of throwing.
                if (IsAnyMemberSelected && SelectedMember.IsNewlyAdded)
                    return true;

                return false;
            }
        }

        public bool IsAnyMemberSelected
        {
            get
            {
                return SelectedMember != null;
            }
        }

        public void Initialize(object model, string visualStateName = null)
        {
            if (model is ResearchGroupManagerModel rgm)
            {
                Model = rgm;
                // The refresh task is not awaited, so Initialize returns while the member list may
                // still be loading.
                RefreshResearchMembers();
            }
        }

        public RelayCommand BackCommand { get; set; }
        public RelayCommand AddPatientCommand { get; set; }
        public RelayCommand RemovePatientCommand { get; set; }
        public RelayCommand ShowPatientDetailsCommand { get; set; }
        public RelayCommand StartFirstWorkoutCommand { get; set; }

        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () => await navigationService.GoBack(this.Key)
            );

            AddPatientCommand = new RelayCommand(async () =>
            {
                try
                {
                    IsBusy = true;
                    var psm = new PatientSelectorModel();

                    // Execution resumes only after returning from the selector; any patient then
                    // left on psm is added to this group.
                    await navigationService.AwaitableNavigate("Views/PatientSelectorView.xaml", psm, this.Key);

                    if (psm.Patient != null)
                    {
                        // A false result ends the command before the refresh, leaving the list and
                        // selection unchanged.
                        if (!await ResearchesHelpers.AddPatientToResearch(psm.Patient, _model.ResearchID, _model.Group, dialogService, therapistService))
                        {
                            IsBusy = false;
                            return;
                        }

                        await RefreshResearchMembers();

                        // Select the added patient and mark it as newly added
                        SelectedMember = Members.FirstOrDefault(m2 => m2.PatientId == psm.Patient.ID);
                        if (SelectedMember != null)
                        {
                            SelectedMember.IsNewlyAdded = true;
                            // Setting the flag on the member does not pass through the
                            // SelectedMember setter, so the dependent property is raised by hand.
                            RaisePropertyChanged(nameof(IsSelectedMemberNewlyAdded));
                        }
                    }
                    IsBusy = false;
                }
                catch (EvvanorException ex)
                {
                    IsBusy = false;
                }
            });

            RemovePatientCommand = new RelayCommand(async () =>
            {
                try
                {
                    IsBusy = true;
                    // Removal is keyed by research ID and patient ID only, without the group name,
                    // and it needs a selected member.
                    await therapistService.RemovePatientFromResearchGroup(_model.ResearchID, SelectedMember.PatientId);
                    await RefreshResearchMembers();
                    IsBusy = false;
                }
                catch (EvvanorException ex)
                {
                    IsBusy = false;
                }
            });

            ShowPatientDetailsCommand = new RelayCommand(async () =>
            {
                try
                {
                    IsBusy = true;
                    // The full patient record is fetched first, then the manager view is opened
                    // with it and the "Preview" argument.
                    var p = await therapistService.GetPatient(SelectedMember.PatientId);
                    var pvm = new PatientManagerModel(p);
                    await navigationService.AwaitableNavigate("Views/PatientManagerView.xaml", pvm, "Preview", this.Key);
                    IsBusy = false;
                }
                catch (Exception ex)
                {
                    IsBusy = false;
                }
            });

            StartFirstWorkoutCommand = new RelayCommand(async () =>
            {
              try
              {
                IsBusy = true;
                // Get the first task id from the xtask xml
                var xtask = XElement.Parse(SelectedMember.xTasks);
                // Takes the text of the first Task child of the root element: for
                // <x><Task>42</Task><Task>57</Task></x> the task ID is 42. First throws when no
                // Task element exists, and the catch below only resets IsBusy.
                var taskid = Convert.ToInt64(xtask.Elements("Task").First().Value);
                // Captured before navigating, so the same patient can be found again after
                // returning even if the selection changes meanwhile.
                var patientId = SelectedMember.PatientId;
                
                Research research = await therapistService.GetResearch(Model.ResearchID);
                var researchTaskModel = new ResearchTaskModel(await therapistService.GetTherapistTask(taskid), research);

                // Navigate to view with task
                await navigationService.AwaitableNavigate("Views/ResearchTaskView.xaml", researchTaskModel, this.Key);

                // After returning from the last task
                var currentTask = await therapistService.GetTherapistTask(taskid);

                // Re-selects the patient by the captured ID; a nonzero TimeFinished on the task
                // re-read above clears the newly-added marker.
                SelectedMember = Members.FirstOrDefault(m => m.PatientId == patientId);

                // If the patient ran the task, dont show the newly added star
                if (currentTask.TimeFinished != 0 && SelectedMember != null)
                    SelectedMember.IsNewlyAdded = false;

                RaisePropertyChanged(nameof(IsSelectedMemberNewlyAdded));
                IsBusy = false;
              }
              catch (Exception ex)
              {
                IsBusy = false;
              }
            });
        }

        private async Task RefreshResearchMembers()
        {
            IsBusy = true;
            try
            {
                // Snapshots each current member's (PatientId, IsNewlyAdded) pair before the list
                // is replaced, because the flag lives only on the old objects.
                var savedMembers = Members.Select(m => (m.PatientId, m.IsNewlyAdded)).ToList();

                // Assigning through the setter raises the Members change, so bindings switch to
                // the new collection; the query uses the research ID and the group name.
                Members = await therapistService.GetResearchMembersGroup(_model.ResearchID, Model.Group.Name);

                // Merge results from database into existing observable collection
                // We want to persist the IsNewlyAdded property
                foreach (var copy in savedMembers)
                {
                    // Copies each saved flag onto the member with the same patient ID: a saved
                    // ("p1", true) with p1 in the new list gives p1 flagged again, and saved IDs
                    // missing from the new list are dropped.
                    var member = Members.FirstOrDefault(m => m.PatientId == copy.Item1);
                    if (member != null)
                        member.IsNewlyAdded = copy.Item2;
                }

                IsBusy = false;
            }
            catch (Exception ex)
            {

                IsBusy = false;
            }
        }

        void IViewModel.OnNavigatedBack()
        {
            // These explicit IViewModel members forward to the base class's navigation hooks and
            // key.
            base.OnNavigatedBack();

        }

        void IViewModel.OnNavigatingOut()
        {
            base.OnNavigatingOut();
        }

        NavigationKeys IViewModel.Key { get { return this.Key; } }
    }
}
