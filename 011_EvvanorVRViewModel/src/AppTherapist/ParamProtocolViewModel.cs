/*
 * Loads user-defined protocols from the therapist service as XML and turns each Protocol element
 * into a ParamProtocol with its phase names. It stores them on the model's parameter and then
 * refreshes the preset list. The add, edit and delete commands each open a configurator view or a
 * yes/no dialog, call the service, then reload through the same loader. All of them share IsBusy,
 * which is set true around each service call and set back to false both on success and on a caught
 * failure.
 */
using Evvanor.Common.Server;
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ParamProtocolViewModel : ParamViewModel, IViewModel
    {
        private INavigationService navigationService;
        private IDialogService dialogService;
        private ITherapistService therapistService;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }
        /// <summary>
        /// Computed on every read rather than stored, so Initialize raises its change notice itself
        /// once the reload has finished.
        /// </summary>
        public bool IsAnyPresetSelected => PresetOptions.Any(x => x.IsSelected);
        /// <summary>
        /// Builds a sample model holding one protocol with id 1 and two phases, and selects the
        /// first preset option; no services are set and the commands stay null.
        /// </summary>
        public ParamProtocolViewModel()
        {
            Model = new Models.ParamModel
            {
                IsModificationsAllowed = true
            };
            Model.Parameter = new ParamProtocol("Protocol1", 1, new string[] { "Phase 1", "Phase 2" });
            PresetOptions[0].IsSelected = true;
        }
        /// <summary>
        /// Creates the commands and registers this instance; Model is not assigned here.
        /// </summary>
        public ParamProtocolViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;
            InitializeCommands();
            RegisterMe<ParamProtocolViewModel>(this);
        }
        public RelayCommand AddProtocolCommand { get; set; }
        public RelayCommand DeleteProtocolCommand { get; set; }
        public RelayCommand EditProtocolCommand { get; set; }
        VR.Contracts.NavigationKeys IViewModel.Key => Key;
        private bool _isBusy;

        /// <summary>
        /// Being async void, this returns to its caller at the first await, so the preset list
        /// fills in later.
        /// </summary>
        public async void Initialize(object parameter, string visualStateName = null)
        {
            base.Initialize(parameter, visualStateName);
            await getUserDefinedPreotocols();
            RaisePropertyChanged(nameof(IsAnyPresetSelected));
        }
        private void InitializeCommands()
        {
            AddProtocolCommand = new RelayCommand(async () =>
            {
                var ppcm = new ParamProtocolConfiguratorModel();
                // Looping lets a cancelled server choice reopen the configurator with the same
                // ppcm, so the entries the user made are kept; cancelling the configurator leaves
                // the command.
                while (true)
                {
                    await navigationService.AwaitableNavigate(@"Views/ParamsViews/ParamProtocolConfiguratorView.xaml", ppcm, Key);
                    if (ppcm.IsCanceled)
                        return;
                    try
                    {
                        IsBusy = true;
                        var serverType = ServerTypes.Embedded;
                        // With no companion server, the protocol goes to the embedded server
                        // without asking.
                        if (therapistService.CompanionServer != null)
                        {
                            ServerSelectorModel ssm = new ServerSelectorModel();
                            await navigationService.AwaitableNavigate(@"Views/ServerSelectorView.xaml", ssm, Key);
                            if (ssm.IsCanceled)
                            {
                                IsBusy = false;
                                continue;
                            }
                            serverType = ssm.ServerType;
                        }
                        await therapistService.CreateProtocol(ppcm.GetXPtorocol(), serverType);
                        await getUserDefinedPreotocols();
                        IsBusy = false;
                    }
                    catch (EvvanorException)
                    {
                        IsBusy = false;
                    }
                    // Reached after success or after an EvvanorException, so a failed create is
                    // not offered again.
                    break;
                }
            });
            EditProtocolCommand = new RelayCommand(async () =>
            {
                ParamProtocol selectedProtocol = SelectedPresetOption as ParamProtocol;
                // The configurator edits a clone, so cancelling leaves the selected protocol
                // unchanged; the original still supplies the ProtocolId for the update.
                var ppcm = new ParamProtocolConfiguratorModel(selectedProtocol.Clone() as ParamProtocol);
                try
                {
                    IsBusy = true;
                    // Unlike the add command, IsBusy stays true while the configurator is open.
                    await navigationService.AwaitableNavigate(@"Views/ParamsViews/ParamProtocolConfiguratorView.xaml", ppcm, Key);
                    if (!ppcm.IsCanceled)
                    {
                        await therapistService.UpdateProtocol(ppcm.GetXPtorocol(), selectedProtocol.ProtocolId);
                        await getUserDefinedPreotocols();
                    }
                    IsBusy = false;
                }
                catch (EvvanorException)
                {
                    IsBusy = false;
                }
            });
            DeleteProtocolCommand = new RelayCommand(async () =>
            {
                try
                {
                    IsBusy = true;
                    ParamProtocol selectedProtocol = SelectedPresetOption as ParamProtocol;
                    // IsBusy is already true while the confirmation dialog is showing; this
                    // handler catches every Exception, not only EvvanorException.
                    if (await dialogService.ShowYesNoMessage("areYouSureToRemoveSelectedProtocol?") == DialogResponse.Yes)
                    {
                        await therapistService.RemoveProtocol(selectedProtocol.ProtocolId);
                        await getUserDefinedPreotocols();
                    }
                    IsBusy = false;
                }
                catch (Exception)
                {
                    IsBusy = false;
                }
            });
        }
        private async Task getUserDefinedPreotocols()
        {
            IsBusy = true;
            try
            {
                var protocols = new List<ParamProtocol>();
                var pp = await therapistService.GetProtocols();
                // For example, a Protocol element with Name "A", Id "3" and one Phase named "P1"
                // becomes ParamProtocol("A", 3, ["P1"]); each Protocol and Phase element is
                // expected to carry these attributes.
                foreach (var protocol in pp.Elements("Protocol"))
                {
                    var phases = new List<String>();
                    foreach (var phase in protocol.Elements("Phase"))
                        phases.Add(phase.Attribute("Name").Value);
                    protocols.Add(new ParamProtocol(protocol.Attribute("Name").Value, Convert.ToInt32(protocol.Attribute("Id").Value), phases.ToArray()));
                }
                // The parsed list is kept on the model's parameter, which must already be a
                // ParamProtocol when this runs.
                param = Model.Parameter as ParamProtocol;
                param.UserDefinedProtocols = protocols;
                // The cached options are reset before PresetOptions is announced, so listeners
                // reading it on the notice do not get the list from before the reload.
                _presetOptions = null;
                RaisePropertyChanged(nameof(PresetOptions));
            }
            catch (EvvanorException) { IsBusy = false; }
            IsBusy = false;
        }

        private ParamProtocol param;
        #region IViewModel
        /// <summary>
        /// Both interface members just forward to the base class.
        /// </summary>
        void IViewModel.OnNavigatedBack()
        {
            base.OnNavigatedBack();
        }
        void IViewModel.OnNavigatingOut()
        {
            base.OnNavigatingOut();
        }
        #endregion
    }
}
