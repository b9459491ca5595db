/*
 * Builds the printable brochure for one hardware module as an ordered list of page models in
 * Pages. GenerateModulePages must be called to fill it. It loads the software-info, therapeutic
 * task database and brochure data XML, and groups the module's tasks by category. It then adds a
 * title page, lets BrochureFromXmlCreator work on the model, appends the per-task pages and
 * finally inserts a table-of-contents page. Each task gets a description page, an optional page of
 * settings screenshots built by getTaskSettings, and report pages rebuilt from stored workouts
 * through the therapist service by getTaskReports and getTaskReport. Page numbers come from a
 * local counter started at PageNumber, and TableOfContent is filled along the way before InsertTOC
 * copies it into the TOC page.
 */
#region Header

using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel.AppTherapist;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.Models.ChartModels;
using Evvanor.VR.ViewModel.PrintOuts.BrochuresPrintOutModels.BrochureFromXmlProviders;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;
using OxyPlot;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using StatisticCategory = Evvanor.VR.Shared.StatisticCategories;

#endregion

namespace Evvanor.VR.ViewModel
{
    public class BrochureModulePrintOutModel : BrochurePanelUserPrintOutModel
    {
        #region override
        /// <summary>
        /// The brochure is built for the therapist user type, whatever language or module is
        /// chosen.
        /// </summary>
        protected override UserType _panelName { get { return UserType.Therapist; } }

        protected override string PathToImageFolder
        {
            get
            {
                // A fixed relative folder shared by every module brochure; unlike XmlBrochurePath
                // it does not depend on the brochure id.
                return @"../../Img/Others/Brochures/Screenshots/";
            }
        }
        protected override string XmlBrochurePath
        {
            get
            {
                // Each module has its own XML file named after the brochure id, e.g. Id 5 gives
                // "Modules" combined with "5.xml", which PathProvider then resolves.
                return PathProvider.GetXmlBrochurePath(Path.Combine("Modules", Brochure.Id.ToString() + ".xml"));
            }
        }
        #endregion override

        /// <summary>
        /// Set once by the constructor; used to fetch stored workouts and their statistic resources
        /// when report pages are built.
        /// </summary>
        private ITherapistService therapistService;

        protected override WebServicesClient.Server.Brochure CreateBrochure()
        {
            return WebServicesClient.Server.Brochure.GetPatientBrochure();
        }

        /// <summary>
        /// Copies every element of TableOfContent into a fresh TableOfContent and places the TOC
        /// page at index 1. Pages must already hold at least one page, or Insert throws
        /// ArgumentOutOfRangeException; GenerateModulePages meets this by adding the title page
        /// first.
        /// </summary>
        private void InsertTOC()
        {
            TableOfContent toc = new TableOfContent();
            foreach (TableOfContentElement element in TableOfContent.Elements)
            {
                toc.Add(element.Name, element.PageNr, element.Level);
            }
            Pages.Insert(1, new BrochureTOCPrintOutModel(toc));
        }

        /// <summary>
        /// The fourth base argument is passed as null. therapistService must be non-null by the
        /// time GenerateModulePages reaches report generation.
        /// </summary>
        public BrochureModulePrintOutModel(WebServicesClient.Server.Brochure brochure, string language, IDialogService dialogService, ISharedService sharedService, ITherapistService therapistService, XElement xBrochuresData = null) : base(language, dialogService, sharedService, null, brochure)
        {
            this.therapistService = therapistService;
        }

        /// <summary>
        /// Resets Pages and TableOfContent first, so a second call rebuilds the brochure from
        /// scratch rather than appending to the previous one.
        /// </summary>
        public async Task GenerateModulePages()
        {
            Pages = new List<IBrochurePagePrintOutModel>();
            TableOfContent = new TableOfContent();

            // getTaskFromModule pre-increments its counter, so with a start of 3 the first task
            // page is numbered 4.
            PageNumber = 3;
            // The software info element must have been registered with InstanceFactory under this
            // key before this runs.
            XElement xSoftwareInfo = InstanceFactory.GetInstance<XElement>(InstanceFactoryElements.SoftwareInfo.ToString());

            XElement ttDB = XElement.Load(PathProvider.TherapeuticTasksDatabasePath);
            // Path.GetFullPath resolves this relative path against the process's current
            // directory, so the file location depends on where the program is started from.
            XElement xBrochure = XElement.Load(Path.GetFullPath(@"../../../Documents/BroshureData.xml"));

            // The (int) cast on the attribute throws if a module element has no id. A module
            // matching Brochure.Id must exist, because the next line dereferences the result.
            XElement xModule = xSoftwareInfo.Elements().FirstOrDefault(e => (int)e.Attribute("id") == Brochure.Id);
            string hardwareId = xModule.Attribute("id").Value;
            // The hardware name is the element name of the first child of Hardware. Later it is
            // parsed as a HardwareType, so it must match an enum member name.
            var hardwareName = xModule.Element("Hardware").Elements().First().Name.LocalName;

            // Only direct TT children of TherapeuticTasks count as the module's tasks.
            List<XElement> xModuleTasks = xModule.Element("TherapeuticTasks").Elements("TT").ToList();

            //GetTTCategories
            Dictionary<int, List<int>> taskCategories = getTaksCategories(ttDB, xModuleTasks);

            // The product name key is built from the module id, e.g. id 12 gives "product12Name".
            // The id must also parse as an Int32 for the title model.
            var moduleTitle = new BrochureTitlePrintOutModel(dialogService.GetText("product" + hardwareId + "Name", Language), "2024.1", Convert.ToInt32(hardwareId));

            Pages.Add(moduleTitle);
            // Called after the title page is in Pages and before the task pages are appended.
            BrochureFromXmlCreator brochureFromXmlCreator = new BrochureFromXmlCreator(this);
            brochureFromXmlCreator.FillPrintOutModelPages();

            // hardwareName (the Hardware child's element name) is what getTaskFromModule and its
            // helpers receive as hardwareID.
            var TasksBrochure = await getTaskFromModule(ttDB, xBrochure, xModuleTasks, hardwareName, this.Language, this.TableOfContent, taskCategories);

            Pages.AddRange(TasksBrochure);
            // Runs last so the TOC page holds every entry added while the task pages were
            // generated.
            InsertTOC();
        }

        /// <summary>
        /// Maps category id to that category's task ids. A task is dropped if it is missing from
        /// the database, if its type is "Config", or if it has a debugOnly attribute. Example:
        /// tasks 12 (category 3), 5 (category 1) and 7 (category 3) give {1: [5], 3: [7, 12]}.
        /// </summary>
        private Dictionary<int, List<int>> getTaksCategories(XElement ttDB, List<XElement> tasks)
        {
            Dictionary<int, List<int>> categoriesAndTask = new Dictionary<int, List<int>>();//Dictionary CatId / TaskIds
            // Filled in ascending category order at the end; getTaskFromModule walks its Keys to
            // order the brochure sections.
            Dictionary<int, List<int>> categoriesWithOrder = new Dictionary<int, List<int>>();// Dictionary ordered by cat ID
            List<int> categoriesIdsForOrder = new List<int>();

            foreach (var task in tasks)
            {
                // Convert.ToInt32 throws FormatException on a non-numeric id and throws if the id
                // attribute is absent.
                int taskID = Convert.ToInt32(task.Attribute("id").Value);
                var xTask = ttDB.Descendants("TherapeuticTask").FirstOrDefault(x => x.Attribute("id").Value == taskID.ToString());
                if (xTask != null)
                {
                    // Every database task must carry a type attribute, since .Value is read
                    // without a null check.
                    if (xTask.Attribute("type").Value != "Config" && xTask.Attribute("debugOnly") == null)
                    {
                        // The category is the first Category descendant of the matching database
                        // task; First throws if the task has none.
                        int categoryID = Convert.ToInt32(ttDB.Descendants("TherapeuticTask").Where(x => x.Attribute("id").Value == taskID.ToString()).Descendants("Category").First().Attribute("id").Value);
                        if (categoriesAndTask.ContainsKey(categoryID))
                        {
                            categoriesAndTask[categoryID].Add(taskID);
                        }
                        else
                        {
                            // A category's id is recorded only the first time it is seen, so the
                            // order list holds each category once.
                            categoriesIdsForOrder.Add(categoryID);
                            categoriesAndTask.Add(categoryID, new List<int> { taskID });
                        }
                    }
                }
            }

            // Categories are sorted here and task ids inside each category below, so the output
            // does not depend on the order of tasks in the module XML.
            categoriesIdsForOrder.Sort();
            foreach (var key in categoriesAndTask.Keys)
            {
                categoriesAndTask[key].Sort();
            }

            foreach (int catIndex in categoriesIdsForOrder)
            {
                categoriesWithOrder.Add(catIndex, categoriesAndTask[catIndex]);
            }

            return categoriesWithOrder;
        }

        private async Task<List<IBrochurePagePrintOutModel>> getTaskFromModule(XElement ttDB, XElement brochureXml, List<XElement> tasks, string hardwareID, string language, TableOfContent tableOfContent, Dictionary<int, List<int>> categories)
        {
            List<IBrochurePagePrintOutModel> tasksBrochure = new List<IBrochurePagePrintOutModel>();
            // hardwareID holds the hardware name here, and ParseEnum turns it into the
            // HardwareType of the module's device.
            var device = new Device(StaticHelpers.ParseEnum<HardwareType>(hardwareID));
            // A local copy; PageNumber itself is not advanced. Each new page takes ++pageNumber,
            // so pageNumber + 1 is always the number the next page will get.
            int pageNumber = this.PageNumber;

            // The top-level TOC entry points at the first task page, e.g. 4 when PageNumber is 3.
            tableOfContent.Add(StaticHelpers.ConvertToUppercaseFirstCharacter(this.dialogService.GetText("therapeuticTasksDataBase")), pageNumber + 1, TOCLevels.First);

            foreach (int catID in categories.Keys)
            {
                // Each category's entry points at the page its first task will get. Example: if
                // the previous category ended on page 6, this entry says 7.
                AddSectionToTOC(this.dialogService.GetText(string.Format("therapeuticTaskCategory{0}Name", catID)), TOCLevels.Second, pageNumber + 1);
                foreach (int taskID in categories[catID])
                {
                    if (taskID != 155)
                    {
                        var xTask = ttDB.Descendants("TherapeuticTask").First(x => x.Attribute("id").Value == taskID.ToString());
                        if (xTask.Attribute("type").Value != "Config" && xTask.Attribute("debugOnly") == null)
                        {
                            var availableControlModes = new List<ControlMode>();
                            // Control modes are collected from every device in the module's device
                            // group, not only from the module's own device.
                            var dgp = new DeviceSelectorModel(PatientPanelInstance.UnspecifiedOfflineInstance);

                            TherapeuticTask ttControlModes = null;
                            foreach (Device d in dgp.GetDeviceGroup(device))
                            {
                                // After the loop ttControlModes is the task built for the last
                                // device of the group, and its parameters feed
                                // getParamDescriptions. It stays null if the group is empty.
                                ttControlModes = new TherapeuticTask(new WorkoutSegment(new WorkoutTemplate(), d), taskID, 0, -1, -1);
                                availableControlModes.AddRange(ttControlModes.GetAvailableControlModes());
                            }

                            // The category id is kept as a string because it is only spliced into
                            // text keys, for the category name and "catDesc{id}".
                            string category = ttDB.Descendants("TherapeuticTask").Where(x => x.Attribute("id").Value == taskID.ToString()).Descendants("Category").First().Attribute("id").Value;
                            string patientDescription = dialogService.GetText(string.Format("therapeuticTask{0}Instruction", taskID), language);
                            string taskName = dialogService.GetText(string.Format("therapeuticTask{0}Name", taskID), language).ToUpper();
                            string categoryName = dialogService.GetText("therapeuticTaskCategory" + category + "Name", language).ToUpper();

                            // The task page model receives these captions by position: control
                            // modes, patient description, objectives, adjustments, reports.
                            string[] taskTranslatedTexts = {  dialogService.GetText("controlModes", language),
                                                             dialogService.GetText("descriptionForPatient", language),
                                                             dialogService.GetText("objectives", language),
                                                             dialogService.GetText("adjustments", language),
                                                             dialogService.GetText("reports", language)};

                            // The task's entry in the brochure data, matched by id. It may be
                            // null, in which case getTaskReports returns nothing and objectives
                            // stay null.
                            var ttInBrochure = brochureXml.Elements("DefaultTasksSettings").Elements().FirstOrDefault(x => x.Attribute("id").Value == taskID.ToString());


                            List<BasePrintOutModel> taskReports = new List<BasePrintOutModel>();
                            // Reports are fetched outside the try block, so a failure while
                            // loading them leaves GenerateModulePages through this await.
                            taskReports.AddRange(await getTaskReports(ttInBrochure, hardwareID));

                            XElement objectives = ttInBrochure?.Element("Objectives");

                            // An exception inside this block is caught. Pages already added for
                            // this task stay in the list, and generation moves on to the next
                            // task.
                            try
                            {
                                List<SettingsPresenter> taskSettings = getTaskSettings(ttInBrochure, xTask, hardwareID);

                                // The description page takes the next number, e.g. 4 for the first
                                // task.
                                tasksBrochure.Add(new BrochureTaskPrintOutModel(taskName, Convert.ToInt32(taskID), categoryName, dialogService.GetText(string.Format("catDesc{0}", category), language), patientDescription, availableControlModes, hardwareID, getParamDescriptions(ttControlModes, language), getTaskObjectives(objectives, language), ++pageNumber, taskTranslatedTexts));

                                // All settings presenters of a task share one screenshot page.
                                if (taskSettings.Any())
                                    //Tasks setting pages
                                    tasksBrochure.Add(new BrochureScreenShootsPrintOutModel(taskName, taskID, categoryName, taskSettings, ++pageNumber, dialogService.GetText("sampleSettings", language)));

                                // Each report model gets its own page and number. Example: task
                                // page 4, settings page 5, two reports on pages 6 and 7, so the
                                // next task starts at 8.
                                if (taskReports.Any())
                                {
                                    //Task report pages
                                    foreach (var report in taskReports)
                                        tasksBrochure.Add(new BrochureReportsPrintOutModel(taskName, taskID, categoryName, new List<BasePrintOutModel> { report }, ++pageNumber, dialogService.GetText("sampleReports", language)));
                                }
                            }
                            catch (Exception e)
                            {
                                e.ToString();
                            }
                            ttControlModes = null;
                        }
                    }
                }
            }
            return tasksBrochure;
        }

        /// <summary>
        /// A null entry or one without Report children gives an empty list. Otherwise reports are
        /// processed in document order, and each TaskID child can add several pages.
        /// </summary>
        private async Task<List<BasePrintOutModel>> getTaskReports(XElement setting, string hardwareID)
        {
            if (setting == null || !(setting.Elements("Report").Any()))
                return new List<BasePrintOutModel>();


            List<BasePrintOutModel> taskReports = new List<BasePrintOutModel>();

            foreach (var report in setting.Elements("Report"))
            {
                var patientName = report.Attribute("patient").Value;
                var workoutID = Convert.ToInt64(report.Attribute("id").Value);

                // Each Report's patient and id attributes identify a stored workout. The workouts
                // are fetched one after another, each awaited in turn.
                Workout workout = await therapistService.GetPatientWorkout(patientName, workoutID);
                WorkoutReport wr = new WorkoutReport(workout);

                foreach (var task in report.Elements("TaskID"))
                {
                    // A TaskID child is matched to a result by comparing its text with the task's
                    // InstanceId rendered as a string.
                    List<BasePrintOutModel> tt = await getTaskReport(wr.TherapeuticTasks.FirstOrDefault(x => x.TherapeuticTask.InstanceId.ToString() == task.Value), patientName, workoutID, wr.Workout.XMetadata, hardwareID);
                    if (tt != null)
                    {
                        taskReports.AddRange(tt);
                    }
                }
            }
            return taskReports;
        }

        /// <summary>
        /// Builds one SettingsPresenter per Presenter element: a task configured with the
        /// presenter's control mode and parameter overrides, paired with the presenter's image.
        /// </summary>
        private List<SettingsPresenter> getTaskSettings(XElement ttInBrochure, XElement xTTInDatabase, string hardwareID)
        {
            int taskID = 0;
            // The database task must have an id attribute; otherwise an ArgumentException is
            // thrown, which getTaskFromModule's catch handles.
            if (xTTInDatabase.Attribute("id") != null)
                taskID = (int)xTTInDatabase.Attribute("id");
            else
                throw new ArgumentException("Can't parse TherapeuticTaskId");

            // ttInBrochure must be non-null here, since Elements is called on it directly.
            var presenters = new List<XElement>(ttInBrochure.Elements("Presenter"));
            if (presenters == null)
                return new List<SettingsPresenter>();

            var settingsPresenterList = new List<SettingsPresenter>();

            foreach (var presenter in presenters)
            {
                // A presenter without ControlModeId asks for mode 0.
                int controlModeID = 0;
                if (presenter.Attribute("ControlModeId") != null)
                    controlModeID = (int)presenter.Attribute("ControlModeId");


                // The HardwareType and a task with default mode are built again for each presenter
                // to list the control modes the task supports on this device.
                HardwareType hardwareType = StaticHelpers.ParseEnum<HardwareType>(hardwareID);
                var device = new Device(hardwareType);
                var tt = new TherapeuticTask(new WorkoutSegment(new WorkoutTemplate(), device), taskID, 0, -1, -1);
                List<ControlMode> controlModes = tt.GetAvailableControlModes();
                // The mode is chosen in up to three steps. First an exact id match; then a mode
                // whose horizontal and vertical flags equal those of the ControlMode of a task
                // built with the requested id; then the mode with the highest
                // FriendlinessWithTTAndDevice. If the task has no modes at all, the presenter is
                // skipped.
                ControlMode uniqueControlMode = controlModes.FirstOrDefault(e => e.Id == controlModeID);
                //Kinect controlled tt has no control mode
                if (uniqueControlMode == null)
                {
                    var kinectControlledTT = new TherapeuticTask(new WorkoutSegment(new WorkoutTemplate(), new Device(hardwareType)), taskID, controlModeID, -1, -1);
                    uniqueControlMode = controlModes.FirstOrDefault(e => e.IsHorizontal == kinectControlledTT.ControlMode.IsHorizontal && e.IsVertical == kinectControlledTT.ControlMode.IsVertical);

                    if (uniqueControlMode == null)
                    {
                        uniqueControlMode = controlModes.OrderByDescending(e => e.FriendlinessWithTTAndDevice).FirstOrDefault();
                    }
                }

                if (uniqueControlMode != null)
                {
                    // The task is rebuilt with the chosen mode so the default parameters
                    // serialized below belong to that mode.
                    tt = new TherapeuticTask(new WorkoutSegment(new WorkoutTemplate(), device), taskID, uniqueControlMode.Id, -1, -1);

                    XElement newTTParamSetting = tt.Serialize().Element("parameters");
                    // Every child except Image names a parameter to override. A name missing from
                    // the defaults throws ArgumentException. Without a type attribute the first
                    // parameter of that name is replaced; with one, the first parameter of that
                    // name whose type matches is replaced.
                    foreach (var parameterOverride in presenter.Elements().Where(element => element.Name != "Image"))
                    {
                        if (newTTParamSetting.Element(parameterOverride.Name) == null)
                            throw new ArgumentException("Parameter '" + parameterOverride.Name + "' does not exist");

                        if (parameterOverride.Attribute("type") == null)
                            newTTParamSetting
                                .Element(parameterOverride.Name).ReplaceWith(parameterOverride);
                        else
                        {
                            if (newTTParamSetting
                                .Elements(parameterOverride.Name)
                                .Where(param => param.Attribute("type").Value == parameterOverride.Attribute("type").Value) != null)
                            {
                                newTTParamSetting
                                    .Elements(parameterOverride.Name)
                                    .Where(param => param.Attribute("type").Value == parameterOverride.Attribute("type").Value)
                                    .FirstOrDefault().ReplaceWith(parameterOverride);
                            }
                            else
                                throw new ArgumentException("Parameter '" + parameterOverride.Name + "' does not exist");
                        }
                    }

                    // The edited parameter XML is loaded back into the task, so the presenter
                    // shows the overridden values.
                    tt.LoadParameters(newTTParamSetting);
                    var presenterTTF = new TherapeuticTaskFactory(tt, NavigationKeys.EraseOldNavigationStack);
                    // Each presenter needs an Image child with an Img attribute; the file name is
                    // passed to SettingsPresenter as is.
                    settingsPresenterList.Add(new SettingsPresenter(presenter.Element("Image").Attribute("Img").Value, presenterTTF));
                }
            }
            return settingsPresenterList;
        }
        /// <summary>
        /// Returns one bulleted, translated description per parameter, with duplicate texts
        /// dropped. A text starting with "toAdd" triggers a fallback lookup by a key built from the
        /// parameter XML.
        /// </summary>
        private List<string> getParamDescriptions(TherapeuticTask tt, string language)
        {
            var returnList = new List<string>();

            foreach (IParam param in tt.Parameters)
            {
                XElement xParam = param.Serialize();

                string desc = dialogService.GetText(param.DescriptionId, language);
                if (desc.StartsWith("toAdd"))
                {
                    string descriptionID = "";

                    string commonPropertyID = "";

                    if (xParam.Attribute("type") != null)
                    {
                        // With a type attribute the fallback key is the type value, and
                        // descriptionID is not set.
                        commonPropertyID = (string)xParam.Attribute("type");
                    }
                    else
                    {
                        // Without a type, the element name with its first letter lowered is tried
                        // first, e.g. "MaxSpeed" gives "maxSpeed", and then the unchanged name
                        // "MaxSpeed".
                        commonPropertyID = String.Format("{0}{1}", xParam.Name.LocalName.Substring(0, 1).ToLower(), xParam.Name.LocalName.Substring(1));
                        descriptionID = xParam.Name.LocalName;
                    }

                    desc = dialogService.GetText(commonPropertyID, language);
                    if (desc.StartsWith("toAdd"))
                    {
                        desc = dialogService.GetText(descriptionID, language);
                    }

                }
                string paramToPrint = "• " + desc;
                // Different parameters can share a description text, and each text is printed
                // once, in the order it first appears.
                if (!returnList.Contains(paramToPrint))
                    returnList.Add(paramToPrint);
            }
            return returnList;
        }

        private string getParamDescriptionId(XElement xParam)
        {
            string id = String.Format("{0}{1}", xParam.Name.LocalName.Substring(0, 1).ToLower(), xParam.Name.LocalName.Substring(1));
            if (xParam.Attribute("type") != null)
            {
                string type = (string)xParam.Attribute("type");
                id += String.Format("{0}{1}", type.Substring(0, 1).ToUpper(), type.Substring(1));
            }
            id += "Desc";
            return id;
        }

        /// <summary>
        /// Each child's text is a text key, translated and bulleted in document order. A null
        /// element gives an empty list.
        /// </summary>
        private List<string> getTaskObjectives(XElement xObjectives, string language)
        {
            var returnStrings = new List<string>();

            if (xObjectives == null)
                return returnStrings;

            foreach (var xObj in xObjectives.Elements())
            {
                returnStrings.Add("• " + dialogService.GetText(xObj.Value, language));
            }
            return returnStrings;
        }

        /// <summary>
        /// Rebuilds report pages for one task result. The task id selects the page type, and every
        /// other id falls through to a generic results page of charts.
        /// </summary>
        private async Task<List<BasePrintOutModel>> getTaskReport(WebServicesClient._TrainingRoom.TherapeuticTaskResults task, string patientName, long workoutID, XElement xMetaData, string hardwareID)
        {


            List<BasePrintOutModel> pages = new List<BasePrintOutModel>();

            // The Admin and Therapist built here are shared by every page this call creates,
            // together with Patient.Fake().
            var admin = new Admin();
            admin.InstitutionName = "VAST.Rehab Hospital";
            Therapist therapist = new Therapist(admin) { FirstName = "John", LastName = "Doe" };

            switch (task.TherapeuticTask.Id)
            {
                case 119:

                    var resources1 = new List<XElement>();
                    var taskStatisticks = task.Statistics.ToList();
                    // Only statistics that carry resources and fall in category
                    // StatisticsSensorSplitsMechacardium with types 1 to 4 have their resources
                    // fetched, one awaited call each, in statistics order.
                    foreach (Statistic statistic in task.Statistics.Where(x => x.HasResources &&
                            ((x.StatisticCategory == StatisticCategory.StatisticsSensorSplitsMechacardium && x.StatisticType == 1) ||
                            (x.StatisticCategory == StatisticCategory.StatisticsSensorSplitsMechacardium && x.StatisticType == 2) ||
                            (x.StatisticCategory == StatisticCategory.StatisticsSensorSplitsMechacardium && x.StatisticType == 3) ||
                            (x.StatisticCategory == StatisticCategory.StatisticsSensorSplitsMechacardium && x.StatisticType == 4))))
                    {
                        resources1.Add(await therapistService.GetResource(patientName, workoutID, statistic.ResourceId));
                    }
                    pages.Add(new RombergTestPrintOutModel(therapist, Patient.Fake(), new TherapeuticTaskFactory(task.TherapeuticTask, NavigationKeys.EraseOldNavigationStack), resources1, taskStatisticks, hardwareID, task.TimeStarted));
                    break;
                case 123:

                    var resources3 = new List<XElement>();
                    taskStatisticks = task.Statistics.ToList();
                    // Only resources of PostureReading statistics of types 11 and 12 are fetched
                    // for this page.
                    foreach (Statistic statistic in task.Statistics.Where(x => x.HasResources &&
                            ((x.StatisticCategory == StatisticCategory.PostureReading && x.StatisticType == 11) ||
                            (x.StatisticCategory == StatisticCategory.PostureReading && x.StatisticType == 12))))
                    {
                        resources3.Add(await therapistService.GetResource(patientName, workoutID, statistic.ResourceId));
                    }
                    pages.Add(new UnterbergerTestPrintOutModel(therapist, Patient.Fake(), new TherapeuticTaskFactory(task.TherapeuticTask, NavigationKeys.EraseOldNavigationStack), resources3, taskStatisticks, hardwareID, task.TimeStarted));
                    break;
                case 128:
                    XElement xMarkers = new XElement("markers");
                    // Without workout metadata no pages are produced for this task; a message is
                    // shown instead.
                    if (xMetaData == null)
                    {
                        await dialogService.ShowMessage("dataAnalizeNeeded", "", true);
                    }
                    else
                    {
                        // The markers are taken from the metadata entry whose TimeStarted
                        // attribute, read as ticks, equals this task's start time.
                        xMarkers = xMetaData.Elements("therapeuticTask").FirstOrDefault(e => (long)e.Attribute("TimeStarted") == task.TimeStarted.Ticks).Element("markers");

                        var resources4 = new List<XElement>();
                        foreach (Statistic statistic in task.Statistics.Where(x => x.HasResources &&
                                ((x.StatisticCategory == StatisticCategory.PostureReading && x.StatisticType == 14) ||
                                (x.StatisticCategory == StatisticCategory.PostureReading && x.StatisticType == 15))))
                        {
                            resources4.Add(await therapistService.GetResource(patientName, workoutID, statistic.ResourceId));
                        }


                        MultitestReportParts mrp = new MultitestReportParts(resources4, 70d);

                        var paramProtocol = task.TherapeuticTask.Parameters.FirstOrDefault(param => param is ParamProtocol) as ParamProtocol;
                        // GetMarkers is given the protocol's phase count; the result is indexed
                        // per phase below.
                        var markers = mrp.GetMarkers(xMarkers, paramProtocol.PhasesCount);




                        MultitestSummaryPrintOutModel MPOM = new MultitestSummaryPrintOutModel(therapist, Patient.Fake(), new TherapeuticTaskFactory(task.TherapeuticTask, NavigationKeys.EraseOldNavigationStack), hardwareID, task.TimeStarted);
                        foreach (Phase phase in paramProtocol.Phases)
                        {
                            var dictionaryDataList = new Dictionary<List<DataPointEx>, GammaPartType>();
                            // Phase ids are used as one-based, e.g. phase Id 1 reads markers[0].
                            int phaseNumber = phase.Id - 1;
                            // The dictionary is keyed by each data list and maps to its part type,
                            // giving seven series per phase.
                            dictionaryDataList.Add(mrp.GetPhaseData(GammaPartType.LeftLegLoad, markers[phaseNumber]), GammaPartType.LeftLegLoad);
                            dictionaryDataList.Add(mrp.GetPhaseData(GammaPartType.RightLegLoad, markers[phaseNumber]), GammaPartType.RightLegLoad);
                            dictionaryDataList.Add(mrp.GetPhaseData(GammaPartType.Acceleration, markers[phaseNumber]), GammaPartType.Acceleration);
                            dictionaryDataList.Add(mrp.GetPhaseData(GammaPartType.CenterOfMass, markers[phaseNumber]), GammaPartType.CenterOfMass);
                            dictionaryDataList.Add(mrp.GetPhaseData(GammaPartType.Force, markers[phaseNumber]), GammaPartType.Force);
                            dictionaryDataList.Add(mrp.GetPhaseData(GammaPartType.Power, markers[phaseNumber]), GammaPartType.Power);
                            dictionaryDataList.Add(mrp.GetPhaseData(GammaPartType.Velocity, markers[phaseNumber]), GammaPartType.Velocity);
                            MultitestPrintOutModel mpom = new MultitestPrintOutModel(therapist, Patient.Fake(), new TherapeuticTaskFactory(task.TherapeuticTask, NavigationKeys.EraseOldNavigationStack), hardwareID, task.TimeStarted, dictionaryDataList, markers[phaseNumber], phase.PhaseNameId);

                            // Each phase's series summary is also added to the summary model,
                            // which is appended only after all phase pages, so it follows them.
                            MPOM.PhaseSummaries.Add(new PhaseSummary(mpom.SeriesSummary, phase.PhaseNameId, dialogService));
                            pages.Add(mpom);
                        }

                        pages.Add(MPOM);
                    }
                    break;
                case 149:
                    xMarkers = new XElement("markers");
                    if (xMetaData == null)
                    {
                        await dialogService.ShowMessage("dataAnalizeNeeded", "", true);
                    }
                    else
                    {
                        xMarkers = xMetaData.Elements("therapeuticTask").FirstOrDefault(e => (long)e.Attribute("TimeStarted") == task.TimeStarted.Ticks).Element("markers");

                        var resources = new List<XElement>();
                        foreach (Statistic statistic in task.Statistics.Where(x => x.HasResources &&
                                ((x.StatisticCategory == StatisticCategory.PostureReading && x.StatisticType == 14) ||
                                (x.StatisticCategory == StatisticCategory.PostureReading && x.StatisticType == 15))))
                        {
                            resources.Add(await therapistService.GetResource(patientName, workoutID, statistic.ResourceId));
                        }

                        // The first fetched resource is taken as the left side and the second as
                        // the right. At least two matching statistics are needed, in statistics
                        // order.
                        XElement left = resources[0];
                        XElement right = resources[1];


                        var leftDataList = new List<WebServicesClient.Server.DataPointEx>();
                        foreach (var item in left.Elements("i"))
                        {
                            // Each "i" element holds a tick count in t, turned into a DateTime,
                            // and a value in v read as a double.
                            leftDataList.Add(new WebServicesClient.Server.DataPointEx(new DateTime((long)item.Attribute("t")), (double)((double)item.Attribute("v")), null, null));
                        }
                        var rightDataList = new List<WebServicesClient.Server.DataPointEx>();
                        foreach (var item in right.Elements("i"))
                        {
                            rightDataList.Add(new WebServicesClient.Server.DataPointEx(new DateTime((long)item.Attribute("t")), (double)((double)item.Attribute("v")), null, null));
                        }


                        var dataList = new List<List<WebServicesClient.Server.DataPointEx>>
                    {
                        leftDataList,
                        rightDataList
                    };

                        var stepsReportParts = new SteptestReportParts(xMarkers, dataList);

                        StepTestPrintOutModel stepTestPrintOutModel = new StepTestPrintOutModel(therapist, Patient.Fake(), new TherapeuticTaskFactory(task.TherapeuticTask, NavigationKeys.EraseOldNavigationStack), hardwareID, task.TimeStarted, stepsReportParts);
                        pages.Add(stepTestPrintOutModel);
                    }
                    break;


                default:
                    var smallCharts = getSmallCharts(task);
                    // Single-value statistics keep their styling. The checks use exact GetType
                    // equality, so subclasses of AreaSeries or LineSeries are not restyled.
                    foreach (SmallChartModel scm in smallCharts.Where(x => !x.IsSingleValueStatistic))
                    {
                        foreach (Series series in scm.SmallPlotModel.Series)
                        {
                            Type type = series.GetType();
                            if (type == typeof(AreaSeries))
                            {
                                AreaSeries areaSeries = (AreaSeries)series;
                                // Area fills use the same RGB as lines but with alpha 10, and
                                // their outline is made transparent.
                                areaSeries.Fill = OxyColor.FromArgb(10, 0x4e, 0x54, 0);
                                areaSeries.Color = OxyColors.Transparent;
                            }
                            else if (type == typeof(LineSeries))
                            {
                                LineSeries lineSeries = (LineSeries)series;
                                lineSeries.Color = OxyColor.FromRgb(0x4e, 0x54, 0);
                                lineSeries.StrokeThickness = 1;
                            }
                        }
                        scm.SmallPlotModel.PlotAreaBackground = OxyColors.White;
                    }

                    pages.Add(new WorkoutResultsPrintOutModel(therapist, Patient.Fake(), new TherapeuticTaskFactory(task.TherapeuticTask, NavigationKeys.EraseOldNavigationStack), smallCharts, hardwareID, task.TimeStarted, task.Statistics));
                    break;
            }

            return pages;
        }

        /// <summary>
        /// Creates one chart per statistic, aligns the Y axes within each GroupingId group, then
        /// reorders the charts by group size.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<SmallChartModel> getSmallCharts(WebServicesClient._TrainingRoom.TherapeuticTaskResults therapeuticTaskResults)
        {
            var smallCharts = new System.Collections.ObjectModel.ObservableCollection<SmallChartModel>();
            foreach (Statistic statistic in therapeuticTaskResults.Statistics)
            {
                var model = SmallChartModel.GetSmallChartInstance(statistic, false);
                smallCharts.Add(model);
            }

            // A deferred query; it is enumerated twice, both times over the same unchanged
            // smallCharts.
            var groups = from p in smallCharts group p by p.GroupingId;
            foreach (var group in groups)
            {
                SmallChartModel.AdjustYAxisInPlotGroup(group.ToList());
            }

            // New order, first big charts then small charts and uppder icons
            var orderedCharts = new System.Collections.ObjectModel.ObservableCollection<SmallChartModel>();

            // Groups are handled largest first. Members of even-sized groups are inserted at the
            // front in ascending OrderInChartGroupId, and odd-sized groups are appended. Example:
            // groups A (4), B (3), C (2) give C1 C2 A1 A2 A3 A4 B1 B2 B3.
            foreach (var group in groups.OrderByDescending(g => g.Count()))
            {
                if (group.Count() % 2 == 0)
                {
                    foreach (var s in group.OrderByDescending(s => s.OrderInChartGroupId))
                        orderedCharts.Insert(0, s);
                }
                else
                {
                    foreach (var s in group.OrderBy(s => s.OrderInChartGroupId))
                        orderedCharts.Add(s);
                }
            }

            return orderedCharts;
        }

        private ScreenShotPage FakeResearchExecutionsSelector(string visualState = "")
        {
            return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.ResearchExecutionsSelectorView", @"Views/ResearchExecutionsSelectorView.xaml", ResearchExecutionsSelectorViewModel.FakeResearchExecutionsSelector(), visualState);
        }

        public override void GenerateBrochurePages()
        {
        }
    }
}
