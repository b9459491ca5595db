namespace Evvanor.VR.ViewModel.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Controls;
    using Evvanor.Common.Services;
    using Evvanor.VR.Contracts;
    using Evvanor.VR.ViewModel.Helpers;
    using Evvanor.VR.ViewModel.Models;
    using Evvanor.VR.WebServicesClient.Server;
    using GalaSoft.MvvmLight.Command;

    /// <summary>
    /// ViewModel of the AddNote page.
    /// </summary>
    public class AddNoteViewModel : BaseViewModel, IViewModel
    {
        #region Fields

        private readonly INavigationService navigationService;
        private readonly IDialogService dialogService;
        private string _title;
        private string _subtitle;
        private bool _isBusy;
        private AddNoteModel _model;
        private string _text;
        private ObservableCollection<DateTime> _selectedDays;
        private bool _isMoreOptionsExpanded;

        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="AddNoteViewModel"/> class. This is for XAML designer.
        /// </summary>
        public AddNoteViewModel()
        {
            this.Model = new AddNoteModel()
            {
                Note = new Note()
                {
                    AuthorFirstName = "Johny",
                    AuthorLastName = "Cash",
                    Created = new DateTime(2000, 1, 1, 12, 0, 0),
                    LastUpdate = new DateTime(2001, 1, 1, 12, 0, 0)
                }
            };
            this.Text = "St Quentin I hate every inch of you";
            this.SelectedDays = new ObservableCollection<DateTime>()
            {
                new DateTime(2015, 3, 5),
                new DateTime(2015, 3, 4),
                new DateTime(2015, 3, 3),
                new DateTime(2015, 3, 2),
                new DateTime(2015, 3, 1),
                new DateTime(2015, 2, 28),
                new DateTime(2015, 2, 27),
                new DateTime(2015, 2, 26),
                new DateTime(2015, 2, 25),
                new DateTime(2015, 2, 24),
                new DateTime(2015, 2, 23),
                new DateTime(2015, 2, 22),
                new DateTime(2015, 2, 21),
                new DateTime(2015, 2, 20),
                new DateTime(2015, 2, 19),
                new DateTime(2015, 2, 18),
                new DateTime(2015, 2, 17),
                new DateTime(2015, 2, 16),
                new DateTime(2015, 2, 15)
            };
            this.IsMoreOptionsExpanded = true;
            this.Model.UserType = UserType.Patient;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AddNoteViewModel"/> class.
        /// </summary>
        /// <param name="navigationService">The navigation service.</param>
        /// <param name="dialogService">The dialog service.</param>
        public AddNoteViewModel(INavigationService navigationService, IDialogService dialogService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.InitializeCommands();
            RegisterMe(this);
        }

        #endregion

        #region Events

        /// <summary>
        /// Invoked when the add note view is initialized with existing note with selected days.
        /// </summary>
        public event NoteWithSelectedDaysLoaded NoteWithSelectedDaysLoaded;

        /// <summary>
        /// Invoked when the clear all selected days icon is clicked.
        /// </summary>
        public event ClearSelectedDaysClicked ClearSelectedDaysClicked;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the title.
        /// </summary>
        public string Title
        {
            get { return this._title; }
        }

        /// <summary>
        /// Gets the subtitle with the name of the creator of the note.
        /// </summary>
        public string SubTitle
        {
            get { return this._subtitle; }
        }

        /// <summary>
        /// Gets or sets the back command.
        /// </summary>
        public RelayCommand BackCommand { get; set; }

        /// <summary>
        /// Gets or sets the more options expand command.
        /// </summary>
        public RelayCommand ExpandMoreOptionsCommand { get; set; }

        /// <summary>
        /// Gets or sets the command which is invoked, when selected days in calendar change.
        /// </summary>
        public RelayCommand<SelectionChangedEventArgs> SelectedDaysChangedCommand { get; set; }

        /// <summary>
        /// Gets or sets the clear selected days command.
        /// </summary>
        public RelayCommand ClearSelectedDaysCommand { get; set; }

        /// <summary>
        /// Gets or sets the final command for adding or editing a note.
        /// </summary>
        public RelayCommand FinishCommand { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is busy.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return this._isBusy;
            }

            set
            {
                this._isBusy = value;
                this.RaisePropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Gets a value indicating whether a patient was subject of clinical analysis.
        /// </summary>
        public bool IsSubjectPatient
        {
            get { return this.Model != null && this.Model.UserType == UserType.Patient; }
        }

        /// <summary>
        /// Gets or sets the text of the note.
        /// </summary>
        public string Text
        {
            get
            {
                return this._text;
            }

            set
            {
                this._text = value;
                this.RaisePropertyChanged("Text");
            }
        }

        /// <summary>
        /// Gets or sets the model.
        /// </summary>
        /// <value>
        /// The model.
        /// </value>
        public AddNoteModel Model
        {
            get
            {
                return this._model;
            }

            set
            {
                this._model = value;
                this.RaisePropertyChanged("Model");
            }
        }

        /// <summary>
        /// Gets or sets the selected days.
        /// </summary>
        public ObservableCollection<DateTime> SelectedDays
        {
            get { return this._selectedDays ?? (this._selectedDays = new ObservableCollection<DateTime>()); }
            set
            {
                this._selectedDays = value;
                this.RaisePropertyChanged("SelectedDays");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether more options of calendar are expanded.
        /// </summary>
        public bool IsMoreOptionsExpanded
        {
            get
            {
                return this._isMoreOptionsExpanded;
            }

            set
            {
                this._isMoreOptionsExpanded = value;
                this.RaisePropertyChanged("IsMoreOptionsExpanded");
            }
        }

        /// <summary>
        /// Gets a value indicating whether any day is selected on calendar.
        /// </summary>
        public bool IsAnyDaySelected
        {
            get { return this.SelectedDays.Any(); }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Initializes the view model.
        /// </summary>
        /// <param name="addNoteModel">The add note model.</param>
        /// <param name="visualStateName">Name of the previous visual state. Used for visual states, which are only in one page, but not both or in a window.</param>
        public void Initialize(object addNoteModel, string visualStateName = null)
        {
            // set the model
            if (addNoteModel.GetType() != typeof(AddNoteModel))
            {
                throw new EvvanorException("Invalid arguments when initializing add note view model.");
            }

            this.Model = (AddNoteModel)addNoteModel;

            // in case of a new note
            if (this.Model.Note == null)
            {
                var now = DateTime.Now;
                this.Model.Note = new Note()
                              {
                                  AuthorFirstName = this.Model.AuthorFirstName,
                                  AuthorLastName = this.Model.AuthorLastName,
                                  Created = now,
                                  LastUpdate = now
                              };

                this.SelectedDays = new ObservableCollection<DateTime>();
                this.IsMoreOptionsExpanded = false;
                this._title = this.dialogService.GetText("addNot0");
            }
                
                // in case of editing an existing note
            else
            {
                // if the note has selected days, initialize them
                if (this.Model.Note.DaysAssignedTo.Any())
                {
                    this.IsMoreOptionsExpanded = true;
                    this.SelectedDays = new ObservableCollection<DateTime>(this.Model.Note.DaysAssignedTo);
                    this.NoteWithSelectedDaysLoaded?.Invoke();
                }
                else
                {
                    this.SelectedDays = new ObservableCollection<DateTime>();
                    this.IsMoreOptionsExpanded = false;
                }

                this._title = this.dialogService.GetText("editNote");
            }

            this.Text = this.Model.Note.Text;
            this._subtitle = this.Model.AuthorFirstName + " " + this.Model.AuthorLastName;
            this.RaisePropertyChanged("Model");
            this.RaisePropertyChanged("IsAnyDaySelected");
            this.RaisePropertyChanged("Title");
            this.RaisePropertyChanged("SubTitle");
            this.RaisePropertyChanged("IsSubjectPatient");
        }

        /// <summary>
        /// Handles the navigated back event.
        /// </summary>
        public void OnNavigatedBack()
        {
            if (this.IsAnyDaySelected)
            {
                this.NoteWithSelectedDaysLoaded?.Invoke();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Initializes the commands.
        /// </summary>
        private void InitializeCommands()
        {
            this.BackCommand = new RelayCommand(async () =>
                {
                    this.Model.Note = null;
                    await this.navigationService.GoBack(this.Key);
                });

            this.ExpandMoreOptionsCommand = new RelayCommand(() =>
                {
                    this.IsMoreOptionsExpanded = !this.IsMoreOptionsExpanded;
                });

            this.SelectedDaysChangedCommand = new RelayCommand<SelectionChangedEventArgs>(args =>
                {
                    foreach (DateTime item in args.RemovedItems)
                    {
                        this.SelectedDays.Remove(item);
                    }

                    foreach (DateTime item in args.AddedItems)
                    {
                        this.SelectedDays.Add(item);
                    }

                    this.RaisePropertyChanged("IsAnyDaySelected");
                });

            this.ClearSelectedDaysCommand = new RelayCommand(() =>
                {
                    this.SelectedDays = new ObservableCollection<DateTime>();
                    this.ClearSelectedDaysClicked?.Invoke();
                    this.RaisePropertyChanged("IsAnyDaySelected");
                });

            this.FinishCommand = new RelayCommand(async () =>
                {
                    this.Model.Note.Text = this.Text;
                    this.Model.Note.DaysAssignedTo = new ObservableCollection<DateTime>(this.SelectedDays);
                    this.Model.Note.LastUpdate = DateTime.Now;
                    await this.navigationService.GoBack(this.Key);
                });
        }

        #endregion
    }
}
