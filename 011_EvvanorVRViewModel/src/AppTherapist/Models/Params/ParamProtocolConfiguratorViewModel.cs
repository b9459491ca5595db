/*
 * Edits the phases and name of a protocol held in a ParamProtocolConfiguratorModel that the caller
 * passes in through navigation. The caller awaits navigation and then reads IsCanceled from that
 * same model object. Back sets IsCanceled to true; Save first validates the protocol, then sets it
 * to false, and both return. Phases hands out a fresh copy on every read, so the add and remove
 * commands change Model.Protocol.Phases directly and then raise Phases and Model so the bindings
 * refresh.
 */
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ParamProtocolConfiguratorViewModel : BaseViewModel, IViewModel
    {
        INavigationService navigationService;
        IDialogService dialogService;
        ITherapistService therapistService;
        ParamProtocolConfiguratorModel _model;

        public ParamProtocolConfiguratorViewModel()
        {
            // Sample protocol with three phases numbered 1 to 3, built without services.
            var protocol = new ParamProtocol();
            protocol.Phases.Add(new Phase("Phase 1", 1, protocol));
            protocol.Phases.Add(new Phase("Phase 2", 2, protocol));
            protocol.Phases.Add(new Phase("Phase 3", 3, protocol));

            Model = new ParamProtocolConfiguratorModel(protocol);
            RaisePropertyChanged(() => Model);
        }

        public ParamProtocolConfiguratorViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;
            InitializeCommands();
            RegisterMe(this);
        }


        public void Initialize(object parameter, string visualStateName = null)
        {
            // Any other parameter type leaves the current Model in place.
            if (parameter is ParamProtocolConfiguratorModel)
            {
                Model = ((ParamProtocolConfiguratorModel)parameter);
                RaisePropertyChanged(() => Model);
                RaisePropertyChanged(() => Phases);
            }

        }

        /// <summary>
        /// Plain auto-property; changing it raises no notification.
        /// </summary>
        public bool IsBusy { get; set; }

        public new string Title { get { return dialogService.GetText("editProtocol"); } }

        /// <summary>
        /// Always empty; the private setter discards what it is given.
        /// </summary>
        public new string SubTitle
        {
            get
            {
                return string.Empty;
            }
            private set
            {

            }
        }

        public RelayCommand BackCommand { get; set; }
        public RelayCommand SaveCommand { get; set; }
        public RelayCommand AddPhaseCommand { get; set; }
        public RelayCommand<Phase> RemovePhaseCommand { get; set; }

        public ParamProtocolConfiguratorModel Model
        {
            get
            {
                // Lazily creates an empty model the first time Model is read before anything sets
                // it.
                if (_model != null) return _model;
                _model = new ParamProtocolConfiguratorModel();
                return _model;
            }
            set
            {
                _model = value;
                RaisePropertyChanged(() => Model);
            }
        }

        public ObservableCollection<Phase> Phases
        {
            get
            {
                // Edits made to the returned collection do not reach the protocol; only the
                // commands change the phase list.
                return new ObservableCollection<Phase>(_model.Protocol.Phases);
            }
        }

        #region Commands

        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                // IsCanceled is set before GoBack so the caller waiting on this page already sees
                // the result.
                Model.IsCanceled = true;
                await navigationService.GoBack(Key);
            });

            RemovePhaseCommand = new RelayCommand<Phase>((param) =>
           {
               
               // The phase is matched by Id rather than by reference; if no phase has that Id,
               // nothing happens.
               var p = Model.Protocol.Phases.FirstOrDefault(x => x.Id == param.Id);
               if (p != null)
               {
                   Model.Protocol.Phases.Remove(p);
                   RaisePropertyChanged(() => Phases);
                   RaisePropertyChanged(() => Model);
               }

           });

            AddPhaseCommand = new RelayCommand(() =>
                {
                    // The new id is the highest id plus one, or 1 when the list is empty. For
                    // example, ids 1, 2, 5 give 6; removing 3 from 1, 2, 3 and adding again gives
                    // 3.
                    int newId = (Model.Protocol.Phases.Count > 0) ? Phases.Max(x => x.Id) + 1 : 1;
                    Model.Protocol.Phases.Add(new Phase(string.Empty, newId, Model.Protocol));
                    RaisePropertyChanged(() => Phases);
                    RaisePropertyChanged(() => Model);
                });
                

            SaveCommand = new RelayCommand(async () =>
            {
                // On failure the page stays open with a message and IsCanceled is left as it was.
                if (!IsProtocolValid()) return;
                Model.IsCanceled = false;
                await navigationService.GoBack(Key);
            });
        }

        private bool IsProtocolValid()
        {
            // The checks run in order (phase count, protocol name, phase names), and only the
            // first failing one shows its message.
            if (Model.Protocol.PhasesCount == 0)
            {
                dialogService.ShowMessage("addPhaseToProtocol", "");
                return false;
            }

            if (string.IsNullOrEmpty(Model.Protocol.ProtocolName))
            {
                dialogService.ShowMessage("nameCannotBeEmpty", "");
                return false;
            }

            if (Model.Protocol.Phases.Any(p => string.IsNullOrEmpty(p.PhaseName)))
            {
                // Blank and null phase names both fail; "phase" is passed as the second argument
                // to the message.
                dialogService.ShowMessage("fieldCannotBeEmpty", "phase");
                return false;
            }

            return true;
        }

        #endregion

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
