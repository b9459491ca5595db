/*
 * Manages the therapist's list of user-defined instruction presets. Each command opens the
 * instructions configurator and waits for it to close. It then sends the edited text to the
 * therapist service, which creates, updates or removes the record, and finally reloads the list
 * through getUserDefinedInstructions. The reload reads every element named "Instructions" from the
 * service result and turns each into a ParamInstructions. It attaches them to Model.Parameter,
 * clears the cached preset options and selects the first entry. IsBusy is raised around each round
 * trip and cleared again in the catch blocks, so a failed call does not leave the view busy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Evvanor.VR.Contracts;
using GalaSoft.MvvmLight.Command;
using Evvanor.Common.Services;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.Common.Server;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ParamInstructionsViewModel : ParamViewModel, IViewModel
    {
        private INavigationService navigationService;
        private IDialogService dialogService;
        private ITherapistService therapistService;
        private ParamInstructions param;
        private bool _isBusy;

        public ParamInstructionsViewModel()
        {
            // Builds a sample model with one instruction text; no services are assigned and no
            // commands are created on this path.
            Model = new ParamModel { IsModificationsAllowed = true };
            (Model).Parameter = new ParamInstructions("Now get a very heavy thing and throw it away....");
        }

        public ParamInstructionsViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;
            InitializeCommands();
            RegisterMe(this);
        }

        public GalaSoft.MvvmLight.Command.RelayCommand AddInstructionsCommand { get; set; }
        public GalaSoft.MvvmLight.Command.RelayCommand DeleteInstructionsCommand { get; set; }
        public GalaSoft.MvvmLight.Command.RelayCommand EditInstructionsCommand { get; set; }

        public bool IsBusy
        {
            get { return _isBusy; }
            // Raises the change notification on every set, even when the value is unchanged.
            set { _isBusy = value; RaisePropertyChanged(() => IsBusy); }
        }
        public new string Title
        {
            // Hides the base Title with a localized text looked up by key; a caller that holds the
            // object as the base type gets the base Title instead.
            get { return dialogService.GetText("instructions"); }
        }

        public bool IsAnyPresetSelected
        {
            get
            {
                // Recomputed on every read, so the code must raise its notification by hand after
                // the selection changes, as Initialize and the reload do.
                return PresetOptions.Any(x => x.IsSelected);
            }
        }

        /// <summary>
        /// base.Initialize runs before the reload, which needs Model.Parameter to already be a
        /// ParamInstructions; as async void, callers cannot await this.
        /// </summary>
        public async void Initialize(object parameter, string visualStateName = null)
        {
            base.Initialize(parameter, visualStateName);
            await getUserDefinedInstructions();
            RaisePropertyChanged(() => IsAnyPresetSelected);
        }

        #region Commands
        private void InitializeCommands()
        {
            // The loop repeats only when the server selector is cancelled, which reopens the
            // configurator with the same picm so the entered text is kept; any other outcome ends
            // after one pass.
            AddInstructionsCommand = new RelayCommand(async () =>
            {
                ParamInstructionsConfiguratorModel picm = new ParamInstructionsConfiguratorModel(string.Empty);
                bool repeat;
                do
                {
                    repeat = false;
                    await navigationService.AwaitableNavigate("Views/ParamsViews/ParamInstructionsConfigurator.xaml", picm, Key);
                    // Cancelling the configurator ends the command with no service call and leaves
                    // IsBusy untouched.
                    if (picm.IsCanceled) return;

                    try
                    {
                        IsBusy = true;
                        // LocalOld is used when there is no companion server; otherwise the user
                        // must pick a server.
                        var serverType = ServerTypes.LocalOld;
                        if (therapistService.CompanionServer!=null)
                        {
                            ServerSelectorModel ssm = new ServerSelectorModel();
                            await navigationService.AwaitableNavigate("Views/ServerSelectorView.xaml", ssm, Key);
                            if (ssm.IsCanceled)
                            {
                                IsBusy = false;
                                repeat= true;
                                // continue in a do-while jumps to the while test, and because
                                // repeat is true the configurator opens again.
                                continue;
                            }
                            else serverType = ssm.ServerType;
                        }
                            // If the create or the reload throws EvvanorException, the catch
                            // clears IsBusy and the loop ends, because repeat is still false.
                            await therapistService.CreateInstructions(picm.Instructions, serverType);
                        await getUserDefinedInstructions();
                        IsBusy = false;

                    }
                    catch (EvvanorException)
                    {
                        IsBusy = false;
                    }
                   
                } while (repeat);
            });

            EditInstructionsCommand = new RelayCommand(async () =>
            {
                // Requires the selected preset to be a ParamInstructions; the as cast yields null
                // otherwise and the next statement dereferences pi.
                ParamInstructions pi = SelectedPresetOption as ParamInstructions;
                ParamInstructionsConfiguratorModel picm =
                    new ParamInstructionsConfiguratorModel(pi.Instructions, instructionsID: pi.InstructionsId);

                try
                {
                    // Unlike Add, IsBusy is set before the configurator opens, so the view stays
                    // busy while the user edits.
                    IsBusy = true;
                    await navigationService.AwaitableNavigate("Views/ParamsViews/ParamInstructionsConfigurator.xaml", picm, Key);
                    if (!picm.IsCanceled)
                    {
                        // The update passes only the text and id, with no server choice.
                        await therapistService.UpdateInstructions(picm.Instructions, pi.InstructionsId);
                        await getUserDefinedInstructions();
                    }
                    IsBusy = false;
                }
                catch (EvvanorException)
                {
                    IsBusy = false;
                }
            });

            DeleteInstructionsCommand = new RelayCommand(async () =>
            {
                try
                {
                    IsBusy = true;
                    ParamInstructions pp = SelectedPresetOption as ParamInstructions;
                    // Removal happens only on an Ok answer; this catch takes any Exception,
                    // whereas the other commands catch only EvvanorException.
                    if (await dialogService.ShowYesNoMessage("areYouSureToRemoveSelectedInstructions") == DialogResponse.Ok)
                    {
                        await therapistService.RemoveInstructions(pp.InstructionsId);
                        await getUserDefinedInstructions();
                    }
                    IsBusy = false;
                }
                catch (Exception)
                {
                    IsBusy = false;
                }

            });
        }
        #endregion

        async private Task getUserDefinedInstructions()
        {
            // The method clears IsBusy itself at the end, so by the time a calling command sets
            // IsBusy to false it is already false.
            IsBusy = true;

            try
            {
                var instructions = new List<ParamInstructions>();
                var xdInstructions = await therapistService.GetInstructions();

                var examples = xdInstructions.Elements("Instructions");
                foreach (var example in examples)
                {
                    ParamInstructions instr = new ParamInstructions();
                    instr.Initialize(example);
                    instructions.Add(instr);
                }


                // Requires Model.Parameter to be a ParamInstructions; the new list replaces the
                // previous one rather than merging with it.
                param = Model.Parameter as ParamInstructions;
                param.UserDefinedInstructions = instructions;
                // Resets the base class's cached preset options before PresetOptions is
                // re-announced.
                _presetOptions = null;

                if (param.UserDefinedInstructions.Any())
                {
                    // Selects the first loaded entry; with an empty list nothing is selected and
                    // IsAnyPresetSelected reads false.
                    param.UserDefinedInstructions.FirstOrDefault().IsSelected = true;
                }

                RaisePropertyChanged(() => PresetOptions);
                RaisePropertyChanged(() => IsAnyPresetSelected);
            }
            catch (EvvanorException)
            {
                IsBusy = false;
            }
            IsBusy = false;
        }

        /// <summary>
        /// The explicit interface members forward to the base class.
        /// </summary>
        void IViewModel.OnNavigatedBack()
        {
            base.OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut()
        {
            base.OnNavigatingOut();
        }

        NavigationKeys IViewModel.Key
        {
            get { return base.Key; }
        }
    }
}
