/*
 * Drives a supplier's screen for managing distributors and the notes kept about them. Initialize
 * loads the distributor list from the supplier service. Selecting a distributor starts a notes
 * fetch, and that fetch moves SelectedNote to the first note returned. Each command wraps awaited
 * service and navigation calls in the IsBusy or IsLoadingNotes flag, and returns early when an
 * EvvanorException is caught. The parameterless constructor only fills two sample rows and creates
 * neither services nor commands.
 */
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Business.AppSupplier;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppSupplier;
using Evvanor.VR.ViewModel.AppDistributor;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.ViewModel.ViewModels;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Evvanor.VR.ViewModel.AppSupplier
{
    public class DistributorsViewModel : BaseViewModel, IViewModel
    {
        #region Constructors

        /// <summary>
        /// Sample-data constructor. Assigning SelectedDistributor at the end still runs the notes
        /// refresh, which skips the fetch because supplierService is null. It then sets
        /// SelectedNote to the first of an empty collection, which is null.
        /// </summary>
        public DistributorsViewModel()
        {
            Distributors = new ObservableCollection<Distributor>
            {
                new Distributor
                {
                    FirstName = "Jane",
                    LastName = "Doe",
                    InstitutionName = "JD Inst."
                },
                new Distributor
                {
                    FirstName = "John",
                    LastName = "Roe",
                    InstitutionName = "R & Partners"
                },
            };

            SelectedDistributor = Distributors.FirstOrDefault();

            // Do not need to make any calls in designmode.
        }

        /// <summary>
        /// Commands are created only here, so they exist only on instances built through this
        /// constructor.
        /// </summary>
        public DistributorsViewModel(INavigationService navigationService,
            IDialogService dialogService, ISupplierService supplierService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.supplierService = supplierService;

            initializeCommands();
            RegisterMe(this);
        }

        #endregion

        #region Fields

        private INavigationService navigationService;
        private IDialogService dialogService;
        private ISupplierService supplierService;

        #endregion

        #region Properties

        // Main

        public string Title { get { return dialogService.GetText("distributors"); } }

        public string SubTitle { get { return string.Empty; } }

        public RelayCommand BackCommand { get; set; }

        public RelayCommand AddDistributorCommand { get; set; }

        public RelayCommand EditDistributorCommand { get; set; }

        public RelayCommand ManageDistributorInventoryCommand { get; set; }



        public RelayCommand RemoveNoteCommand { get; set; }

        public RelayCommand EditNoteCommand { get; set; }

        public RelayCommand AddNoteCommand { get; set; }



        /// <summary>
        /// Raises the change notification on every assignment, even when the value is the same.
        /// </summary>
        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }



        private ObservableCollection<Distributor> _distributors;
        /// <summary>
        /// The getter replaces a null field with an empty collection, so readers never get null
        /// back, even after null is assigned through the setter.
        /// </summary>
        public ObservableCollection<Distributor> Distributors
        {
            get
            {
                if (_distributors == null)
                    _distributors = new ObservableCollection<Distributor>();
                return _distributors;
            }
            set
            {
                _distributors = value;
                RaisePropertyChanged(nameof(Distributors));
            }
        }

        /// <summary>
        /// The getter never returns null, so in practice this is just an emptiness check on the
        /// current list.
        /// </summary>
        public bool IsAnyDistributorExist { get { return Distributors != null && Distributors.Any(); } }



        private Distributor _selectedDistributor;
        /// <summary>
        /// refreshSelectedDistributorsNotes is not awaited here. The setter returns once the fetch
        /// has started, and the notes arrive later. The refresh catches its own exceptions, so
        /// nothing surfaces through this setter.
        /// </summary>
        public Distributor SelectedDistributor
        {
            get { return _selectedDistributor; }
            set
            {
                _selectedDistributor = value;
                refreshSelectedDistributorsNotes();
                RaisePropertyChanged(nameof(SelectedDistributor));
                RaisePropertyChanged(nameof(IsAnyDistributorSelected));
            }
        }

        public bool IsAnyDistributorSelected { get { return SelectedDistributor != null; } }

        private Note _selectedNote;
        public Note SelectedNote
        {
            get { return _selectedNote; }
            set
            {
                _selectedNote = value;
                RaisePropertyChanged(nameof(SelectedNote));
                RaisePropertyChanged(nameof(IsAnyNoteSelected));
            }
        }

        private ObservableCollection<Note> _notesAboutSelectedDistributor;
        /// <summary>
        /// The setter also notifies AreThereAnyNotes because that value depends on the collection.
        /// Adding or removing items in place does not, which is why the note commands raise it
        /// themselves.
        /// </summary>
        public ObservableCollection<Note> NotesAboutSelectedDistributor
        {
            get
            {
                if (_notesAboutSelectedDistributor == null)
                    _notesAboutSelectedDistributor = new ObservableCollection<Note>();
                return _notesAboutSelectedDistributor;
            }
            set
            {
                _notesAboutSelectedDistributor = value;
                RaisePropertyChanged(nameof(NotesAboutSelectedDistributor));
                RaisePropertyChanged(nameof(AreThereAnyNotes));
            }
        }

        public bool AreThereAnyNotes { get { return NotesAboutSelectedDistributor.Any(); } }

        /// <summary>
        /// Needs a distributor as well, because note operations send SelectedDistributor.ID to the
        /// service.
        /// </summary>
        public bool IsAnyNoteSelected { get { return SelectedNote != null && SelectedDistributor != null; } }

        private bool _isLoadingNotes;
        public bool IsLoadingNotes
        {
            get { return _isLoadingNotes; }
            set
            {
                _isLoadingNotes = value;
                RaisePropertyChanged(nameof(IsLoadingNotes));
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Both parameters are ignored. The load is started but not awaited, so Initialize returns
        /// before the list arrives.
        /// </summary>
        public void Initialize(object p, string visualStateName = null)
        {
            loadDistributors();
        }

        private void initializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                await navigationService.GoBack(Key);
            });

            // The same model object is passed to the form each time the loop repeats. The form
            // cancels by setting DistributorToManage to null, which leaves the loop without a
            // service call.
            AddDistributorCommand = new RelayCommand(async () =>
            {
                IsBusy = true;

                var model = new DistributorManagerModel
                {
                    DistributorToManage = new Distributor()
                };

                while (true)
                {
                    await navigationService.AwaitableNavigate("SharedViews/DistributorManagerView.xaml", model,
                       "Create", Key);

                    if (model.DistributorToManage == null)
                        break;

                    try
                    {
                        await supplierService.CreateDistributor(model.DistributorToManage);
                        await loadDistributors();
                        RaisePropertyChanged(nameof(Distributors));
                        RaisePropertyChanged(nameof(IsAnyDistributorExist));
                        // Reselects the new distributor by matching its ID in the freshly loaded
                        // list.
                        selectDistributor(model.DistributorToManage);
                        // Opens a print view with the new distributor's credentials and waits for
                        // it to close before IsBusy is cleared.
                        await printDistributorDetails(model.DistributorToManage);
                    }
                    catch (EvvanorException ex)
                    {
                        // A credentials clash reopens the form so the user can change the entry.
                        // Any other service error ends the command with nothing created.
                        if (ex.Type == EvvanorExceptionType.DistributorCredentialsExists)
                            continue;
                        else
                        {
                            IsBusy = false;
                            return;
                        }
                    }

                    break;
                }

                IsBusy = false;
            });

            EditDistributorCommand = new RelayCommand(async () =>
            {
                IsBusy = true;
                await SharedMethods.EditUser(SelectedDistributor, Key);
                IsBusy = false;
            });

            // Fetches a fresh copy of the distributor from the service instead of using the list
            // item. If the fetch fails, the command stops and does not navigate.
            ManageDistributorInventoryCommand = new RelayCommand(async () =>
            {
                Distributor supplierFromDb;
                try
                {
                    supplierFromDb = await supplierService.GetDistributor(SelectedDistributor.ID);
                }
                catch (EvvanorException)
                {
                    return;
                }
                var model = new DistributorInventoryModel(supplierFromDb);

                await navigationService.Navigate("DistributorViews/DistributorInventoryView.xaml", Key, model);
            });

            RemoveNoteCommand = new RelayCommand(async () =>
            {
                if (SelectedNote == null)
                    return;
                if (await dialogService.ShowYesNoMessage("areYouSureToRemoveSelectedNote?", "", SelectedNote.Text) ==
                    DialogResponse.No)
                    return;

                // The index is taken before removal so a neighbouring note can be selected
                // afterwards. With notes A, B, C, removing C (index 2) leaves a count of 2, which
                // is ≤ 2, so B at index 1 is selected. Removing B instead (index 1) selects C,
                // which has shifted into index 1. Removing the only note leaves the list empty, so
                // SelectedNote becomes null.
                int selectedNoteIndex = NotesAboutSelectedDistributor.IndexOf(SelectedNote);
                IsBusy = true;
                try
                {
                    await supplierService.RemoveDistributorNote(SelectedDistributor.ID, SelectedNote);
                    NotesAboutSelectedDistributor.Remove(SelectedNote);
                    RaisePropertyChanged(nameof(AreThereAnyNotes));
                }
                catch (EvvanorException)
                {
                    IsBusy = false;
                    return;
                }
                IsBusy = false;
                if (!NotesAboutSelectedDistributor.Any())
                    SelectedNote = null;
                else if (NotesAboutSelectedDistributor.Count() <= selectedNoteIndex)
                    SelectedNote = NotesAboutSelectedDistributor[selectedNoteIndex - 1];
                else
                    SelectedNote = NotesAboutSelectedDistributor[selectedNoteIndex];
            });

            EditNoteCommand = new RelayCommand(async () =>
            {
                // Uses IsLoadingNotes rather than IsBusy. The model carries the selected note
                // object itself, not a new note.
                IsLoadingNotes = true;

                if (SelectedNote != null)
                {
                    var model = new AddNoteModel
                    {
                        Note = SelectedNote,
                        UserType = UserType.Distributor
                    };

                    await navigationService.AwaitableNavigate("SharedViews/AddNoteView.xaml", model, Key);

                    if (model.Note != null)
                    {
                        try
                        {
                            await supplierService.CommitDistributorNote(SelectedDistributor.ID, model.Note);
                            // The full reload replaces the collection and moves SelectedNote to
                            // the first note, so the edited note may not stay selected.
                            await refreshSelectedDistributorsNotes();
                            RaisePropertyChanged(nameof(AreThereAnyNotes));
                        }
                        catch (EvvanorException)
                        {
                            IsLoadingNotes = false;
                            return;
                        }
                    }
                }

                IsLoadingNotes = false;
            });

            // The note's author comes from the logged-in supplier. No busy flag is set while the
            // note form is open.
            AddNoteCommand = new RelayCommand(async () =>
            {
                if (SelectedDistributor != null)
                {
                    var model = new AddNoteModel
                    {
                        AuthorFirstName = supplierService.LoggedInSupplier.FirstName,
                        AuthorLastName = supplierService.LoggedInSupplier.LastName,
                        UserType = UserType.Distributor
                    };

                    await navigationService.AwaitableNavigate("SharedViews/AddNoteView.xaml", model, Key);

                    if (model.Note != null)
                    {
                        try
                        {
                            await supplierService.CommitDistributorNote(SelectedDistributor.ID, model.Note);
                            RaisePropertyChanged(nameof(AreThereAnyNotes));
                        }
                        catch (EvvanorException)
                        {
                            return;
                        }

                        // Reached only when the commit succeeded, because the catch above returns
                        // first.
                        await refreshSelectedDistributorsNotes();
                    }
                }
            });
        }

        /// <summary>
        /// Stores the selected ID before the list is replaced so the matching item can be flagged
        /// again afterwards. If the fetch fails, the previous list stays in place.
        /// </summary>
        private async Task loadDistributors()
        {
            var idOfSelectedDistributor = SelectedDistributor?.ID;
            try
            {
                Distributors = await supplierService.GetDistributors();
            }
            catch (EvvanorException) { return; }

            RaisePropertyChanged(nameof(IsAnyDistributorExist));

            // Restores the selection by setting IsSelected on an item, not by assigning
            // SelectedDistributor. If no item matches, selectDistributor gets null and changes
            // nothing.
            selectDistributor(Distributors.FirstOrDefault(x => x.ID == idOfSelectedDistributor));
        }

        /// <summary>
        /// Can run several times at once, because each SelectedDistributor assignment starts it
        /// without awaiting.
        /// </summary>
        private async Task refreshSelectedDistributorsNotes()
        {
            IsLoadingNotes = true;
            try
            {
                // The distributor is captured before the await. If the selection changes during
                // the fetch, the result is discarded so an older fetch cannot overwrite the newer
                // distributor's notes. That early return leaves IsLoadingNotes set until the newer
                // refresh finishes.
                var selectedDistributor = SelectedDistributor;
                // When no distributor is selected, the existing notes collection and SelectedNote
                // are left unchanged.
                if (selectedDistributor != null)
                {
                    try
                    {
                        if (supplierService != null)
                        {
                            var notes = await supplierService.GetDistributorNotes(selectedDistributor.ID);
                            if (selectedDistributor != SelectedDistributor)
                                return;
                            NotesAboutSelectedDistributor = notes;
                        }
                    }
                    catch (EvvanorException)
                    {
                        IsLoadingNotes = false;
                        return;
                    }

                    SelectedNote = NotesAboutSelectedDistributor.FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                // Any exception other than EvvanorException is passed to the Handle extension with
                // a short tag, and the flag is then cleared below.
                ex.Handle("rSCN()");
            }

            IsLoadingNotes = false;
        }

        /// <summary>
        /// Works on the item flags only. It clears IsSelected on every distributor, then sets it on
        /// the item whose ID matches, so at most one flag stays set. It reads the _distributors
        /// field directly instead of going through the lazy getter.
        /// </summary>
        private void selectDistributor(Distributor committedDistributor)
        {
            if (committedDistributor == null) return;

            deselectDistributors();

            var distributorToSelect = _distributors.FirstOrDefault(x => x.ID == committedDistributor.ID);
            if (distributorToSelect != null)
                distributorToSelect.IsSelected = true;

            RaisePropertyChanged(nameof(SelectedDistributor));
            RaisePropertyChanged(nameof(IsAnyDistributorSelected));
        }

        private void deselectDistributors()
        {
            foreach (var dist in _distributors)
                dist.IsSelected = false;

            RaisePropertyChanged(nameof(SelectedDistributor));
            RaisePropertyChanged(nameof(IsAnyDistributorSelected));
        }

        /// <summary>
        /// Builds a one-item print list holding a username/password printout for the distributor
        /// and waits until the print view is left.
        /// </summary>
        private async Task printDistributorDetails(Distributor distributor)
        {
            var list = new List<BasePrintOutModel>();

            var model = new UserPasswordPrintOutModel(distributor, distributor.InstitutionName,
                "Evvanor Processing", "");

            list.Add(model);

            var vm = new PrintOutModel(list, ReportType.None);
            await navigationService.AwaitableNavigate("Views/PrintOutView.xaml", vm, Key);
        }

        #endregion

        #region Excess

        /// <summary>
        /// These explicit IViewModel members forward to the base class implementations.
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

        #endregion


    }
}
