/*
 * Collects the relative paths of the program's XAML view files as named string constants, so code
 * can refer to a view by a constant instead of repeating the path text. Every value has the form
 * folder/name.xaml with forward slashes, and the first folder (Views, SharedViews, AdminViews,
 * DistributorViews, ProducerViews or SupplierViews) is part of the value. The constants are
 * grouped in nested regions labelled by letter or topic. The regions only fold the text in an
 * editor and have no effect on the compiled class. No member holds state or runs code; each member
 * is a fixed string.
 */
namespace Evvanor.VR.Shared
{
    /// <summary>
    /// Holds only const members, which are used through the type name, so an instance carries
    /// nothing. A const string is copied into every assembly that reads it at compile time, so
    /// after changing a path here, all assemblies that read it must be rebuilt or they keep the old
    /// text.
    /// </summary>
    public class PageNames
    {
        #region 'a'

        /// <summary>
        /// The value names ActivityLog24View, without the "h" that is in the constant's name, so
        /// search by the value when looking for the file.
        /// </summary>
        public const string ActivityLog24h = @"Views/ActivityLog24View.xaml";
        public const string ActivityLog7days = @"Views/ActivityLog7daysView.xaml";
        public const string ActivityLogMessages = @"Views/ActivityLogMessagesView.xaml";
        /// <summary>
        /// The folder prefix decides where the file is looked for. AddNote points into SharedViews
        /// while its neighbours point into Views, so moving a XAML file means editing its value
        /// here.
        /// </summary>
        public const string AddNote = @"SharedViews/AddNoteView.xaml";
        public const string AddPatientConnection = @"Views/AddPatientConnectionView.xaml";
        public const string AddPatientOption = @"Views/AddPatientOptionsView.xaml";
        /// <summary>
        /// A name prefix does not fix the folder. AdminDashboard and AdminOrders use AdminViews,
        /// but AdminInventory and AdminManager use SharedViews.
        /// </summary>
        public const string AdminDashboard = @"AdminViews/AdminDashboardView.xaml";
        public const string AdminInventory = @"SharedViews/AdminInventoryView.xaml";
        public const string AdminManager = @"SharedViews/AdminManagerView.xaml";
        public const string AdminOrders = @"AdminViews/AdminOrdersView.xaml";
        public const string AnalyzeTests = @"Views/AnalyzeTestsView.xaml";

        #endregion 'a'

        #region 'b'

        /// <summary>
        /// The constant names use "Broshure" while both values use "Brochure", which is the
        /// spelling of the XAML files themselves.
        /// </summary>
        public const string BroshurePrintOut = @"Views/BrochurePrintOutView.xaml";
        public const string Broshures = @"ProducerViews/BrochuresView.xaml";
        public const string BusyIndicator = @"Views/BusyIndicatorView.xaml";
        /// <summary>
        /// Both purchase views live under DistributorViews.
        /// </summary>
        public const string BuyTime = @"DistributorViews/BuyTimeView.xaml";
        public const string BuyOfflineLicences = @"DistributorViews/BuyOfflineLicencesView.xaml";

        #endregion 'b'

        #region 'c'

        /// <summary>
        /// This region also holds constants starting with D, V and other letters. Where a constant
        /// sits among the regions does not affect its value or how it is reached.
        /// </summary>
        public const string DateSelector = @"SharedViews/DateSelectorView.xaml";
        public const string DetailedSmallChart = @"Views/DetailedSmallChartView.xaml";
        public const string DeviceSelector = @"Views/DeviceSelectorView.xaml";
        public const string Clients = @"DistributorViews/ClientsView.xaml";
        public const string ControlmodeSelector = @"Views/ControlModeSelectorView.xaml";
        public const string CMDbEditor = @"Views/CMDbEditorView.xaml";
        /// <summary>
        /// These two are plain literals and most of the others are verbatim (@) literals. With no
        /// backslashes or quotes in the text, both forms produce the same string.
        /// </summary>
        public const string ValidationOfApps = "ProducerViews/ValidationOfAppsView.xaml";
        public const string ValidationOfControlModes = "ProducerViews/ValidationOfControlModesView.xaml";
        public const string CountriesSelector = @"Views/CountriesSelectorView.xaml";

        #endregion 'c'

        #region 'd'

        /// <summary>
        /// The constant is named DataMigratior, but its value points to DataMigrationView in
        /// SharedViews.
        /// </summary>
        public const string DataMigratior = @"SharedViews/DataMigrationView.xaml";
        public const string DistributorDashboard = @"DistributorViews/DistributorDashboardView.xaml";
        public const string DistributorInventory = @"DistributorViews/DistributorInventoryView.xaml";
        public const string DistributorManager = @"SharedViews/DistributorManagerView.xaml";
        /// <summary>
        /// The distributor list and selector point into SupplierViews, not DistributorViews.
        /// </summary>
        public const string Distributors = @"SupplierViews/DistributorsView.xaml";
        public const string DistributorSelector = @"SupplierViews/DistributorSelectorView.xaml";

        #endregion 'd'

        #region 'e'

        /// <summary>
        /// Error and export views sit directly in Views.
        /// </summary>
        public const string ErrorsList = @"Views/ErrorsListView.xaml";
        public const string ExportData = "Views/ExportDataView.xaml";

        #endregion 'e'

        #region 'h'

        public const string HRZones = "Views/HRZonesView.xaml";

        #endregion 'h'

        #region 'l'

        public const string Login = @"Views/LoginView.xaml";

        #endregion 'l'

        #region 'm'

        /// <summary>
        /// One Views file per constant, the same as the rest of the group.
        /// </summary>
        public const string ManageLocalServerConnection = "Views/ManageLocalServerConnectionView.xaml";
        public const string Messages = @"Views/MessagesView.xaml";
        public const string ModuleSelector = @"SharedViews/ModuleSelectorView.xaml";
        public const string MyInventory = @"DistributorViews/MyInventoryView.xaml";

        #endregion 'm'

        #region 'o'

        /// <summary>
        /// All three order-related views are in SharedViews, including GivebackDetails, which this
        /// region lists under 'o'.
        /// </summary>
        public const string Orders = @"SharedViews/OrdersView.xaml";
        public const string OrderDetails = @"SharedViews/OrderDetailsView.xaml";
        public const string GivebackDetails = "SharedViews/GivebackDetailsView.xaml";

        #endregion 'o'

        #region 'p'

        #region 'Param'

        /// <summary>
        /// Parameter views are two folders deep, in Views/ParamsViews, and every constant in this
        /// region keeps that prefix.
        /// </summary>
        public const string ParamDefaultEditor = @"Views/ParamsViews/ParamDefaultEditorView.xaml";
        public const string ParamActivePositions = @"Views/ParamsViews/ParamActivePositionsView.xaml";
        public const string ParamActivePositionsExtended = @"Views/ParamsViews/ParamActivePositionsExtendedView.xaml";
        public const string ParamActivePositionsAngular = @"Views/ParamsViews/ParamActivePositionsAngularView.xaml";
        public const string ParamAlfaConfiguration = @"Views/ParamsViews/ParamAlfaConfigurationView.xaml";
        public const string ParamSigmaConfiguration = "Views/ParamsViews/ParamSigmaConfigurationView.xaml";
        public const string ParamArea = @"Views/ParamsViews/ParamAreaView.xaml";
        /// <summary>
        /// ParamDuration resolves to ParamTherapeuticTaskDurationView, a longer file name than the
        /// constant suggests.
        /// </summary>
        public const string ParamDuration = @"Views/ParamsViews/ParamTherapeuticTaskDurationView.xaml";
        public const string ParamGraphConfiguration = @"Views/ParamsViews/ParamGraphConfigurationView.xaml";
        public const string ParamPathConfiguration = @"Views/ParamsViews/ParamPathConfigurationView.xaml";
        public const string ParamInstructions = @"Views/ParamsViews/ParamInstructionsView.xaml";
        /// <summary>
        /// This value ends in ParamInstructionsConfigurator.xaml with no View suffix, unlike its
        /// neighbours. It has to match the file name exactly as written.
        /// </summary>
        public const string ParamInstructionsConfigurator = @"Views/ParamsViews/ParamInstructionsConfigurator.xaml";
        public const string ParamMinitaskDuration = @"Views/ParamsViews/ParamMinitaskDurationView.xaml";
        public const string ParamProtocol = @"Views/ParamsViews/ParamProtocolView.xaml";
        public const string ParamRange = @"Views/ParamsViews/ParamRangeView.xaml";
        public const string ParamTargetNumberRange = @"Views/ParamsViews/ParamTargetNumberRangeView.xaml";
        public const string ParamTelkoConfiguration = @"Views/ParamsViews/ParamTelkoConfigurationView.xaml";
        public const string ParamProtocolConfigurator = @"Views/ParamsViews/ParamProtocolConfiguratorView.xaml";
        public const string ParamRangePercentage = "Views/ParamsViews/ParamRangePercentageView.xaml";
        public const string ParamRangePercentageEx = "Views/ParamsViews/ParamRangePercentageExView.xaml";
        public const string ParamRangeRobot = "Views/ParamsViews/ParamRangeRobotView.xaml";
        public const string ParamRangeAngular = "Views/ParamsViews/ParamRangeAngularView.xaml";
        public const string ParamMachineRange = "Views/ParamsViews/ParamMachineRangeView.xaml";
        public const string ParamForceRange = "Views/ParamsViews/ParamForceRangeView.xaml";
        public const string ParamTelkoRange = "Views/ParamsViews/ParamTelkoRangeView.xaml";
        public const string ParamWeightDistribution = "Views/ParamsViews/ParamWeightDistributionView.xaml";
        public const string ParamZoneHR = "Views/ParamsViews/ParamZoneHRView.xaml";
        
        #endregion 'Param'

        /// <summary>
        /// ProductBalance sits in region 'p' outside any nested region and points into SharedViews.
        /// </summary>
        public const string ProductBalance = "SharedViews/ProductBalanceView.xaml";

        #region 'Panel'

        /// <summary>
        /// SubdevicesLR points to SubdeviceSelectorLRView in the separate Views/SubdevicesViews
        /// folder.
        /// </summary>
        public const string SubdevicesLR = "Views/SubdevicesViews/SubdeviceSelectorLRView.xaml";

        #endregion 'Panel'

        #region 'Patient'

        /// <summary>
        /// The patient views are all directly under Views.
        /// </summary>
        public const string PatientCalendar = @"Views/PatientCalendarView.xaml";
        public const string PatientWorkoutHistory = @"Views/PatientWorkoutHistoryView.xaml";
        public const string PatientManager = @"Views/PatientManagerView.xaml";
        public const string PatientOrderSummary = @"Views/PatientOrderSummaryView.xaml";
        public const string PatientPanelInstanceSelector = @"Views/PatientPanelInstanceSelectorView.xaml";
        public const string PatientSelector = @"Views/PatientSelectorView.xaml";
        public const string Patients = @"Views/PatientsView.xaml";

        #endregion 'Patient'

        #region 'Producer'

        /// <summary>
        /// The 'Producer' region holds paths in three folders: SupplierViews for the exclusivity
        /// views, ProducerViews for the dashboard and products, and DistributorViews for
        /// ProductsPrices.
        /// </summary>
        public const string Exclusivities = "SupplierViews/ExclusivitiesView.xaml";
        public const string ExclusivityProducts = "SupplierViews/ExclusivityProductsView.xaml";
        public const string ProducerDashboard = @"ProducerViews/ProducerDashboardView.xaml";
        public const string Products = @"ProducerViews/ProductsView.xaml";
        public const string ProductsPrices = @"DistributorViews/ProductsPricesView.xaml";

        #region 'Pdf'

        /// <summary>
        /// The 'Pdf' region is nested inside 'Producer', which is nested inside 'p'. Each #region
        /// needs a matching #endregion in reverse order, or the file does not compile.
        /// </summary>
        public const string PrintOut = @"Views/PrintOutView.xaml";

        #endregion 'Pdf'
        #endregion 'Producer'

        #endregion 'p'

        #region 'r'

        /// <summary>
        /// MultitestConfiguration points to MultitestConfiguratorView, and the file name differs
        /// from the constant's name.
        /// </summary>
        public const string MultitestConfiguration = "Views/MultitestConfiguratorView.xaml";

        #region 'Report'

        /// <summary>
        /// The report views are all under Views and written as plain literals.
        /// </summary>
        public const string ReportCategory = "Views/ReportCategoryView.xaml";
        public const string ReportConfig = "Views/ReportConfigView.xaml";
        public const string ReportCategories = "Views/ReportCategoriesView.xaml";
        public const string ReportPatient = "Views/ReportPatientView.xaml";
        public const string ReportPatientCategorySelector = "Views/ReportPatientCategorySelectorView.xaml";
        public const string ReportPatientTimeRangeSelector = "Views/ReportPatientTimeRangeSelectorView.xaml";
        public const string ReportPatientThresholdSelector = "Views/ReportPatientThresholdSelectorView.xaml";
        public const string ReportSpecialCategories = "Views/ReportSpecialCategoriesView.xaml";

        #endregion 'Report'

        #region 'Research'

        /// <summary>
        /// The research views mix verbatim and plain literals, which give identical strings here.
        /// </summary>
        public const string ResearchManager = @"Views/ResearchManagerView.xaml";
        public const string Research = @"Views/ResearchView.xaml";
        public const string ResearchExecutionsSelector = "Views/ResearchExecutionsSelectorView.xaml";
        public const string ResearchGroupManager = "Views/ResearchGroupManagerView.xaml";
        public const string ResearchReportCategories = "Views/ResearchReportCategoriesView.xaml";
        public const string ResearchReportCategory = "Views/ResearchReportCategoryView.xaml";
        public const string ResearchReportConfig = "Views/ResearchReportConfigView.xaml";
        public const string ResearchReportExecution = "Views/ResearchReportExecutionView.xaml";
        public const string ResearchTask = @"Views/ResearchTaskView.xaml";

        #endregion 'Research'

        #endregion 'r'

        #region 's'

        /// <summary>
        /// ServerSelector sits in region 's' outside the 'Supplier' subregion.
        /// </summary>
        public const string ServerSelector = @"Views/ServerSelectorView.xaml";

        #region 'Supplier'

        /// <summary>
        /// The supplier constants span three folders: SupplierViews, SharedViews and ProducerViews.
        /// </summary>
        public const string SupplierDashboard = @"SupplierViews/SupplierDashboardView.xaml";
        public const string SupplierManager = @"SharedViews/SupplierManagerView.xaml";
        public const string Suppliers = @"ProducerViews/SuppliersView.xaml";

        #endregion 'Supplier'

        #endregion 's'

        #region 't'

        /// <summary>
        /// In this group, TherapistManager and TimeSpanSelector point into SharedViews and
        /// Therapists points into AdminViews. The rest use Views.
        /// </summary>
        public const string TemplateNameChange = @"Views/TemplateNameChangeView.xaml";
        public const string TestPlayer = @"Views/TestPlayerView.xaml";
        public const string TherapeuticTaskDetails = @"Views/TherapeuticTaskDetailsView.xaml";
        public const string TherapeuticTaskSelector = @"Views/TherapeuticTaskSelectorView.xaml";
        public const string TherapistDashboard = @"Views/TherapistDashboardView.xaml";
        public const string TherapistLogin = @"Views/TherapistLoginView.xaml";
        public const string TherapistManager = @"SharedViews/TherapistManagerView.xaml";
        public const string TherapistPasswordChecker = @"Views/TherapistPasswordCheckerView.xaml";
        public const string Therapists = @"AdminViews/TherapistsView.xaml";
        public const string TherapistTasks = @"Views/TherapistTasksView.xaml";
        public const string TimeSpanSelector = @"SharedViews/TimeSpanSelectorView.xaml";

        #region 'TrainingPlan'

        /// <summary>
        /// TrainingPlanAssigner is a plain literal and the other three are verbatim. All four point
        /// to files in Views.
        /// </summary>
        public const string TrainingPlanAssigner = "Views/TrainingPlanAssignerView.xaml";
        public const string TrainingPlan = @"Views/TrainingPlanView.xaml";
        public const string TrainingPlanSelector = @"Views/TrainingPlanSelectorView.xaml";
        public const string TrainingPlanRename = @"Views/TrainingPlanRenameView.xaml";

        #endregion 'TrainingPlan'

        #region 'TrainingRoom'

        /// <summary>
        /// Both training room views are directly in Views.
        /// </summary>
        public const string TrainingRoom = @"Views/TrainingRoomView.xaml";
        public const string TrainingRoomPatientCorner = @"Views/TrainingRoomPatientCornerView.xaml";

        #endregion 'TrainingRoom'

        /// <summary>
        /// These three constants sit in region 't' after its nested regions have closed, so they
        /// belong to no subregion.
        /// </summary>
        public const string TransferHomeSubscription = "Views/TransferHomeSubscriptionView.xaml";
        public const string TTDbEditor = @"Views/TTDbEditorView.xaml";
        public const string TTDbEditorByControlMode = @"Views/TTDbEditorByControlModeView.xaml";
        #endregion 't'

        #region 'u'

        /// <summary>
        /// UserPasswordChange points into SharedViews, unlike TherapistPasswordChecker, which
        /// points into Views.
        /// </summary>
        public const string UserPasswordChange = @"SharedViews/UserPasswordChangeView.xaml";

        #endregion 'u'

        #region 'w'

        /// <summary>
        /// All six workout views point to files directly under Views.
        /// </summary>
        public const string WorkoutGenerator = @"Views/WorkoutGeneratorView.xaml";
        public const string WorkoutTemplate = @"Views/WorkoutTemplateView.xaml";
        public const string WorkoutSegmentCreator = @"Views/WorkoutSegmentCreatorView.xaml";
        public const string WorkoutTemplateSelector = @"Views/WorkoutTemplateSelectorView.xaml";
        public const string WorkoutRename = @"Views/WorkoutRenameView.xaml";
        public const string WorkoutReport = @"Views/WorkoutReportView.xaml";

        #endregion 'w'
    }
}
