/*
 * Lets the therapist pick a patient panel instance and hands the pick back through a shared
 * PatientPanelInstanceSelectorModel. Initialize takes the model and a visual state name, clears
 * the list and fills it in the way that state needs. StartWorkout loads live instances filtered
 * for the patient, ScheduleWorkout lists a home entry plus every instance, and SelectInstance
 * lists every live instance in display order. Training room events refresh the list only while
 * this view model is current. Finishing or going back writes Model.InstanceToBeUsed and navigates
 * back, so the caller reads the result from the model it passed in.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Business.AppTherapist;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WebServicesClient._TrainingRoom;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace Evvanor.VR.ViewModel.AppTherapist{
	public class PatientPanelInstanceSelectorViewModel : BaseViewModel, IViewModel{

		/// <summary>
		/// Unfiltered backing list; the Instances getter may return a filtered copy of it instead.
		/// </summary>
		private ObservableCollection<Instance> _instances;
		private Instance _selectedInstance;
		INavigationService navigationService;
		IDialogService dialogService;
		ITherapistService therapistService;
		ITrainingRoomService trainingRoomService;
		bool _isBusy;
		PatientPanelInstanceSelectorModel _model;
		/// <summary>
		/// Drives the titles, which loader Initialize runs, and whether a pick is checked for
		/// accessibility.
		/// </summary>
		PatientPanelSelectorVisualStates _actualVisualState;

		/// <summary>
		/// Builds two fixed entries with no navigation, therapist or training room service, and
		/// never calls InitializeCommands, so both commands stay null here.
		/// </summary>
		public PatientPanelInstanceSelectorViewModel(){
			dialogService = InstanceFactory.GetInstance<IDialogService>();
			var modules = Module.AllAvailableModules.ToList();
			
			_actualVisualState = PatientPanelSelectorVisualStates.StartWorkout;
			// This model has no HardwareToBeUsed, so Instances returns the backing list itself and
			// the Add calls below persist.
			Model = new PatientPanelInstanceSelectorModel(Patient.Fake().ID);
			Instances.Add(new Instance(new PatientPanelInstance(Guid.Empty, "", "Machine I", DateTime.Now.AddDays(10), "1", modules), true, false));
			Instances.Add(new Instance(new PatientPanelInstance(new Guid("38b40335-efa6-48aa-90df-8fe93ae2defd"), "", "Machine II", DateTime.Now.AddDays(10), "1",  modules), true, false));
			Instances.Last().IsOnline = false;
			SelectedInstance = Instances.Last();
		}
		public PatientPanelInstanceSelectorViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService, ITrainingRoomService trainingRoomService){
			this.navigationService = navigationService;
			this.dialogService = dialogService;
			this.therapistService = therapistService;
			this.trainingRoomService = trainingRoomService;
			InitializeCommands();
			// Each handler starts refreshData without awaiting it; refreshData itself returns at
			// once unless this view model is the current one.
			trainingRoomService.PatientLoggedIn += new EventHandler((s, e) => refreshData());
			trainingRoomService.PatientLoggedOut += new EventHandler((s, e) => refreshData());
			trainingRoomService.PatientPanelInstanceDetected += new EventHandler((s, e) => refreshData());
			trainingRoomService.PatientPanelInstanceLost += new EventHandler((s, e) => refreshData());
			RegisterMe(this);
		}
		/// <summary>
		/// Builds the parameterless variant and overrides its state, which changes Title, SubTitle
		/// and ActualVisualState.
		/// </summary>
		public static PatientPanelInstanceSelectorViewModel GetDefaultViewModelWithVisualState(PatientPanelSelectorVisualStates vs){
			var viewModel = new PatientPanelInstanceSelectorViewModel();
			viewModel._actualVisualState = vs;
			return viewModel;
		}
		#region Props
		public String Title{
			get{
				if (_actualVisualState == PatientPanelSelectorVisualStates.SelectInstance)
					return dialogService.GetText("selectPatientPanelInstance");
				else
					return dialogService.GetText("whereWillBeThePatientWorkingOut");
			}
		}
		public String SubTitle{
			get{
				if (_actualVisualState == PatientPanelSelectorVisualStates.SelectInstance)
					return "";
				else
					return dialogService.GetText("selectPatientPanelInstance");
			}
		}
		public RelayCommand BackCommand { get; set; }
		public RelayCommand<Instance> FinishSelectingPatientPanelInstanceCommand { get; set; }

		public bool IsBusy{
			get { return _isBusy; }
			set {
				_isBusy = value;
				RaisePropertyChanged("IsBusy");
			}
		}
		/// <summary>
		/// With HardwareToBeUsed set, an instance is kept only if every required hardware id
		/// appears among the device ids of its modules. For example, required {A,B} keeps an
		/// instance with devices {A,B,C} and drops one with {A}. An empty list keeps all instances.
		/// Each get then returns a new collection, so adding to the result does not change the
		/// backing list.
		/// </summary>
		public ObservableCollection<Instance> Instances{
			get {
				if (_instances == null)
					_instances = new ObservableCollection<Instance>();
				if(Model?.HardwareToBeUsed == null)
					return _instances;
				return new ObservableCollection<Instance>(_instances.Where(i =>
					!Model.HardwareToBeUsed.Except(i.BaseData.Modules.SelectMany(mod => mod.Devices.Select(dev => dev.Id))).Any()));
			}
			set {
				_instances = value;
				RaisePropertyChanged("Instances");
			}
		}
		public Instance SelectedInstance{
			get { return _selectedInstance; }
			// IsAnyInstanceSelected is derived from this value, so both notifications are raised.
			set {
				_selectedInstance = value;
				RaisePropertyChanged("SelectedInstance");
				RaisePropertyChanged("IsAnyInstanceSelected");
			}
		}
		public bool IsAnyInstanceSelected{
			get{ return SelectedInstance != null; }
		}
		public PatientPanelInstanceSelectorModel Model{
			get{ return _model; }
			set{
				_model = value; RaisePropertyChanged("Model");
			}
		}
		#endregion
		public string ActualVisualState {
			get{ return _actualVisualState.ToString(); }
		}

		#region Public methods
		/// <summary>
		/// visualStateName must name a PatientPanelSelectorVisualStates member; Enum.Parse throws
		/// on null or unknown text.
		/// </summary>
		public async void Initialize(object model, string visualStateName = null){
			Model = model as PatientPanelInstanceSelectorModel;
			// The backing list is emptied first because loadSubscription appends to it rather than
			// replacing it.
			_instances?.Clear();
			SelectedInstance = null;
			_actualVisualState = (PatientPanelSelectorVisualStates) Enum.Parse(typeof(PatientPanelSelectorVisualStates), visualStateName);
			switch (_actualVisualState)
			{
				case PatientPanelSelectorVisualStates.StartWorkout:
					await refreshData();
					break;
				case PatientPanelSelectorVisualStates.ScheduleWorkout:
					await loadSubscription();
					break;
				case PatientPanelSelectorVisualStates.SelectInstance:
					refreshForSelectInstanceOnly();
					break;
			}
			// Falls back to the first visible instance, which stays null if the loader returned
			// early and left the list empty.
			if (SelectedInstance == null)
				SelectedInstance = Instances.FirstOrDefault();
		}
		public void OnNavigatedBack(){
			refreshData();
		}
		#endregion
		#region Comm. Method
		void InitializeCommands(){
			BackCommand = new RelayCommand(async () => {
				// Clearing the result tells the caller that nothing was chosen.
				Model.InstanceToBeUsed = null;
				await navigationService.GoBack(Key); });
			FinishSelectingPatientPanelInstanceCommand = new RelayCommand<Instance>(finishSelectingPatientPanelInstance);
		}
		#endregion
		#region Private methods
		/// <summary>
		/// StartWorkout and SelectInstance first ask the training room whether the patient may use
		/// the instance; if not, the page stays open with nothing written. ScheduleWorkout accepts
		/// the pick without that check.
		/// </summary>
		async void finishSelectingPatientPanelInstance(Instance instance){
			switch (_actualVisualState) {
				case PatientPanelSelectorVisualStates.StartWorkout:
				case PatientPanelSelectorVisualStates.SelectInstance:
					if(!await trainingRoomService.IsInstanceAccessible(instance.BaseData, Model.PatientID))
						return;
					Model.InstanceToBeUsed = instance;
					await navigationService.GoBack(Key);
					break;
				case PatientPanelSelectorVisualStates.ScheduleWorkout:
					Model.InstanceToBeUsed = instance;
					await navigationService.GoBack(Key);
					break;
			}
		}

		async Task refreshData(){
			try{
				// Refreshes only when a model exists and this page is showing; the schedule list
				// is loaded once by loadSubscription and is never refreshed here.
				if(Model == null || navigationService.CurrentViewModel != this || _actualVisualState == PatientPanelSelectorVisualStates.ScheduleWorkout)
					return;
				if(_actualVisualState == PatientPanelSelectorVisualStates.SelectInstance){
					refreshForSelectInstanceOnly();
					return;
				}
				PatientLight patient = null;
				try{
					patient = await therapistService.GetPatientLight(Model.PatientID);
				} catch(Exception e) {
					// A failed patient lookup shows the error and leaves the current list
					// unchanged.
					dialogService.ShowException("Fail to get patient. " + e, DialogImage.Error); return;
				}
				// Builds three groups in this order, each sorted by machine name: online
				// instances, offline ones with a hardware id, and offline ones without. For a
				// local-only patient, instances with an online license are skipped.
				await Task.Run(delegate{
					var baseInstances = new ObservableCollection<Instance>();
					foreach(var x in trainingRoomService.TrainingRoom.PatientPanelInstances.Where(e =>
						e.IsOnline).OrderBy(e => e.PatientPanelInstance.MachineName))
						if(!patient.IsLocalOnly || !x.PatientPanelInstance.IsOnlineLicense)
							baseInstances.Add(new Instance(x));
					foreach(var x in trainingRoomService.TrainingRoom.PatientPanelInstances.Where(e =>
						!e.IsOnline && e.PatientPanelInstance.ActiveHardwareId != "").OrderBy(e => e.PatientPanelInstance.MachineName))
						if(!patient.IsLocalOnly || !x.PatientPanelInstance.IsOnlineLicense)
							baseInstances.Add(new Instance(x));
					foreach(var x in trainingRoomService.TrainingRoom.PatientPanelInstances.Where(e =>
						!e.IsOnline && e.PatientPanelInstance.ActiveHardwareId == "").OrderBy(e => e.PatientPanelInstance.MachineName))
						if(!patient.IsLocalOnly || !x.PatientPanelInstance.IsOnlineLicense)
							baseInstances.Add(new Instance(x));
					// Keeps the selection by GlobalId; if that instance is no longer listed the
					// selection becomes null.
					if(SelectedInstance != null)
						SelectedInstance = baseInstances.FirstOrDefault(e => e.BaseData.GlobalId == SelectedInstance.BaseData.GlobalId);
					Instances = baseInstances;
				});
			}catch(Exception e){ dialogService.ShowException("Error occured when refreshing data." + e, DialogImage.Error); }
		}
		/// <summary>
		/// Appends a home entry first, but only when the server is online and the patient is not
		/// local-only. It then appends every instance, online or not, ordered by ActiveHardwareId
		/// descending. Entries are built without live status, so each one is selectable.
		/// </summary>
		async Task loadSubscription(){
			PatientLight patient = null;
			try{
				patient = await therapistService.GetPatientLight(Model.PatientID);
			}catch(Exception e) { dialogService.ShowException("Fail to get patient. " + e, DialogImage.Error); return; }
			if(_instances == null)
				_instances = new ObservableCollection<Instance>();
			if(therapistService.IsServerOnline && !patient.IsLocalOnly)
				_instances.Add(new Instance(PatientPanelInstance.HomeInstance));
			foreach(var x in trainingRoomService.TrainingRoom.PatientPanelInstances.OrderByDescending(e => e.PatientPanelInstance.ActiveHardwareId))
				if(!patient.IsLocalOnly || !x.PatientPanelInstance.IsOnlineLicense)
					_instances.Add(new Instance(x.PatientPanelInstance));
			// Items were added to the backing field directly, so the change is announced here.
			RaisePropertyChanged("Instances");
		}
		/// <summary>
		/// Lists every instance with no patient filter, keeping the selection by GlobalId as
		/// refreshData does.
		/// </summary>
		void refreshForSelectInstanceOnly(){
			try{
				var baseInstances = OrderPPILForDisplay(trainingRoomService.TrainingRoom.PatientPanelInstances.ToList()).Select(ppil => new Instance(ppil)).ToList();
				if(SelectedInstance != null)
					SelectedInstance = baseInstances.FirstOrDefault(e => e.BaseData.GlobalId == SelectedInstance.BaseData.GlobalId);
				Instances = new ObservableCollection<Instance>(baseInstances);
			}catch(Exception e){ dialogService.ShowMessage("errorOccurredWhileUpdatingData", "", true); ExceptionHandler.Handle(e, "rFSIO()"); }
		}

		/// <summary>
		/// Orders online instances first, because true sorts before false in descending order. Next
		/// come entries with a non-empty hardware id, then entries by machine name; this matches
		/// the three groups in refreshData.
		/// </summary>
		List<PatientPanelInstanceLive> OrderPPILForDisplay(List<PatientPanelInstanceLive> ppils){
			return ppils.OrderByDescending(e => e.IsOnline).ThenByDescending(e => e.PatientPanelInstance.ActiveHardwareId != "").
				ThenBy(e => e.PatientPanelInstance.MachineName).ToList();
		}
		#endregion

		#region IViewModel
		void IViewModel.OnNavigatingOut() { base.OnNavigatingOut(); }
		NavigationKeys IViewModel.Key { get { return base.Key; } }
		#endregion

		#region Subclasses
		/// <summary>
		/// Wraps a PatientPanelInstance with the online, free and logged-in details that the list
		/// shows.
		/// </summary>
		public class Instance : ObservableObject{
			private bool _hasLiveStatus, _isBusy, _isOnline, _isFree, _isSelected;
			private PatientPanelInstance _baseData;
			private PatientLive _loggedInPatient;

			/// <summary> Instantiate an instance from the base object </summary>
			/// <param name="hasLiveStatus"> Whether the backround service runnign in VR - information BOX has received any live info about this instance </param>
			/// <param name="isOnline"> Whether this instance is running right now </param>
			public Instance(PatientPanelInstance baseData, bool hasLiveStatus = false, bool isOnline = false){
				_baseData = baseData; _isOnline = isOnline; _hasLiveStatus = hasLiveStatus;
			}
			/// <summary> Instantiate an instance from '''live''' object that contains aditional information </summary>
			public Instance(PatientPanelInstanceLive ppi){
				_baseData = ppi.PatientPanelInstance; _isOnline = ppi.IsOnline;
				// When someone is logged in, the first entry of Patients is kept for the State
				// text.
				_hasLiveStatus = true; _isFree = !ppi.IsSomeoneLoggedIn;
				if(!IsFree)
					_loggedInPatient = ppi.Patients.First();
			}

			/// <summary>
			/// Without live information an entry is always selectable; with it, only when the entry
			/// is online.
			/// </summary>
			public bool IsSelectable{ get{ return !_hasLiveStatus || IsOnline; } }
			public bool HasLiveStatus{ get{ return _hasLiveStatus; } }
			public PatientPanelInstance BaseData { get => _baseData; set => _baseData = value; }
			public bool IsBusy{ get { return _isBusy; } set {_isBusy = value; RaisePropertyChanged("IsBusy");}}
			public string ActiveTo{
				get{
					var dialogService = InstanceFactory.GetInstance<IDialogService>();
					// DateTime.MaxValue is treated as no end date.
					if(BaseData.ActiveTo == DateTime.MaxValue)
						return dialogService.GetText("unlimited");
					return StaticHelpers.DateToShortFormat(BaseData.ActiveTo);
				}
			}
			/// <summary>
			/// False only when both machine name and hardware id are empty; C# concatenation treats
			/// null parts as empty.
			/// </summary>
			public bool IsActivated { get { return (BaseData.MachineName + BaseData.ActiveHardwareId) != ""; } }
			public bool IsOnline{ get { return _isOnline; } set { _isOnline = value; RaisePropertyChanged("IsOnline"); RaisePropertyChanged("State"); } }
			public bool IsFree{ get { return _isFree; } set { _isFree = value; RaisePropertyChanged("IsFree"); RaisePropertyChanged("State"); } }
			/// <summary>
			/// Checks run in order and the first match wins, so an expired instance that is also
			/// offline shows "expired".
			/// </summary>
			public string State{
				get{
					var dialogService = InstanceFactory.GetInstance<IDialogService>();
					if(BaseData.IsExpired)
						return dialogService.GetText("expired");
					if(!IsActivated)
						return dialogService.GetText("notActivated");
					if(!IsOnline)
						return dialogService.GetText("instanceTurnedOffState");
					if(!IsFree)
						return string.Format("{0} ({1})", dialogService.GetText("inUse"), LoggedInPatient != null ? LoggedInPatient.DisplayedName : "John Doe");
					return dialogService.GetText("available");
				}
			}
			public bool IsSelected{ get{ return _isSelected; } set{ _isSelected = value; RaisePropertyChanged("IsSelected");}}
			public string ModulesString{
				get{
					string _res = "";
					if(BaseData != null && BaseData.Modules != null)
						foreach (var module in BaseData.Modules) {
							// Each module name is followed by a space and a newline, leaving a
							// trailing line break.
							_res += string.Format("{0} \n", module.Name);
						}
					return _res;
				}
			}
			public PatientLive LoggedInPatient { get => _loggedInPatient; }

			public override string ToString(){ return string.Format("PPI_{0}", BaseData.GlobalId); }
		}
		#endregion
	}

	/// <summary>
	/// Shared between the caller and the selector. The caller supplies PatientID and optionally
	/// HardwareToBeUsed, and the selector writes InstanceToBeUsed before navigating back.
	/// InstanceToBeUsed raises no change notification.
	/// </summary>
	public class PatientPanelInstanceSelectorModel: ObservableObject{
		PatientPanelInstanceSelectorViewModel.Instance _instanceToBeUsed;

		public PatientPanelInstanceSelectorModel(String patientID){
			PatientID = patientID;
		}

		#region Props
		public PatientPanelInstanceSelectorViewModel.Instance InstanceToBeUsed{
			get { return _instanceToBeUsed; }
			set {
				_instanceToBeUsed = value;
			}
		}
		public string PatientID { get; set; }
		public List<HardwareType> HardwareToBeUsed { get; set; }
		#endregion
	}
}
