/*
 * Previews a printout of one or more pages and offers actions on it: configuring a multitest
 * report, exporting exportable pages to an Excel file, and adding one description to all
 * describable pages. Initialize takes a PrintOutModel and raises the four Is… flags, which are
 * computed from the model's pages on each read. Configuration and description navigate to another
 * view with a model object and read the results from that object once the awaited navigation
 * returns. Back and Finish both just navigate back.
 */
using System.Collections.Generic;

using Evvanor.VR.WebServicesClient.Server;
using Evvanor.Common;
using Evvanor.Common.Services;

using Evvanor.VR.Contracts;

using GalaSoft.MvvmLight.Command;
using Evvanor.VR.ViewModel.AppTherapist;
using Evvanor.Common.Utility;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.ViewModel.Helpers;

using System.Threading.Tasks;

using System.Linq;
using System;

namespace Evvanor.VR.ViewModel.ViewModels
{
    public class PrintOutViewModel : BaseViewModel, IViewModel
    {
        
        #region Members

        private INavigationService navigationService;
        private IDialogService dialogService;
        /// <summary>
        /// Holds the instance passed to Initialize; page settings and descriptions are changed in
        /// place on its page objects.
        /// </summary>
        private PrintOutModel _model;
        private Boolean _isBusy;

        #endregion Members

        #region Ctor

        /// <summary>
        /// This ctor needs to stay here so design tab in Visual Studio works properly.
        /// You can assign a fake VM to this data context.
        /// </summary>
        public PrintOutViewModel()
        {
            // Design-time path: the dialog service comes from InstanceFactory and the model is a
            // single fake password page; commands and navigation are not set.
            dialogService = InstanceFactory.GetInstance<IDialogService>();
            PatientPasswordPrintOutModel fpPrintOutModel = new PatientPasswordPrintOutModel(
                WebServicesClient.Server.Therapist.Fake(),
                WebServicesClient.Server.Patient.Fake(),
                "John Doe");
            PrintOutModel fakeModel = new PrintOutModel(new List<BasePrintOutModel>() { fpPrintOutModel });
            Model = fakeModel;
        }

        public PrintOutViewModel(INavigationService navigationService, IDialogService dialogService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            InitializeCommands();
            RegisterMe<PrintOutViewModel>(this);
        }

        #endregion Ctor

        #region Properties

        public String Title
        {
            get
            {
                return dialogService.GetText("preview");
            }
        }

        public String SubTitle
        {
            get { return String.Empty; }
        }

        public Boolean IsReportConfigurable
        {
            get
            {
                // True for any report type except None, though ConfigureReportCommand acts only on
                // MultiTest.
                if (Model != null && Model.ReportType != ReportType.None)
                    return true;
                return false;
            }
        }

        public Boolean IsReportExportable
        {
            get
            {
                if (Model != null)
                {
                    // True when at least one page allows data export; the same filter chooses the
                    // sheets in ExportDataToXLSCommand.
                    var pagesToExport = Model.Pages.Where(x => x.IsDataExportable);
                    if (pagesToExport.Any())
                        return true;
                }

                return false;
            }
        }

        public Boolean IsReportPrintable
        {
            get
            {
                // At least one page is required; an empty Pages list disables printing.
                if (Model != null && Model.Pages.Any())
                    return true;
                return false;
            }
        }

        public Boolean IsAddDescriptionEnable
        {
            get
            {
                if (Model != null)
                {
                    // Matches pages by interface, the same test AddDescriptionCommand makes with
                    // OfType.
                    var pagesWithDescription = Model.Pages.Where(x => x is IDescribablePrintOutModel);
                    if (pagesWithDescription.Any())
                        return true;
                }

                return false;
            }
        }

        #endregion Properties

        #region Commands

        public RelayCommand BackCommand { get; set; }

        public RelayCommand FinishCommnad { get; set; }

        public RelayCommand ConfigureReportCommand { get; set; }

        public RelayCommand ExportDataToXLSCommand { get; set; }

        public RelayCommand AddDescriptionCommand { get; set; }


        #endregion Commands

        #region State and Visuals

        public Boolean IsBusy
        {
            get
            {
                return _isBusy;
            }

            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        #endregion State and Visuals

        #region IViewModel Members

        public PrintOutModel Model
        {
            get
            {
                return _model;
            }
            set
            {
                _model = value;

                // Only "Model" is raised here, so the computed Is… flags refresh only when
                // Initialize raises them.
                RaisePropertyChanged("Model");
            }
        }

        public void Initialize(Object model, String visualStateName = null)
        {
            // Any other type, null included, throws.
            if (model is PrintOutModel)
            {
                Model = (PrintOutModel)model;

                RaisePropertyChanged("IsReportConfigurable");
                RaisePropertyChanged("IsReportExportable");
                RaisePropertyChanged("IsAddDescriptionEnable");
                RaisePropertyChanged("IsReportPrintable");
            }
            else
            {
                throw new EvvanorException("Invalid arguments when initializing patient password printout.");
            }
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
            get { return base.Key; }
        }

        #endregion IViewModel Members

        #region Private methods
        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () => {
                await navigationService.GoBack(base.Key);
            });

            FinishCommnad = new RelayCommand(async () =>
                {
                    await navigationService.GoBack(base.Key);
                });

            ConfigureReportCommand = new RelayCommand(async () =>
            {
                // Other report types, None included, leave the command without effect.
                switch (Model.ReportType)
                {
                    case ReportType.MultiTest:
                        await configureMultitestReport();
                        break;
                    default:
                        break;
                }
            });

            ExportDataToXLSCommand = new RelayCommand(() =>
            {
                // An empty path means the save dialog was dismissed, and nothing is written.
                var path = chooseFile();
                if (!string.IsNullOrEmpty(path))
                {
                    var pages = Model.Pages.Where(x => x.IsDataExportable);
                    List<IExcelSheet> sheets = new List<IExcelSheet>();
                    // One sheet per exportable page, in page order.
                    foreach (var page in pages)
                    {
                        sheets.Add(page.ExportData());
                    }

                    ExcelUtility excelCreator = new ExcelUtility(sheets, path);
                    excelCreator.CreateWorkbook();
                }
            });

            AddDescriptionCommand = new RelayCommand(async () =>
                {

                    // IsBusy is set only when there is something to describe.
                    var describableModelList = Model.Pages.OfType<IDescribablePrintOutModel>().ToList();
                    if (!describableModelList.Any())
                        return;
                    IsBusy = true;
                    await addDescriptionToReport(describableModelList);
                    IsBusy = false;
                });

        }

        private async Task configureMultitestReport()
        {
            IsBusy = true;

            // The first page is taken as the multitest page; because of as, a first page of
            // another type passes null to the configurator.
            MultitestPrintOutModel model = (Model.Pages.First()) as MultitestPrintOutModel;

            RaisePropertyChanged("Model");

            MultitestConfiguratorModel multitestModel = new MultitestConfiguratorModel(model);

            // Awaiting keeps this method paused until the configurator view returns, after which
            // multitestModel holds the user's choices.
            await navigationService.AwaitableNavigate("Views/MultitestConfiguratorView.xaml", multitestModel, base.Key);

            if (!multitestModel.CancelEdit)
            {
                // Each configured part's ShowPart is copied to every page: multitest pages switch
                // the matching series summary and chart, summary pages switch the matching series
                // in every phase. First throws when nothing matches, so each page must hold an
                // entry for every part.
                foreach (var part in multitestModel.Parts)
                {
                    foreach (var currentPage in Model.Pages)
                    {

                        if (currentPage is MultitestPrintOutModel)
                        {

                            MultitestPrintOutModel summaryPage = currentPage as MultitestPrintOutModel;

                            (currentPage as MultitestPrintOutModel).SeriesSummary.First(x => x.Type == part.Part.ToString()).ShowSummary = part.ShowPart;
                            // SeriesSummary types are strings compared with the part's name, while
                            // Summaries types are compared with the part value itself.
                            summaryPage.Summaries.First(x => x.Type == part.Part).ShowChart = part.ShowPart;
                        }
                        else if (currentPage is MultitestSummaryPrintOutModel)
                        {

                            foreach (var phase in (currentPage as MultitestSummaryPrintOutModel).PhaseSummaries)
                            {
                                phase.Series.First(x => x.Type == part.Part.ToString()).ShowSummary = part.ShowPart;
                            }
                        }
                    }
                }
            }

            // Raised again so bindings re-read the pages changed in place.
            RaisePropertyChanged("Model");

            IsBusy = false;
        }

        private async Task addDescriptionToReport(List<IDescribablePrintOutModel> describablePages)
        {
            // Pre-filled with the first page's description; author names are left empty.
            AddNoteModel addNoteModel = new AddNoteModel
            {
                AuthorFirstName = "",
                AuthorLastName = "",
                Note = new Note()
                {
                    Text = describablePages.First().PrintOutDescription
                },
                UserType = UserType.Therapist
            };

            await navigationService.AwaitableNavigate("SharedViews/AddNoteView.xaml", addNoteModel, AddNoteVisualStates.PlainNote.ToString(), base.Key);

            // A null Note leaves every page unchanged; otherwise the one text goes to all
            // describable pages.
            if (addNoteModel.Note == null)
                return;

            foreach (var page in describablePages)
            {
                page.PrintOutDescription = addNoteModel.Note.Text;
            }

        }

        private String chooseFile()
        {
            var saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.FileName = String.Empty;
            saveFileDialog.DefaultExt = ".xlsx"; // Default file extension
            saveFileDialog.Filter = "Files (.xlsx)|*.xlsx"; // Filter files by extension

            // ShowDialog returns a nullable bool; only an explicit true counts as a chosen file,
            // while false or null gives an empty string.
            var chosen = saveFileDialog.ShowDialog();

            if (chosen == true)
            {
                return saveFileDialog.FileName;
            }

            return string.Empty;
        }
        #endregion Private methods
    }
}
