/*
 * Backs a module picker screen. Initialize receives a ModuleSelectorModel and resets the filter
 * and the full/demo mode. FilteredModules derives the visible list from Model.AvailableModules.
 * The commands write the user's choice into Model.SelectedModules and navigate back, so Initialize
 * must run before any command, because they dereference Model. The parameterless constructor
 * builds a fake model from the VR configuration XML for design view.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace Evvanor.VR.ViewModel
{
    public class ModuleSelectorViewModel : BaseViewModel, IViewModel
    {
        #region fields
        private INavigationService navigationService;
        private IDialogService dialogService;
        private bool _isBusy;
        private ModuleSelectorModel _model;
        private string _filter;
        private bool _isShowingFullModules;
        private Module _selectedModule;
        #endregion

        #region Constructors
        /// <summary>
        /// Adds each "Module" element twice, with the second constructor flag false and then true,
        /// and marks the second entry selected; this needs at least one "Module" element, or
        /// indexing item 1 throws.
        /// </summary>
        public ModuleSelectorViewModel()
        {
            dialogService = InstanceFactory.GetInstance<IDialogService>();
            var fakeModules = new ObservableCollection<ModuleSelectorModel.ModuleEx>();
            foreach (XElement xModule in InstanceFactory.GetInstance<XElement>(Shared.InstanceFactoryElements.VRConfiguration.ToString()).Elements("Module"))
            {
                fakeModules.Add(new ModuleSelectorModel.ModuleEx(xModule, false, false, false));
                fakeModules.Add(new ModuleSelectorModel.ModuleEx(xModule, true, false, false));
            }
            fakeModules[1].IsSelected = true;
            Model = new ModuleSelectorModel(fakeModules);
            RaisePropertyChanged("SelectedModule");
            RaisePropertyChanged("IsAnyModuleSelected");

        }

        //initialize in InitializeCommands
        public ModuleSelectorViewModel(INavigationService navigationService, IDialogService dialogService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            // Commands are created before the instance is registered, so they exist by the time
            // the view binds.
            InitializeCommands();
            RegisterMe(this);
        }

        #endregion

        #region public properties


        public string Title => dialogService.GetText("modules");
        public string SubTitle => string.Empty;

        public RelayCommand BackCommand { get; set; }
        public RelayCommand FinishCommand { get; set; }
        public RelayCommand<ModuleSelectorModel.ModuleEx> ChooseModuleCommand { get; set; }
        public RelayCommand FilterCommand { get; set; }
        public RelayCommand ShowFullModulesCommand { get; set; }
        public RelayCommand ShowDemoModulesCommand { get; set; }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");

            }
        }

        public ModuleSelectorModel Model
        {
            get { return _model; }
            set
            {
                _model = value;
                RaisePropertyChanged("Model");
            }
        }

        public Module SelectedModule
        {
            get { return _selectedModule; }
            set
            {
                _selectedModule = value;
                RaisePropertyChanged("SelectedModule");
                RaisePropertyChanged("IsAnyModuleSelected");
            }
        }

        public bool IsAnyModuleSelected => SelectedModule != null;
        /// <summary>
        /// False when there is no model or no module list, not only when the list is empty.
        /// </summary>
        public bool IsAnyModuleAvailable => Model?.AvailableModules?.Any() == true;
        

        public string Filter
        {
            // A null backing value reads as an empty filter.
            get => _filter ?? string.Empty;
            set
            {
                _filter = value;
                RaisePropertyChanged("Filter");
                RaisePropertyChanged("IsFilterOn");
            }
        }

        public bool IsFilterOn
        {
            // This tests the backing field, so before Filter is first set the null field counts as
            // "on"; filtering by the empty string then matches every module name.
            get { return _filter != string.Empty; }
        }

        public bool IsShowingFullModules
        {
            get => _isShowingFullModules;
            // FilteredModules is raised as well, so the view reads the list again for the new
            // mode.
            set
            {
                _isShowingFullModules = value;
                RaisePropertyChanged("IsShowingFullModules");
                RaisePropertyChanged("FilteredModules");
            }
        }

        public ObservableCollection<ModuleSelectorModel.ModuleEx> FilteredModules
        {
            get
            {
                if (Model == null)
                {
                    return new ObservableCollection<ModuleSelectorModel.ModuleEx>();
                }
                // Full mode keeps non-demo modules and demo mode keeps demo modules; OrderBy on
                // IsArchived puts unarchived modules first and keeps the original order within
                // each group.
                IEnumerable<ModuleSelectorModel.ModuleEx> modules = Model.AvailableModules.Where(module => module.IsDemo != IsShowingFullModules).OrderBy(module => module.IsArchived);
                if (IsFilterOn)
                {
                    modules = modules.Where(module => FilterModule(Filter, module));
                }
                var filteredModules = new ObservableCollection<ModuleSelectorModel.ModuleEx>(modules);
                // Reading the list has a side effect: any available module not in the current
                // result is deselected. This way FinishCommand cannot pick modules hidden by the
                // mode or filter.
                foreach(ModuleSelectorModel.ModuleEx module in Model.AvailableModules)
                {
                    if (!filteredModules.Contains(module))
                    {
                        module.IsSelected = false;
                    }
                }
                return filteredModules;
            }
        }

        #endregion

        #region methods
        public void Initialize(object param, string visualStateName = null)
        {
            // The type must match exactly, so a subclass of ModuleSelectorModel, or any other
            // argument, throws EvvanorException; a null argument throws on GetType.
            if (param.GetType() == typeof(ModuleSelectorModel))
            {
                Model = param as ModuleSelectorModel;
                RaisePropertyChanged("IsAnyModuleAvailable");
                RaisePropertyChanged("IsAnyModuleSelected");
            }
            else
            {
                throw new EvvanorException("Invalid arguments when initializing module selector view model.");
            }
            Filter = string.Empty;
            IsShowingFullModules = true;
            RaisePropertyChanged("Model");
            RaisePropertyChanged("FilteredModules");
        }


        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                // Cancelling sets SelectedModules to null instead of emptying it.
                Model.SelectedModules = null;
                await navigationService.GoBack(Key);
            });
            ChooseModuleCommand = new RelayCommand<ModuleSelectorModel.ModuleEx>(async (module) =>
            {
                // Choosing one module replaces any earlier selection with just that module.
                Model.SelectedModules.Clear();
                Model.SelectedModules.Add(module);
                await navigationService.GoBack(Key);
            });
            FinishCommand = new RelayCommand(async () =>
            {
                // Adds every checked module without clearing SelectedModules first, so earlier
                // entries remain.
                foreach (ModuleSelectorModel.ModuleEx module in Model.AvailableModules.Where(x => x.IsSelected))
                {
                    Model.SelectedModules.Add(module);
                }
                await navigationService.GoBack(Key);
            });
            // Changing Filter does not raise FilteredModules, so the list refreshes only when this
            // command runs.
            FilterCommand = new RelayCommand(() =>
            {
                RaisePropertyChanged("FilteredModules");
            });
            ShowFullModulesCommand = new RelayCommand(() =>
            {
                IsShowingFullModules = true;
            });
            ShowDemoModulesCommand = new RelayCommand(() =>
            {
                IsShowingFullModules = false;
            });
        }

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
            get
            {
                return base.Key;
            }
        }

        /// <summary>
        /// Name and device names match case-insensitively as substrings; the ID matches as a
        /// substring of its text, so the filter "12" matches module 312.
        /// </summary>
        internal static bool FilterModule(string filter, ModuleSelectorModel.ModuleEx module)
        {
            if (module.Name.ToLower().Contains(filter.ToLower()))
                return true;

            if (module.Devices.Any(d => d.Name.ToLower().Contains(filter.ToLower())))
                return true;
            if (module.Id.ToString().Contains(filter))
                return true;

            return false;
        }

        #endregion
    }
}
