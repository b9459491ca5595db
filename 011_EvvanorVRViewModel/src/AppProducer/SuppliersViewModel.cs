/*
 * Backs a supplier-management screen for the logged-in producer. Initialize loads the supplier
 * list from the producer service. Each change of SelectedSupplier reloads that supplier's notes.
 * The commands open dialogs through the navigation service, wait for the user, and send the result
 * to the producer service. Long-running commands raise IsBusy or IsLoadingNotes while they run and
 * clear them afterwards. Only the constructor that takes services stores those services and builds
 * the commands; the parameterless one just fills Suppliers with two fixed entries.
 */
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppProducer;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.Helpers.Utility;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.ViewModel.ViewModels;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace Evvanor.VR.ViewModel.AppProducer
{
    public class SuppliersViewModel : BaseViewModel, IViewModel
    {
        #region *** Private Members ***

        /// <summary>
        /// Set directly by the parameterless constructor. This skips the property change
        /// notifications and the notes reload that the SelectedSupplier setter performs.
        /// </summary>
        private Supplier _selectedSupplier;

        /// <summary>
        /// Bound to a loading indicator. The note commands and refreshSelectedSupplierNotes set and
        /// clear it around their awaits.
        /// </summary>
        private bool _isLoadingNotes;
        private Note _selectedNote;
        private ObservableCollection<Note> _notesAboutSelectedSupplier;

        /// <summary>
        /// Assigned only by the service constructor. With the parameterless constructor these stay
        /// null, so reading Title would throw.
        /// </summary>
        INavigationService navigationService;
        IDialogService dialogService;
        IProducerService producerService;

        bool _isBusy;
        private ObservableCollection<Supplier> _suppliers;

        #endregion

        #region *** Constructor(s) ***

        /// <summary>
        /// Leaves every command property null and stores no services, so nothing on this instance
        /// can reach a server.
        /// </summary>
        public SuppliersViewModel()
        {
            Suppliers = new ObservableCollection<Supplier>()
            {
                new Supplier { FirstName = "James", LastName = "Jesson", InstitutionName = "JJ Inst."},
                new Supplier { FirstName = "Tommy", LastName = "Vercetti", InstitutionName = "V & Ettay"},
            };

            // Selects the first entry through the field, so NotesAboutSelectedSupplier stays
            // empty.
            _selectedSupplier = Suppliers.FirstOrDefault();
        }


        /// <summary>
        /// All command lambdas read the service fields when they run, not when they are built.
        /// </summary>
        public SuppliersViewModel(INavigationService navigationService, IDialogService dialogService, IProducerService producerService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.producerService = producerService;
            initializeCommands();
            RegisterMe(this);
        }

        #endregion

        #region *** Public Commands ***

        /// <summary>
        /// Called when back button was pressed on top panel
        /// </summary>
        public RelayCommand BackCommand { get; set; }

        public RelayCommand AddSupplierCommand { get; set; }

        public RelayCommand EditSupplierCommand { get; set; }

        public RelayCommand RemoveSupplierCommand { get; set; }

        public RelayCommand EditAllowedModulesCommand { get; set; }

        public RelayCommand GenerateSalesReportCommand { get; set; }

        public RelayCommand RemoveNoteCommand { get; set; }

        public RelayCommand EditNoteCommand { get; set; }

        public RelayCommand AddNoteCommand { get; set; }
        #endregion

        #region *** Public Properties ***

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
        /// The getter creates an empty collection on first read, so callers never get null.
        /// </summary>
        public ObservableCollection<Supplier> Suppliers
        {
            get
            {
                if (_suppliers == null)
                {
                    _suppliers = new ObservableCollection<Supplier>();
                }
                return _suppliers;
            }
            set
            {
                _suppliers = value;
                RaisePropertyChanged(nameof(Suppliers));
            }
        }

        /// <summary>
        /// Has no backing field, so it raises no notification of its own. Every method that changes
        /// the list raises it explicitly.
        /// </summary>
        public bool AnySupplierExist
        {
            get
            {
                return Suppliers != null && Suppliers.Any();
            }
        }

        /// <summary>
        /// Raises notifications for the values derived from the selection, then starts a notes
        /// reload without awaiting it. The setter returns before any notes arrive.
        /// </summary>
        public Supplier SelectedSupplier
        {
            get { return _selectedSupplier; }
            set
            {
                _selectedSupplier = value;
                RaisePropertyChanged(nameof(SelectedSupplier));
                RaisePropertyChanged(nameof(IsAnySupplierSelected));
                RaisePropertyChanged(nameof(AllowedModulesForSelectedSupplier));
                refreshSelectedSupplierNotes();
            }
        }

        /// <summary>
        /// Builds one line per allowed module ID in the form "(id) name", ending each line with a
        /// newline. For IDs 3 and 5, where only module 3 appears in Module.AllAvailableModules with
        /// name X, the text is "(3) X" followed by "(5) " with no name. With no supplier selected
        /// it returns an empty string.
        /// </summary>
        public string AllowedModulesForSelectedSupplier
        {
            get
            {
                if (SelectedSupplier != null)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (int moduleID in SelectedSupplier.AllowedModulesIDs)
                    {
                        sb.AppendLine("(" + moduleID + ") " + Module.AllAvailableModules.Where(mod => mod.Id == moduleID).Select(mod => mod.Name).FirstOrDefault());
                    }
                    return sb.ToString();
                }

                return "";
            }
        } 

        public bool IsAnySupplierSelected
        {
            get
            {
                return SelectedSupplier != null;
            }
        }

        public bool IsLoadingNotes
        {
            get { return _isLoadingNotes; }
            set
            {
                _isLoadingNotes = value;
                RaisePropertyChanged(nameof(IsLoadingNotes));
            }
        }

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

        /// <summary>
        /// Replacing the collection raises AreThereAnyNotes. Adding or removing items in place does
        /// not, so the note commands raise it themselves.
        /// </summary>
        public ObservableCollection<Note> NotesAboutSelectedSupplier
        {
            get
            {
                if (_notesAboutSelectedSupplier == null)
                {
                    _notesAboutSelectedSupplier = new ObservableCollection<Note>();
                }
                return _notesAboutSelectedSupplier;
            }
            set
            {
                _notesAboutSelectedSupplier = value;
                RaisePropertyChanged(nameof(NotesAboutSelectedSupplier));
                RaisePropertyChanged(nameof(AreThereAnyNotes));
            }
        }

        public bool AreThereAnyNotes
        {
            get { return NotesAboutSelectedSupplier.Any(); }
        }

        /// <summary>
        /// True only when both a note and a supplier are selected. Note commands need the
        /// supplier's ID to reach the server.
        /// </summary>
        public bool IsAnyNoteSelected
        {
            get { return SelectedNote != null && SelectedSupplier != null; }
        }

        #endregion

        #region *** Public Methods ***

        /// <summary>
        /// Looked up through dialogService.GetText on every read.
        /// </summary>
        public string Title
        {
            get
            {
                return dialogService.GetText("suppliers");
            }
        }

        public string SubTitle
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Ignores both parameters. loadSuppliers is async void, so this returns before the list
        /// has arrived.
        /// </summary>
        public void Initialize(object p, string visualStateName = null)
        {
            loadSuppliers();
        }

        #endregion

        #region *** Private Methods ***

        private void initializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                await navigationService.GoBack(Key);
            });

            // Reuses one model across loop passes, so the manager view reopens with the user's
            // previous input. A null SupplierToManage after navigation ends the loop without
            // creating anything.
            AddSupplierCommand = new RelayCommand(async () =>
            {
                IsBusy = true;
                SupplierManagerModel model = new SupplierManagerModel();
                model.SupplierToManage = new Supplier();
                while (true)
                {
                    string visualState = "Create";
                    await navigationService.AwaitableNavigate("SharedViews/SupplierManagerView.xaml", model, visualState, Key);
                    if (model.SupplierToManage != null)
                    {
                        try
                        {
                            // The local list changes only after the server accepts the new
                            // supplier.
                            await producerService.CreateSupplier(model.SupplierToManage);
                            Suppliers.Add(model.SupplierToManage);
                            RaisePropertyChanged(nameof(Suppliers));
                            RaisePropertyChanged(nameof(AnySupplierExist));

                            // selectSupplier looks the supplier up by ID, so this works even if
                            // the list holds a different instance with the same ID.
                            selectSupplier(model.SupplierToManage);

                            await printSupplierDetails(model.SupplierToManage);
                        }
                        catch (EvvanorException ex)
                        {
                            // Only a duplicate-username error reopens the view. Any other
                            // EvvanorException falls through to the break below and adds nothing.
                            if (ex.Type == EvvanorExceptionType.UserWithGivenUsernameAlreadyExist)
                            {
                                // set the same model for next iteration.
                                // the user can repair username and try again to create user
                                continue;
                            }
                        }
                    }
                    break;
                }

                IsBusy = false;
            });

            // Passes SelectedSupplier through as it is. This command makes no null check and does
            // not refresh the list.
            EditSupplierCommand = new RelayCommand(async () =>
            {
                IsBusy = true;
                await SharedMethods.EditUser(SelectedSupplier, this.Key);
                IsBusy = false;
            });

            // Removes on the server first. If the server throws EvvanorException, the local list
            // is left unchanged. SelectedSupplier is not cleared after a removal.
            RemoveSupplierCommand = new RelayCommand(async () =>
            {
                if (await dialogService.ShowYesNoMessage("areYouSureToRemoveSelectedSupplier?") == DialogResponse.No)
                {
                    return;
                }
                try
                {
                    await producerService.RemoveSupplier(SelectedSupplier);
                }
                catch (EvvanorException)
                {
                    return;
                }
                Suppliers.Remove(SelectedSupplier);
                RaisePropertyChanged(nameof(Suppliers));
                RaisePropertyChanged(nameof(AnySupplierExist));
            });

            EditAllowedModulesCommand = new RelayCommand(async () =>
            {
                IsBusy = true;

                // Start with prepared root element, that normally is available after password change was made.
                string xData = SelectedSupplier.xAllowedModules;
                // Starts from an empty AllowedModules root element so that editXData always
                // receives well-formed XML.
                if (xData == null)
                {
                    // at this point, it should not be null, but we will create a base xml data if password was not set before.
                    xData = new XElement("AllowedModules").ToString();
                }

                string modifiedXData;
                try
                {
                    // An XmlException means the edited text did not parse. The command then stops
                    // without touching the supplier.
                    modifiedXData = await editXData(xData);
                }
                catch (XmlException)
                {
                    IsBusy = false;
                    return;
                }

                // An empty result means there were no changes or the user declined to save them.
                if (modifiedXData != "")
                {
                    string previousXData = SelectedSupplier.xAllowedModules;
                    SelectedSupplier.xAllowedModules = modifiedXData;
                    try
                    {
                        await producerService.UpdateSupplier(SelectedSupplier);
                    }
                    catch (EvvanorException)
                    {
                        // Puts back the earlier value, which may be null, so the object stays in
                        // step with the server after a failed update.
                        SelectedSupplier.xAllowedModules = previousXData;
                    }
                }

                // Raised on every path that reaches here, so the module text is re-read whether or
                // not the update succeeded.
                RaisePropertyChanged(nameof(AllowedModulesForSelectedSupplier));

                IsBusy = false;
            });

            GenerateSalesReportCommand = new RelayCommand(async () =>
            {
                IsBusy = true;

                // After each printout closes, the time-span selector opens again. The loop ends
                // only when the user cancels or fetching orders fails.
                while (true)
                {
                    TimeSpanSelectorModel tssm = new TimeSpanSelectorModel();

                    await navigationService.AwaitableNavigate("SharedViews/TimeSpanSelectorView.xaml", tssm, this.Key);

                    if (tssm.CanceledEdit)
                    {
                        IsBusy = false;
                        return;
                    }

                    List<BasePrintOutModel> pages = new List<BasePrintOutModel>();

                    IEnumerable<Order> result;

                    try
                    {
                        result = await producerService.GetOrdersForSalesReport(SelectedSupplier.ID, tssm.DateFrom, tssm.DateTo);
                    }
                    catch
                    {
                        IsBusy = false;
                        break;
                    }

                    pages.Add(new SuppliersSalesReportPrintOutModel(SelectedSupplier.InstitutionName, tssm.DateFrom, tssm.DateTo, result));

                    PrintOutModel pom = new PrintOutModel(pages, ReportType.None);

                    await navigationService.AwaitableNavigate("Views/PrintOutView.xaml", pom, this.Key);
                }
            });

            RemoveNoteCommand = new RelayCommand(async () =>
            {
                if (SelectedNote != null)
                {
                    if (await dialogService.ShowYesNoMessage("areYouSureToRemoveSelectedNote?", string.Empty, SelectedNote.Text) == DialogResponse.No)
                    {
                        return;
                    }
                    // The index is captured before removal so the next selection can stay near the
                    // removed note.
                    int selectedNoteIndex = NotesAboutSelectedSupplier.IndexOf(SelectedNote);
                    IsBusy = true;
                    try
                    {
                        await producerService.RemoveSupplierNote(SelectedSupplier.ID, SelectedNote);
                        NotesAboutSelectedSupplier.Remove(SelectedNote);
                        RaisePropertyChanged(nameof(AreThereAnyNotes));
                    }
                    catch (EvvanorException)
                    {
                        IsBusy = false;
                        return;
                    }
                    IsBusy = false;

                    // With notes [A, B, C], removing C at index 2 leaves a count of 2, which is
                    // not greater than 2, so index 1 (B) is selected. Removing A at index 0
                    // selects the new index 0, which is B. Removing the only note clears the
                    // selection.
                    if (!NotesAboutSelectedSupplier.Any())
                    {
                        SelectedNote = null;
                    }
                    else if (NotesAboutSelectedSupplier.Count() <= selectedNoteIndex)
                    {
                        SelectedNote = NotesAboutSelectedSupplier[selectedNoteIndex - 1];
                    }
                    else
                    {
                        SelectedNote = NotesAboutSelectedSupplier[selectedNoteIndex];
                    }
                }
            });

            // Passes the selected note object itself to the dialog, so edits may change it before
            // any commit. The reload after commit selects the first note again.
            EditNoteCommand = new RelayCommand(async () =>
            {
                IsLoadingNotes = true;
                if (SelectedNote != null)
                {
                    AddNoteModel model = new AddNoteModel();
                    model.Note = SelectedNote;
                    model.UserType = UserType.Supplier;
                    await navigationService.AwaitableNavigate("SharedViews/AddNoteView.xaml", model, this.Key);
                    if (model.Note != null)
                    {
                        try
                        {
                            await producerService.CommitSupplierNote(SelectedSupplier.ID, model.Note);
                            await refreshSelectedSupplierNotes();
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

            // Fills in the author from the logged-in producer before opening the dialog. A null
            // Note on return means nothing is saved.
            AddNoteCommand = new RelayCommand(async () =>
            {
                if (SelectedSupplier != null)
                {
                    AddNoteModel model = new AddNoteModel();
                    model.AuthorFirstName = producerService.LoggedInProducer.FirstName;
                    model.AuthorLastName = producerService.LoggedInProducer.LastName;
                    model.UserType = UserType.Supplier;
                    await navigationService.AwaitableNavigate("SharedViews/AddNoteView.xaml", model, this.Key);
                    if (model.Note != null)
                    {
                        try
                        {
                            await producerService.CommitSupplierNote(SelectedSupplier.ID, model.Note);
                            RaisePropertyChanged(nameof(AreThereAnyNotes));
                        }
                        catch (EvvanorException)
                        {
                            return;
                        }
                        // Runs only after a successful commit. The reload selects the first note
                        // in the returned list.
                        await refreshSelectedSupplierNotes();
                    }
                }
            });
        }

        /// <summary>
        /// Opens the XML in an external editor and waits for the edited text. Both versions are
        /// parsed and re-serialized before comparing, so edits that only change insignificant
        /// whitespace count as no change. Returns an empty string when nothing changed or the user
        /// answers No. A malformed edit throws XmlException, which the caller catches.
        /// </summary>
        private async Task<string> editXData(string xData)
        {
            string modified = await FilesComparer.OpenInVisualStudio(XElement.Parse(xData));
            if (XElement.Parse(xData).ToString() != XElement.Parse(modified).ToString())
            {
                if (await dialogService.ShowYesNoMessage("sav0", "dataHaveChanged") == DialogResponse.Yes)
                {
                    return modified;
                }
            }
            return "";
        }

        async void loadSuppliers()
        {
            // A supplier with an empty ID is treated the same as no selection, so no re-selection
            // is tried.
            string idOfSelectedSupplier = this.SelectedSupplier != null ? this.SelectedSupplier.ID : "";

            try
            {
                // Replacing the collection does not change SelectedSupplier. Selection is restored
                // below by marking the matching item.
                this.Suppliers = await producerService.GetSuppliers();
            }
            catch (EvvanorException)
            {
                return;
            }
            RaisePropertyChanged(nameof(AnySupplierExist));

            // Re-marks the supplier that was selected before the reload, matched by ID, if it is
            // still in the new list.
            if(idOfSelectedSupplier != "")
            {
                Supplier previouslySelected = Suppliers.FirstOrDefault(x => x.ID == idOfSelectedSupplier);
                if (previouslySelected != null)
                {
                    selectSupplier(previouslySelected);
                }
            }
        }

        /// <summary>
        /// Marks selection through each item's IsSelected flag and does not assign
        /// _selectedSupplier. It requires an item with the same ID to be in _suppliers.
        /// </summary>
        private void selectSupplier(Supplier supplier)
        {
            deselectSuppliers();

            // Search in collection for it, because 'supplier' parameter can be a new instance of User object, especially when it was created on server-side.
            _suppliers.FirstOrDefault(x => x.ID == supplier.ID).IsSelected = true;

            RaisePropertyChanged(nameof(SelectedSupplier));
            RaisePropertyChanged(nameof(AnySupplierExist));
        }

        /// <summary>
        /// Clears the flag on every item so that at most one is marked after selectSupplier runs.
        /// </summary>
        private void deselectSuppliers()
        {
            foreach (var item in _suppliers)
            {
                item.IsSelected = false;
            }
            RaisePropertyChanged(nameof(SelectedSupplier));
            RaisePropertyChanged(nameof(AnySupplierExist));
        }

        /// <summary>
        /// Builds a single printout page from the new supplier and opens the print view, waiting
        /// until it closes.
        /// </summary>
        private async Task printSupplierDetails(Supplier supplier)
        {
            List<BasePrintOutModel> pages = new List<BasePrintOutModel>();

            UserPasswordPrintOutModel _supplierPasswordPrintOutModel = new UserPasswordPrintOutModel(supplier, supplier.InstitutionName, "Evvanor Processing", "");

            pages.Add(_supplierPasswordPrintOutModel);

            PrintOutModel pom = new PrintOutModel(pages, ReportType.None);

            await navigationService.AwaitableNavigate("Views/PrintOutView.xaml", pom, Key);
        }

        /// <summary>
        /// Captures the supplier before the await and drops the reply if the selection changed
        /// meanwhile. If A is selected and then B before A's notes return, A's notes are discarded,
        /// and B's reload later sets and clears IsLoadingNotes.
        /// </summary>
        private async Task refreshSelectedSupplierNotes()
        {
            IsLoadingNotes = true;
            try
            {
                // With no supplier selected, the current notes collection is left as it is.
                if (SelectedSupplier != null)
                {
                    try
                    {
                        var supplier = SelectedSupplier;
                        var notes = await producerService.GetSupplierNotes(supplier.ID);
                        if (supplier != SelectedSupplier)
                            return;
                        NotesAboutSelectedSupplier = notes;
                    }
                    catch (EvvanorException)
                    {
                        IsLoadingNotes = false;
                        return;
                    }
                    // Runs only after notes were stored for the still-selected supplier.
                    SelectedNote = NotesAboutSelectedSupplier.FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                Common.Utility.ExceptionHandler.Handle(ex, "rSCN()", null, null, null, null, null, null, null, null);
            }
            IsLoadingNotes = false;
        }

        #region *** Extendabilities ***

        /// <summary>
        /// Explicit interface implementations that forward to the base view model's handlers.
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

        #endregion

        NavigationKeys IViewModel.Key => Key;
    }
}
