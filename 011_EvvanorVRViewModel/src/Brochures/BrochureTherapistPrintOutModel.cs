/*
 * Builds the therapist panel's printable user guide as an ordered list of brochure pages plus a
 * two-page table of contents. GenerateBrochurePages either fills the pages from the brochure XML
 * through BrochureFromXmlCreator or, when the inherited generateToXml flag is set, runs the
 * code-built sequence in GenerateBrochurePages_old and then SaveXml. In the code-built sequence
 * each section method registers a heading with AddSection, then adds screenshot or image pages
 * whose annotations and paragraphs are text keys resolved by GetBrochureText. Screenshot pages
 * pair a view class name and XAML path with a view model that the Fake* methods further down fill
 * with shared sample patients, notes, workouts and reports. All of this writes into the inherited
 * Pages, TableOfContent and PageNumber state, which is reset at the start of each build, and
 * InsertTOC has to run after every section has been added.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.ViewModel;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.ViewModel.ViewModels;
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel.AppAdmin;
using Evvanor.VR.ViewModel.AppTherapist;
using Evvanor.Common.Utility;
using Evvanor.VR.WebServicesClient._TrainingRoom;
using Evvanor.VR.Contracts;
using Evvanor.VR.ViewModel.PrintOuts.BrochuresPrintOutModels.BrochureFromXmlProviders;

namespace Evvanor.VR.ViewModel
{
 /// <summary>
 /// Supplies the therapist-specific settings (panel type, image folder, XML location, brochure
 /// definition) to the shared brochure base class. It also defines every section, screenshot and
 /// sample view model that the code-built path of the therapist guide uses.
 /// </summary>
 public class BrochureTherapistPrintOutModel : BrochurePanelUserPrintOutModel
 {
  /// <summary>
  /// Identifies this brochure to the base class as the therapist panel's guide.
  /// </summary>
  protected override UserType _panelName => UserType.THERAPIST;
  /// <summary>
  /// Relative folder of the static brochure images, such as the previewOn.jpg and controlMode1.jpg
  /// files used on the image pages below.
  /// </summary>
  protected override string PathToImageFolder => "../../Img/Others/Brochures/Screenshots/";
  /// <summary>
  /// Brochure XML location, resolved by PathProvider from the bare file name.
  /// </summary>
  protected override string XmlBrochurePath => PathProvider.GetXmlBrochurePath(@"BrochureTherapist.xml");
  /// <summary>
  /// Text keys that name the sample workouts. FakeWorkouts, FakeSelectedWorkoutTemplates and
  /// FakeWorkoutTemplates all read it, and FakeWorkouts indexes 0 and 1 directly, so the array
  /// needs at least two entries. As a field initializer it is assigned before any constructor body
  /// runs, so it is ready when the constructor calls GenerateBrochurePages.
  /// </summary>
  readonly string[] _selectedWorkoutNames = new[] {"upperLimbs", "lowerLimbs"};

  /// <summary>
  /// Passes every argument to the base class and then builds the pages at once, so a constructed
  /// instance already holds its complete Pages list and table of contents. xBrochuresData is
  /// optional and is only handed on to the base constructor.
  /// </summary>
  public BrochureTherapistPrintOutModel(string language, IDialogService dialogService, ISharedService sharedService, XElement xBrochuresData = null)
   : base(language, dialogService, sharedService, xBrochuresData)
  {
   GenerateBrochurePages();
  }

  /// <summary>
  /// Returns the base class result unchanged; the image pages below call it with a bare file name
  /// such as changeTask.jpg.
  /// </summary>
  public override TextImage GetImageForBrochure(string imageName)
  {
   return base.GetImageForBrochure(imageName);
  }

  /// <summary>
  /// Supplies the therapist brochure definition through the static factory on Brochure.
  /// </summary>
  protected override Brochure CreateBrochure()
  {
   return Brochure.GetTherapistBrochure();
  }

  /// <summary>
  /// Rebuilds Pages and TableOfContent from scratch on every call. With generateToXml set, it
  /// builds every page in code and then saves the result as XML. Otherwise BrochureFromXmlCreator
  /// fills the pages, and the two table-of-contents pages are inserted afterwards.
  /// </summary>
  public override void GenerateBrochurePages()
  {
   if (generateToXml)
   {
    // Produces the full page list, title page and table of contents included, before SaveXml runs,
    // so the saved XML reflects the complete brochure.
    GenerateBrochurePages_old();
    SaveXml();
   }
   else
   {
    // Both collections are replaced rather than cleared, so a repeated call never keeps pages or
    // entries from an earlier build.
    Pages = new List<IBrochurePagePrintOutModel>();
    TableOfContent = new TableOfContent();
    // Content numbering starts at 4, leaving three positions ahead of it: the page at index 0,
    // plus the two table-of-contents pages that InsertTOC later places at indexes 1 and 2.
    PageNumber = 4;
    // The creator is handed this model and fills its pages. It has to finish before InsertTOC,
    // because the table of contents is only complete once every section has been registered.
    BrochureFromXmlCreator brochureFromXmlCreator = new BrochureFromXmlCreator(this);
    brochureFromXmlCreator.FillPrintOutModelPages();
    // Splits the collected entries into two pages and inserts them at index 1. That needs the full
    // entry list and at least one page already in Pages, because List.Insert throws when the index
    // is greater than the count.
    InsertTOC();
   }

  }  


  /// <summary>
  /// Builds the whole guide in code, in reading order. The call order fixes both the page order and
  /// the table-of-contents order. The page numbers hard-coded in the LinkTo methods point at pages
  /// this sequence produces, so adding, removing or moving a page ahead of a target shifts what
  /// those links refer to.
  /// </summary>
  protected void GenerateBrochurePages_old()
  {
   Pages = new List<IBrochurePagePrintOutModel>();
   TableOfContent = new TableOfContent();
   // The title page is added before PageNumber is set to 4, so it becomes the first element of
   // Pages and sits outside the content numbering.
   TitlePage();
   PageNumber = 4;
   // Formal texts are added only when not generating XML. GenerateBrochurePages calls this method
   // only with generateToXml set, so on that path they are left out.
   if (!generateToXml)
   {
    AddFormalTexts();
   }
   // A first-level heading adds no page of its own; its pages come from the section methods that
   // follow. For the sub-sections added inside each section method, the third argument always
   // equals the number of pages that method goes on to add, for example 10 in
   // CreatingWorkoutTemplate and 8 in ChangeParametersDuringTraining.
   AddSection("introduction", TOCLevels.First, 1, false);
   WhatIsVRTFor();
   HowToInstallVRT();
   HowToLogInVRT();
   AddSection("tips", TOCLevels.First, 1, false);
   AdaptUserInterface();
   EditTherapistAccount();
   AddSection("data", TOCLevels.First, 1, false);
   AddSection("patientsAccounts", TOCLevels.Second, 1, false);
   CreatePatientsAccount();
   SuspendPatientsAccount();
   MarkedPatient();
   CreatingNotes();
   AddSection("workoutTemplates", TOCLevels.Second, 1, false);
   ManageWorkoutTemplates();
   CreatingWorkoutTemplate();
   EditWorkoutTemplate();
   AddSection("trainingPlans", TOCLevels.Second, 1, false);
   ManageTrainingPlans();
   CreatingTrainingPlan();
   AddSection("researches", TOCLevels.Second, 1, false);
   ManageResearches();
   CreatingResearch();
   AddSection("functionalities", TOCLevels.First, 1, false);
   AddSection("workouts", TOCLevels.Second, 1, false);
   SingleTraining();
   RepeatMostRecent();
   ScheduleWorkout();
   ScheduleTrainingPlan();
   AddSection("calendar", TOCLevels.Second, 1, false);
   ManageCalendar();
   AddSection("trainingRoom", TOCLevels.Second, 1, false);
   ControlMultipleDevices();
   VerifyTheCorrectnessOfTheExercises();
   ChangeParametersDuringTraining();
   LogInOrLogOutPatient();
   TurnOffAllAvailableDevices();
   AddSection("reports", TOCLevels.Second, 1, false);
   AnalyzeEvaluationResults();
   ManageReports();
   PrintReportForPatient();
   HomeTherapy();
   AddSection("troubleshooting", TOCLevels.First, 1, false);
   ErrorLogs();
   // Runs after the last section, so every entry that AddSection has collected is split across the
   // two table-of-contents pages.
   InsertTOC();
  }

  /// <summary>
  /// Multiplies a coordinate by 1.95 and truncates toward zero through the int cast. Annotations
  /// mix these scaled values with plain numbers. For example, c(174) gives 339 (339.3 truncated),
  /// c(20) gives 39 and c(642) gives 1251 (1251.9 truncated).
  /// </summary>
  private int c(double coord)
  {
   return ((int)(coord * 1.95));
  }

  private void TitlePage()
  {
   // Adds the title page from the therapistsGuide text key, with a fixed string as the second
   // argument.
   InsertTitlePage("therapistsGuide", "2018.2");
  }

  /// <summary>
  /// Splits the collected entries while keeping their order: the first MaxNoLines entries go to the
  /// first page and all later ones to the second. With a MaxNoLines of 30 and 45 entries, for
  /// instance, the pages get 30 and 15 lines; with 20 entries the second page is empty.
  /// </summary>
  private void InsertTOC()
  {
   TableOfContent toc1 = new TableOfContent();
   TableOfContent toc2 = new TableOfContent();
   int count = 0;
   foreach (var el in TableOfContent.Elements)
   {
    if (count < BrochureWithTOCPrintOutModel.MaxNoLines)
    {
     toc1.Add(el.Name, el.PageNr, el.Level);
    }
    else
    {
     toc2.Add(el.Name, el.PageNr, el.Level);
    }
    count++;
   }
   // Both pages are always inserted, even when the second is empty. The second page goes in at
   // index 1 first; inserting the first page at index 1 then pushes it to index 2, so both end up
   // in reading order right after the page at index 0.
   Pages.Insert(1, new BrochureTOCPrintOutModel(toc2));
   Pages.Insert(1, new BrochureTOCPrintOutModel(toc1));
  }

  /// <summary>
  /// Every section method follows one pattern. AddSection registers the heading with its level and
  /// page count, then each AddImagePage or AddScreenShotPage call adds one page. AddImagePage takes
  /// the annotations, the images, the paragraphs and a final null.
  /// </summary>
  private void WhatIsVRTFor()
  {
   AddSection("whatIsVRTFor", TOCLevels.Second, 1, false);
   // An image page with an empty annotation list: one static image and one paragraph.
   AddImagePage(new List<ScreenshotAnnotation>(), new List<IText> { GetImageForBrochure("therapistPanelPresentation1.jpg") }, new List<IText> { new TextParagraph(GetBrochureText("whatIsVRTPforInfo")) }, null);
  }

  private void HowToInstallVRT()
  {
   AddSection("howInstallVRTP", TOCLevels.Second, 1, false);
   // A text-only page: two paragraphs separated by blank lines, then a heading and four list
   // items, each built from a text key; the two trailing arguments are null.
   AddTextPage((new List<IText>
   {
    new TextParagraph(GetBrochureText("howToInstallInfo")),
    new TextBlankLine(),
    new TextParagraph(GetBrochureText("hardwareVRTPNet")),
    new TextBlankLine(),
    new TextH1(GetBrochureText("hardwareRequirementsForVRTP")),
    new TextBlankLine(),
    new TextLi(GetBrochureText("windows8Suggested")),
    new TextLi(GetBrochureText("intelOrBetter")),
    new TextLi(GetBrochureText("4gbRamOrMore")),
    new TextLi(GetBrochureText("optionallyTouchScreen"))
   }), null, null);
  }

  private void HowToLogInVRT()
  {
   AddSection("howToLogInVRT", TOCLevels.Second, 1, false);
   // AddScreenShotPage takes the rendered screen, a screen name, a visual state string (empty
   // here), the annotations, the page paragraphs and two further arguments, here null. Each
   // annotation takes an x and a y position, a third number, a label string and its text.
   AddScreenShotPage(FakeLogin(), "FakeLogin", "", new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(1050, 400, 120, "1", GetBrochureText("howToLogInVRTLoginCheckbox")),
    new ScreenshotAnnotation(610, 350, 270, "2", GetBrochureText("howToLogInVRTRecentLogins"))
   }, new List<IText>
   {
    new TextParagraph(GetBrochureText("loggingIn11"))
   }, null, null);
  }

  private void AdaptUserInterface()
  {
   AddSection("adaptUserInterface", TOCLevels.Second, 2, false);
   // The first of the two pages announced by AddSection: the dashboard with one annotation and one
   // paragraph.
   AddScreenShotPage(FakeTherapistDashboard(), "FakeTherapistDashboard", "", new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(1100, 30, -135, "1", GetBrochureText("adjustScaling12"))
   }, new List<IText>
   {
    new TextParagraph(GetBrochureText("adjustScaling11"))
   }, null, null);
   // The same dashboard view, rendered by FakeSettings with the settings popup open. It carries
   // five annotations and no paragraph, since all three trailing arguments are null.
   AddScreenShotPage(FakeSettings(), "FakeSettings", "", new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(670, 320, 45, "1", GetBrochureText("adjustScaling21")),
    new ScreenshotAnnotation(390, 420, 300, "2", GetBrochureText("adjustScaling22")),
    new ScreenshotAnnotation(390, 450, 240, "3", GetBrochureText("adjustScaling23")),
    new ScreenshotAnnotation(580, 520, 215, "4", GetBrochureText("adjustScaling24")),
    new ScreenshotAnnotation(700, 520, 145, "5", GetBrochureText("adjustScaling25")),
   }, null, null, null);
  }

  private void EditTherapistAccount()
  {
   AddSection("editTherapistAccount", TOCLevels.Second, 2, false);
   // The shorter overload takes only the screen, the name, the visual state and the annotations;
   // the pages that use it have no paragraph.
   AddScreenShotPage(FakeTherapistDashboard(), "FakeTherapistDashboard", "", new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(235, 250, 270, "1", GetBrochureText("therapistAccountManageAccount"))
   });
   // The manager view is rendered in its Edit state. The same string is passed to the screenshot
   // and as the page's state argument. Positions mix c-scaled values with _yButtons, the shared y
   // value used for annotations that describe buttons such as change password and save.
   AddScreenShotPage(FakeTherapistManager("Edit"), "FakeTherapistManager", "Edit", new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(c(174), c(45), 45, "1", GetBrochureText("editTherapistAccountPersonalData")),
    new ScreenshotAnnotation(c(215), c(96), 90, "2", GetBrochureText("editTherapistAccountLanguage")),
    new ScreenshotAnnotation(c(215), c(115), 135, "3", GetBrochureText("editTherapistAccountLanguage")),
    new ScreenshotAnnotation(c(157), c(165), 180, "4", GetBrochureText("editTherapistAccountContact")),
    new ScreenshotAnnotation(c(20), _yButtons, -45, "5", GetBrochureText("editTherapistAccountChangePassword")),
    new ScreenshotAnnotation(c(633), _yButtons, 45, "6", GetBrochureText("editTherapistAccountSaveButton"))
   });
  }

  private void CreatePatientsAccount()
  {
   AddSection("createPatientsAccount", TOCLevels.Third, 2, false);
   // FakePatientsSimple renders the patient list with one selected patient and that patient's
   // sample alerts, note and workout days.
   AddScreenShotPage(FakePatientsSimple(), "FakePatientsSimple", "", new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(100, _yButtons, 45, "1", GetBrochureText("creatingPatients12")),
   }, new List<IText>
   {
    new TextParagraph(GetBrochureText("creatingPatients11"))
   }, null, null);
   // The patient manager in its Create state, with annotations numbered 1 to 3, two of them placed
   // at the shared button height.
   AddScreenShotPage(FakePatientManager("Create"), "FakePatientManager", "Create", new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(520, 200, 315, "1", GetBrochureText("creatingPatients13")),
    new ScreenshotAnnotation(1125, _yButtons, -45, "2", GetBrochureText("creatingPatientsHRZone")),
    new ScreenshotAnnotation(1265, _yButtons, 45, "3", GetBrochureText("creatingPatients14")),
   }, new List<IText>
   {
    new TextParagraph(GetBrochureText("creatingPatients21"))
   }, null, null);
  }

  private void SuspendPatientsAccount()
  {
   AddSection("suspendPatientsAccount", TOCLevels.Third, 2, false);
   AddScreenShotPage(FakePatientsSimple(), "FakePatientsSimple", "", new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(1135, _yButtons, 45, "1", GetBrochureText("suspendingPatients12"))
   }, new List<IText>
   {
    new TextParagraph(GetBrochureText("suspendingPatients11"))
   }, null, null);
   // Rendered from a view model in which the sample patient's IsSuspended flag is set.
   AddScreenShotPage(FakePatientsSuspended(), "FakePatientsSuspended", "", new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(150, 660, 45, "1", GetBrochureText("suspendingPatients22")),
    new ScreenshotAnnotation(1140, _yButtons, 45, "2", GetBrochureText("suspendingPatients23"))
   }, new List<IText>
   {
    new TextParagraph(GetBrochureText("suspendingPatients21"))
   }, null, null);
  }

  private void MarkedPatient()
  {
   AddSection("markedPatient", TOCLevels.Third, 1, false);
   // FakePatients uses the default PatientsViewModel with only its first patient renamed, unlike
   // the hand-built two-patient list behind FakePatientsSimple.
   AddScreenShotPage(FakePatients(), "FakePatients", "", new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(200, 150, 45, "1", GetBrochureText("markedPatient13")),
    new ScreenshotAnnotation(450, 110, 45, "2", GetBrochureText("markedPatient14")),
    new ScreenshotAnnotation(1050, 110, 315, "3", GetBrochureText("markedPatient15")),
   }, new List<IText>
   {
    new TextParagraph(GetBrochureText("markedPatient11")),
    new TextParagraph(GetBrochureText("markedPatient12"))   
   }, null, null);
  }

  private void CreatingNotes()
  {
   AddSection("creatingNotes", TOCLevels.Third, 2, false);
   // Two markers share the label 1. The first has empty text, so only the second adds a
   // description.
   AddScreenShotPage(FakePatientsSimple(), "FakePatientsSimple", "", new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(1218, 218, 135, "1", ""),
    new ScreenshotAnnotation(1200, _yButtons, 45, "1", GetBrochureText("creatingNotes12")),
   }, new List<IText>
   {
    new TextParagraph(GetBrochureText("creatingNotes11"))
   }, null, null);
   // The add-note view with the sample note text and today's date selected.
   AddScreenShotPage(FakeAddNote(), "FakeAddNote", "", new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(710, 300, 90, "1", GetBrochureText("creatingNotesCalendar")),
    new ScreenshotAnnotation(1230, _yButtons, 45, "2", GetBrochureText("creatingNotes22")),
   }, new List<IText>
   {
    new TextParagraph(GetBrochureText("creatingNotes21"))
   }, null, null);
  }

  private void ManageWorkoutTemplates()
  {
   AddSection("manageWorkoutTemplates", TOCLevels.Third, 2, false);
   AddScreenShotPage(FakeTherapistDashboard(), "FakeTherapistDashboard", "", new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(1000, 180, 45, "1", GetBrochureText("creatingWT1Ann1"))
   }, new List<IText>
   {
    new TextParagraph(GetBrochureText("creatingWT1"))
   }, null, null);
   // Visual states are enum names converted with ToString, so the view model, the screenshot and
   // the page all receive the same state string.
   AddScreenShotPage(FakeWorkoutTemplateSelector(WorkoutTemplateSelectorViewStates.Lister.ToString()), "FakeWorkoutTemplateSelector",
    WorkoutTemplateSelectorViewStates.Lister.ToString(), new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(1200, 90, 135, "1", GetBrochureText("manageWorkoutTemplatesMineTab")),
    new ScreenshotAnnotation(c(322), c(57), 45, "2", GetBrochureText("manageWorkoutTemplatesRemove")),
    new ScreenshotAnnotation(c(168), c(306), 90, "3", GetBrochureText("manageWorkoutTemplatesEdit")),
    new ScreenshotAnnotation(1215, _yButtons, 45, "4", GetBrochureText("manageWorkoutTemplatesCreateNew"))
   }, new List<IText>
   {
    new TextParagraph(GetBrochureText("creatingWT2"))
   }, null, null);
  }

  private void CreatingWorkoutTemplate()
  {
   AddSection("creatingWorkoutTemplates", TOCLevels.Third, 10, false);
   // Ten pages follow, matching the count given to AddSection. The first paragraph always joins
   // its three parts with commas in both modes; the helpers called inside it add their own
   // separators depending on generateToXml.
   AddScreenShotPage(FakeWorkoutGenerator(WorkoutGeneratorVisualStates.CreateNew.ToString()), "FakeWorkoutGeneratorAlfaPlatform", WorkoutGeneratorVisualStates.CreateNew.ToString(), new List<ScreenshotAnnotation>()
   {
   }, new List<IText>()
   {
    new TextParagraph(GetBrochureText("creatingWorkoutTemplateWorkoutGeneratorIntroduction") + "," + WorkoutGeneratorDescription() + "," + YouCanUseBuildYourOwnButton()),
    new TextParagraph(GetBrochureText("workoutGeneratorInfo2"))
   }, null, null);
   // The shared first-page list is labelled 2 to 12, so the device-button annotation labelled 1 is
   // inserted at index 0 to complete the numbering. Each call returns a new list, so this insert
   // does not affect SingleTraining, which uses the same helper.
   var standardAnnotationWOGdesriptionPage1 = WorkoutGeneratorStandardKinectDescriptionPage1();
   standardAnnotationWOGdesriptionPage1.Insert(0, new ScreenshotAnnotation(110, 90, 0, "1", CreatingWorkoutTemplateWorkoutGeneratorDeviceButton() ));
   // The page's annotations are the whole of its content; no paragraph is passed.
   AddScreenShotPage(FakeWorkoutGenerator(WorkoutGeneratorVisualStates.CreateNew.ToString()), "FakeWorkoutGeneratorAlfaPlatform", WorkoutGeneratorVisualStates.CreateNew.ToString(), standardAnnotationWOGdesriptionPage1);
  // The shared second-page list is labelled 13 to 16; this section appends 17 and 18 for its two
  // buttons.
  var standardAnnotationWOGdesriptionPage2 = WorkoutGeneratorStandardKinectDescriptionPage2();
   standardAnnotationWOGdesriptionPage2.Add(new ScreenshotAnnotation(c(567), _yButtons, 0, "17", WorkoutGeneratorBuildYourOwnButton()) );
   standardAnnotationWOGdesriptionPage2.Add(new ScreenshotAnnotation(c(642), _yButtons, 45, "18", WorkoutGeneratorGenerateButton()));
   AddScreenShotPage(FakeWorkoutGenerator(WorkoutGeneratorVisualStates.CreateNew.ToString()), "FakeWorkoutGeneratorAlfaPlatform", WorkoutGeneratorVisualStates.CreateNew.ToString(), standardAnnotationWOGdesriptionPage2);
   // FakeDeviceSelector takes the hardware type as its enum name and parses it back before
   // building the view model.
   AddScreenShotPage(FakeDeviceSelector(HardwareType.AlphaPlatform.ToString()), "FakeDeviceSelector", HardwareType.AlphaPlatform.ToString(), new List<ScreenshotAnnotation>()
   {
    new ScreenshotAnnotation(1245, _yButtons, 45, "1", GetBrochureText("creatingWorkoutTemplateChoosingAlpha")),
   }, new List<IText>()
   {
    new TextParagraph(GetBrochureText("devicesInfo") )
   }, null, null);
   // Uses the generator view model built for the alpha platform hardware alone, unlike
   // FakeWorkoutGenerator, which combines several hardware flags. The page name string is the same
   // on both.
   AddScreenShotPage(FakeWorkoutGeneratorAlfaPlatform(WorkoutGeneratorVisualStates.CreateNew.ToString()), "FakeWorkoutGeneratorAlfaPlatform", WorkoutGeneratorVisualStates.CreateNew.ToString(), new List<ScreenshotAnnotation>()
   {
   }, new List<IText>()
   {
    new TextParagraph(GeneratorWithAlphaPlatformInfo()),
    new TextParagraph(GetBrochureText("workoutGeneratorInfo2") )
   }, null, null);
   // Three annotations on the alpha platform generator. Their labels restart at 1, and the two
   // button texts reuse the same helpers as the standard generator page.
   AddScreenShotPage(FakeWorkoutGeneratorAlfaPlatform(WorkoutGeneratorVisualStates.CreateNew.ToString()), "FakeWorkoutGeneratorAlfaPlatform", WorkoutGeneratorVisualStates.CreateNew.ToString(), new List<ScreenshotAnnotation>()
   {
    new ScreenshotAnnotation(c(584), c(197), 90, "1", GetBrochureText("alphaPlatformFullBodyCM")),
    new ScreenshotAnnotation(c(642), _yButtons, 45, "2", WorkoutGeneratorGenerateButton()),
    new ScreenshotAnnotation(c(567), _yButtons, 0, "3", WorkoutGeneratorBuildYourOwnButton()),
   });
   // The device selector again, this time parsed to the Kinect1 value, with a different annotation
   // text.
   AddScreenShotPage(FakeDeviceSelector(HardwareType.Kinect1.ToString()), "FakeDeviceSelector", HardwareType.Kinect1.ToString(), new List<ScreenshotAnnotation>()
   {
    new ScreenshotAnnotation(1245, _yButtons, 45, "1", GetBrochureText("creatingWorkoutTemplateChoosingDevice")),
   }, new List<IText>()
   {
    new TextParagraph(GetBrochureText("devicesInfo") )
   }, null, null);
   // The annotation list is empty, so the page shows the segment creator with two paragraphs only.
   AddScreenShotPage(FakeWorkoutSegmentCreator(), "FakeWorkoutSegmentCreator", "", new List<ScreenshotAnnotation>()
   {
  
   }, new List<IText>()
   {
    new TextParagraph(GetBrochureText("segmentCreatorInfo1")),
    new TextParagraph(GetBrochureText("segmentCreatorInfo2") )
   });
   // The same segment creator screen with five annotations and no paragraph.
   AddScreenShotPage(FakeWorkoutSegmentCreator(), "FakeWorkoutSegmentCreator", "", new List<ScreenshotAnnotation>()
   {
    new ScreenshotAnnotation(c(20), _yButtons, -45, "1", GetBrochureText("segmentCreatorFilter")),
    new ScreenshotAnnotation(350, 200, 45, "2", GetBrochureText("segmentCreatorSelectedTask")),
    new ScreenshotAnnotation(1100, 80, 315, "3", GetBrochureText("segmentCreatorSettings")),
    new ScreenshotAnnotation(1130, 650, 45, "4", GetBrochureText("segmentCreatorAddToSegment")),
    new ScreenshotAnnotation(1240, _yButtons, 45, "5", GetBrochureText("segmentCreatorCreate"))
   });
   // The label 4 appears on two annotations with the same text key, at two different positions.
   // Labels 3 to 6 share the button height and the same third value of -30.
   AddScreenShotPage(FakeWorkoutTemplate(WorkoutTemplateVisualStates.EditAndSaveState.ToString()), "FakeWorkoutTemplate", WorkoutTemplateVisualStates.EditAndSaveState.ToString(), new List<ScreenshotAnnotation>()
   {
    new ScreenshotAnnotation(70, 100, 135, "1", GetBrochureText("creatingWTSaveTemplateEvaluationSegment")),
    new ScreenshotAnnotation(650, 70, 45, "2", GetBrochureText("creatingWTSaveTemplateNormalSegment")),
    new ScreenshotAnnotation(20, _yButtons, -30, "3", GetBrochureText("creatingWTSaveTemplateAdd")),
    new ScreenshotAnnotation(c(68), _yButtons, -30, "4", GetBrochureText("creatingWTSaveTemplateAdd")),
    new ScreenshotAnnotation(c(646), c(105), 45, "4", GetBrochureText("creatingWTSaveTemplateAdd")),
    new ScreenshotAnnotation(c(115), _yButtons, -30, "5", GetBrochureText("creatingWTSaveTemplatePlusMinusButtons")),
    new ScreenshotAnnotation(c(185), _yButtons, -30, "6", GetBrochureText("creatingWTSaveTemplateRemove")),
    new ScreenshotAnnotation(1230, _yButtons, 45, "7", GetBrochureText("creatingWTSaveTemplateSave"))
   }, new List<IText>()
   {
    new TextParagraph(GetBrochureText("creatingWTSaveTemplateInfo"))
   },null,null );
  }

  private void EditWorkoutTemplate()
  {
   AddSection("editWorkoutTemplates", TOCLevels.Third, 1, false);
   // FakeWorkoutTemplateOpenedMenu renders the template view with OpenMoreOptionsMenu set, so the
   // three menu entries can be annotated.
   AddScreenShotPage(FakeWorkoutTemplateOpenedMenu(WorkoutTemplateVisualStates.EditAndSaveState.ToString()), "FakeWorkoutTemplateOpenedMenu",
    WorkoutTemplateVisualStates.EditAndSaveState.ToString(), new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(c(653), c(363), 45, "1", GetBrochureText("saveAsDots")),
    new ScreenshotAnnotation(c(649), c(240), 90, "2", GetBrochureText("saveAsInstitutional")),
    new ScreenshotAnnotation(c(635), c(395), 135, "3", GetBrochureText("saveAsSave"))
   }, new List<IText>
   {
    new TextParagraph(GetBrochureText("saveAsInfo"))
   }, null, null);
  }

  private void ManageTrainingPlans()
  {
   AddSection("manageTrainingPlans", TOCLevels.Third, 2, false);
   // A dashboard page with a paragraph, using the overload without trailing arguments.
   AddScreenShotPage(FakeTherapistDashboard(), "FakeTherapistDashboard", "", new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(1050, 250, 90, "1", GetBrochureText("manageTrainingPlansButton"))
   }, new List<IText>()
   {
    new TextParagraph(GetBrochureText("manageTrainingPlansInfo"))
   });
   // The training plan selector in its Lister state, filled with the three sample plans from
   // FakeTrainingPlans, the first one selected.
   AddScreenShotPage(FakeTrainingPlanSelector(TrainingPlanSelectorViewStates.Lister.ToString()), "FakeTrainingPlanSelector",
    TrainingPlanSelectorViewStates.Lister.ToString(), new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(1200, 90, 135, "1", GetBrochureText("manageTrainingPlansTab")),
    new ScreenshotAnnotation(c(177), c(55), 45, "2", GetBrochureText("manageTrainingPlansRemove")),
    new ScreenshotAnnotation(c(177), c(175), 90, "3", GetBrochureText("manageTrainingPlansEdit")),
    new ScreenshotAnnotation(1240, _yButtons, 45, "4", GetBrochureText("manageTrainingPlansCreateNew")),
   });
  }

  private void CreatingTrainingPlan()
  {
   AddSection("creatingTrainingPlan", TOCLevels.Third, 3, false);
   // The empty training plan form in CreateState; the annotation at y 745 lies below the shared
   // button row value used elsewhere.
   AddScreenShotPage(FakeTrainingPlan(TrainingPlanVisualStates.CreateState.ToString()), "FakeTrainingPlan", TrainingPlanVisualStates.CreateState.ToString(), new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(30, 745, 270, "1", GetBrochureText("creatingTrainingPlanDuration")),
    new ScreenshotAnnotation(450, _yButtons, 45, "2", GetBrochureText("creatingTrainingPlanCreateNew"))
   }, new List<IText>
   {
    new TextParagraph(GetBrochureText("creatingTrainingPlanInfo"))
   }, null, null);
   // The generator in its ScheduleHistoryDisabled state. Its paragraph links to the
   // creating-workout-templates page through CreatingTrainingPlanWorkoutGeneratorInfo.
   AddScreenShotPage(FakeWorkoutGenerator(WorkoutGeneratorVisualStates.ScheduleHistoryDisabled.ToString()), "FakeWorkoutGenerator",
    WorkoutGeneratorVisualStates.ScheduleHistoryDisabled.ToString(), new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(c(535), _yButtons, 45, "1", GetBrochureText("creatingTrainingPlanWorkoutGeneratorSelectTemplate")),
   }, new List<IText>
   {
     new TextParagraph(CreatingTrainingPlanWorkoutGeneratorInfo())
   }, null, null);
   // FakeTrainingPlanFilled marks the first plan element as selected and gives every element the
   // two sample templates.
   AddScreenShotPage(FakeTrainingPlanFilled(TrainingPlanVisualStates.CreateState.ToString()), "FakeTrainingPlanFilled", TrainingPlanVisualStates.CreateState.ToString(), 
    new List<ScreenshotAnnotation>
    {
      new ScreenshotAnnotation(c(429), c(45), 45, "1", GetBrochureText("creatingTrainingPlanEndRemove")),
      new ScreenshotAnnotation(c(429), c(96), 90, "2", GetBrochureText("creatingTrainingPlanEndEdit")),
      new ScreenshotAnnotation(c(635), _yButtons, 45, "3", GetBrochureText("creatingTrainingPlanEndSave")),
    }, 
    new List<IText>
   {
    new TextParagraph(GetBrochureText("creatingTrainingPlanEndInfo"))
   }, 
   null, null);
  }

  private void ManageResearches()
  {
   AddSection("manageResearches", TOCLevels.Third, 2, false);
   // A paragraph and two list items, using the overload without trailing arguments.
   AddScreenShotPage(FakeTherapistDashboard(), "FakeTherapistDashboard", "", new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(250, 440, 270, "1", GetBrochureText("manageResearchesButton")),
   }, new List<IText>()
   {
    new TextParagraph(GetBrochureText("manageResearchesInfo")),
    new TextLi(GetBrochureText("manageResearchesLi1")),
    new TextLi(GetBrochureText("manageResearchesLi2"))
   });
   // FakeResearch renders a ResearchViewModel built with its default constructor and left
   // unchanged.
   AddScreenShotPage(FakeResearch(), "FakeResearch", "", new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(c(30), _yButtons, 0, "1", GetBrochureText("manageResearchesCreateNew")),
    new ScreenshotAnnotation(c(80), _yButtons, 45, "2", GetBrochureText("manageResearchesArchived")),
   }, new List<IText>
   {
    new TextParagraph(GetBrochureText("manageResearchesCreatedInfo"))
   }, null, null);
  }

  private void CreatingResearch()
  {
   AddSection("creatingResearch", TOCLevels.Third, 2, false);
   // The research manager with two groups named A and B, no template, no executions and an empty
   // name, so the creation form starts blank.
   AddScreenShotPage(FakeResearchManager(), "FakeResearchManager", "", new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(120, 150, 45, "1", GetBrochureText("creatingResearchName")),
    new ScreenshotAnnotation(410, 460, 180, "2", GetBrochureText("creatingResearchGroups")),
    new ScreenshotAnnotation(170, 740, 90, "3", GetBrochureText("creatingResearchAddRemoveGroup")),
    new ScreenshotAnnotation(1100, 150, 90, "4", GetBrochureText("creatingResearchAddWorkoutTemplate")),
   }, new List<IText>()
   {
    new TextParagraph(GetBrochureText("creatingResearchInfo"))
   }, null, null);
   // The filled form, built from the research that ResearchViewModel.FakeResearch supplies.
   AddScreenShotPage(FakeResearchManagerFilled(), "FakeResearchManagerFilled", "", new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(340, 740, 90, "1", GetBrochureText("creatingResearchFilledAddRemoveButtons")),
    new ScreenshotAnnotation(800, 410, 90, "2", GetBrochureText("creatingResearchFilledTimeInterval")),
    new ScreenshotAnnotation(c(457), c(70), 45, "3", GetBrochureText("creatingResearchFilledRemove")),
    new ScreenshotAnnotation(c(457), c(120), 90, "4", GetBrochureText("creatingResearchFilledEdit")),
    new ScreenshotAnnotation(1230, _yButtons, 45, "5", GetBrochureText("creatingResearchFilledSave")),
   }, new List<IText>()
   {
    new TextParagraph(GetBrochureText("creatingResearchFilledInfo"))
   }, null, null);
  }

  private void SingleTraining()
  {
   AddSection("singleTraining", TOCLevels.Third, 10, false);
   // Ten pages follow, matching the AddSection count.
   AddScreenShotPage(FakePatientsSimple(), "FakePatientsSimple", "", new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(150, 170, 200, "1", GetBrochureText("singleTrainingSelectPatient")),
    new ScreenshotAnnotation(c(32), _yButtons, 0, "2", GetBrochureText("singleTrainingAddNewPatient")),
    new ScreenshotAnnotation(400, 230, 45, "3", GetBrochureText("singleTrainingStartButton")),
   }, new List<IText>()
   {
    new TextParagraph(GetBrochureText("singleTrainingInfo"))
   }, null, null);
    // The instance selector in its StartWorkout state. The page's own state argument is an empty
    // string, while the view model and the screenshot receive StartWorkout.
    AddScreenShotPage(FakePatientPanelInstanceSelector(PatientPanelSelectorVisualStates.StartWorkout.ToString()), "FakePatientPanelInstanceSelector", "", new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(1230, 730, 45, "1", GetBrochureText("singleTrainingSelectInstanceNext")),
   }, new List<IText>
   {
    new TextParagraph(GetBrochureText("singleTrainingSelectInstanceInfo"))
   }, null, null);
   // The annotation list is empty. The first paragraph joins the introduction, the shared
   // generator description and the ending text with commas.
   AddScreenShotPage(FakeWorkoutGenerator(WorkoutGeneratorVisualStates.Schedule.ToString()), "FakeWorkoutGenerator",
    WorkoutGeneratorVisualStates.Schedule.ToString(), new List<ScreenshotAnnotation>
    {
   
    },new List<IText>()
   {
    new TextParagraph(GetBrochureText("singleTrainingWorkoutGeneratorIntroduction") + "," + WorkoutGeneratorDescription() + "," + GetBrochureText("singleTrainingWorkoutGeneratorEnding")),
    new TextParagraph(GetBrochureText("workoutGeneratorInfo2"))
   }, null, null);
    // The same shared first-page list as in CreatingWorkoutTemplate, with a different label-1 text
    // inserted at the front.
    var standardAnnotationWOGdesriptionPage1 = WorkoutGeneratorStandardKinectDescriptionPage1();
   standardAnnotationWOGdesriptionPage1.Insert(0, new ScreenshotAnnotation(110, 90, 0, "1",  GetBrochureText("singleTrainingWorkoutGeneratorDeviceButton")));
   AddScreenShotPage(FakeWorkoutGenerator(WorkoutGeneratorVisualStates.Schedule.ToString()), "FakeWorkoutGenerator",
    WorkoutGeneratorVisualStates.Schedule.ToString(), standardAnnotationWOGdesriptionPage1);
   // Labels 17 to 20 are appended after the shared 13 to 16. Each text comes from a helper that
   // adds a link to a page further on.
   var standardAnnotationWOGdesriptionPage2 = WorkoutGeneratorStandardKinectDescriptionPage2();
   standardAnnotationWOGdesriptionPage2.Add(new ScreenshotAnnotation(c(470), c(381), -90, "17", SingleTrainingWorkoutGeneratorSelectWorkoutTemplate()));
   standardAnnotationWOGdesriptionPage2.Add(new ScreenshotAnnotation(c(533), _yButtons, 0, "18", SingleTrainingWorkoutGeneratorFromCalendar()));
   standardAnnotationWOGdesriptionPage2.Add(new ScreenshotAnnotation(c(570), _yButtons, 15, "19", SingleTrainingWorkoutGeneratorBuildYourOwn()));
   standardAnnotationWOGdesriptionPage2.Add(new ScreenshotAnnotation(c(642), _yButtons, 45, "20", SingleTrainingWorkoutGeneratorGenerate()));
   AddScreenShotPage(FakeWorkoutGenerator(WorkoutGeneratorVisualStates.Schedule.ToString()), "FakeWorkoutGenerator",
    WorkoutGeneratorVisualStates.Schedule.ToString(), standardAnnotationWOGdesriptionPage2);
   // The template selector in its SelectorToStart state, with the first template preselected.
   AddScreenShotPage(FakeWorkoutTemplateSelectorSelected(WorkoutTemplateSelectorViewStates.SelectorToStart.ToString()), "FakeWorkoutTemplateSelectorSelected", WorkoutTemplateSelectorViewStates.SelectorToStart.ToString(),
    new List<ScreenshotAnnotation>()
   {
    new ScreenshotAnnotation(1230, 730, 45, "1", GetBrochureText("singleWorkoutSelectTemplateNext"))
   }, new List<IText>()
   {
     new TextParagraph(GetBrochureText("singleWorkoutSelectTemplateInfo"))

   });
   // The calendar in its WorkoutSelector state. FakePatientCalendar selects the day at index 20
   // and gives it a sample note.
   AddScreenShotPage(FakePatientCalendar(PatientCalendarViewStates.WorkoutSelector.ToString()), "FakePatientCalendar",
    PatientCalendarViewStates.WorkoutSelector.ToString(), new List<ScreenshotAnnotation>()
    {
    new ScreenshotAnnotation(500, 500, 135, "1", GetBrochureText("singleWorkoutCalendarDay")),
    new ScreenshotAnnotation(c(420), c(100), 90, "2", GetBrochureText("singleWorkoutCalendarTemplate")),
    new ScreenshotAnnotation(1240, _yButtons, 45, "3", GetBrochureText("singleWorkoutCalendarNext"))
    }, new List<IText>()
     {
      new TextParagraph(GetBrochureText("singleWorkoutCalendarInfo"))
     }, null, null);
   // The segment creator with three annotations. Its paragraph links to the segments page through
   // SingleWorkoutSegmentCreatorInfo.
   AddScreenShotPage(FakeWorkoutSegmentCreator(), "FakeWorkoutSegmentCreator", "", new List<ScreenshotAnnotation>()
   {
    new ScreenshotAnnotation(350, 200, 45, "1", GetBrochureText("singleWorkoutSegmentCreatorSelectedTask")),
    new ScreenshotAnnotation(1130, 650, 45, "2", GetBrochureText("singleWorkoutSegmentCreatorAddToSegment")),
    new ScreenshotAnnotation(1240, _yButtons, 45, "3", GetBrochureText("singleWorkoutSegmentCreatorCreate"))
   }, new List<IText>()
   {
    new TextParagraph( SingleWorkoutSegmentCreatorInfo())
   }, null, null);
   // The template view in EditAndStartState. The first annotation's text links to the preview
   // screenshots page.
   AddScreenShotPage(FakeWorkoutTemplate(WorkoutTemplateVisualStates.EditAndStartState.ToString()), "FakeWorkoutTemplate", 
    WorkoutTemplateVisualStates.EditAndStartState.ToString(), new List<ScreenshotAnnotation>()
   {
    new ScreenshotAnnotation(c(65), _yButtons, 0, "1", SingleWorkoutWorkoutTemplatePreview()),
    new ScreenshotAnnotation(c(634), c(393), 135, "2", GetBrochureText("singleWorkoutWorkoutTemplateStart")),
    new ScreenshotAnnotation(c(644), c(355), 45, "3", GetBrochureText("singleWorkoutWorkoutTemplateDots"))
   }, new List<IText>()
   {
    new TextParagraph(GetBrochureText("singleWorkoutWorkoutTemplateInfo"))
   }, null, null);
   // An image page with two static images. StandardAnnotationPPScreenshots supplies one annotation
   // for each, from the two given keys.
   AddImagePage(StandardAnnotationPPScreenshots("singleWorkoutPatientsScreenshotWith", "singleWorkoutPatientsScreenshotWithout"), new List<IText>
   {
    GetImageForBrochure("previewOn.jpg"),
    GetImageForBrochure("previewOff.jpg")
   }, new List<IText>
   {
    new TextParagraph(GetBrochureText("singleWorkoutPatientsScreenshotInfo"))
   }, null);
  }

  private void RepeatMostRecent()
  {
   AddSection("repeatMostRecent", TOCLevels.Third, 2, false);
   // The patient list with a single c-scaled annotation: c(280) is 546 and c(114) is 222.
   AddScreenShotPage(FakePatientsSimple(), "FakePatientsSimple", "", new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(c(280), c(114), 45, "1", GetBrochureText("RepeatMostRecentButton"))
   }, new List<IText>()
   {
    new TextParagraph(GetBrochureText("RepeatMostRecentInfo"))
   }, null, null);
   // The same template view and state as the last SingleTraining page, with different annotations.
   AddScreenShotPage(FakeWorkoutTemplate(WorkoutTemplateVisualStates.EditAndStartState.ToString()), "FakeWorkoutTemplate", 
    WorkoutTemplateVisualStates.EditAndStartState.ToString(), new List<ScreenshotAnnotation>()
   {
    new ScreenshotAnnotation(c(638), c(221), 90, "1", GetBrochureText("repeatMostRecentWorkoutTemplateTask")),
    new ScreenshotAnnotation(c(138), c(355), 0, "2", GetBrochureText("repeatMostRecentWorkoutTemplateParameters")),
    new ScreenshotAnnotation(c(634), _yButtons, 45, "3", GetBrochureText("repeatMostRecentWorkoutTemplateStart"))
   }, new List<IText>()
   {
    new TextParagraph(GetBrochureText("repeatMostRecentWorkoutTemplateInfo"))
   }, null, null);
  }

  private void ScheduleWorkout()
  {
   AddSection("scheduleWorkout", TOCLevels.Third, 5, false);
   // Five pages follow. This one uses the default patients view model with two annotations.
   AddScreenShotPage(FakePatients(), "FakePatients", "", new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(310, 400, 270, "1", GetBrochureText("scheduleWorkoutButton")),
    new ScreenshotAnnotation(690, 350, 135, "2", GetBrochureText("scheduleWorkoutCalendar"))
   }, new List<IText>()
   {
    new TextParagraph(GetBrochureText("scheduleWorkoutInfo"))
   }, null, null);
   // The calendar in its Scheduling state, with one annotation at c(118), c(380), which is 230,
   // 741.
   AddScreenShotPage(FakePatientCalendar(PatientCalendarViewStates.Scheduling.ToString()), "FakePatientCalendar",
    PatientCalendarViewStates.Scheduling.ToString(), new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(c(118), c(380), 90, "1", GetBrochureText("scheduleWorkoutCalendarAddWeek")),
    new ScreenshotAnnotation(500, 500, 90, "2", GetBrochureText("scheduleWorkoutCalendarDay")),
    new ScreenshotAnnotation(1240, _yButtons, 45, "3", GetBrochureText("scheduleWorkoutCalendarNext")),

   }, new List<IText>()
   {
    new TextParagraph(GetBrochureText("scheduleWorkoutCalendarInfo"))
   }, null, null);
   // The instance selector in its ScheduleWorkout state, where the view model's list starts with
   // the home instance, so the home instance is the one selected.
   AddScreenShotPage(FakePatientPanelInstanceSelector(PatientPanelSelectorVisualStates.ScheduleWorkout.ToString()), "FakePatientPanelInstanceSelector", "", 
    new List<ScreenshotAnnotation>
    {
     new ScreenshotAnnotation(c(171), c(185), -90, "1", GetBrochureText("scheduleWorkoutSelectInstanceInstance")),
     new ScreenshotAnnotation(1230, _yButtons, 45, "2", ScheduleWorkoutSelectInstanceNext()),
    }, new List<IText>
   {
    new TextParagraph(GetBrochureText("scheduleWorkoutSelectInstanceInfo"))
   }, null, null);
   // The template selector in its SelectorToSchedule state, with the first template preselected.
   AddScreenShotPage(FakeWorkoutTemplateSelectorSelected(WorkoutTemplateSelectorViewStates.SelectorToSchedule.ToString()), "FakeWorkoutTemplateSelectorSelected", WorkoutTemplateSelectorViewStates.SelectorToSchedule.ToString(),
    new List<ScreenshotAnnotation>()
   {
    new ScreenshotAnnotation(200, 130, 30, "1", GetBrochureText("scheduleWorkoutWorkoutTemplateSelectorTemplate")),
    new ScreenshotAnnotation(1210, _yButtons, 45, "2", GetBrochureText("scheduleWorkoutWorkoutTemplateSelectorNext"))
   }, new List<IText>()
   {
    new TextParagraph(GetBrochureText("scheduleWorkoutWorkoutTemplateSelectorInfo"))
   }, null, null);
   // The template view in EditAndScheduleState, with a single annotation at the button height.
   AddScreenShotPage(FakeWorkoutTemplate(WorkoutTemplateVisualStates.EditAndScheduleState.ToString()), "FakeWorkoutTemplate", WorkoutTemplateVisualStates.EditAndScheduleState.ToString(), new List<ScreenshotAnnotation>()
   {
    new ScreenshotAnnotation(1210, _yButtons, 45, "1", GetBrochureText("scheduleWorkoutWorkoutTemplateSchedule"))
    
   }, new List<IText>()
   {
     new TextParagraph(GetBrochureText("scheduleWorkoutWorkoutTemplateInfo"))
   }, null, null);
  }

  private void ScheduleTrainingPlan()
  {
   AddSection("scheduleTrainingPlan", TOCLevels.Third, 4, false);
   // Four pages follow, all from the patient list through the assigner screen.
   AddScreenShotPage(FakePatients(), "FakePatients", "", new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(310, 460, 240, "1", GetBrochureText("scheduleTrainingPlanButton")),
    new ScreenshotAnnotation(690, 350, 135, "2", GetBrochureText("scheduleTrainingPlanCalendar"))
   }, new List<IText> {new TextParagraph(GetBrochureText("scheduleTrainingPlanInfo"))},
    null, null);
   // The plan selector in its SelectorToSchedule state, with the first sample plan selected.
   AddScreenShotPage(FakeTrainingPlanSelector(TrainingPlanSelectorViewStates.SelectorToSchedule.ToString()), "FakeTrainingPlanSelector",
    TrainingPlanSelectorViewStates.SelectorToSchedule.ToString(),
    new List<ScreenshotAnnotation> {
     new ScreenshotAnnotation(c(165), c(80), 90, "1", GetBrochureText("scheduleTrainingPlanSelectorPlan")),
     new ScreenshotAnnotation(1240, _yButtons, 45, "2", GetBrochureText("scheduleTrainingPlanSelectorNext"))
    }, new List<IText> {new TextParagraph(GetBrochureText("scheduleTrainingPlanSelectorPlanInfo"))}, null, null);
   // The filled plan in EditAndAssignState, so every element carries the two sample templates.
   AddScreenShotPage(FakeTrainingPlanFilled(TrainingPlanVisualStates.EditAndAssignState.ToString()), "FakeTrainingPlanFilled",
    TrainingPlanVisualStates.EditAndAssignState.ToString(), 
    new List<ScreenshotAnnotation>
    {
     new ScreenshotAnnotation(1230, _yButtons, 45, "1", GetBrochureText("scheduleTrainingPlanTrainingPlanNext")),
    }, 
    new List<IText> {new TextParagraph(GetBrochureText("scheduleTrainingPlanTrainingPlanInfo"))}, null, null);
   // The assigner uses TrainingPlanAssignerViewModel's preset with three days selected.
   AddScreenShotPage(FakeTrainingPlanAssigner(), "FakeTrainingPlanAssigner",
    "", 
    new List<ScreenshotAnnotation>
    {
     new ScreenshotAnnotation(575, 155, 90, "1", GetBrochureText("scheduleTrainingAssignerDate")),
     new ScreenshotAnnotation(950, 400, 90, "2", GetBrochureText("scheduleTrainingAssignerDays")),
     new ScreenshotAnnotation(1240, _yButtons, 45, "3", GetBrochureText("scheduleTrainingAssignerAssign")),
    }, 
    new List<IText> {new TextParagraph(GetBrochureText("scheduleTrainingAssignerInfo"))}, null, null);
  }

  private void ManageCalendar()
  {
   AddSection("manageCalendar", TOCLevels.Third, 2, false);
   // The calendar without workouts on the selected day; the next page shows the same day filled
   // with two sample workouts.
   AddScreenShotPage(FakePatientCalendar(), "FakePatientCalendar", "", new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(c(261), c(200), 45, "1", GetBrochureText("manageCalendarNotePopup")),
    new ScreenshotAnnotation(c(16), c(375), -90, "2", GetBrochureText("manageCalendarWeekButtons")),
    new ScreenshotAnnotation(c(137), c(75), 0, "3", GetBrochureText("manageCalendarDayWithWorkouts")),
    new ScreenshotAnnotation(c(543), c(375), -90, "4", GetBrochureText("manageCalendarSchedule"))
   }, new List<IText>
   {
    new TextParagraph(GetBrochureText("manageCalendarInfo"))
   }, null, null);
   // FakePatientCalendarWithWorkouts adds the two sample workouts to the selected day and sets
   // them as the workouts of the selected days.
   AddScreenShotPage(FakePatientCalendarWithWorkouts(), "FakePatientCalendarWithWorkouts", "", new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(c(433), c(63), 45, "1", GetBrochureText("manageCalendarWorkoutsCross")),
    new ScreenshotAnnotation(c(433), c(137), 135, "2", GetBrochureText("manageCalendarWorkoutsEdit")),
    new ScreenshotAnnotation(c(512), c(375), -90, "3", GetBrochureText("manageCalendarWorkoutsStart"))
   }, new List<IText>
   {
    new TextParagraph(GetBrochureText("manageCalendarWorkoutsInfo"))
   }, null, null);
  }

  private void ControlMultipleDevices()
  {
   AddSection("controlMultipleDevices", TOCLevels.Third, 1, false);
   // The training room with the five sample instances from FakePPIs, the first selected; it has no
   // annotations.
   AddScreenShotPage(FakeTrainingRoom(), "FakeTrainingRoom", "", new List<ScreenshotAnnotation>
   {
   }, new List<IText>
   {
    new TextParagraph(GetBrochureText("controlMultipleDevicesInfo"))
   }, null, null);
  }

  private void VerifyTheCorrectnessOfTheExercises()
  {
   AddSection("verifyTheCorrectnessOfTheExercises", TOCLevels.Third, 1, false);
   // Three annotations on the same training room screen, two of them at the button height.
   AddScreenShotPage(FakeTrainingRoom(), "FakeTrainingRoom", "", new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(200, 150, 315, "1", GetBrochureText("verifyTheCorrectnessOfTheExercisesResults")),
    new ScreenshotAnnotation(c(573), _yButtons, -45, "2", GetBrochureText("verifyTheCorrectnessOfTheExercisesDetails")),
    new ScreenshotAnnotation(c(66), _yButtons, -45, "3", GetBrochureText("verifyTheCorrectnessOfTheExercisesScreenshot"))
   }, new List<IText>
   {
    new TextParagraph(GetBrochureText("verifyTheCorrectnessOfTheExercisesInfo")),
   }, null, null);
  }

  private void ChangeParametersDuringTraining()
  {
   AddSection("changeParametersDuringTraining", TOCLevels.Third, 8, false);
   // Eight pages follow: two screenshots, an image pair, two more screenshots, two image pairs and
   // a single image.
   AddScreenShotPage(FakeTrainingRoom(), "FakeTrainingRoom", "", new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(c(573), c(76), 0, "1", GetBrochureText("changeParametersDuringTrainingStation")),
    new ScreenshotAnnotation(c(573), _yButtons, -45, "2", GetBrochureText("changeParametersDuringTrainingDetails")),
   }, new List<IText>
   {
    new TextParagraph(GetBrochureText("changeParametersDuringTrainingInfo")),
   }, null, null);
   // The live workout report with four annotations along the button row. The first text links to
   // the instruction screenshots page.
   AddScreenShotPage(FakeWorkoutReportPage(), "FakeWorkoutReportPage", "", new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(c(19), _yButtons, -55, "1", ChangeParametersDuringTrainingFullscreen()),
    new ScreenshotAnnotation(c(66), _yButtons, -15, "2", GetBrochureText("changeParametersDuringTrainingDevice")),
    new ScreenshotAnnotation(c(101), _yButtons, 15, "3", GetBrochureText("changeParametersDuringTrainingScreenshot")),
    new ScreenshotAnnotation(c(145), _yButtons, 55, "4", GetBrochureText("changeParametersDuringTrainingSettings"))
   }, new List<IText>
   {
    new TextParagraph(GetBrochureText("changeParametersDuringTrainingWorkoutInfo"))
   }, null, null);
   // An image pair with the shared two-annotation layout.
   AddImagePage(StandardAnnotationPPScreenshots("changeParametersDuringTrainingPPScreenshotWithInstruction", "changeParametersDuringTrainingPPScreenshotWithoutInstruction"), new List<IText>
   {
    GetImageForBrochure("instructionOn.jpg"),
    GetImageForBrochure("instructionOff.jpg")
   }, new List<IText>
   {
    new TextParagraph(GetBrochureText("changeParametersDuringTrainingPPScreenshotInfo"))
   }, null);
   // Five annotations. Labels 4 and 5 carry texts with links to the edit-parameters page and the
   // switch-task page.
   AddScreenShotPage(FakeWorkoutReportPage(), "FakeWorkoutReportPage", "", new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(c(472), _yButtons, -45, "1", GetBrochureText("changeParametersDuringTrainingWorkoutPause")),
    new ScreenshotAnnotation(c(622), _yButtons, 45, "2", GetBrochureText("changeParametersDuringTrainingWorkoutStop")),
    new ScreenshotAnnotation(c(162), c(245), 90, "3", GetBrochureText("changeParametersDuringTrainingWorkoutParameter")),
    new ScreenshotAnnotation(c(519), _yButtons, -15, "4", ChangeParametersDuringTrainingWorkoutEdit()),
    new ScreenshotAnnotation(c(554), _yButtons, 15, "5", ChangeParametersDuringTrainingWorkoutSwitch())
   }, new List<IText>
   {
    new TextParagraph(GetBrochureText("changeParametersDuringTrainingWorkoutInfo2"))
   }, null, null);
   // The visual state is a literal string equal to the EditAndSaveState name that other pages
   // obtain through ToString.
   AddScreenShotPage(FakeWorkoutTemplate("EditAndSaveState"), "FakeWorkoutTemplate", "EditAndSaveState", new List<ScreenshotAnnotation>()
   {
    new ScreenshotAnnotation(c(292), c(292), 90, "1", GetBrochureText("changeParametersDuringTrainingWorkoutTemplateParameter")),
    new ScreenshotAnnotation(1230, 730, 45, "2", GetBrochureText("changeParametersDuringTrainingWorkoutTemplateSave")),
    new ScreenshotAnnotation(65, 35, 135, "3", GetBrochureText("changeParametersDuringTrainingWorkoutTemplateGoBack"))
   }, new List<IText>
   {
    new TextParagraph(GetBrochureText("changeParametersDuringTrainingWorkoutTemplateInfo"))
   }, null, null);
   // Another image pair with the shared layout.
   AddImagePage(StandardAnnotationPPScreenshots("changeParametersDuringTrainingControlMode1", "changeParametersDuringTrainingControlMode2"), 
    new List<IText>
   {
    GetImageForBrochure("controlMode1.jpg"),
    GetImageForBrochure("controlMode2.jpg")
   }, new List<IText>
   {
    new TextParagraph(GetBrochureText("changeParametersDuringTrainingControlModeInfo"))
   }, null);
   // A third image pair with the shared layout, this time for the parameter images.
   AddImagePage(StandardAnnotationPPScreenshots("changeParametersDuringTrainingParameters1", "changeParametersDuringTrainingParameters2"), 
    new List<IText>
   {
    GetImageForBrochure("parameters1.jpg"),
    GetImageForBrochure("parameters2.jpg")
   }, new List<IText>
   {
    new TextParagraph(GetBrochureText("changeParametersDuringTrainingParametersInfo"))
   }, null);
   // A single image with one annotation built here, rather than through
   // StandardAnnotationPPScreenshots.
   AddImagePage(new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(630, 350, 45, "1", GetBrochureText("changeParametersDuringTrainingChangeTheGameAnnotation"))
   }, new List<IText>
   {
    GetImageForBrochure("changeTask.jpg")
   }, new List<IText>
   {
    new TextParagraph(GetBrochureText("changeParametersDuringTrainingChangeTheGameInfo"))
   }, null);
  }

  private void LogInOrLogOutPatient()
  {
   AddSection("logInOrLogOutPatient", TOCLevels.Third, 1, false);
   // The training room with one annotation at c(632), which is 1232, on the button row.
   AddScreenShotPage(FakeTrainingRoom(), "FakeTrainingRoom", "", new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(c(632), _yButtons, 45, "1", GetBrochureText("logInOrLogOutPatientForceLogoutButton"))
   },new List<IText>
   {
    new TextParagraph(GetBrochureText("logInOrLogOutPatientInfo"))
   }, null, null);
  }

  private void TurnOffAllAvailableDevices()
  {
   AddSection("turnOffAllAvailableDevices", TOCLevels.Third, 1, false);
   // The training room again, with one annotation at c(35), which is 68.
   AddScreenShotPage(FakeTrainingRoom(), "FakeTrainingRoom", "", new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(c(35), _yButtons, 0, "1", GetBrochureText("turnOffAllAvailableDevicesTurnOffButton"))
   }, new List<IText>
   {
    new TextParagraph(GetBrochureText("turnOffAllAvailableDevicesInfo"))
   }, null, null);
  }

  private void AnalyzeEvaluationResults()
  {
   AddSection("analyzeEvaluationResults", TOCLevels.Third, 3, false);
   // Three pages follow, starting from the dashboard.
   AddScreenShotPage(FakeTherapistDashboard(), "FakeTherapistDashboard", "", new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(250, 380, 270, "1", GetBrochureText("analyzeEvaluationResultsButton")),
   }, new List<IText>()
   {
    new TextParagraph(GetBrochureText("analyzeEvaluationResultsInfo"))
   }, null, null);
   // The therapist tasks view, with the last any-time task selected by
   // FakeTherapistTasksViewModel.
   AddScreenShotPage(FakeTherapistTasks(), "FakeTherapistTasks", "", new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(1050, 380, 290, "1", GetBrochureText("analyzeEvaluationResultsTherapistTasksSampleTaskToAnalyze")),
    new ScreenshotAnnotation(1230, _yButtons, 45, "2", GetBrochureText("analyzeEvaluationResultsTherapistTasksNextButton"))
   }, new List<IText>
   {
    new TextParagraph(GetBrochureText("analyzeEvaluationResultsTherapistTasksInfo")),
   }, null, null);
   // The longest paragraph list in the guide: one paragraph followed by five list items.
   AddScreenShotPage(FakeAnalyzeTests(), "FakeAnalyzeTests", "", new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(700, 450, 135, "1", GetBrochureText("analyzeEvaluationResultsAnalyzeTestsChart")),
    new ScreenshotAnnotation(1000, 200, 270, "2", GetBrochureText("analyzeEvaluationResultsAnalyzeTestsVideo")),
    new ScreenshotAnnotation(1110, _yButtons, 0, "3", GetBrochureText("analyzeEvaluationResultsAnalyzeTestsClearAllButton")),
    new ScreenshotAnnotation(1035, _yButtons, 315, "4", GetBrochureText("analyzeEvaluationResultsAnalyzeTestsResetButton")),
    new ScreenshotAnnotation(1170, _yButtons, 45, "5", GetBrochureText("analyzeEvaluationResultsAnalyzeTestsSaveButton"))
   }, new List<IText>
   {
    new TextParagraph(GetBrochureText("analyzeEvaluationResultsAnalyzeTestsInfo")),
    new TextLi(GetBrochureText("analyzeEvaluationResultsAnalyzeTestsLi1")),
    new TextLi(GetBrochureText("analyzeEvaluationResultsAnalyzeTestsLi2")),
    new TextLi(GetBrochureText("analyzeEvaluationResultsAnalyzeTestsLi3")),
    new TextLi(GetBrochureText("analyzeEvaluationResultsAnalyzeTestsLi4")),
    new TextLi(GetBrochureText("analyzeEvaluationResultsAnalyzeTestsLi5"))
   }, null, null);
  }

  private void ManageReports()
  {
   AddSection("manageReports", TOCLevels.Third, 3, false);
   // Three pages follow, starting from the default patient list.
   AddScreenShotPage(FakePatients(), "FakePatients", "", new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(700, 500, 90, "1", GetBrochureText("manageReportsButton"))
   }, new List<IText>()
   {
    new TextParagraph(GetBrochureText("manageReportsInfo"))
   }, null, null);
   // The report categories view, with one plain and one c-scaled annotation.
   AddScreenShotPage(FakeReportCategories(), "FakeReportCategories", "", new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(450, 180, 45, "1", GetBrochureText("manageReportsCategoriesButton")),
    new ScreenshotAnnotation(c(60), c(50), 0, "2", GetBrochureText("manageReportsCategoriesEvaluationTask")),
   }, new List<IText>
   {
    new TextParagraph(GetBrochureText("manageReportsCategoriesInfo"))
   }, null, null);
   // The single report category view with four annotations.
   AddScreenShotPage(FakeReportCategory(), "FakeReportCategory", "", new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(170, 300, 180, "1", GetBrochureText("manageReportsCategoryStatistics")),
    new ScreenshotAnnotation(630, 110, 315, "2", GetBrochureText("manageReportsCategoryGraphType")),
    new ScreenshotAnnotation(430, 600, 315, "3", GetBrochureText("manageReportsCategoryRawData")),
    new ScreenshotAnnotation(1220, 570, 45, "4", GetBrochureText("manageReportsCategoryDetails"))
   }, new List<IText>()
   {
    new TextParagraph(GetBrochureText("manageReportsCategoryInfo"))
   }, null, null);
  }

  private void PrintReportForPatient()
  {
   AddSection("printReportForPatient", TOCLevels.Third, 1, false);
   // The report configuration view with four annotations.
   AddScreenShotPage(FakeReportConfig(), "FakeReportConfig", "", new List<ScreenshotAnnotation>
   {
    new ScreenshotAnnotation(50, 170, 290, "1", GetBrochureText("printReportForPatientParameters")),
    new ScreenshotAnnotation(980, 540, 290, "2", GetBrochureText("printReportForPatientExecutions")),
    new ScreenshotAnnotation(1210, 530, 45, "3", GetBrochureText("printReportForPatientDetailsButton")),
    new ScreenshotAnnotation(1210, 760, 135, "4", GetBrochureText("printReportForPatientPrintButton"))
   }, new List<IText>()
   {
    new TextParagraph(GetBrochureText("printReportForPatientInfo"))
   }, null, null);
  }

  private void HomeTherapy()
  {
   // Home therapy is registered at the second level, while the sections just before it are third
   // level; four pages follow.
   AddSection("homeTherapy", TOCLevels.Second, 4, false);
   AddScreenShotPage(FakePatients(), "FakePatients", "", new List<ScreenshotAnnotation>
  {
   new ScreenshotAnnotation(310, 515, 270, "1", GetBrochureText("homeTherapyButton"))
  }, new List<IText> {new TextParagraph(GetBrochureText("homeTherapyInfo"))}, null, null);
  // The transfer view with four annotations.
  AddScreenShotPage(FakeTransferHomeSubscription(), "FakeTransferHomeSubscription", "", new List<ScreenshotAnnotation>
  {
   new ScreenshotAnnotation(100, 250, 215, "1", GetBrochureText("homeTherapySubscriptionDaysAssigned")),
   new ScreenshotAnnotation(450, 250, 270, "2", GetBrochureText("homeTherapySubscriptionPlans")),
   new ScreenshotAnnotation(750, 480, 215, "3", GetBrochureText("homeTherapySubscriptionDaysSpare")),
   new ScreenshotAnnotation(1230, _yButtons, 45, "4", GetBrochureText("homeTherapySubscriptionOrderButton"))
  }, new List<IText> {new TextParagraph(GetBrochureText("homeTherapySubscriptionInfo"))}, null, null);
  // Order details in the Create state, built around the sample order from FakeOrder.
  AddScreenShotPage(FakeOrderDetails("Create"), "FakeOrderDetails", "Create", new List<ScreenshotAnnotation>
  {
   new ScreenshotAnnotation(1230, _yButtons, 45, "1", GetBrochureText("homeTherapyPatientOrderSaveButton"))
  }, new List<IText> {new TextParagraph(GetBrochureText("homeTherapyPatientOrderInfo"))}, null, null);
  // The orders list holding the same sample order, with three annotations at the button height.
  AddScreenShotPage(FakeOrders(), "FakeOrders", "", new List<ScreenshotAnnotation>
  {
   new ScreenshotAnnotation(1080, _yButtons, 315, "1", GetBrochureText("homeTherapyPatientOrderSummaryInfoDetails")),
   new ScreenshotAnnotation(1145, _yButtons, 0, "2", GetBrochureText("homeTherapyPatientOrderSummaryInfoMarkAsPaid")),
   new ScreenshotAnnotation(1210, _yButtons, 45, "3", GetBrochureText("homeTherapyPatientOrderSummaryInfoCancel"))
  }, new List<IText> {new TextParagraph(GetBrochureText("homeTherapyPatientOrderSummaryInfo"))}, null, null);
}

  private void ErrorLogs()
  {
   // A second-level section with two pages.
   AddSection("errorLogs", TOCLevels.Second, 2, false);
   // The dashboard with the error indicator enabled. Unlike the other pages, the first trailing
   // argument here is an empty list rather than null.
   AddScreenShotPage(FakeTherapistDashboardTriangleOn(), "FakeTherapistDashboardTriangleOn", "",
    new List<ScreenshotAnnotation>
    {
     new ScreenshotAnnotation(1050, 30, 215, "1", GetBrochureText("errorLogsTriangle")),
     new ScreenshotAnnotation(240, 315, 270, "2", GetBrochureText("errorLogsSendFeedback"))
    }, new List<IText> {new TextParagraph(GetBrochureText("errorLogsInfo"))}, new List<IText>(), null);
   // The errors list, also rendered with the error indicator enabled.
   AddScreenShotPage(FakeErrorsListTriangleOn(), "FakeErrorsListTriangleOn", "",
    new List<ScreenshotAnnotation>
    {
     new ScreenshotAnnotation(c(644), _yButtons, 45, "1", GetBrochureText("errorLogsErrorsListSendButton")),
     new ScreenshotAnnotation(c(584), _yButtons, -45, "2", GetBrochureText("errorLogsErrorsListCleanButton"))
    }, new List<IText> {new TextParagraph(GetBrochureText("errorLogsErrorsListInfo"))}, null, null);
  }

  /// <summary>
  /// Builds the two-annotation layout shared by the image-pair pages. Each call returns a new list
  /// whose texts come from the two given keys.
  /// </summary>
  private List<ScreenshotAnnotation> StandardAnnotationPPScreenshots(string topDescription, string bottomDescription)
  {
   // Label 1 sits at (1450, -280) and label 2 at (-175, 700), so these positions may be negative
   // or lie beyond the coordinates used on the screenshot pages.
   return new List<ScreenshotAnnotation>{
    new ScreenshotAnnotation(1450, -280, 55, "1", GetBrochureText(topDescription)),
    new ScreenshotAnnotation(-175, 700, -55, "2", GetBrochureText(bottomDescription))
   };
  }

  /// <summary>
  /// Composes the generator description with a link to the segments page, which is page 34.
  /// </summary>
  private string WorkoutGeneratorDescription() {
    // In XML mode the three parts are only joined by commas, with no sentence punctuation added.
    if(generateToXml)
      return GetBrochureText("workoutGeneratorDescription1") + "," + LinkToSegments() + "," + GetBrochureText("workoutGeneratorDescription2");
    // For print, the link follows the first text directly, then a full stop and a space, the
    // second text and a trailing space. For example: description1 + link to 34 + ". " +
    // description2 + " ".
    return GetBrochureText("workoutGeneratorDescription1") + LinkToSegments() + ". " + GetBrochureText("workoutGeneratorDescription2") + " ";
  }
  /// <summary>
  /// Annotation labels 2 to 12 for the first generator page; callers insert their own label 1 at
  /// index 0. Positions for labels 2 to 8 are plain numbers and those for 9 to 12 are c-scaled.
  /// </summary>
  private List<ScreenshotAnnotation> WorkoutGeneratorStandardKinectDescriptionPage1()
  {
    return new List<ScreenshotAnnotation>(){
    new ScreenshotAnnotation(130, 190, 90, "2", GetBrochureText("workoutGeneratorStartingPos")),
    new ScreenshotAnnotation(5, 270, 315, "3", GetBrochureText("workoutGeneratorPhysicalDifficulty")),
    new ScreenshotAnnotation(5, 340, 270, "4", GetBrochureText("workoutGeneratorCognitiveDifficulty")),
    new ScreenshotAnnotation(5, 440, 270, "5", GetBrochureText("workoutGeneratorWorkoutDutarion")),
    new ScreenshotAnnotation(5, 520, 225, "6", GetBrochureText("workoutGeneratorTaskDuration")),
    new ScreenshotAnnotation(58, 715, 0, "7", GetBrochureText("workoutGeneratorScale")),
    new ScreenshotAnnotation(330, 70, 0, "8", GetBrochureText("workoutGeneratorEvaluationTasks")),
    new ScreenshotAnnotation(c(274), c(119), 30, "9", GetBrochureText("workoutGeneratorTherapeuticTasks")),
    new ScreenshotAnnotation(c(347), c(74), 0, "10", GetBrochureText("workoutGeneratorLeftArmCM")),
    new ScreenshotAnnotation(c(478), c(74), 0, "11", GetBrochureText("workoutGeneratorUpperBodyPartsCM")),
    new ScreenshotAnnotation(c(610), c(74), 0, "12", GetBrochureText("workoutGeneratorRightArmCM")),
    };
  }
  /// <summary>
  /// Labels 13 to 16 for the second generator page, all with c-scaled positions; callers append
  /// their own labels from 17 onward.
  /// </summary>
  private List<ScreenshotAnnotation> WorkoutGeneratorStandardKinectDescriptionPage2()
  {
    return new List<ScreenshotAnnotation>(){
    new ScreenshotAnnotation(c(383), c(200), -90, "13", GetBrochureText("workoutGeneratorFullBodyCM")),
    new ScreenshotAnnotation(c(340), c(310), 215, "14", GetBrochureText("workoutGeneratorLeftLegCM")),
    new ScreenshotAnnotation(c(476), c(285), 180, "15", GetBrochureText("workoutGeneratorLowerBodyCM")),
    new ScreenshotAnnotation(c(637), c(265), 45, "16", GetBrochureText("workoutGeneratorRightLegCM")),
   };
  }
  
  /// <summary>
  /// Device-button text with a link to page 30. It follows the same rule as
  /// WorkoutGeneratorDescription: commas in XML mode, and a full stop with a space after the link
  /// otherwise.
  /// </summary>
  private string CreatingWorkoutTemplateWorkoutGeneratorDeviceButton()
  {
    if(generateToXml)
      return GetBrochureText("creatingWorkoutTemplateWorkoutGeneratorDeviceButton1") + "," + LinkToAlphaDeviceSelected() + "," + GetBrochureText("creatingWorkoutTemplateWorkoutGeneratorDeviceButton2");
    return GetBrochureText("creatingWorkoutTemplateWorkoutGeneratorDeviceButton1") + LinkToAlphaDeviceSelected() + ". " + GetBrochureText("creatingWorkoutTemplateWorkoutGeneratorDeviceButton2");
  }
  
  /// <summary>
  /// A four-part text. In print mode a single space, not a full stop, separates the second text
  /// from the build-your-own sentence, which ends with its own full stop.
  /// </summary>
  private string GeneratorWithAlphaPlatformInfo()
  {
     if(generateToXml)
         return GetBrochureText("alphaPlatformInfo1") + "," + LinkToSegments() + "," + GetBrochureText("alphaPlatformInfo2") + "," + YouCanUseBuildYourOwnButton();
     return GetBrochureText("alphaPlatformInfo1") + LinkToSegments() + ". " + GetBrochureText("alphaPlatformInfo2") + " " + YouCanUseBuildYourOwnButton();
  }

  /// <summary>
  /// The text and a link to page 27. In print mode the link follows the text directly and ". " is
  /// appended.
  /// </summary>
  private string CreatingTrainingPlanWorkoutGeneratorInfo(){
    if(generateToXml)
      return GetBrochureText("creatingTrainingPlanWorkoutGeneratorInfo") + "," + LinkToCreatingWorkoutTemplates();
    return GetBrochureText("creatingTrainingPlanWorkoutGeneratorInfo") + LinkToCreatingWorkoutTemplates() + ". ";
  }

  /// <summary>
  /// Same pattern with a link to page 52: a comma-joined pair in XML mode, otherwise the text, the
  /// link and ". ".
  /// </summary>
  private string SingleTrainingWorkoutGeneratorSelectWorkoutTemplate()
  {
     if(generateToXml)
      return GetBrochureText("singleTrainingWorkoutGeneratorSelectWorkoutTemplate") + "," + LinkToSelectWorkoutTemplate();
     return GetBrochureText("singleTrainingWorkoutGeneratorSelectWorkoutTemplate") + LinkToSelectWorkoutTemplate() + ". ";
  }
  
  /// <summary>
  /// Same pattern with a link to page 53.
  /// </summary>
  private string SingleTrainingWorkoutGeneratorFromCalendar()
  {
    if(generateToXml)
      return GetBrochureText("singleTrainingWorkoutGeneratorFromCalendar") + "," + LinkToCalendarSelectWorkoutTemplate();
    return GetBrochureText("singleTrainingWorkoutGeneratorFromCalendar") + LinkToCalendarSelectWorkoutTemplate() + ". ";
  }

  /// <summary>
  /// Same pattern with a link to page 54. It reuses the youCanUseBuildYourOwnButton key that
  /// YouCanUseBuildYourOwnButton also uses, but with a different target page.
  /// </summary>
  private string SingleTrainingWorkoutGeneratorBuildYourOwn()
  {
    if(generateToXml)
      return GetBrochureText("youCanUseBuildYourOwnButton") + "," + LinkToBuildWorkoutTemplateByYourOwnSingleTraining();
    return GetBrochureText("youCanUseBuildYourOwnButton") + LinkToBuildWorkoutTemplateByYourOwnSingleTraining() + ". ";
  }

  /// <summary>
  /// Same pattern with a link to page 55, reusing the workoutGeneratorGenerateButton key that
  /// WorkoutGeneratorGenerateButton links to page 36.
  /// </summary>
  private string SingleTrainingWorkoutGeneratorGenerate()
  {
     if(generateToXml)
      return GetBrochureText("workoutGeneratorGenerateButton") + "," + LinkToWorkoutTemplateStructureSingleTraining();
     return GetBrochureText("workoutGeneratorGenerateButton") + LinkToWorkoutTemplateStructureSingleTraining() + ". ";
  }

  /// <summary>
  /// Same pattern with a link to the segments page, page 34.
  /// </summary>
  private string SingleWorkoutSegmentCreatorInfo()
  {
    if(generateToXml)
      return GetBrochureText("singleWorkoutSegmentCreatorInfo") + "," + LinkToSegments();
    return GetBrochureText("singleWorkoutSegmentCreatorInfo") + LinkToSegments() + ". ";
  }

  /// <summary>
  /// Same pattern with a link to page 56.
  /// </summary>
  private string SingleWorkoutWorkoutTemplatePreview()
  {
    if(generateToXml)
      return GetBrochureText("singleWorkoutWorkoutTemplatePreview") + "," + LinkToPreviewScreenshots();
    return GetBrochureText("singleWorkoutWorkoutTemplatePreview") + LinkToPreviewScreenshots() + ". ";
  }

  /// <summary>
  /// A three-part text with a link to page 49. In print mode ", " rather than ". " separates the
  /// link from the second text.
  /// </summary>
  private string ScheduleWorkoutSelectInstanceNext()
  {
    if(generateToXml)
      return GetBrochureText("scheduleWorkoutSelectInstanceNext1") + "," + LinkToWorkoutGeneratorSingleTraining() + "," + GetBrochureText("scheduleWorkoutSelectInstanceNext2");
    return GetBrochureText("scheduleWorkoutSelectInstanceNext1") + LinkToWorkoutGeneratorSingleTraining() + ", " + GetBrochureText("scheduleWorkoutSelectInstanceNext2");
  }
  /// <summary>
  /// Same two-part pattern with a link to page 74.
  /// </summary>
  private string ChangeParametersDuringTrainingFullscreen()
  {
    if(generateToXml)
       return GetBrochureText("changeParametersDuringTrainingFullscreen") + "," + LinkToInstructionScreenshots();
     return GetBrochureText("changeParametersDuringTrainingFullscreen") + LinkToInstructionScreenshots() + ". ";
  }
  
  /// <summary>
  /// Same pattern with a link to page 76.
  /// </summary>
  private string ChangeParametersDuringTrainingWorkoutEdit()
  {
    if(generateToXml)
      return GetBrochureText("changeParametersDuringTrainingWorkoutEdit") + "," + LinkToEditWorkoutParameters();
    return GetBrochureText("changeParametersDuringTrainingWorkoutEdit") + LinkToEditWorkoutParameters() + ". ";
  }

  /// <summary>
  /// Same pattern with a link to page 79.
  /// </summary>
  private string ChangeParametersDuringTrainingWorkoutSwitch()
  {
    if(generateToXml)
      return GetBrochureText("changeParametersDuringTrainingWorkoutSwitch") + "," + LinkToSwitchTaskScreenshot();
    return GetBrochureText("changeParametersDuringTrainingWorkoutSwitch") + LinkToSwitchTaskScreenshot() + ". ";
  }
  /// <summary>
  /// A link to page 33. The print form ends with "." and no trailing space, unlike most helpers
  /// here.
  /// </summary>
  private string YouCanUseBuildYourOwnButton()
  {
    if(generateToXml)
      return GetBrochureText("youCanUseBuildYourOwnButton") + "," + LinkToBuildWorkoutTemplateByYourOwn();
    return GetBrochureText("youCanUseBuildYourOwnButton") + LinkToBuildWorkoutTemplateByYourOwn() + ".";
  }
  /// <summary>
  /// The same target page, 33, as YouCanUseBuildYourOwnButton, with the button key and ". " in
  /// print mode.
  /// </summary>
  private string WorkoutGeneratorBuildYourOwnButton(){
    if(generateToXml)
      return GetBrochureText("workoutGeneratorBuildYourOwnButton") + "," + LinkToBuildWorkoutTemplateByYourOwn();
     return GetBrochureText("workoutGeneratorBuildYourOwnButton") + LinkToBuildWorkoutTemplateByYourOwn() + ". ";
  }
  /// <summary>
  /// A link to page 36, used by the creating-template pages; the single-training pages use page 55
  /// instead.
  /// </summary>
  private string WorkoutGeneratorGenerateButton(){
    if(generateToXml)
      return GetBrochureText("workoutGeneratorGenerateButton") + "," + LinkToWorkoutTemplateStructure();
    return GetBrochureText("workoutGeneratorGenerateButton") + LinkToWorkoutTemplateStructure() + ". ";
  }
  

  /// <summary>
  /// Each LinkTo method hands a fixed page number to StandardLinkToPageDescription. These numbers
  /// refer to positions produced by GenerateBrochurePages_old and have to be updated whenever pages
  /// ahead of them are added, removed or reordered.
  /// </summary>
  private string LinkToCreatingWorkoutTemplates()
  {
   int page = 27;
   return StandardLinkToPageDescription(page);
  }
  private string LinkToAlphaDeviceSelected()
  {
   int page = 30;
   return StandardLinkToPageDescription(page);
  }
  private string LinkToBuildWorkoutTemplateByYourOwn()
  {
   int page = 33;
   return StandardLinkToPageDescription(page);
  }
  private string LinkToSegments()
  {
   int page = 34;
   return StandardLinkToPageDescription(page);
  }
  private string LinkToWorkoutTemplateStructure()
  {
   int page = 36;
   return StandardLinkToPageDescription(page);
  }
  /// <summary>
  /// The numbers do not follow the method order: 52 here, 49 for the instance selector link just
  /// below.
  /// </summary>
  private string LinkToSelectWorkoutTemplate()
  {
   int page =52;
   return StandardLinkToPageDescription(page);
  }
  private string LinkToWorkoutGeneratorSingleTraining()
  {
   int page =49;
   return StandardLinkToPageDescription(page);
  }
  private string LinkToCalendarSelectWorkoutTemplate()
  {
   int page =53;
   return StandardLinkToPageDescription(page);
  }
  private string LinkToBuildWorkoutTemplateByYourOwnSingleTraining()
  {
   int page =54;
   return StandardLinkToPageDescription(page);
  }
  private string LinkToWorkoutTemplateStructureSingleTraining()
  {
   int page =55;
   return StandardLinkToPageDescription(page);
  }
  private string LinkToPreviewScreenshots()
  {
   int page =56;
   return StandardLinkToPageDescription(page);
  }
  /// <summary>
  /// The three links used on the ChangeParametersDuringTraining pages are 74, 76 and 79.
  /// </summary>
  private string LinkToInstructionScreenshots()
  {
   int page =74;
   return StandardLinkToPageDescription(page);
  }
  private string LinkToEditWorkoutParameters()
  {
   int page =76;
   return StandardLinkToPageDescription(page);
  }
  private string LinkToSwitchTaskScreenshot()
  {
   int page =79;
   return StandardLinkToPageDescription(page);
  }

  #region --------------------- ScreenShots Functions

  #region --------------------- Login

  /// <summary>
  /// Each screenshot method pairs a view class name and a XAML path with a view model built in the
  /// VM Initialization region. Methods that pass visualState give it to ScreenShotPage as well.
  /// </summary>
  private ScreenShotPage FakeLogin(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.LoginView", "Views/LoginView.xaml", FakeLoginViewModel());
  }

  /// <summary>
  /// Built the same way, with a view model from FakeExportDataViewModel.
  /// </summary>
  private ScreenShotPage FakeExportData(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.ExportDataView", "Views/ExportDataView.xaml", FakeExportDataViewModel());
  }

  #endregion --------------------- Login

  #region ---------------------- Admin

  /// <summary>
  /// A plain dashboard. The next three variants reuse the same view class, XAML path and view model
  /// and change only a page option.
  /// </summary>
  private ScreenShotPage FakeTherapistDashboard(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.AdminViews.TherapistDashboardView", "Views/TherapistDashboardView.xaml",
    FakeTherapistDashboardViewModel());
  }

  /// <summary>
  /// Adds a subscription message made of the literal 14 followed by the localized trialDaysLeft
  /// text in upper case.
  /// </summary>
  private ScreenShotPage FakeTherapistDashboardWithTrialInfo(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.AdminViews.TherapistDashboardView", "Views/TherapistDashboardView.xaml",
    FakeTherapistDashboardViewModel(), subscriptionInfoMessage : "14 " + dialogService.GetText("trialDaysLeft").ToUpper());
  }

  /// <summary>
  /// Sets the page's showTriangleErrors option.
  /// </summary>
  private ScreenShotPage FakeTherapistDashboardTriangleOn(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.AdminViews.TherapistDashboardView", "Views/TherapistDashboardView.xaml",
    FakeTherapistDashboardViewModel(), showTriangleErrors: true);
  }

  /// <summary>
  /// Sets IsSettingPopupVisible through an object initializer after construction; FakeSettings is
  /// the screen the adapt-user-interface section annotates.
  /// </summary>
  private ScreenShotPage FakeSettings(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.AdminViews.TherapistDashboardView", "Views/TherapistDashboardView.xaml",
      FakeTherapistDashboardViewModel()) {IsSettingPopupVisible = true};
  }

  /// <summary>
  /// visualState has no default here, so every caller must supply one; the guide passes Edit.
  /// </summary>
  private ScreenShotPage FakeTherapistManager(string visualState)
  {
    return new ScreenShotPage("Evvanor.VR.AppTherapist.SharedViews.TherapistManagerView", "SharedViews/TherapistManagerView.xaml", FakeTherapistManagerViewModel(), visualState);
  }

  #endregion ---------------------- Admin

  #region ---------------------- Patients

  /// <summary>
  /// Four variants of the patients view, differing only in the view model.
  /// </summary>
  private ScreenShotPage FakePatients(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.PatientsView", "Views/PatientsView.xaml", FakePatientsViewModel());
  }
  private ScreenShotPage FakePatientsSimple(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.PatientsView", "Views/PatientsView.xaml", FakePatientsViewModelSimple());
  }
  private ScreenShotPage FakePatientsExclamationMark(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.PatientsView", "Views/PatientsView.xaml", FakePatientsViewModelExclamationMark());
  }
  private ScreenShotPage FakePatientsSuspended(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.PatientsView", "Views/PatientsView.xaml", FakePatientsViewModelSuspended());
  }

  /// <summary>
  /// The state is required, as with FakeTherapistManager; the guide passes Create.
  /// </summary>
  private ScreenShotPage FakePatientManager(string visualState)
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.PatientManagerView", "Views/PatientManagerView.xaml",
    FakePatientManagerViewModel(), visualState);
  }

  #endregion ---------------------- Patients

  #region ---------------------- Notes

  /// <summary>
  /// The note view is taken from the SharedViews XAML folder.
  /// </summary>
  private ScreenShotPage FakeAddNote(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.AddNoteView", "SharedViews/AddNoteView.xaml", FakeAddNoteViewModel());
  }

  #endregion ---------------------- Notes

  #region ---------------------- Workouts

  #region ---------------------- WorkoutTemplates

  /// <summary>
  /// The selector without a selected template; FakeWorkoutTemplateSelectorSelected below is the
  /// same view with its first template preselected.
  /// </summary>
  private ScreenShotPage FakeWorkoutTemplateSelector(string visualState)
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.WorkoutTemplateSelectorView", "Views/WorkoutTemplateSelectorView.xaml",
    FakeWorkoutTemplateSelectorViewModel(visualState), visualState);
  }
   private ScreenShotPage FakeWorkoutTemplateSelectorSelected(string visualState)
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.WorkoutTemplateSelectorView", "Views/WorkoutTemplateSelectorView.xaml",
    FakeWorkoutTemplateSelectorViewModel(visualState, true), visualState);
  }
  /// <summary>
  /// The selected device arrives as an enum name, so pages can pass HardwareType values through
  /// ToString.
  /// </summary>
  private ScreenShotPage FakeDeviceSelector(string selectedDevice){
   HardwareType hardware;
   // If the string does not parse, TryParse leaves hardware at the enum's default value, and the
   // view model is built with that.
   Enum.TryParse(selectedDevice, out hardware);
   var vm = FakeDeviceSelectorViewModel(hardware);
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.DeviceSelectorView", "Views/DeviceSelectorView.xaml",
    vm);
  }

  private ScreenShotPage FakeWorkoutGenerator(string visualState = "")
  {
   // Combines six hardware values with bitwise OR, so the generator view model receives one flags
   // value covering all of them.
   var vm =  FakeWorkoutGeneratorViewModel(HardwareType.Altia | HardwareType.Gestures | HardwareType.Kinect1 |
    HardwareType.Kinect1Control | HardwareType.Kinect2 | HardwareType.Kinect2Control);
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.WorkoutGeneratorView", "Views/WorkoutGeneratorView.xaml",
    vm, visualState);
  }
  /// <summary>
  /// Same view and XAML as FakeWorkoutGenerator, but with AlphaPlatform as the only hardware value.
  /// </summary>
  private ScreenShotPage FakeWorkoutGeneratorAlfaPlatform(string visualState = "")
  {
   var vm =  FakeWorkoutGeneratorViewModel(HardwareType.AlphaPlatform);
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.WorkoutGeneratorView", "Views/WorkoutGeneratorView.xaml",
    vm, visualState);
  }

  /// <summary>
  /// Builds its view model with the default constructor, not through a VM Initialization method.
  /// </summary>
  private ScreenShotPage FakeWorkoutRename(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.WorkoutRenameView", "Views/WorkoutRenameView.xaml",
    new WorkoutRenameViewModel(), visualState);
  }

  private ScreenShotPage FakeWorkoutSegmentCreator(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.WorkoutSegmentCreatorView", "Views/WorkoutSegmentCreatorView.xaml",
    FakeWorkoutSegmentCreatorViewModel(), visualState);
  }

  /// <summary>
  /// The template view with no segments and no selected segment; see FakeWorkoutTemplateViewModel.
  /// </summary>
  private ScreenShotPage FakeWorkoutTemplate(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.WorkoutTemplateView", "Views/WorkoutTemplateView.xaml",
    FakeWorkoutTemplateViewModel(visualState), visualState);
  }

  /// <summary>
  /// The same template view with the more-options menu open.
  /// </summary>
  private ScreenShotPage FakeWorkoutTemplateOpenedMenu(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.WorkoutTemplateView", "Views/WorkoutTemplateView.xaml",
    FakeWorkoutTemplateViewModel(visualState, true), visualState);
  }

  private ScreenShotPage FakeWorkoutTemplatePatientHistory(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.WorkoutTemplateView", "Views/WorkoutTemplateView.xaml",
    FakeWorkoutTemplateViewModelPatientHistory(visualState), visualState);
  }

  #endregion ---------------------- WorkoutTemplates

  #region ---------------------- TrainingPlans

  /// <summary>
  /// The view model is built in the given state and filled with the three sample plans.
  /// </summary>
  private ScreenShotPage FakeTrainingPlanSelector(string visualState = "")
  {
   return  new ScreenShotPage("Evvanor.VR.AppTherapist.Views.TrainingPlanSelectorView", "Views/TrainingPlanSelectorView.xaml",
    FakeTrainingPlanSelectorViewModel(visualState), visualState);
  }

  /// <summary>
  /// An empty plan; FakeTrainingPlanFilled is the same view whose elements carry the two sample
  /// templates.
  /// </summary>
  private ScreenShotPage FakeTrainingPlan(string visualState = "")
  {
   var vm = FakeTrainingPlanViewModel(visualState);
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.TrainingPlanView", "Views/TrainingPlanView.xaml", vm, visualState);
  }
  private ScreenShotPage FakeTrainingPlanFilled(string visualState = "")
  {
   var vm = FakeTrainingPlanViewModel(visualState, true);
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.TrainingPlanView", "Views/TrainingPlanView.xaml", vm, visualState);
  }

  private ScreenShotPage FakeTrainingPlanRename(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.TrainingPlanRenameView", "Views/TrainingPlanRenameView.xaml",
    FakeTrainingPlanRenameViewModel(), visualState);
  }

  #endregion ---------------------- TrainingPlans

  #endregion ---------------------- Workouts

  #region ---------------------- Patient panel

  private ScreenShotPage FakePatientSelector(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.PatientSelectorView", "Views/PatientSelectorView.xaml",
    FakePatientSelectorViewModel(), visualState);
  }

  /// <summary>
  /// ResearchView with the default view model; the next variant removes its first research entry.
  /// </summary>
  private ScreenShotPage FakeResearch(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.ResearchView", "Views/ResearchView.xaml", FakeResearchViewModel(),
    visualState);
  }

  private ScreenShotPage FakeResearchWithoutNew(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.ResearchView", "Views/ResearchView.xaml",
    FakeResearchViewModelWithoutNew(), visualState);
  }

  /// <summary>
  /// Three research manager variants: blank, filled, and filled then initialized in Preview mode.
  /// </summary>
  private ScreenShotPage FakeResearchManager(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.ResearchManagerView",
    "Views/ResearchManagerView.xaml", FakeResearchManagerViewModel(), visualState);
  }

  private ScreenShotPage FakeResearchManagerFilled(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.ResearchManagerView",
    "Views/ResearchManagerView.xaml", FakeResearchManagerViewModelFilled(), visualState);
  }

  private ScreenShotPage FakeResearchManagerFilledAndBlocked(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.ResearchManagerView",
    "Views/ResearchManagerView.xaml", FakeResearchManagerViewModelFilledAndBlocked(), visualState);
  }

  private ScreenShotPage FakeResearchGroupManager(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.ResearchGroupManagerView",
    "Views/ResearchGroupManagerView.xaml", FakeResearchGroupManagerViewModel(), visualState);
  }

  private ScreenShotPage FakeResearchTask(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.ResearchTaskView", "Views/ResearchTaskView.xaml",
    FakeResearchTaskViewModel(), visualState);
  }

  private ScreenShotPage FakeResearchReportCategories(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.ResearchReportCategoriesView",
    "Views/ResearchReportCategoriesView.xaml", FakeResearchReportCategoriesViewModel(), visualState);
  }

  private ScreenShotPage FakeResearchReportCategory(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.ResearchReportCategoryView",
    "Views/ResearchReportCategoryView.xaml", FakeResearchReportCategoryViewModel(), visualState);
  }

  /// <summary>
  /// Writes both mode flags, clearing raw and setting relative, so exactly one of them is true.
  /// </summary>
  private ScreenShotPage FakeResearchReportConfig(string visualState = "")
  {
   var vm = FakeResearchReportConfigViewModel();
   vm.IsRawModeSelected = false;
   vm.IsRelativeModeSelected = true;
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.ResearchReportConfigView",
    "Views/ResearchReportConfigView.xaml",
    vm, visualState);
  }

  /// <summary>
  /// The mirror of FakeResearchReportConfig: relative cleared, raw set.
  /// </summary>
  private ScreenShotPage FakeResearchReportConfigRawMode(string visualState = "")
  {
   var vm = FakeResearchReportConfigViewModel();
   vm.IsRelativeModeSelected = false;
   vm.IsRawModeSelected = true;
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.ResearchReportConfigView",
    "Views/ResearchReportConfigView.xaml",
    vm, visualState);
  }

  /// <summary>
  /// Besides setting the flags, it executes SetRelativeModeCommand with a null parameter before the
  /// page is built.
  /// </summary>
  private ScreenShotPage FakeResearchReportExecution(string visualState = "")
  {
   var vm = FakeResearchReportExecutionViewModel();
   vm.IsRawModeSelected = false;
   vm.IsRelativeModeSelected = true;
   vm.SetRelativeModeCommand.Execute(null);
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.ResearchReportExecutionView",
    "Views/ResearchReportExecutionView.xaml",
    vm, visualState);
  }

  /// <summary>
  /// The raw-mode counterpart, executing SetRawModeCommand after setting the flags.
  /// </summary>
  private ScreenShotPage FakeResearchReportExecutionRawMode(string visualState = "")
  {
   var vm = FakeResearchReportExecutionViewModel();
   vm.IsRelativeModeSelected = false;
   vm.IsRawModeSelected = true;
   vm.SetRawModeCommand.Execute(null);
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.ResearchReportExecutionView",
    "Views/ResearchReportExecutionView.xaml",
    vm, visualState);
  }

  /// <summary>
  /// Uses the static factory on ResearchExecutionsSelectorViewModel directly, not a VM
  /// Initialization method.
  /// </summary>
  private ScreenShotPage FakeResearchExecutionsSelector(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.ResearchExecutionsSelectorView",
    "Views/ResearchExecutionsSelectorView.xaml",
    ResearchExecutionsSelectorViewModel.FakeResearchExecutionsSelector(),
    visualState);
  }

  /// <summary>
  /// The same state string builds the view model and is passed to the page.
  /// </summary>
  private ScreenShotPage FakePatientPanelInstanceSelector(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.PatientPanelInstanceSelectorView",
    "Views/PatientPanelInstanceSelectorView.xaml",
    FakePatientPanelInstanceSelectorViewModel(visualState), visualState);
  }

  /// <summary>
  /// Without workouts on the selected day; the next method passes true to add them.
  /// </summary>
  private ScreenShotPage FakePatientCalendar(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.PatientCalendarView", "Views/PatientCalendarView.xaml",
    FakePatientCalendarViewModel(false), visualState);
  }

  private ScreenShotPage FakePatientCalendarWithWorkouts(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.PatientCalendarView", "Views/PatientCalendarView.xaml",
    FakePatientCalendarViewModel(true), visualState);
  }

  private ScreenShotPage FakeTrainingPlanAssigner(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.TrainingPlanAssignerView", 
    "Views/TrainingPlanAssignerView.xaml", FakeTrainingPlanAssignerViewModel(), visualState);
  }

  /// <summary>
  /// The training room screen built from FakeTrainingRoomViewModel.
  /// </summary>
  private ScreenShotPage FakeTrainingRoom(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.TrainingRoomView", "Views/TrainingRoomView.xaml", FakeTrainingRoomViewModel(),
    visualState);
  }

  /// <summary>
  /// Five WorkoutReportView variants follow, one print-out view among them, each built from its own
  /// view model method.
  /// </summary>
  private ScreenShotPage FakeWorkoutReportPage(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.WorkoutReportView", "Views/WorkoutReportView.xaml", FakeWorkoutReportViewModel(),
    visualState);
  }

  private ScreenShotPage FakeFinishedWorkoutReportPage(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.WorkoutReportView", "Views/WorkoutReportView.xaml",
    FakeFinishedWorkoutReportViewModel(), visualState);
  }
  /// <summary>
  /// Renders the full session report through PrintOutView rather than WorkoutReportView.
  /// </summary>
  private ScreenShotPage FakeFullSessionReportPage(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.PrintOutView", "Views/PrintOutView.xaml", FakeFullSessionReportViewModel(),
    visualState);
  }

  private ScreenShotPage FakeWorkoutReportWithJumpOpenedPage(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.WorkoutReportView", "Views/WorkoutReportView.xaml",
    FakeWorkoutReportWithJumpOpenedViewModel(), visualState);
  }

  private ScreenShotPage FakeWorkoutReportWithPreplayOpenedPage(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.WorkoutReportView", "Views/WorkoutReportView.xaml",
    FakeWorkoutReportWithPreplayOptionsOpenedViewModel(), visualState);
  }

  private ScreenShotPage FakeEvaluationWorkoutReportPage(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.WorkoutReportView", "Views/WorkoutReportView.xaml",
    FakeEvaluationWorkoutReportViewModel(), visualState);
  }

  /// <summary>
  /// Three TherapistTasksView variants, differing only in the view model.
  /// </summary>
  private ScreenShotPage FakeTherapistTasks(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.TherapistTasksView", "Views/TherapistTasksView.xaml",
    FakeTherapistTasksViewModel(), visualState);
  }

  private ScreenShotPage FakeTherapistTasksResearch(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.TherapistTasksView", "Views/TherapistTasksView.xaml",
    FakeTherapistTasksViewModelResearch(), visualState);
  }

  private ScreenShotPage FakeTherapistTasksResearchToday(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.TherapistTasksView", "Views/TherapistTasksView.xaml",
    FakeTherapistTasksViewModelResearchToday(), visualState);
  }

  private ScreenShotPage FakeAnalyzeTests(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.AnalyzeTestsView", "Views/AnalyzeTestsView.xaml", FakeAnalyzeTestsViewModel(),
    visualState);
  }

  private ScreenShotPage FakeReportCategories(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.ReportCategoriesView", "Views/ReportCategoriesView.xaml",
    FakeReportCategoriesViewModel(), visualState);
  }

  /// <summary>
  /// The view class name and the XAML file differ here: PatientCategoryReportView with
  /// ReportCategoryView.xaml.
  /// </summary>
  private ScreenShotPage FakeReportCategory(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.PatientCategoryReportView", "Views/ReportCategoryView.xaml",
    FakeReportCategoryViewModel(), visualState);
  }

  private ScreenShotPage FakeReportConfig(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.ReportConfigView", "Views/ReportConfigView.xaml",
    FakeReportConfigViewModel(), visualState);
  }

  private ScreenShotPage FakeReportPatient(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.ReportPatientView", "Views/ReportPatientView.xaml",
    FakeReportPatientViewModel(), visualState);
  }

  /// <summary>
  /// TransferView is paired with TransferHomeSubscriptionView.xaml.
  /// </summary>
  private ScreenShotPage FakeTransferHomeSubscription(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.TransferView", "Views/TransferHomeSubscriptionView.xaml",
    FakeTransferHomeSubscriptionViewModel(), visualState);
  }
  
  private ScreenShotPage FakeOrderDetails(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.SharedViews.OrderDetailsView", "SharedViews/OrderDetailsView.xaml",
    FakeOrderDetailsViewModel(), visualState);
  }

  /// <summary>
  /// A DistributorViews class name paired with a SharedViews XAML path.
  /// </summary>
  private ScreenShotPage FakeOrders(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.DistributorViews.OrdersView", "SharedViews/OrdersView.xaml",
    FakeOrdersViewModel(), visualState);
  }

  /// <summary>
  /// Sets showTriangleErrors, like FakeTherapistDashboardTriangleOn.
  /// </summary>
  private ScreenShotPage FakeErrorsListTriangleOn(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.ErrorsListView", "Views/ErrorsListView.xaml",
    FakeErrorsListViewModel(), visualState, showTriangleErrors: true);
  }

  #endregion ---------------------- Patient panel

  #endregion --------------------- ScreenShots Functions

  #region------------------- VM Initialization

  /// <summary>
  /// A one-item print-out holding a user/password sheet for a Therapist created from Admin.Fake().
  /// The patient's name, surname and login fill the therapist's fields, and the therapist's full
  /// name is the last argument; the report type is None.
  /// </summary>
  public PrintOutViewModel FakePrintOutViewModel()
  {
   return new PrintOutViewModel
   {
    Model = new PrintOutModel(new List<BasePrintOutModel>
    {
     new UserPasswordPrintOutModel(new Therapist(Admin.Fake())
     {
      FirstName = _patientName,
      LastName = _patientSurname,
      Login = _patientLogin,
      Password = "p@ssw0rd"
     }, "Therapist", _institution, _therapistName + " " + _therapistSurname)
    }, ReportType.None)
   };
  }

  /// <summary>
  /// Delegates to LoginViewModel's brochure factory with the inherited PanelName and false.
  /// </summary>
  public LoginViewModel FakeLoginViewModel()
  {
   return LoginViewModel.GetViewModelForBrochures(PanelName,false);
  }

  /// <summary>
  /// SubscriptionViewModel.Fake's two flags tell the variants apart. This method and
  /// FakeSubscription use (true, false), FakeSubscriptionModified uses (true, true) and
  /// FakeSubscriptionFreshTrial uses (false, false).
  /// </summary>
  public SubscriptionViewModel FakeSubscriptionViewModel()
  {
   return SubscriptionViewModel.Fake(true, false);
  }

  /// <summary>
  /// The subscription view with a message of the literal 14 and the upper-case trialDaysLeft text.
  /// </summary>
  private ScreenShotPage FakeSubscription(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.SharedViews.SubscriptionView", "SharedViews/SubscriptionView.xaml", SubscriptionViewModel.Fake(true, false), visualState,
    subscriptionInfoMessage: "14 " + dialogService.GetText("trialDaysLeft").ToUpper());
  }

  private ScreenShotPage FakeSubscriptionModified(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.SharedViews.SubscriptionView", "SharedViews/SubscriptionView.xaml", SubscriptionViewModel.Fake(true, true), visualState,
    subscriptionInfoMessage: "14 " + dialogService.GetText("trialDaysLeft").ToUpper());
  }

  private ScreenShotPage FakeSubscriptionFreshTrial(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.SharedViews.SubscriptionView", "SharedViews/SubscriptionView.xaml", SubscriptionViewModel.Fake(false, false), visualState,
    subscriptionInfoMessage: "14 " + dialogService.GetText("trialDaysLeft").ToUpper());
  }

  /// <summary>
  /// Same view model flags as FakeSubscription, but the message is the subscriptionIsActive text,
  /// unchanged in case.
  /// </summary>
  private ScreenShotPage FakeSubscriptionCancel(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.SharedViews.SubscriptionView", "SharedViews/SubscriptionView.xaml", SubscriptionViewModel.Fake(true, false), visualState,
    subscriptionInfoMessage: dialogService.GetText("subscriptionIsActive"));
  }

  /// <summary>
  /// The simple patient list with the page's IsSandbox option set.
  /// </summary>
  private ScreenShotPage FakePatientsSimpleSandbox(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.PatientsView", "Views/PatientsView.xaml", FakePatientsViewModelSimple()) { IsSandbox = true };
  }

  private ScreenShotPage FakeSandboxInfo(string visualState = "")
  {
    return new ScreenShotPage("Evvanor.VR.AppTherapist.SharedViews.SandboxInfoView", "SharedViews/SandboxInfoView.xaml", new SandboxInfoViewModel());
  }
  private ScreenShotPage FakeSandboxActivation(string visualState = "")
  {
    return new ScreenShotPage("Evvanor.VR.AppTherapist.SharedViews.ActivateSandboxModeView", "SharedViews/ActivateSandboxModeView.xaml", ActivateSandboxModeViewModel.Fake());
  }

  private ScreenShotPage FakeResearchGroupSelector(string visualState = "")
  {
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.ResearchGroupSelectorView", "Views/ResearchGroupSelectorView.xaml",
    ResearchGroupSelectorViewModel.Fake());
  }

  /// <summary>
  /// Always uses the PreviewAndStartState visual state, for both the view model and the page.
  /// </summary>
  private ScreenShotPage FakeWorkoutTemplateStartForResearch(string visualState = "")
  {
   var vm = WorkoutTemplateViewModel.GetDefaultViewModelWithVisualState("PreviewAndStartState");
   return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.WorkoutTemplateView", "Views/WorkoutTemplateView.xaml", vm,
    "PreviewAndStartState");
  }

  public TherapistDashboardViewModel FakeTherapistDashboardViewModel()
  {
   return new TherapistDashboardViewModel();
  }

  public ExportDataViewModel FakeExportDataViewModel()
  {
   return new ExportDataViewModel();
  }

  public TherapistManagerViewModel FakeTherapistManagerViewModel()
  {
   // A therapist built from Admin.Fake() and given the sample therapist name, surname, login and a
   // fixed mobile number.
   var therapist = new Therapist(Admin.Fake()){FirstName = _therapistName, LastName = _therapistSurname, Login = _therapistLogin, Mobile = "00123456789"};
   // The view model's language is a new Language built from the brochure's _language.
   return new TherapistManagerViewModel{ Password = "password", Model = new TherapistManagerModel(therapist), SelectedLanguage = new Language(_language)};
  }

  /// <summary>
  /// Builds the instance list from scratch and selects its first entry.
  /// </summary>
  public PatientPanelInstanceSelectorViewModel FakePatientPanelInstanceSelectorViewModel(string visualState)
  {
    // Parses the state name and falls back to StartWorkout when parsing fails.
    var ppiSelectorState = StaticHelpers.ParseEnum<PatientPanelSelectorVisualStates>(visualState, PatientPanelSelectorVisualStates.StartWorkout);
   var vm = PatientPanelInstanceSelectorViewModel.GetDefaultViewModelWithVisualState(ppiSelectorState);
   // Compares the raw string, not the parsed value, so an empty visualState parses to StartWorkout
   // yet leaves hasHomeInstance false.
   var hasHomeInstance = visualState == PatientPanelSelectorVisualStates.StartWorkout.ToString();
   // The default view model's instances are cleared, so only the entries added below appear.
   vm.Instances.Clear();
    // Only the ScheduleWorkout state puts the home instance at the front, and it then becomes the
    // selected entry.
    if(ppiSelectorState == PatientPanelSelectorVisualStates.ScheduleWorkout)
    {
        vm.Instances.Add(new PatientPanelInstanceSelectorViewModel.Instance(PatientPanelInstance.HomeInstance, hasHomeInstance));
    }
    // Then six sample instances follow in a fixed order; each receives the same hasHomeInstance
    // flag.
    vm.Instances.Add(new PatientPanelInstanceSelectorViewModel.Instance(FakePatientPanelInstance(), hasHomeInstance));
   vm.Instances.Add(new PatientPanelInstanceSelectorViewModel.Instance(PatientPanelInstance.FakePatientPanelInstance("ACTIVLIFE"), hasHomeInstance));
   vm.Instances.Add(new PatientPanelInstanceSelectorViewModel.Instance(PatientPanelInstance.FakePatientPanelInstance("TELKO"), hasHomeInstance));
   vm.Instances.Add(new PatientPanelInstanceSelectorViewModel.Instance(PatientPanelInstance.FakePatientPanelInstance("ALFA"), hasHomeInstance));
   vm.Instances.Add(new PatientPanelInstanceSelectorViewModel.Instance(PatientPanelInstance.FakePatientPanelInstance("CUBITO"), hasHomeInstance));
   vm.Instances.Add(new PatientPanelInstanceSelectorViewModel.Instance(PatientPanelInstance.FakePatientPanelInstance("LEAP MOTION"), hasHomeInstance));
   // Index 0 is the home instance in the ScheduleWorkout state, and otherwise the instance from
   // FakePatientPanelInstance.
   vm.SelectedInstance = vm.Instances[0];
   return vm;
  }

  public PatientsViewModel FakePatientsViewModel()
  {
   var vm = new PatientsViewModel();
   // Writes into the first patient of the default list, so that list must be non-empty or indexing
   // throws.
   vm.Patients[0].FirstName = _patientName;
   vm.Patients[0].LastName = _patientSurname;
   return vm;
  }

  public PatientsViewModel FakePatientsViewModelSimple()
  {
   var vm = new PatientsViewModel();
   // The first patient uses the sample login as its ID, which FakePatientsViewModelSuspended later
   // looks up.
   var patient1 = FakePatientLight(_patientLogin, _patientName, _patientSurname);
   // The list is replaced with two patients, and the first one is selected.
   vm.Patients = new ObservableCollection<PatientLight> {patient1, FakePatientLight("annsmith", "Ann", "Smith")};
   vm.SelectedPatientLight = patient1;
   // A full Patient mirroring the selected light patient's name and ID, so both selected-patient
   // properties describe the same person.
   var patient = new Patient();
   patient.FirstName = patient1.FirstName;
   patient.LastName = patient1.LastName;
   patient.ID = patient1.ID;
   // Two accepted agreements, each dated today with today's short date string as the version.
   patient.Agreements = new ObservableCollection<AgreementAcceptance>
   {
    new AgreementAcceptance()
    {
     Date = DateTime.Today,
     Type = Shared.Agreements.AgreementTypes.PROTECTION_DATA,
     Version = DateTime.Today.ToShortDateString()
    },
    new AgreementAcceptance()
    {
     Date = DateTime.Today,
     Type = Shared.Agreements.AgreementTypes.TERMS_AND_CONDITIONS,
     Version = DateTime.Today.ToShortDateString()
    }
   };
   vm.SelectedPatient = patient;
   // Two bullet lines separated by a newline, each a localized text.
   vm.AlertsAboutSelectedPatient = "• " + dialogService.GetText("noActivityRecently") + "\n• " + dialogService.GetText("unreadMail");
   // One sample note whose text is the noActivityRecently text fetched for the brochure's
   // language.
   vm.NotesAboutSelectedPatient = new ObservableCollection<Note> {Note.FakeNote(dialogService.GetText("noActivityRecently", _language))};
   var days = new ObservableCollection<WorkoutDay>();
   // Covers 38 days, from 30 days ago through 7 days ahead, with one WorkoutDay per date.
   for (int i = -30; i <= 7; i++)
   {
    var day = DateTime.Now.Date.AddDays(i);
    var workoutDay = new WorkoutDay {Workouts = new ObservableCollection<Workout>(), Date = day};
    // Every third offset gets one planned workout: -30, -27, and so on through 6, which is 13
    // workouts. C#'s remainder is 0 for negative multiples of 3 as well.
    if (i % 3 == 0)
    {
     var workout = new Workout {TimePlanned = day.Ticks};
     // Only offsets -30, -27 and -24 fall below -22, so 3 of the 13 workouts are marked finished
     // on their planned day.
     if (i < -22)
     {
      workout.TimeFinished = day.Ticks;
     }
     workoutDay.Workouts.Add(workout);
    }
    days.Add(workoutDay);
   }
   vm.SelectedPatientWorkoutDays = days;
   return vm;
  }

  /// <summary>
  /// Same construction as FakePatientsViewModelSimple, except the first patient is flagged and no
  /// notes are set.
  /// </summary>
  public PatientsViewModel FakePatientsViewModelExclamationMark()
  {
   var vm = new PatientsViewModel();
   var patient1 = FakePatientLight(_patientLogin, _patientName, _patientSurname);
   patient1.IsFlagged = true;
   vm.Patients = new ObservableCollection<PatientLight> {patient1, FakePatientLight("annsmith", "Ann", "Smith")};
   vm.SelectedPatientLight = patient1;
   var patient = new Patient();
   patient.FirstName = patient1.FirstName;
   patient.LastName = patient1.LastName;
   patient.ID = patient1.ID;
   patient.Agreements = new ObservableCollection<AgreementAcceptance>
   {
    new AgreementAcceptance()
    {
     Date = DateTime.Today,
     Type = Shared.Agreements.AgreementTypes.PROTECTION_DATA,
     Version = DateTime.Today.ToShortDateString()
    },
    new AgreementAcceptance()
    {
     Date = DateTime.Today,
     Type = Shared.Agreements.AgreementTypes.TERMS_AND_CONDITIONS,
     Version = DateTime.Today.ToShortDateString()
    }
   };
   vm.SelectedPatient = patient;
   vm.AlertsAboutSelectedPatient = "• " + dialogService.GetText("noActivityRecently") + "\n• " + dialogService.GetText("unreadMail");
   // The same 38-day pattern of 13 planned and 3 finished workouts as in the simple variant.
   var days = new ObservableCollection<WorkoutDay>();
   for (int i = -30; i <= 7; i++)
   {
    var day = DateTime.Now.Date.AddDays(i);
    var workoutDay = new WorkoutDay {Workouts = new ObservableCollection<Workout>(), Date = day};
    if (i % 3 == 0)
    {
     var workout = new Workout {TimePlanned = day.Ticks};
     if (i < -22)
     {
      workout.TimeFinished = day.Ticks;
     }
     workoutDay.Workouts.Add(workout);
    }
    days.Add(workoutDay);
   }
   vm.SelectedPatientWorkoutDays = days;
   return vm;
  }

  public PatientsViewModel FakePatientsViewModelSuspended()
  {
   var vm = FakePatientsViewModelSimple();
   // Single throws unless exactly one patient has the sample login as its ID; in the simple list
   // only the first patient matches.
   vm.Patients.Single(p => p.ID == _patientLogin).IsSuspended = true;
   return vm;
  }

  public PatientManagerViewModel FakePatientManagerViewModel()
  {
   // A patient with fixed birth date, height and weight for the creation form.
   var patient = new Patient
   {
    BirthDate = new DateTime(1950, 1, 1),
    BodyHeight = 170,
    BodyWeight = 70,
   };
    var vm = new PatientManagerViewModel {Model = new PatientManagerModel(patient), Password = "password"};
   // One therapist and one language are offered, and each is selected.
   vm.AvailableTherapists = new ObservableCollection<Therapist>() {new Therapist(Admin.Fake()){FirstName = _therapistName, LastName = _therapistSurname}};
   vm.SelectedTherapist = vm.AvailableTherapists.First();
   vm.AvailableLanguages = new ObservableCollection<Language>() {new Language(_language)};
   vm.SelectedLanguage = vm.AvailableLanguages.First();
    // Picks the first server of the Test type; if there is none, SelectedServer becomes null.
    vm.SelectedServer = vm.AvailableServers.FirstOrDefault(e => e.Type == Common.Server.ServerTypes.Test);
   return vm;
  }

  public AddNoteViewModel FakeAddNoteViewModel()
  {
   // The note text and the model's note both come from the sampleNote key, with today selected.
   return new AddNoteViewModel () {Text = GetBrochureText("sampleNote"), Model = new AddNoteModel{Note = FakeNote(), UserType = UserType.PATIENT}, SelectedDays = new ObservableCollection<DateTime> {DateTime.Now}};
  }

  public DeviceSelectorViewModel FakeDeviceSelectorViewModel(HardwareType selectedDevice)
  {
   // Wraps the selected hardware value in a Device for the selector.
   return  new DeviceSelectorViewModel{SelectedDevice = new Device(selectedDevice)};
  }

  public WorkoutGeneratorViewModel FakeWorkoutGeneratorViewModel(HardwareType type)
  {
   return WorkoutGeneratorViewModel.FakeWorkoutGeneratorViewModel(new Device(type));
  }

  public WorkoutTemplateViewModel FakeWorkoutTemplateViewModel(string visualState = "", bool openMenu = false)
  {
   // The template view model is built with a workout title text and true.
   var vm = WorkoutTemplateViewModel.GetDefaultViewModelWithVisualState(visualState, GetBrochureText("workout"), true);
   // Segments are cleared and the selection reset, so the template screens start without segments.
   vm.Segments.Clear();
   vm.SelectedWorkoutSegment = null;
   vm.OpenMoreOptionsMenu = openMenu;
   return vm;
  }

  public WorkoutTemplateViewModel FakeWorkoutTemplateViewModelPatientHistory(string visualState = "")
  {
   return WorkoutTemplateViewModel.GetViewModelWithPatientHistory(visualState, GetBrochureText("workout"));
  }

  public WorkoutSegmentCreatorViewModel FakeWorkoutSegmentCreatorViewModel()
  {
   return WorkoutSegmentCreatorViewModel.GenerateViewModelWithTasksAdded(1);
  }

  public TrainingPlanSelectorViewModel FakeTrainingPlanSelectorViewModel(string visualState)
  {
   // Plans are replaced with the three samples, and the first one is selected, or null if the list
   // were empty.
   var vm = TrainingPlanSelectorViewModel.GetDefualtViewModelWithVisualState(visualState);
   vm.Model = new TrainingPlanSelectorModel();
   vm.FilteredTrainingPlans = FakeTrainingPlans();
   vm.SelectedTrainingPlan = vm.FilteredTrainingPlans.FirstOrDefault();
   vm.SelectedTab = UserType.THERAPIST;
   return vm;
  }

  public TrainingPlanRenameViewModel FakeTrainingPlanRenameViewModel()
  {
   var vm = FakeTrainingPlanViewModel(TrainingPlanVisualStates.CreateState.ToString(), true);
   // Takes its name and description from a filled CreateState plan view model.
   return new TrainingPlanRenameViewModel(){Model = new TrainingPlanRenameModel(vm.Model.TrainingPlan.Name, vm.Model.TrainingPlan.Description)};
  }

  public TrainingPlanViewModel FakeTrainingPlanViewModel(string visualState, bool filled = false)
  {
   var vm = TrainingPlanViewModel.GetDefaultViewModelWithVisualState(visualState);
   // Only filled plans get templates: the first element is selected and every element gets its own
   // new list of the two sample templates.
   if(filled)
   {
    foreach (var element in vm.TrainingPlanElements)
    {
     if(element == vm.TrainingPlanElements[0])
     {
      element.IsSelected = true;
     }
     element.WorkoutTemplates = FakeSelectedWorkoutTemplates();
    }
   }
   // Uses the plan name as the subtitle, or the localized unnamed text when the name is null or
   // empty.
   vm.SubTitle = string.IsNullOrEmpty(vm.Model.TrainingPlan.Name) ? _dialogService.GetText("unnamed") : vm.Model.TrainingPlan.Name;
  vm.OpenMoreOptionsMenu = false;
   return vm;
  }

  public PatientSelectorViewModel FakePatientSelectorViewModel()
  {
   return new PatientSelectorViewModel();
  }

  public ResearchViewModel FakeResearchViewModelWithoutNew()
  {
   var vm = new ResearchViewModel();
   // Drops the first research entry, so the default list must be non-empty or RemoveAt throws.
   vm.FilteredResearches.RemoveAt(0);
   return vm;
  }

  public ResearchViewModel FakeResearchViewModel()
  {
   return new ResearchViewModel();
  }

  public ResearchManagerViewModel FakeResearchManagerViewModel()
  {
    var vm = new ResearchManagerViewModel();
   // Two groups named A and B with empty second arguments.
   var groups = new ObservableCollection<ResearchGroup>
   {
    new ResearchGroup("A", ""),
    new ResearchGroup("B", "")
   };
   vm.ResearchGroups = groups;
   // Clears the template, executions and name so the form appears blank but editable.
   vm.ResearchWormoutTemplate = null;
   vm.ResearchExecutions.Clear();
   vm.IsEditable = true;
   vm.ResearchName = "";
   return vm;
  }

  public ResearchManagerViewModel FakeResearchManagerViewModelFilled()
  {
   // Copies name, description, groups and executions from the sample research, and builds the
   // template from its XML with a null second argument.
   var research = ResearchViewModel.FakeResearch();
   return new ResearchManagerViewModel
   {
    ResearchName = research.Name,
    ResearchDescription = research.Description,
    ResearchWormoutTemplate = new WorkoutTemplate(research.xWorkoutTemplate, null),
    ResearchGroups = research.ResearchGroups,
    ResearchExecutions = research.ResearchExecutions,
    IsEditable = true
   };
  }

  public ResearchManagerViewModel FakeResearchManagerViewModelFilledAndBlocked()
  {
   var vm = FakeResearchManagerViewModelFilled();
   // The first group is selected, or null if there are none, before Initialize runs with the
   // Preview state.
   vm.SelectedResearchGroup = vm.ResearchGroups.FirstOrDefault();
   vm.Initialize(vm.Model, "Preview");
   return vm;
  }

  public ResearchGroupManagerViewModel FakeResearchGroupManagerViewModel()
  {
   return new ResearchGroupManagerViewModel();
  }

  public ResearchTaskViewModel FakeResearchTaskViewModel()
  {
   // Combines the sample research with FakeResearchTherapistTask and a preview template built from
   // the research's XML.
   var research = ResearchViewModel.FakeResearch();
   var researchModel = new ResearchTaskModel(FakeResearchTherapistTask(), research);
   var previewTemplate = new WorkoutTemplate(research.xWorkoutTemplate, null);
   return new ResearchTaskViewModel
   {
    Patient = FakePatientLight(),
    Model = researchModel,
    ResearchWorkoutTemplate = previewTemplate
   };
  }

  public ResearchReportCategoriesViewModel FakeResearchReportCategoriesViewModel()
  {
   return new ResearchReportCategoriesViewModel();
  }

  public ResearchReportCategoryViewModel FakeResearchReportCategoryViewModel()
  {
   return new ResearchReportCategoryViewModel();
  }

  public ResearchReportConfigViewModel FakeResearchReportConfigViewModel()
  {
   return new ResearchReportConfigViewModel();
  }

  public ResearchReportExecutionViewModel FakeResearchReportExecutionViewModel()
  {
   return new ResearchReportExecutionViewModel();
  }

  public PatientCalendarViewModel FakePatientCalendarViewModel(bool workouts)
  {
   var calendar = new PatientCalendarViewModel();
   // Reuses the simple patient list's selected patient, whose ID is the sample login.
   var patient = FakePatientsViewModelSimple().SelectedPatientLight;
   calendar.Model = new PatientCalendarModel(patient, new ObservableCollection<Note> { FakeNote() });
   // Selects the day at index 20 of the calendar's WorkoutDays, so the calendar must hold at least
   // 21 days.
   int selectedDay = 20;
   var day = SelectCalendarDay(calendar, selectedDay);
   // The selected day gets its own single sample note, in addition to the one given to the model.
   day.Notes = new ObservableCollection<Note>{FakeNote()};
   // With workouts requested, the selected day also receives two sample workouts, which become the
   // workouts of the selected days.
   if (workouts)
   {
    AddFakeWorkouts(day, calendar);
   }
   return calendar;
  }

  public TrainingPlanAssignerViewModel FakeTrainingPlanAssignerViewModel()
  {
    // Delegates to the assigner's preset with three days selected.
    return TrainingPlanAssignerViewModel.GetViewModelWithThreeDaysSelectedAndCorrect();
  }

  public TrainingRoomViewModel FakeTrainingRoomViewModel()
  {
   var vm = new TrainingRoomViewModel();
   // A presenter over the five sample instances, with a null second argument.
   vm.Presenter = new TrainingRoomPresenter(FakePPIs(), null);
   // Selects the first instance presenter, or null if the presenter has none.
   vm.Presenter.SelectedInstance = vm.Presenter.PatientPanelInstancePresenters.FirstOrDefault();
   return vm;
  }

  public WorkoutReportViewModel FakeWorkoutReportViewModel()
  {
   // A live report for the sample patient using a 2-minute, 80-accuracy sample report, attached to
   // the sample live instance.
   var vm = WorkoutReportViewModel.GetViewModelWithData(FakePatientLive(), FakeWorkoutReport(2, 80));
   vm.CurrentPatientPanelInstance = FakePatientPanelInstanceLive();
   return vm;
  }

  /// <summary>
  /// Built exactly like FakeWorkoutReportViewModel.
  /// </summary>
  public WorkoutReportViewModel FakeFinishedWorkoutReportViewModel()
  {
   var vm = WorkoutReportViewModel.GetViewModelWithData(FakePatientLive(), FakeWorkoutReport(2, 80));
   vm.CurrentPatientPanelInstance = FakePatientPanelInstanceLive();
   return vm;
  }
  public PrintOutViewModel FakeFullSessionReportViewModel()
  {
   // The full session report print-out, built from the same 2-minute, 80-accuracy sample report
   // and split by SplitReport.
   return new PrintOutViewModel()
   {
    Model = new PrintOutModel(FullSessionReportPrintOutModel.Fake(FakeWorkoutReport(2, 80)).SplitReport())
   };
  }

  public WorkoutReportViewModel FakeWorkoutReportWithJumpOpenedViewModel()
  {
   var vm = WorkoutReportViewModel.GetViewModelWithData(FakePatientLive(), FakeWorkoutReport(2, 80));
   vm.CurrentPatientPanelInstance = FakePatientPanelInstanceLive();
   // The only difference from the plain report is the visible jump selector.
   vm.JumpSelector.IsJumpSelectorVisible = true;
   return vm;
  }

  /// <summary>
  /// Built exactly like FakeWorkoutReportViewModel.
  /// </summary>
  public WorkoutReportViewModel FakeWorkoutReportWithPreplayOptionsOpenedViewModel()
  {
   var vm = WorkoutReportViewModel.GetViewModelWithData(FakePatientLive(), FakeWorkoutReport(2, 80));
   vm.CurrentPatientPanelInstance = FakePatientPanelInstanceLive();
   return vm;
  }

  public WorkoutReportViewModel FakeEvaluationWorkoutReportViewModel()
  {
   // A 20-minute, 80-accuracy report drawn from results index 4 instead of the default 2.
   var workout = FakeWorkoutReport(20, 80, 4);
   // The template is set again after FakeWorkoutReport has already set the same resource.
   workout.Workout.ChangeXWorkoutTemplate(CommonResources.sampleWorkoutTemplate3);
   var vm = WorkoutReportViewModel.GetViewModelWithData(FakePatientLive(), workout);
   vm.CurrentPatientPanelInstance = FakePatientPanelInstanceLive();
   var count = vm.Model.WorkoutReport.TherapeuticTasks.Count();
   // Selects the second therapeutic task, so the report must contain at least two, or ElementAt
   // throws.
   vm.SelectedTherapeuticTask = vm.Model.WorkoutReport.TherapeuticTasks.ElementAt(1);
   // Two action button texts are appended after any the view model already has.
   vm.ActionButtonTexts.Add("accept");
   vm.ActionButtonTexts.Add("reset");
   return vm;
  }

  public WorkoutTemplateSelectorViewModel FakeWorkoutTemplateSelectorViewModel(string visualState, bool selected = false)
  {
   // Templates are replaced with the five samples from FakeWorkoutTemplates, on the therapist tab.
   var vm =  WorkoutTemplateSelectorViewModel.GetDefautlViewModelWithVisualState(visualState);
   vm.TabFilteredWorkoutTemplates = FakeWorkoutTemplates();
   vm.SelectedTab = UserType.THERAPIST;
   // When selected is true, the first filtered template is chosen, or null if the filtered list is
   // empty; otherwise the selection is cleared.
   if(selected)
   {
    vm.SelectedWorkoutTemplate = vm.FilteredWorkoutTemplates.FirstOrDefault();
   }
   else
   {
    vm.SelectedWorkoutTemplate = null;
   }
    return vm;
  }

  public TherapistTasksViewModel FakeTherapistTasksViewModel()
  {
   var vm = new TherapistTasksViewModel(false);
   // Selects the last any-time task, or null when there is none.
   vm.SelectedTask = vm.AnyTimeTasks.LastOrDefault();
   return vm;
  }

  public TherapistTasksViewModel FakeTherapistTasksViewModelResearch()
  {
   // Two research variants differing only in the constructor flag: false here, true in the today
   // variant.
   return new TherapistTasksViewModel(false);
  }

  public TherapistTasksViewModel FakeTherapistTasksViewModelResearchToday()
  {
   return new TherapistTasksViewModel(true);
  }

  public AnalyzeTestsViewModel FakeAnalyzeTestsViewModel()
  {
   return new AnalyzeTestsViewModel();
  }

  public ReportCategoriesViewModel FakeReportCategoriesViewModel()
  {
   return new ReportCategoriesViewModel();
  }

  public ReportCategoryViewModel FakeReportCategoryViewModel()
  {
   return new ReportCategoryViewModel();
  }

  public ReportConfigViewModel FakeReportConfigViewModel()
  {
   return new ReportConfigViewModel();
  }

  public ReportPatientViewModel FakeReportPatientViewModel()
  {
   // The static sample view model, with its patient replaced by FakePatient.
   var vm = ReportPatientViewModel.Fake();
   vm.Patient = FakePatient();
   return vm;
  }

  public TransferHomeSubscriptionViewModel FakeTransferHomeSubscriptionViewModel()
  {
   return new TransferHomeSubscriptionViewModel();
  }

  public OrderDetailsViewModel FakeOrderDetailsViewModel()
  {
   // Wraps the sample order in an OrderDetailModel for the static factory.
   return OrderDetailsViewModel.Fake(new OrderDetailModel(FakeOrder()));
  }

  public OrdersViewModel FakeOrdersViewModel()
  {
   // An orders model for a patient client and an admin vendor, filtered on accepted status, shown
   // with the sample order, which is pending confirmation.
   var ordersModel = new OrdersModel("", UserType.PATIENT, "a", UserType.ADMIN, OrderStatus.ACCEPTED);
   var orders = new ObservableCollection<Order> {FakeOrder()};
   return OrdersViewModel.FakeOrdersViewModel(ordersModel, orders);
  }

  public ErrorsListViewModel FakeErrorsListViewModel()
  {
   return new ErrorsListViewModel();
  }

  #endregion------------------- VM Initialization

  #region ------------------- Fake Objects

  public Patient FakePatient()
  {
   // The base sample patient. Its login serves as ID, and its fixed external IDs, height and
   // weight feed FakePatientLight and FakeReportPatientViewModel.
   return new Patient
   {
    FirstName = _patientName,
    LastName = _patientSurname,
    ID = _patientLogin,
    ExtId = "9111153432",
    ExtId2 = "0006",
    BodyHeight = 166,
    BodyWeight = 50,
   };
  }

  public PatientLight FakePatientLight()
  {
   // Takes only the ID and names from FakePatient and delegates to the three-argument overload.
   var patient = FakePatient();
   return FakePatientLight(patient.ID, patient.FirstName, patient.LastName);
  }

  public PatientLight FakePatientLight(string id, string firstName, string lastName)
  {
   // Creation time and last workout time are set to the same UTC moment, with an empty list of
   // active task IDs.
   var dummyDate = DateTime.UtcNow;
   return new PatientLight() {FirstName = firstName, LastName = lastName, ID = id, CreationTime = dummyDate, LastWorkoutTime = dummyDate, ActiveTherapistTasks = new ObservableCollection<long>()};
  }

  public Note FakeNote()
  {
   // A selected note by the sample therapist, created ten days ago and updated seven days ago.
   return new Note()
   {
    Text = GetBrochureText("sampleNote"),
    AuthorFirstName = _therapistName,
    AuthorLastName = _therapistSurname,
    Created = DateTime.Now.AddDays(-10),
    LastUpdate = DateTime.Now.AddDays(-7),
    IsSelected = true
   };
  }

  public PatientPanelInstanceLive FakePatientPanelInstanceLive()
  {
   // Wraps the instance from FakePatientPanelInstance and attaches the sample patient and report
   // to it.
   var ppi = PatientPanelInstanceLive.FakePatientPanelInstanceLive(FakePatientPanelInstance());
   AddBrochurePatientData(ppi);
   return ppi;
  }

  public PatientPanelInstance FakePatientPanelInstance()
  {
   return PatientPanelInstance.FakePatientPanelInstance("KINECT");
  }

  public WorkoutReport FakeWorkoutReport(int minutes, int targetAccuracy, int resultsFileIndex = 2)
  {
    // The report is stamped one day before now, taken as ticks for the WorkoutReport constructor.
    var reportTime = DateTime.Now;
   reportTime = reportTime.AddDays(-1);
   var report = new WorkoutReport(reportTime.Ticks);
    // Results come from the given results index, with an end time of now plus the given minutes
    // and the given target accuracy. For example, FakeWorkoutReport(2, 80) generates from index 2,
    // ending two minutes from now.
    report.AddStatistics(WorkoutResultsGenerator.Generate(resultsFileIndex, DateTime.Now.AddMinutes(minutes), targetAccuracy), DateTime.Now);
   // Every report ends up with the same sample workout template resource, whatever the generated
   // results.
   report.Workout.ChangeXWorkoutTemplate(CommonResources.sampleWorkoutTemplate3);
   return report;
  }

  public PatientLive FakePatientLive()
  {
   return FakePatientLive(_patientName, _patientSurname);
  }

  public PatientLive FakePatientLive(string patientName, string patientSurname)
  {
   // A live patient with a fixed second argument, started ten minutes ago and stamped now.
   return new PatientLive(null, "2", patientName, patientSurname, DateTime.Now.AddMinutes(-10)){TimeStamp = DateTime.Now};
  }

  public List<PatientPanelInstanceLive> FakePPIs()
  {
   var list = new List<PatientPanelInstanceLive>();
   // Five live instances: the first carries the sample patient and the second gets data for the
   // other sample patient.
   list.Add(FakePatientPanelInstanceLive());
   list.Add(PatientPanelInstanceLive.FakePatientPanelInstanceLive("ACTIVLIFE"));
   list.Add(PatientPanelInstanceLive.FakePatientPanelInstanceLive("TELKO"));
   list.Add(PatientPanelInstanceLive.FakePatientPanelInstanceLive("ALFA"));
   list.Add(PatientPanelInstanceLive.FakePatientPanelInstanceLive("CUBITO"));
   AddRandomPatientData(list[1]);
   // The fourth instance has its IpEndPoint cleared, unlike the other four.
   list[3].IpEndPoint = null;
   return list;
  }

  private void AddBrochurePatientData(PatientPanelInstanceLive ppi)
  {
   // The brochure's own patient, with a 2-minute report at 100 target accuracy.
   var patient = FakePatientLive();
   var workoutReport = FakeWorkoutReport(2, 100);
   AddPatientData(ppi, patient, workoutReport);
  }

  private void AddRandomPatientData(PatientPanelInstanceLive ppi)
  {
   var patient = FakePatientLive("Ann", "Smith");
   // The second sample patient, with a 10-minute report at 25 target accuracy.
   var workoutReport = FakeWorkoutReport(10, 25);
   AddPatientData(ppi, patient, workoutReport);
  }

  private void AddPatientData(PatientPanelInstanceLive ppi, PatientLive patient, WorkoutReport workout)
  {
   // Attaches the report to the patient, the patient to the instance, and then refreshes the
   // instance's time stamp.
   patient.WorkoutReports.Add(workout);
   ppi.Patients.Add(patient);
   ppi.TimeStamp = DateTime.Now;
  }

  WorkoutDay SelectCalendarDay(PatientCalendarViewModel patientsCalendar, int selectedDay)
  {
   // Clears the workouts of the selected days and deselects every day, so exactly one day ends up
   // selected.
   patientsCalendar.WorkoutsInSelectedDays = null;
   foreach (var day in patientsCalendar.WorkoutDays)
   {
    day.IsSelected = false;
   }
   // Indexing throws if the calendar has fewer than selectedDay + 1 days.
   var day2 = patientsCalendar.WorkoutDays[selectedDay];
   day2.IsSelected = true;
   return day2;
  }

  void AddFakeWorkouts(WorkoutDay selectedDay, PatientCalendarViewModel patientsCalendar)
  {
   // Builds a date in the current month and year from the selected day's Day value; if that day
   // does not exist in the current month, the DateTime constructor throws.
   var date = new DateTime(DateTime.Now.Year, DateTime.Now.Month, selectedDay.Day);
   date.AddTicks(5325329L);
   // The day's workouts and the calendar's selected-day workouts point to the same collection.
   selectedDay.Workouts = FakeWorkouts(date);
   patientsCalendar.WorkoutsInSelectedDays = selectedDay.Workouts;
  }

  public ObservableCollection<Workout> FakeWorkouts(DateTime date)
  {
   // Two workouts on the given date, named from the first two workout keys, with the first one
   // selected.
   var workouts = new ObservableCollection<Workout>()
   {
    Workout.FakeWorkout(date, GetBrochureText(_selectedWorkoutNames[0])),
    Workout.FakeWorkout(date, GetBrochureText(_selectedWorkoutNames[1]))
   };
   workouts[0].IsSelected = true;
   return workouts;
  }

  private ObservableCollection<TrainingPlan> FakeTrainingPlans()
  {
   // Three plans, sized 10 weeks at 3 per week, 4 at 4, and 2 at 3, each named from a text key.
   return new ObservableCollection<TrainingPlan>()
   {
    new TrainingPlan()
    {
     WeeksNumber = 10,
     WorkoutsPerWeek =  3,
     Name = GetBrochureText("sampleTrainingPlan1"),
    },
    new TrainingPlan()
    {
     WeeksNumber = 4,
     WorkoutsPerWeek =  4,
     Name = GetBrochureText("sampleTrainingPlan2"),
    },
    new TrainingPlan()
    {
     WeeksNumber = 2,
     WorkoutsPerWeek =  3,
     Name = GetBrochureText("sampleTrainingPlan3"),
    }
   };
  }

  private ObservableCollection<WorkoutTemplate> FakeWorkoutTemplates()
  {
   var workouts = new List<string>{"rightHand", "leftHand", "fullBodyDynamics"};
   // Puts the two selected workout keys first, giving five keys in order: upperLimbs, lowerLimbs,
   // rightHand, leftHand, fullBodyDynamics.
   workouts.InsertRange(0, _selectedWorkoutNames);
   var workoutTemplates = new ObservableCollection<WorkoutTemplate>();
   // Each key becomes a sample template named with its localized text.
   foreach (var workout in workouts)
   {
    workoutTemplates.Add(WorkoutTemplate.FakeWorkoutTemplate(GetBrochureText(workout)));
   }
   return workoutTemplates;
  }

  private ObservableCollection<WorkoutTemplate> FakeSelectedWorkoutTemplates()
  {
   var workoutTemplates = new ObservableCollection<WorkoutTemplate>();
   // Only the two selected workout keys, so every filled plan element holds exactly two templates.
   foreach (var workout in _selectedWorkoutNames)
   {
    workoutTemplates.Add(WorkoutTemplate.FakeWorkoutTemplate(GetBrochureText(workout)));
   }
   return workoutTemplates;
  }

  Order FakeOrder()
  {
   // A patient home-therapy product with 30 as its second argument.
   var product = new HomeTherapyProduct(UserType.PATIENT, 30);
   // The admin sells to the sample patient through the sample therapist; client and seller names
   // are upper-cased, and the order is created now with pending confirmation status.
   var order = new Order()
   {
    VendorId = _adminLogin,
    VendorType = UserType.ADMIN,
    ClientId = _patientLogin,
    ClientType = UserType.PATIENT,
    ClientName = (_patientName + " " + _patientSurname).ToUpper(),
    SellerName = (_therapistName + " " + _therapistSurname).ToUpper(),
    SellerId = _therapistLogin,
    Products = new ObservableCollection<Product>(){product},
    Created = DateTime.Now,
    Status = OrderStatus.PENDING_CONFIRMATION
   };
   return order;
  }
  #endregion------------------- Fake Objects

  public static TherapistTask FakeResearchTherapistTask()
  {
   var research = ResearchViewModel.FakeResearch();
   // Static, so it reads only static members. The ID is the tick count of ten days ago, and xData
   // is an XML string holding the patient login, the sample research ID and an execution index of
   // 1.
   return new TherapistTask
   {
    ID = DateTime.Now.AddDays(-10).Ticks,
    TaskType = TaskTypes.RESEARCH.ToString(),
    xData = new XElement("xData",
     new XAttribute("PatientId", _patientLogin),
     new XAttribute("ResearchId", research.ID),
     new XAttribute("ExecutionIndex", 1)).ToString()
   };
  }
 }
}
