/*
 * Lets the producer pick a brochure type and a language, builds the brochure's page models, and
 * then either opens a print-out view or renders WPF fixed documents that go to the system print
 * dialog or into XPS files. While it generates, it switches `dialogService.LanguageId` to the
 * chosen language and `sharedService.PanelType` to the panel the brochure describes, then restores
 * both. Choosing the synthetic "All" entry joins every other brochure into one document and
 * records each brochure's page range in an XML element. After a PDF is printed, the last rendered
 * model, kept in `_brochureModel`, decides whether `PDFSharpFunctions` adds table-of-contents
 * links.
 */
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppProducer;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.Helpers.Entities;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Xml.Linq;

namespace Evvanor.VR.ViewModel.AppProducer
{
    public class BrochuresViewModel : BaseViewModel, IViewModel
    {
        INavigationService navigationService;
        IDialogService dialogService;
        IProducerService producerService;
        ITherapistService therapistService;
        ISharedService sharedService;

        /// <summary>
        /// Fills the brochure and language lists only. With no `dialogService`, the languages fall
        /// back to the built-in pair, and no commands are created or registered here.
        /// </summary>
        public BrochuresViewModel()
        {
            Initialize(null);
        }

        /// <summary>
        /// Stores the services, creates the commands and registers the instance. The lists stay
        /// empty until `Initialize` is called.
        /// </summary>
        public BrochuresViewModel(INavigationService navigationService,
                                  IDialogService dialogService,
                                  IProducerService producerService,
                                  ITherapistService therapistService,
                                  ISharedService sharedService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.producerService = producerService;
            this.therapistService = therapistService;
            this.sharedService = sharedService;

            InitializeCommands();
            RegisterMe(this);
        }

        #region Properties
        public string Title { get { return "BROCHURES"; } }
        public string SubTitle { get { return string.Empty; } }
        #endregion Properties

        #region Commands
        public RelayCommand BackCommand { get; set; }
        public RelayCommand FinishCommand { get; set; }
        public RelayCommand PrintBrochureCommand { get; set; }
        #endregion Commands

        #region LongOperationsStatus
        bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }
        #endregion LongOperationsStatus

        #region ViewSpecificProperties
        Brochure _selectedBrochure;
        public Brochure SelectedBrochure { get { return _selectedBrochure; } set { _selectedBrochure = value; RaisePropertyChanged(nameof(SelectedBrochure)); } }

        string _selectedLanguage;
        public string SelectedLanguage { get { return _selectedLanguage; } set { _selectedLanguage = value; RaisePropertyChanged(nameof(SelectedLanguage)); } }

        /// <summary>
        /// Holds the page ranges of the combined "All" document.
        /// `ChangePanelsAndGenerateAllBrochuresData` fills it, and `CreateBrochure` sets it to null
        /// for a single brochure so that `SaveData` writes no data file.
        /// </summary>
        XElement _xAllBrochures;

        /// <summary>
        /// Holds the model most recently rendered by `ChangePanelsAndRenderBrochure`. For "All"
        /// this is the last brochure in the list, and `TransformBrochurePdf` reads it.
        /// </summary>
        BrochurePrintOutModel _brochureModel;

        ObservableCollection<Brochure> _availableBrochures;
        public ObservableCollection<Brochure> AvailableBrochures { get { return _availableBrochures; } set { _availableBrochures = value; RaisePropertyChanged(nameof(AvailableBrochures)); } }

        ObservableCollection<string> _availableLanguages;
        public ObservableCollection<string> AvailableLanguages { get { return _availableLanguages; } set { _availableLanguages = value; RaisePropertyChanged(nameof(AvailableLanguages)); } }

        #endregion ViewSpecificProperties

        #region Initialize
        /// <summary>
        /// Adds the synthetic "All" entry with id 0 at the end of the list, so the first selection
        /// is a real brochure unless `GetAllBrochures` returned none. `SelectedLanguage` becomes
        /// null when "en" is not among the languages.
        /// </summary>
        public void Initialize(object param, string visualStateName = null)
        {
            var availableBrochures = Brochure.GetAllBrochures();
            availableBrochures.Add(new Brochure("All", BrochureTypes.AllBrochures, 0));
            AvailableBrochures = availableBrochures;

            ObservableCollection<string> allLanguages;
            if (dialogService != null)
                allLanguages = new ObservableCollection<string>(dialogService.GetLanguages());
            else
                allLanguages = new ObservableCollection<string> { "en", "pl" };
            AvailableLanguages = allLanguages;

            SelectedBrochure = AvailableBrochures.FirstOrDefault();
            SelectedLanguage = AvailableLanguages.FirstOrDefault(e => e == "en");
        }
        #endregion Initialize

        #region InitializeCommands
        void InitializeCommands()
        {
            // Navigates back using this view model's navigation key.
            BackCommand = new RelayCommand(async () =>
            {
                await navigationService.GoBack(Key);
            });

            // Prints in the chosen language, then restores the previous `LanguageId`.
            // `Task.Delay(50)` yields before the long render so that the `IsBusy` change can reach
            // the view.
            PrintBrochureCommand = new RelayCommand(async () =>
            {
                string originalLanguage = dialogService.LanguageId;
                dialogService.LanguageId = SelectedLanguage;

                IsBusy = true;
                await Task.Delay(50);
                string path = await PrintBrochureToPdf();
                // `PrintBrochureToPdf` returns "" on failure, and the dialog may not produce a
                // file at the returned path, so the PDF is changed only when that file really
                // exists.
                if (File.Exists(path))
                    TransformBrochurePdf(path);
                IsBusy = false;

                dialogService.LanguageId = originalLanguage;
            });

            // Builds the page models without rendering them and passes them to the print-out view.
            // Any exception is shown as a message, and the panel is reset to Producer whether or
            // not generation succeeded.
            FinishCommand = new RelayCommand(async () =>
            {
                string originalLanguage = dialogService.LanguageId;
                dialogService.LanguageId = SelectedLanguage;

                try
                {
                    var brochureModel = await ChangePanelsAndGenerateSelectedBrochure();
                    await navigationService.AwaitableNavigate("Views/BrochurePrintOutView.xaml", brochureModel, Key);
                }
                catch (Exception ex)
                {
                    await dialogService.ShowMessage(ex.ToString(), "Brochure can't be generated");
                }
                finally
                {
                    sharedService.PanelType = UserType.Producer;
                }

                dialogService.LanguageId = originalLanguage;
            });
        }
        #endregion InitializeCommands

        #region PrintToXps
        /// <summary>
        /// Writes one XPS file per brochure into the dated folder; "All" means every real brochure
        /// in turn. The panel type is reset to Producer even after an error.
        /// </summary>
        async Task PrintBrochureToXps()
        {
            try
            {
                if (SelectedBrochure.Type == BrochureTypes.AllBrochures)
                {
                    //save all brochures
                    var brochures = AvailableBrochures.Where(brochure => !(brochure.Type == BrochureTypes.AllBrochures)).ToList();
                    foreach (var brochure in brochures)
                    {
                        var fixedDocument = await ChangePanelsAndRenderBrochure(brochure, SelectedLanguage);
                        await SaveBrochure(fixedDocument, brochure);
                    }
                }
                else
                {
                    //save selected brochure
                    var fixedDocument = await ChangePanelsAndRenderBrochure(SelectedBrochure, SelectedLanguage);
                    await SaveBrochure(fixedDocument, SelectedBrochure);
                }

                Messenger.Default.Send(BrochureMessengerInfos.BrochureGenerationNavigatingBack);
            }
            catch (Exception ex)
            {
                await dialogService.ShowMessage(ex.ToString(), "Problem");
            }
            finally
            {
                sharedService.PanelType = UserType.Producer;
            }
        }
        #endregion PrintToXps

        #region PrintToPdf
        /// <summary>
        /// Returns the intended PDF path, or "" if rendering or printing threw. The back-navigation
        /// message is sent only after printing succeeds.
        /// </summary>
        async Task<string> PrintBrochureToPdf()
        {
            string path = "";
            try
            {
                var documentPaginator = await CreateBrochure();
                path = SaveData(documentPaginator, SelectedBrochure, _xAllBrochures);
                Messenger.Default.Send(BrochureMessengerInfos.BrochureGenerationNavigatingBack);
            }
            catch (Exception ex)
            {
                await dialogService.ShowMessage(ex.Message, "reportCantBeGenerated");
                ExceptionHandler.Handle(ex, "PrintBrochureToPdf");
            }
            finally
            {
                sharedService.PanelType = UserType.Producer;
            }

            return path;
        }

        /// <summary>
        /// Chooses the paginator. "All" yields a sequence of per-brochure documents, while a single
        /// brochure yields one document and clears the page-range XML.
        /// </summary>
        private async Task<DocumentPaginator> CreateBrochure()
        {
            DocumentPaginator documentPaginator;
            if (SelectedBrochure.Type == BrochureTypes.AllBrochures)
            {
                FixedDocumentSequence fixedDocSeq = await ChangePanelsAndGenerateAllBrochuresData();
                documentPaginator = fixedDocSeq.DocumentPaginator;
            }
            else
            {
                FixedDocument doc = await ChangePanelsAndRenderBrochure(SelectedBrochure, SelectedLanguage);
                documentPaginator = doc.DocumentPaginator;
                _xAllBrochures = null;
            }

            return documentPaginator;
        }

        #endregion PrintToPdf

        #region Generate

        /// <summary>
        /// Builds the model, which may change the panel type, and remembers it for the later PDF
        /// transform before rendering its pages.
        /// </summary>
        async Task<FixedDocument> ChangePanelsAndRenderBrochure(Brochure brochure, string language)
        {
            var brochureModel = await ChangePanelAndGenerateBrochureModel(brochure, language);
            _brochureModel = brochureModel;
            return await RenderBrochure(brochureModel.Pages);
        }

        /// <summary>
        /// Used by the Finish command, which needs models and not rendered documents. "All" is
        /// expanded here because `ChangePanelAndGenerateBrochureModel` does not accept that type.
        /// </summary>
        async Task<BrochurePrintOutModel> ChangePanelsAndGenerateSelectedBrochure()
        {
            BrochurePrintOutModel brochureModel;
            if (SelectedBrochure.Type == BrochureTypes.AllBrochures)
            {
                brochureModel = await ChangePanelsAndGenerateAllBrochures();
            }
            else
            {
                brochureModel = await ChangePanelAndGenerateBrochureModel(SelectedBrochure, SelectedLanguage);
            }

            return brochureModel;
        }

        /// <summary>
        /// Renders each real brochure and appends its document to one sequence. Page ranges are
        /// zero-based and inclusive: brochures of 3 and 5 pages give start 0 end 2, then start 3
        /// end 7.
        /// </summary>
        async Task<FixedDocumentSequence> ChangePanelsAndGenerateAllBrochuresData()
        {
            var brochures = AvailableBrochures.Where(brochure => !(brochure.Type == BrochureTypes.AllBrochures)).ToList();
            FixedDocumentSequence fixedDocSeq = new FixedDocumentSequence();

            _xAllBrochures = new XElement("brochures");

            int pageCounter = 0;
            foreach (var brochure in brochures)
            {
                var fixedDocument = await ChangePanelsAndRenderBrochure(brochure, SelectedLanguage);

                _xAllBrochures.Add(
                    new XElement("brochure",
                        new XAttribute("name", brochure.GetName(SelectedLanguage)),
                        new XAttribute("id", brochure.Id),
                        new XAttribute("start", pageCounter),
                        new XAttribute("end", pageCounter + fixedDocument.Pages.Count - 1)));
                // Advances the counter after the XML entry is written, so the next brochure starts
                // right after this one's last page.
                pageCounter += fixedDocument.Pages.Count;

                DocumentReference docReference = new DocumentReference();
                docReference.SetDocument(fixedDocument);
                fixedDocSeq.References.Add(docReference);
            }
            return fixedDocSeq;
        }

        /// <summary>
        /// Combines the page models of every real brochure into one model that is tagged with the
        /// "All" selection. Each start is the page count before the brochure is added, and each end
        /// is that count plus the brochure's page count minus one.
        /// </summary>
        async Task<BrochurePrintOutModel> ChangePanelsAndGenerateAllBrochures()
        {
            var pages = new List<IBrochurePagePrintOutModel>();
            XElement xBrochures = new XElement("brochures");

            var brochures = AvailableBrochures.Where(brochure => !(brochure.Type == BrochureTypes.AllBrochures)).ToList();
            foreach (var brochure in brochures)
            {
                var brochureModel = await ChangePanelAndGenerateBrochureModel(brochure, SelectedLanguage);
                xBrochures.Add(
                    new XElement("brochure",
                        new XAttribute("name", brochure.GetName(SelectedLanguage)),
                        new XAttribute("id", brochure.Id),
                        new XAttribute("start", pages.Count),
                        new XAttribute("end", pages.Count + brochureModel.Pages.Count - 1)));
                pages.AddRange(brochureModel.Pages);
            }

            return new BrochurePrintOutModel(pages, SelectedBrochure, SelectedLanguage, xBrochures);
        }

        /// <summary>
        /// Maps a brochure type to its print-out model. Therapist, Admin and Distributor first
        /// switch `PanelType` so those pages reflect that panel, and callers reset it to Producer.
        /// Any other type, including "All", throws `ArgumentException`.
        /// </summary>
        async Task<BrochurePrintOutModel> ChangePanelAndGenerateBrochureModel(Brochure brochure, string language)
        {
            BrochurePrintOutModel brochureModel;
            switch (brochure.Type)
            {
                case BrochureTypes.Module:
                    brochureModel = await GenerateModuleBrochure(brochure, language);
                    break;
                case BrochureTypes.Patient:
                    brochureModel = new BrochurePatientPrintOutModel(language, dialogService, sharedService);
                    break;
                case BrochureTypes.LSManager:
                    brochureModel = new BrochureLocalServerManagerPrintOutModel(language, dialogService, sharedService);
                    break;
                case BrochureTypes.Therapist:
                    sharedService.PanelType = UserType.Therapist;
                    brochureModel = new BrochureTherapistPrintOutModel(language, dialogService, sharedService);
                    break;
                case BrochureTypes.Admin:
                    sharedService.PanelType = UserType.Admin;
                    brochureModel = new BrochureAdminPrintOutModel(language, dialogService, sharedService);
                    break;
                case BrochureTypes.Distributor:
                    sharedService.PanelType = UserType.Distributor;
                    brochureModel = new BrochureDistributorPrintOutModel(language, dialogService, sharedService);
                    break;
                default:
                    throw new ArgumentException("Presented brochure type is not supported");
            };
            return brochureModel;
        }

        /// <summary>
        /// Module pages are produced asynchronously by `GenerateModulePages` and must finish before
        /// the model is returned.
        /// </summary>
        async Task<BrochurePrintOutModel> GenerateModuleBrochure(Brochure brochure, string language)
        {
            var brochureModule = new BrochureModulePrintOutModel(brochure, language, dialogService, sharedService, therapistService);
            await brochureModule.GenerateModulePages();
            return brochureModule;
        }

        #endregion Generate

        #region Render

        /// <summary>
        /// Sizes in WPF device-independent units (1/96 inch), so a page is about 8.26 × 11.69
        /// inches. Pages are added first, then the view is asked to refresh, and only after that
        /// are plots ensured on each page visual. That order makes every page exist before its
        /// plots are handled.
        /// </summary>
        async Task<FixedDocument> RenderBrochure(List<IBrochurePagePrintOutModel> pages)
        {
            Size pageSize = new Size(792.96, 1122.24);
            var document = new FixedDocument();
            document.DocumentPaginator.PageSize = pageSize;

            foreach (var page in pages)
            {
                var pageContent = RenderHelpers.RenderPageContent(page, pageSize);
                // Pauses between pages so the dispatcher can process each rendered page.
                await Task.Delay(100);
                document.Pages.Add(pageContent);
            }
            await UpdateBrochure();

            for (var i = 0; i < document.DocumentPaginator.PageCount; i++)
            {
                RenderHelpers.EnsurePlots(document.DocumentPaginator.GetPage(i).Visual);
            }
            return document;
        }

        /// <summary>
        /// Asks the view, through the messenger, to update its visual state, then waits 200 ms for
        /// the update before plots are processed.
        /// </summary>
        async Task UpdateBrochure()
        {
            Messenger.Default.Send(BrochureMessengerInfos.BrochureGenerationVisualStateUpdateRequest);
            await Task.Delay(200);
        }

        #endregion Render

        #region SaveInXps

        /// <summary>
        /// Builds a path of the form "VAST.Rehab
        /// brochures/&lt;year&gt;_&lt;MM&gt;_&lt;dd&gt;/&lt;name&gt;_&lt;language&gt;" with no
        /// extension. Callers append ".xps" or ".pdf".
        /// </summary>
        string CreatePath(Brochure brochure)
        {
            string dir = CreateDirectory(System.IO.Path.Combine("VAST.Rehab brochures", CreateDateBasedFolderName(DateTime.Now)));
            string extendedName = CreateBrochureName(brochure);
            return System.IO.Path.Combine(dir, extendedName);
        }

        string CreateDirectory(string name)
        {
            return StaticHelpers.CreateDirectory(name);
        }

        /// <summary>
        /// Spaces become underscores, apostrophes are removed and the name is lower-cased. For
        /// example, "Therapist's Guide" in "en" gives "therapists_guide_en".
        /// </summary>
        string CreateBrochureName(Brochure brochure)
        {
            return $"{brochure.Name.Replace(" ", "_").Replace("'", "").ToLower()}" +
                   $"_{SelectedLanguage}";
        }

        /// <summary>
        /// Pads month and day to two digits, so month 3 becomes "03" and folder names sort by date.
        /// </summary>
        string CreateDateBasedFolderName(DateTime dt)
        {
            return $"{dt.Year}_{dt.Month:00}_{dt.Day:00}";
        }

        /// <summary>
        /// Waits 500 ms before writing, then saves to "&lt;path&gt;.xps". The same brochure and
        /// language on the same day reuse that path.
        /// </summary>
        async Task SaveBrochure(FixedDocument fixedDocument, Brochure brochure)
        {
            var path = CreatePath(brochure);
            var xpsPath = path + ".xps";
            await Task.Delay(500);

            SaveInXps(fixedDocument, xpsPath);
        }

        /// <summary>
        /// Opens the package with `OpenOrCreate`, so an existing file at that path is reopened
        /// rather than replaced. The XPS document is closed before the package is flushed and
        /// closed.
        /// </summary>
        void SaveInXps(FixedDocument fixedDocument, string absolutePath)
        {
            Package container = Package.Open(absolutePath, FileMode.OpenOrCreate);
            XpsDocument xpsDocument = new XpsDocument(container);
            XpsDocumentWriter xpsdw = XpsDocument.CreateXpsDocumentWriter(xpsDocument);
            xpsdw.Write(fixedDocument);
            xpsDocument.Close();

            container.Flush();
            container.Close();
        }
        #endregion SaveInXps

        #region SaveInCommonFormatPrinterDialog

        /// <summary>
        /// saving data to physical format using printer diallog
        /// </summary>
        /// <param name="documentPaginator"></param>
        /// <param name="brochure"></param>
        /// <param name="xBrochuresData"></param>
        string SaveData(DocumentPaginator documentPaginator, Brochure brochure, XElement xBrochuresData = null)
        {
            // The path is only placed on the clipboard, and `PrintDialog` is never given it. A
            // file appears there only if the chosen printer saves its output at that path, which
            // is why the caller checks `File.Exists`.
            var path = CreatePath(brochure) + ".pdf";
            Clipboard.SetText(path);

            PrintDialog printDialog = new PrintDialog();

            if (printDialog.ShowDialog() == true)
            {
                printDialog.PrintDocument(documentPaginator, "Brochure");

                // Runs only when the dialog is confirmed and "All" supplied page ranges. The XML
                // is written next to the PDF with "data" appended to the PDF path, for example
                // "x.pdfdata".
                xBrochuresData?.Save(path + "data");
            }
            return path;
        }

        void TransformBrochurePdf(string path)
        {
            TransformPdfAccordingToModel(path, _brochureModel);
        }

        /// <summary>
        /// Only models with a table of contents get links; other models leave the PDF untouched.
        /// The cast reads `_brochureModel`, which equals the argument when called through
        /// `TransformBrochurePdf`.
        /// </summary>
        void TransformPdfAccordingToModel(string path, BrochurePrintOutModel brochureModel)
        {
            if (brochureModel is BrochureWithTOCPrintOutModel)
            {
                BrochureWithTOCPrintOutModel model = _brochureModel as BrochureWithTOCPrintOutModel;
                PDFSharpFunctions.AddHyperlinks(path, model.TableOfContent);
            }
        }

        /// <summary>
        /// For each page that contains at least one "mediaGraphic" grid, saves the first such grid
        /// as a PNG named with the one-based page number as a prefix.
        /// </summary>
        void SaveScreenshotsAsImgs(DocumentPaginator documentPaginator)
        {
            for (int i = 0; i < documentPaginator.PageCount; i++)
            {
                var page = documentPaginator.GetPage(i).Visual;
                var screenshots = FindScreenshots(page);
                if (screenshots.Any())
                    SaveAsImageIfExists(screenshots, (i + 1).ToString());
            }
        }

        IEnumerable<Grid> FindScreenshots(Visual visual)
        {
            return RenderHelpers.FindVisualChildren<Grid>(visual, "mediaGraphic");
        }

        /// <summary>
        /// Skips the save when no model name can be found, so only screenshots that carry a model
        /// name become images.
        /// </summary>
        void SaveAsImageIfExists(IEnumerable<Grid> screenshots, string prefix)
        {
            var firstScrenshot = screenshots.FirstOrDefault();
            var name = GetScreenshotModelName(firstScrenshot);
            if (!string.IsNullOrWhiteSpace(name))
            {
                PrintToImage(firstScrenshot, prefix + " " + name);
            }
        }

        /// <summary>
        /// Returns "" when the data context, its page or its model name is missing. A data context
        /// of another type makes the cast throw. For example, model "M" with parameter "5" gives "M
        /// parameter = 5".
        /// </summary>
        string GetScreenshotModelName(Grid screenshot)
        {
            var dataContext = (BrochureScreenWithAnnotationsModel)screenshot.DataContext;
            if (dataContext == null)
                return "";
            if (dataContext.ScreenShotPage == null)
                return "";
            if (String.IsNullOrWhiteSpace(dataContext.ScreenShotPage.ModelName))
                return "";

            var name = dataContext.ScreenShotPage.ModelName;
            if (!String.IsNullOrWhiteSpace(dataContext.ScreenShotPage.ModelParameter))
                name += " parameter = " + dataContext.ScreenShotPage.ModelParameter;
            return name;
        }

        /// <summary>
        /// Renders the grid at its actual size (truncated to whole pixels) at 96 DPI, encodes it as
        /// PNG in memory, and reloads it with `System.Drawing` to save it into the Desktop
        /// "Screenshots" folder.
        /// </summary>
        void PrintToImage(Grid grid, string name)
        {
            RenderTargetBitmap bmp = new RenderTargetBitmap((int)grid.ActualWidth, (int)grid.ActualHeight, 96, 96, PixelFormats.Pbgra32);
            bmp.Render(grid);

            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bmp));
            MemoryStream memoryStream = new MemoryStream();
            encoder.Save(memoryStream);
            System.Drawing.Image image = System.Drawing.Image.FromStream(memoryStream);

            string dest = Path.Combine(CreateScreenshotsDirectory(), name + ".Png");
            image.Save(dest, ImageFormat.Png);
            memoryStream.Flush();
            memoryStream.Close();
        }

        string CreateScreenshotsDirectory()
        {
            string screenshotFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "Screenshots");
            if (!Directory.Exists(screenshotFolder))
            {
                Directory.CreateDirectory(screenshotFolder);
            }
            return screenshotFolder;
        }

        #endregion SaveInCommonFormatPrinterDialog

        #region IViewModel
        /// <summary>
        /// Explicit `IViewModel` members forward to the base view model's implementations.
        /// </summary>
        void IViewModel.OnNavigatedBack()
        {
            OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut()
        {
            OnNavigatingOut();
        }

        #region Property

        NavigationKeys IViewModel.Key
        {
            get { return Key; }
        }
        #endregion Property

        #endregion IViewModel

    }
}
