/*
 * Builds the printable guide for the administrator panel as a list of brochure pages plus a table
 * of contents. Normally the pages are read from an XML brochure description by a loader that is
 * given this model. When the inherited generateToXml flag is set, the pages are instead built by
 * the hand-written section methods, and SaveXml is called afterwards. Each section method records
 * a table-of-contents entry with AddSection and then adds text, image or screenshot pages whose
 * numbered callouts point at controls. Screenshot pages pair real application views with sample
 * view models from the Fake region, which draw on two static sample accounts. The table of
 * contents is inserted last, once every section has been recorded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Evvanor.VR.Contracts;
using Evvanor.Common.Services;
using System.Xml.Linq;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.ViewModel.ViewModels;
using Evvanor.VR.ViewModel.AppAdmin;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.ViewModel.PrintOuts.BrochuresPrintOutModels;

namespace Evvanor.VR.ViewModel
{
    /// <summary>
    /// Supplies what the panel-user brochure base needs for the admin guide: the panel type, image
    /// folder, XML path and brochure definition, plus the sample data shown on the admin
    /// screenshots.
    /// </summary>
    public class BrochureAdminPrintOutModel : BrochurePanelUserPrintOutModel
    {
        /// <summary>
        /// Sample administrator shown in the admin manager screenshot and passed to _therapist
        /// below; its names, login and institution come from inherited sample values. Static field
        /// initializers run in textual order, so this field must stay above _therapist, or
        /// _therapist would be built with a null admin.
        /// </summary>
        private static Admin _admin = new Admin()
        {
            FirstName = _adminName,
            LastName = _adminSurname,
            Login = _adminLogin,
            InstitutionName = _institution,
            Email = "adminow@therapist.example",
            Country = "PL",
            Mobile = "0012345679"
        };

        /// <summary>
        /// Sample therapist tied to _admin. It is appended to the therapists list screenshot,
        /// wrapped by the therapist manager model and used as the user on the password-change page.
        /// Being static, it is one instance shared by every page and every instance of this class.
        /// </summary>
        static private Therapist _therapist = new Therapist(_admin)
        {
            FirstName = _therapistName,
            LastName = _therapistSurname,
            Login = _therapistLogin,
            Email = "therapist@therapist.example",
            Country = "PL",
            Mobile = "0098765432"
        };

        //positions of buttons i ScreenshotAnnotation
        int _xButtonLeft = 90;
        /// <summary>
        /// Left-hand button callouts use x 90 and right-hand ones use x 1195. Both share the
        /// inherited _yButtons row, and GetButtonLeft and GetButtonRight are the only readers of
        /// these fields.
        /// </summary>
        int _xButtonRight = 1195;

        /// <summary>
        /// Tells the base which user type this brochure documents.
        /// </summary>
        protected override UserType _panelName => UserType.ADMIN;
        /// <summary>
        /// The path is relative, so where it points depends on the process's current directory when
        /// it is used.
        /// </summary>
        protected override string PathToImageFolder => @"../../Img/Others/Brochures/Screenshots/";
        /// <summary>
        /// This is an expression-bodied getter, so PathProvider resolves the file name again on
        /// every read.
        /// </summary>
        protected override string XmlBrochurePath => Common.Utility.PathProvider.GetXmlBrochurePath("BrochureAdmin.xml");
        /// <summary>
        /// Passes null for the base constructor's last two arguments and then builds the pages at
        /// once, so a new instance already holds its finished Pages. The virtual call runs this
        /// class's override. Instance field initializers such as _xButtonLeft and
        /// _assigningDevicePageNumber have already run by then, because C# runs them before the
        /// base constructor.
        /// </summary>
        public BrochureAdminPrintOutModel(
            string language,
            IDialogService dialogService,
            ISharedService sharedService,
            XElement xBrochuresData = null)
            : base(language, dialogService, sharedService, null, null)
        {
            GenerateBrochurePages();
        }

        /// <summary>
        /// Supplies the admin variant of Brochure in place of the one the base would create.
        /// </summary>
        protected override Brochure CreateBrochure()
        {
            return Brochure.GetAdminBrochure();
        }

        int[] _selectedModulesNewInstance = { 3, 4, 5 };
        int[] _fakeSelectedModuleExistedInstance = { 3, 6 };
        /// <summary>
        /// Target page of the link that ChangeInstanceButtonInfo builds. The number is fixed rather
        /// than looked up, so moving the assigning-device pages does not update it.
        /// </summary>
        int _assigningDevicePageNumber = 12;

        /// <summary>
        /// Chooses between two ways of filling Pages. With generateToXml set, the hand-written
        /// section methods build the pages, SaveXml is called, and the method returns before the
        /// loader runs. Otherwise Pages and TableOfContent are replaced with empty ones and
        /// numbering restarts. BrochureFromXmlCreator then fills this instance from the XML
        /// description, and the table of contents is added last.
        /// </summary>
        public override void GenerateBrochurePages()
        {
            if(generateToXml)
            {
                GenerateBrochurePages_old();
                SaveXml();
                // Without this return, the lines below would throw away the hand-built pages by
                // assigning a new list and would reload everything from XML.
                return;
            }

            Pages = new List<IBrochurePagePrintOutModel>();
            TableOfContent = new TableOfContent();
            // Content numbering starts at 3. This matches the title page at index 0 and the table
            // of contents that InsertTOC places at index 1 taking the first two pages.
            PageNumber = 3;
            var loader = new PrintOuts.BrochuresPrintOutModels.BrochureFromXmlProviders.BrochureFromXmlCreator(this);
            loader.FillPrintOutModelPages();
            // Must run after loading. InsertTOC copies only the entries recorded so far, and
            // inserting at index 1 needs at least one page already in Pages.
            InsertTOC();
        }

        /// <summary>
        /// Hand-built layout of the whole guide in print order. It adds the title page, then the
        /// formal texts when not exporting, then top-level sections for the introduction, patient
        /// panel, admin panel and troubleshooting with their subsections. Every call appends to
        /// Pages and TableOfContent, so reordering the calls reorders both the printed pages and
        /// their entries.
        /// </summary>
        protected void GenerateBrochurePages_old()
        {
            Pages = new List<IBrochurePagePrintOutModel>();
            TableOfContent = new TableOfContent();

            // The title page goes in before numbering is set, so it sits at index 0 and the table
            // of contents can later be inserted right after it.
            TitlePage();

            PageNumber = 3;

            // Formal texts are added only when the pages are not being built for XML export.
            if (!generateToXml)
            {
                AddFormalTexts();
            }

            // Each top-level heading is followed directly by subsection methods that call
            // AddSection again before adding their own pages.
            AddSection("introduction", TOCLevels.First, 1, false);
            IntroductionAdmin();

            AddSection("VRPatientsPanel", TOCLevels.First, 1, false);
            AssigningDeviceSoftwareModule();
            ChangeAssignedDeviceSoftwareModule();
            DevicesCalibration();

            AddSection("VRAdminsPanel", TOCLevels.First, 1, false);
            LoggingIn();
            ManageTherapistsAccounts();
            ManageAdministratorsAccount();

            // ordersControl is a second-level heading whose two subsections use TOCLevels.Third.
            // InventoryControl and RefreshDataOnUSB then return to the second level under the
            // admin panel.
            AddSection("ordersControl", TOCLevels.Second, 1, false);
            OrdersToDistributor();
            OrdersFromPatients();

            InventoryControl();
            RefreshDataOnUSB();

            AddSection("troubleshooting", TOCLevels.First, 1, false);
            ErrorLogs();

            InsertTOC();
        }

        /// <summary>
        /// Builds a numbered callout for a left-hand button at x 90 on the _yButtons row, angled
        /// 45. The label is the number as a string, and the text is a brochure key resolved through
        /// GetBrochureText. For example, GetButtonLeft(3,
        /// "manageTherapistsAccounts3_13GeneratePasswordButton") gives callout "3" at (90,
        /// _yButtons).
        /// </summary>
        private ScreenshotAnnotation GetButtonLeft(int number, string text)
        {
            return new ScreenshotAnnotation(_xButtonLeft, _yButtons, 45, number.ToString(), GetBrochureText(text));
        }

        /// <summary>
        /// Same as GetButtonLeft but for right-hand buttons: x is 1195 and the angle is the
        /// mirrored -45.
        /// </summary>
        private ScreenshotAnnotation GetButtonRight(int number, string text)
        {
            return new ScreenshotAnnotation(_xButtonRight, _yButtons, -45, number.ToString(), GetBrochureText(text));
        }

        #region Brochure
        private void TitlePage()
        {
            InsertTitlePage("adminsGuide", "2018.2");
        }

        /// <summary>
        /// Copies every recorded entry (name, page number, level) into a new TableOfContent and
        /// inserts its page at index 1, directly after the title page. List.Insert accepts an index
        /// no greater than Count, so Pages must already hold at least one page or
        /// ArgumentOutOfRangeException is thrown. Because a separate object is built, entries
        /// recorded after this call do not appear on the inserted page.
        /// </summary>
        private void InsertTOC()
        {
            TableOfContent toc = new TableOfContent();

            foreach (var element in TableOfContent.Elements)
            {
                toc.Add(element.Name, element.PageNr, element.Level);
            }

            Pages.Insert(1, new BrochureTOCPrintOutModel(toc));
        }

        /// <summary>
        /// The introduction is one screenshot of the print-out view with two numbered callouts and
        /// two paragraphs. It is followed by a text page listing the actions in the patient panel
        /// and then in the admin panel.
        /// </summary>
        private void IntroductionAdmin()
        {
            AddSection("administratorRole", TOCLevels.Second, 2, false);
            // Every AddScreenShotPage call here passes the name of the Fake method that built the
            // page and the same visual-state string given to that method. Keep the three arguments
            // in step when adding pages.
            AddScreenShotPage(FakePrintOut(""), "FakePrintOut", "", new List<ScreenshotAnnotation>() { new ScreenshotAnnotation(445, 230, -45, "1", GetBrochureText("administratorRole31LoginPassword")),
                new ScreenshotAnnotation(845, 375, 45, "2", GetBrochureText("administratorRole32LoginPasswordTherapist"))
            }, new List<IText>()
            {
                new TextParagraph(GetBrochureText("administratorRole1AboutAdministrator")),
                new TextParagraph(GetBrochureText("administratorRole2HowToGetLoginPassword"))
            });

            // Two headings each head their own list of items, and TextBlankLine separates the
            // patient-panel list from the admin-panel list.
            AddTextPage(new List<IText>()
            {
                new TextH1(GetBrochureText("administratorRole41ActionsInPP")),
                new TextLi(GetBrochureText("assigningDeviceSoftwareModule")),
                new TextLi(GetBrochureText("changeAssignedDeviceSoftwareModule")),
                new TextLi(GetBrochureText("deviceCalibration")),
                new TextBlankLine(),
                new TextH1(GetBrochureText("administratorRole51ActionsInAP")),
                new TextLi(GetBrochureText("loggingIn")),
                new TextLi(GetBrochureText("administratorRole53CreateAndManage")),
                new TextLi(GetBrochureText("manageAdministratorsAccount")),
                new TextLi(GetBrochureText("administratorRole55SendFeedback")),
                new TextLi(GetBrochureText("ordersControl")),
                new TextLi(GetBrochureText("inventoryControl")),
                new TextLi(GetBrochureText("refreshDataOnUSB"))
            });
        }

        /// <summary>
        /// Adds three image pages, each with images from the screenshot folder and numbered
        /// callouts. Only the first passes the optional third list, which holds the introductory
        /// paragraph.
        /// </summary>
        private void AssigningDeviceSoftwareModule()
        {
            AddSection("assigningDeviceSoftwareModule", TOCLevels.Second, 3, false);

            AddImagePage(new List<ScreenshotAnnotation>()
            {
                new ScreenshotAnnotation(300, 450, -90, "1",GetBrochureText("assigningDeviceSoftwareModule21MakeSure")),
                new ScreenshotAnnotation(1100, 210, 45, "2", GetBrochureText("assigningDeviceSoftwareModule22TypeYourAdmin")),
                new ScreenshotAnnotation(1480, 800, -45, "3", GetBrochureText("assigningDeiceSoftwareModule23SignInButton"))
            }, new List<IText>()
            {
                GetImageForBrochure("admin.png")
            },
            new List<IText>()
            {
                new TextParagraph( GetBrochureText("assigningDeviceSoftwareModule1ToAllowPatientStation"))
            });

            AddImagePage(new List<ScreenshotAnnotation>()
            {
                new ScreenshotAnnotation(-175, 0, -45, "1", GetBrochureText("assigningDeviceSoftwareModule2_11ChooseTheCorrectModule")),
                new ScreenshotAnnotation(1065, 820, 0, "2", GetBrochureText("assigningDeviceSoftwareModule2_12ChangeName")),
                new ScreenshotAnnotation(1480, 800, -45, "3", GetBrochureText("assigningDeviceSoftwareModule2_13AssignButton"))
            }, new List<IText>()
            {
                GetImageForBrochure("instances.png")
            });

            AddImagePage(new List<ScreenshotAnnotation>()
            {
                new ScreenshotAnnotation(-250, 30, 90, "1",GetBrochureText("assigningDeviceSoftwareModule3_11PatientInstanceName")),
                new ScreenshotAnnotation(-250, 730, 0, "2", GetBrochureText("assigningDeviceSoftwareModule3_12ExpiredDate"))
            }, new List<IText>()
            {
                GetImageForBrochure("login.png")
            });
        }

        

        /// <summary>
        /// Adds two image pages: the login image with one callout, then the settings image. The
        /// settings callout text is composed by ChangeInstanceButtonInfo so that it carries a link
        /// to the assigning-device page.
        /// </summary>
        private void ChangeAssignedDeviceSoftwareModule()
        {
            AddSection("changeAssignedDeviceSoftwareModule", TOCLevels.Second, 2, false);

            AddImagePage(new List<ScreenshotAnnotation>()
            {
                new ScreenshotAnnotation(1480, -75, 225, "1", GetBrochureText("changeAssignedDeviceSoftwareModule2SprocketButton"))
            }, new List<IText>()
            {
                GetImageForBrochure("login.png")
            },
            new List<IText>()
            {
                new TextParagraph( GetBrochureText("changeAssignedDeviceSoftwareModule1YouCanChange"))
            });

            // Unlike the other callouts, this text is not a single GetBrochureText key but a
            // composed string that includes a page link.
            AddImagePage(new List<ScreenshotAnnotation>()
            {
                new ScreenshotAnnotation(355, 825, 180, "1", ChangeInstanceButtonInfo())
            }, new List<IText>()
            {
                GetImageForBrochure("settings.png")
            });
        }

        /// <summary>
        /// Adds five image pages. The first reuses the login image and the same callout key as
        /// ChangeAssignedDeviceSoftwareModule, then the settings, devices, calibration and
        /// verification screens follow.
        /// </summary>
        private void DevicesCalibration()
        {
            AddSection("deviceCalibration", TOCLevels.Second, 5, false);

            AddImagePage(new List<ScreenshotAnnotation>()
            {
                new ScreenshotAnnotation(1480, -75, 225, "1", GetBrochureText("changeAssignedDeviceSoftwareModule2SprocketButton"))
            }, new List<IText>()
            {
                GetImageForBrochure("login.png")
            }, new List<IText>()
            {
                new TextParagraph(GetBrochureText("devicesCalibration1WhenTheDevice")),
            });

            AddImagePage(new List<ScreenshotAnnotation>()
            {
                new ScreenshotAnnotation(355, 25, 0, "1", GetBrochureText("devicesCalibration2_1DevicesButton"))
            }, new List<IText>()
            {
                GetImageForBrochure("settings.png")
            });

            AddImagePage(new List<ScreenshotAnnotation>()
            {
                new ScreenshotAnnotation(-195, 70, -45, "1", GetBrochureText("devicesCalibration3_1CalibrationButton"))
            }, new List<IText>()
            {
                GetImageForBrochure("devices.png")
            });

            // Two callouts share label "1": the first has empty text and the second, with the same
            // label, carries the description. This page also holds two images instead of one.
            AddImagePage(new List<ScreenshotAnnotation>()
            {
                new ScreenshotAnnotation(-195, 255, 45, "1", ""),
                new ScreenshotAnnotation(1480, 1345, -45, "1", GetBrochureText("devicesCalibration4_21CalibrationButton")),
                new ScreenshotAnnotation(1480, 255, -45, "2", GetBrochureText("devicesCalibration4_22SimpleCalibrationButton"))
            }, new List<IText>()
            {
                GetImageForBrochure("deviceAlfaPlatform.png"),
                GetImageForBrochure("device3dsensor.png")
            },
            new List<IText>()
            {
                new TextParagraph(GetBrochureText("devicesCalibration4_1CalibrationPicturesDescription"))
            });

            AddImagePage(new List<ScreenshotAnnotation>()
            {
                new ScreenshotAnnotation(1100, 275, 45, "1", GetBrochureText("typeLoginPasswordFields")),
                new ScreenshotAnnotation(1480, 800, -45, "2", GetBrochureText("devicesCalibration5_22SignInButton"))
            }, new List<IText>()
            {
                GetImageForBrochure("adminVerification.png")
            },
            new List<IText>()
            {
                new TextParagraph(GetBrochureText("devicesCalibration5_1LoginViewDescription"))
            });
        }

        /// <summary>
        /// Adds a single LoginView screenshot, built through LoginViewModel's brochure factory,
        /// with callouts for the input fields and the sign-in button. null is passed where other
        /// pages supply paragraphs.
        /// </summary>
        private void LoggingIn()
        {
            AddSection("loggingIn", TOCLevels.Second, 1, false);
            AddScreenShotPage(FakeLogin(""), "FakeLogin", "",
                new List<ScreenshotAnnotation>()
                {
                    new ScreenshotAnnotation(950, 287, 45, "1", GetBrochureText("typeLoginPasswordFields")),
                    new ScreenshotAnnotation(878, 498, 90, "2", GetBrochureText("loggingIn12SignInButton"))
                }, null);
        }

        /// <summary>
        /// Adds six screenshot pages covering the therapist list, creation in the "Create" state,
        /// the list with the sample therapist selected, editing in the "Edit" state and a password
        /// change. The first page repeats label "1", once with empty text, like the calibration
        /// page.
        /// </summary>
        private void ManageTherapistsAccounts()
        {
            AddSection("manageTherapistsAccounts", TOCLevels.Second, 6, false);

            AddScreenShotPage(FakeAdminDashboard(""), "FakeAdminDashboard", "",
                new List<ScreenshotAnnotation>()
                {
                    new ScreenshotAnnotation(310, 20, 45, "1", ""),
                    new ScreenshotAnnotation(238, 185, -90, "1", GetBrochureText("manageTherapistsAccounts1ClickManageTherapists"))
                }, null);
            AddScreenShotPage(FakeTherapists(""), "FakeTherapists", "",
                new List<ScreenshotAnnotation>()
                {
                    GetButtonLeft(1, "manageTherapistsAccounts2_1AddTherapistButton")
                }, null);
            // FakeTherapistManager forwards "Create" both to the view model factory and to the
            // page, so the state picks both the view model variant and the visual state.
            AddScreenShotPage(FakeTherapistManager("Create"), "FakeTherapistManager", "Create",
                new List<ScreenshotAnnotation>()
                {
                    new ScreenshotAnnotation(85, 170, 180, "1", GetBrochureText("manageTherapistsAccounts3_11Connection")),
                    new ScreenshotAnnotation(685, 80, 45, "2", GetBrochureText("manageTherapistsAccounts3_12FillForm")),
                    GetButtonLeft(3, "manageTherapistsAccounts3_13GeneratePasswordButton"),
                    GetButtonRight(4, "manageTherapistsAccounts3_14SaveButton")
                }, null);

            AddScreenShotPage(FakeTherapistsWithNewTherapist(""), "FakeTherapistsWithNewTherapist", "",
                new List<ScreenshotAnnotation>()
                {
                    new ScreenshotAnnotation(138, 339, 180, "1", GetBrochureText("manageTherapistsAccounts4_11MarkTherapist")),
                    new ScreenshotAnnotation(577, 113, 45, "2", GetBrochureText("manageTherapistsAccounts4_12EditTherapistButton")),
                    new ScreenshotAnnotation(577, 248, 135, "3", GetBrochureText("manageTherapistsAccounts4_13RemoveTherapistButton"))
                }, null);
            // Same view as the creation page, now rendered in the "Edit" state with its own
            // callouts.
            AddScreenShotPage(FakeTherapistManager("Edit"), "FakeTherapistManager", "Edit",
                new List<ScreenshotAnnotation>()
                {
                    new ScreenshotAnnotation(343, 183, 90, "1", GetBrochureText("fillFormChooseLanguageFromDropdownList")),
                    new ScreenshotAnnotation(343, 280, 135, "2", GetBrochureText("fillFormAddAccountInformation")),
                    GetButtonLeft(3, "manageTherapistsAccounts5_13ChangePasswordButton"),
                    GetButtonRight(4, "fillFormSaveButton")
                }, null);
            AddScreenShotPage(FakeUserPasswordChange(""), "FakeUserPasswordChange", "",
                new List<ScreenshotAnnotation>()
                {
                    new ScreenshotAnnotation(822, 375, 90, "1", GetBrochureText("manageTherapistsAccounts6_11TypePassword")),
                    GetButtonLeft(2, "manageTherapistsAccounts6_12RandomPassword"),
                    GetButtonRight(3, "manageTherapistsAccounts6_13ChangePassword")
                }, null);
        }

        /// <summary>
        /// Adds two pages: the dashboard callout, then AdminManagerView in the "Edit" state filled
        /// from _admin.
        /// </summary>
        private void ManageAdministratorsAccount()
        {
            AddSection("manageAdministratorsAccount", TOCLevels.Second, 2, false);

            AddScreenShotPage(FakeAdminDashboard(""), "FakeAdminDashboard", "",
                new List<ScreenshotAnnotation>()
                {
                    new ScreenshotAnnotation(238, 250, -90, "1", GetBrochureText("manageAdministratorsAccount1ClickEditAdmin")),
                }, null);
            AddScreenShotPage(FakeAdminManager("Edit"), "FakeAdminManager", "Edit",
                new List<ScreenshotAnnotation>()
                {
                    new ScreenshotAnnotation(247, 230, 180, "1", GetBrochureText("fillFormChooseLanguageFromDropdownList")),
                    new ScreenshotAnnotation(683, 83, 45, "2", GetBrochureText("fillFormAddAccountInformation")),
                    GetButtonLeft(3, "manageAdministratorsAccounts23ChangePasswordButton"),
                    GetButtonRight(4, "fillFormSaveButton")
                }, null);
        }

        /// <summary>
        /// Covers orders sent to the distributor: a dashboard callout, OrdersView listing the
        /// sample distributor orders, then order details in the "Preview" state. The details page
        /// passes null for callouts and shows only a paragraph.
        /// </summary>
        private void OrdersToDistributor()
        {
            AddSection("ordersToDistributor", TOCLevels.Third, 3, false);

            AddScreenShotPage(FakeAdminDashboard(""), "FakeAdminDashboard", "",
                new List<ScreenshotAnnotation>()
                {
                    new ScreenshotAnnotation(646, 145, 0, "1", GetBrochureText("ordersToDistributor1OrdersToDistributorButton"))
                }, null);

            AddScreenShotPage(FakeOrdersDistributor(""), "FakeOrdersDistributor", "",
                new List<ScreenshotAnnotation>()
                {
                    new ScreenshotAnnotation(523, 107, 0, "1", GetBrochureText("ordersChooseTheOrder")),
                    GetButtonRight(2, "ordersDetailsButton")
                }, null);

            AddScreenShotPage(FakeOrderDetailsDistributor("Preview"), "FakeOrderDetailsDistributor", "Preview", null,
                new List<IText>()
                {
                    new TextParagraph(GetBrochureText("ordersCheckOrderDetails"))
                });
        }

        /// <summary>
        /// Mirrors OrdersToDistributor for orders placed by patients and reuses the same text keys
        /// for choosing an order, its details button and the details paragraph.
        /// </summary>
        private void OrdersFromPatients()
        {
            AddSection("ordersFromPatients", TOCLevels.Third, 3, false);

            AddScreenShotPage(FakeAdminDashboard(""), "FakeAdminDashboard", "",
                new List<ScreenshotAnnotation>()
                {
                    new ScreenshotAnnotation(645, 290, 180, "1", GetBrochureText("ordersFromPatients1OrdersFromPatientsButton"))
                }, null);

            AddScreenShotPage(FakeOrdersPatients(""), "FakeOrdersPatients", "",
                new List<ScreenshotAnnotation>()
                {
                    new ScreenshotAnnotation(523, 107, 0, "1", GetBrochureText("ordersChooseTheOrder")),
                    GetButtonRight(2, "ordersDetailsButton")
                }, null);

            AddScreenShotPage(FakeOrderDetailsPatients("Preview"), "FakeOrderDetailsPatients", "Preview", null,
                new List<IText>()
                {
                    new TextParagraph(GetBrochureText("ordersCheckOrderDetails"))
                });
        }

        /// <summary>
        /// Adds a dashboard screenshot with an explanatory paragraph, then the inventory view. That
        /// view is prepared by AdjustAdminInventoryViewModel, and its four callouts point at
        /// instance, modules, expiry and home-therapy areas.
        /// </summary>
        private void InventoryControl()
        {
            AddSection("inventoryControl", TOCLevels.Second, 2, false);

            AddScreenShotPage(FakeAdminDashboard(""), "FakeAdminDashboard", "",
                new List<ScreenshotAnnotation>()
                {
                    new ScreenshotAnnotation(1073, 185, 90, "1", GetBrochureText("inventoryControl2ManageInventoryButton"))
                }, new List<IText>()
                {
                    new TextParagraph(GetBrochureText("inventoryControl1WhenYouNeedToManage"))
                });

            AddScreenShotPage(FakeAdminInventory(""), "FakeAdminInventory", "",
                new List<ScreenshotAnnotation>()
                {
                    new ScreenshotAnnotation(215, 100, 0, "1", GetBrochureText("inventoryControl2_11PPInstance")),
                    new ScreenshotAnnotation(580, 110, 0, "2", GetBrochureText("inventoryControl2_12ModulesAvailable")),
                    new ScreenshotAnnotation(708, 285, 225, "3", GetBrochureText("inventoryControl2_13ExpirationDate")),
                    new ScreenshotAnnotation(95, 400, 225, "4", GetBrochureText("inventoryControl2_14HomeTherapy"))
                }, null);
        }

        /// <summary>
        /// Adds a single dashboard screenshot with one callout and one paragraph.
        /// </summary>
        private void RefreshDataOnUSB()
        {
            AddSection("refreshDataOnUSB", TOCLevels.Second, 1, false);

            AddScreenShotPage(FakeAdminDashboard(""), "FakeAdminDashboard", "",
                new List<ScreenshotAnnotation>()
                {
                    new ScreenshotAnnotation(1073, 250, 90, "1", GetBrochureText("refreshDataOnUSB2RefreshDataButton")),
                }, new List<IText>()
                {
                    new TextParagraph(GetBrochureText("refreshDataOnUSB1RefreshData"))
                });
        }

        /// <summary>
        /// The first page uses the dashboard variant with the error triangle visible, so the first
        /// callout has something to point at. The second shows the errors list.
        /// </summary>
        private void ErrorLogs()
        {
            AddSection("errorLogs", TOCLevels.Second, 1, false);

            AddScreenShotPage(FakeAdminDashboardError(""), "FakeAdminDashboardError", "",
                new List<ScreenshotAnnotation>()
                {
                    new ScreenshotAnnotation(1043, 35, 225, "1", GetBrochureText("errorLogsTriangle")),
                    new ScreenshotAnnotation(235, 312, -90, "2", GetBrochureText("errorLogsSendFeedback"))
                }, new List<IText>()
                {
                    new TextParagraph(GetBrochureText("errorLogsInfo"))
                });
            // The send and clean buttons are placed by hand on the _yButtons row at x 1250 and
            // 1130. GetButtonLeft and GetButtonRight are not used here because their x positions
            // are fixed at 90 and 1195.
            AddScreenShotPage(FakeErrorsList(""), "FakeErrorsList", "",
                new List<ScreenshotAnnotation>()
                {
                    new ScreenshotAnnotation(433, 612, 0, "1", GetBrochureText("errorLogs2_11AddComment")),
                    new ScreenshotAnnotation(1250, _yButtons, 45, "2", GetBrochureText("errorLogsErrorsListSendButton")),
                    new ScreenshotAnnotation(1130, _yButtons, -45, "3", GetBrochureText("errorLogsErrorsListCleanButton"))
                }, new List<IText>()
                {
                    new TextParagraph(GetBrochureText("errorLogsErrorsListInfo"))
                });
        }

        /// <summary>
        /// Joins the first text, a link to page _assigningDevicePageNumber and the second text.
        /// With generateToXml the three parts are separated by commas; otherwise the link follows
        /// the first text directly and ". " comes before the second. With texts A and B and link L,
        /// the export form is "A,L,B" and the printed form is "AL. B".
        /// </summary>
        private string ChangeInstanceButtonInfo()
        {
            if(generateToXml)
            {
                return GetBrochureText("changeAssignedDeviceSoftwareModule2_1ChangeInstanceButton1") +
                    "," + StandardLinkToPageDescription(_assigningDevicePageNumber)
                + "," + GetBrochureText("changeAssignedDeviceSoftwareModule2_1ChangeInstanceButton2");
            }
            else
            {
                return GetBrochureText("changeAssignedDeviceSoftwareModule2_1ChangeInstanceButton1") +
                    StandardLinkToPageDescription(_assigningDevicePageNumber) +
                    ". " + GetBrochureText("changeAssignedDeviceSoftwareModule2_1ChangeInstanceButton2");
            }
        }
        #endregion

        #region Fake ViewModels

        /// <summary>
        /// Each screen method pairs a view's type name and XAML path with a freshly built sample
        /// view model and passes the visual state through. Every call therefore yields new view
        /// model objects.
        /// </summary>
        private ScreenShotPage FakePrintOut(string visualState = "")
        {
            return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.PrintOutView", "Views/PrintOutView.xaml", FakePrintOutViewModel(), visualState);
        }

        /// <summary>
        /// Builds a print-out containing one NewAdminPrintOutModel for a sample admin, with a
        /// password and distributor details, using ReportType.None.
        /// </summary>
        public PrintOutViewModel FakePrintOutViewModel()
        {
            return new PrintOutViewModel()
            {
                Model = new PrintOutModel(new List<BasePrintOutModel>()
                {
                    new NewAdminPrintOutModel(new Admin(){FirstName = _adminName, LastName = _adminSurname, ID = _adminLogin, Password = "p@ssw0rd"}, _institution, "Distributor", "1234ABCD", "Dist")
                }, ReportType.None)
            };
        }
        
        private ScreenShotPage FakeLogin(string visualState = "")
        {
            return new ScreenShotPage("Evvanor.VR.AppTherapist.Views.LoginView", "Views/LoginView.xaml", FakeLoginViewModel(), visualState);
        }
        private LoginViewModel FakeLoginViewModel()
        {
            return LoginViewModel.GetViewModelForBrochures(PanelName, true);
        }

        private ScreenShotPage FakeTherapists(string visualState = "")
        {
            return new ScreenShotPage("Evvanor.VR.AppTherapist.AdminViews.TherapistsView", "AdminViews/TherapistsView.xaml", FakeTherapistsViewModel(), visualState);
        }
        private ScreenShotPage FakeTherapistsWithNewTherapist(string visualState = "")
        {
            return new ScreenShotPage("Evvanor.VR.AppTherapist.AdminViews.TherapistsView", "AdminViews/TherapistsView.xaml", FakeTherapistsWithNewTherapistViewModel(), visualState);
        }
        /// <summary>
        /// Starts from a fresh TherapistsViewModel, appends _therapist to its list and assigns the
        /// list back. It then selects the last entry, which is the therapist just appended, so the
        /// screenshot shows it selected.
        /// </summary>
        private TherapistsViewModel FakeTherapistsWithNewTherapistViewModel()
        {
            var v = FakeTherapistsViewModel();
            var therapists = v.Therapists;
            therapists.Add(_therapist);
            v.Therapists = therapists;
            v.SelectedTherapist = v.Therapists.LastOrDefault();
            return v;
        }
        private TherapistsViewModel FakeTherapistsViewModel()
        {
            return new TherapistsViewModel();
        }

        private ScreenShotPage FakeTherapistManager(string visualState = "")
        {
            return new ScreenShotPage("Evvanor.VR.AppTherapist.SharedViews.TherapistManagerView", "SharedViews/TherapistManagerView.xaml", FakeTherapistManagerViewModel(visualState), visualState);
        }
        /// <summary>
        /// GetViewModelInVisualState chooses the view model for the given state, such as "Create"
        /// or "Edit". Its model then wraps _therapist, and the selected language is the brochure's
        /// _language.
        /// </summary>
        private TherapistManagerViewModel FakeTherapistManagerViewModel(string visualState = "")
        {
            var v = TherapistManagerViewModel.GetViewModelInVisualState(visualState);
            v.Model = new TherapistManagerModel(_therapist);
            v.SelectedLanguage = new Language(_language);
            return v;
        }

        private ScreenShotPage FakeUserPasswordChange(string visualState = "")
        {
            return new ScreenShotPage("Evvanor.VR.AppTherapist.SharedViews.UserPasswordChangeView", "SharedViews/UserPasswordChangeView.xaml", FakeUserPasswordChangeViewModel(visualState), visualState);
        }
        /// <summary>
        /// Sets the sample therapist as the user whose password the screenshot shows being changed.
        /// </summary>
        private UserPasswordChangeViewModel FakeUserPasswordChangeViewModel(string visualState = "")
        {
            var v = new UserPasswordChangeViewModel();
            var m = new UserPasswordChangeModel() { User = _therapist };
            v.Model = m;
            return v;
        }

        private ScreenShotPage FakeAdminDashboard(string visualState = "")
        {
            return new ScreenShotPage("Evvanor.VR.AppTherapist.AdminViews.AdminDashboardView", "AdminViews/AdminDashboardView.xaml", FakeAdminDashboardViewModel(), visualState);
        }
        /// <summary>
        /// Comes from AdminDashboardViewModel's brochure factory. Every dashboard page, including
        /// the error variant, gets a new instance.
        /// </summary>
        private AdminDashboardViewModel FakeAdminDashboardViewModel()
        {
            return AdminDashboardViewModel.GetViewModelForBrochure();
        }

        private ScreenShotPage FakeAdminManager(string visualState = "")
        {
            return new ScreenShotPage("Evvanor.VR.AppTherapist.SharedViews.AdminManagerView", "SharedViews/AdminManagerView.xaml", FakeAdminManagerViewModel(), visualState);
        }
        /// <summary>
        /// Fills the admin manager screenshot from the static _admin.
        /// </summary>
        private AdminManagerViewModel FakeAdminManagerViewModel()
        {
            var v = new AdminManagerViewModel();
            var m = new AdminManagerModel(_admin);
            v.Model = m;
            return v;
        }

        private ScreenShotPage FakeAdminInventory(string visualState = "")
        {
            return new ScreenShotPage("Evvanor.VR.AppTherapist.AdminInventoryView", "SharedViews/AdminInventoryView.xaml", FakeAdminInventoryViewModel(), visualState);
        }
        private AdminInventoryViewModel FakeAdminInventoryViewModel()
        {
            var v = new AdminInventoryViewModel();
            this.AdjustAdminInventoryViewModel(v);
            return v;
        }
        /// <summary>
        /// Shows the first patient-panel instance as selected with its first module removed, and
        /// clears IsNewlyAdded on every module that remains. It needs at least one instance with at
        /// least one module. With no instances, ins is null and ins.Modules throws
        /// NullReferenceException; with no modules, RemoveAt(0) throws ArgumentOutOfRangeException.
        /// </summary>
        private void AdjustAdminInventoryViewModel (AdminInventoryViewModel viewModel)
        {
            var ins = viewModel.InventoryPatientPanelInstances.FirstOrDefault();
            ins.Modules.RemoveAt(0);
            foreach (var module in ins.Modules)
            {
                module.IsNewlyAdded = false;
            }
            viewModel.SelectedPatientPanelInstance = ins;
        }


        private ScreenShotPage FakeOrdersDistributor(string visualState = "")
        {
            return new ScreenShotPage("Evvanor.VR.AppTherapist.DistributorViews.OrdersView", "SharedViews/OrdersView.xaml", FakeOrdersDistributorViewModel(), visualState);
        }
        /// <summary>
        /// Builds the orders model with UserType.ADMIN and UserType.DISTRIBUTOR and a final flag of
        /// true, where the patient variant uses false. The sample list is handed to
        /// OrdersViewModel.FakeOrdersViewModel.
        /// </summary>
        public OrdersViewModel FakeOrdersDistributorViewModel()
        {
            OrdersModel model = new OrdersModel("", UserType.ADMIN, "a", UserType.DISTRIBUTOR, OrderStatus.Undefined, true);
            var orders = FakeOrdersDistributorList();
            return OrdersViewModel.FakeOrdersViewModel(model, orders);
        }


        private ScreenShotPage FakeOrderDetailsDistributor(string visualState = "")
        {
            return new ScreenShotPage("Evvanor.VR.AppTherapist.SharedViews.OrderDetailsView", "SharedViews/OrderDetailsView.xaml", FakeOrderDistributorDetailsViewModel(), visualState);
        }
        /// <summary>
        /// The details page shows the first order of a newly built list, which is order 31. Because
        /// the list is rebuilt, its DateTime.Now stamps differ slightly from those on the list
        /// page.
        /// </summary>
        public OrderDetailsViewModel FakeOrderDistributorDetailsViewModel()
        {
            var order = FakeOrdersDistributorList().FirstOrDefault();
            return FakeOrderDetailsViewModel(order);
        }

        /// <summary>
        /// Builds two orders in which the sample admin buys from the sample distributor, and both
        /// hold the same product instance. Order 31 is Accepted, is stamped now for creation and
        /// last status change, and has a sample comment. Order 30 is Processed, was created two
        /// months and four days earlier, and sets neither LastStatusChanged nor Comments. Client
        /// and seller names are first name plus surname, joined by a space and uppercased.
        /// </summary>
        private ObservableCollection<Order> FakeOrdersDistributorList()
        {
            var distributorProduct = new DistributorProduct(2, 30, LicenceType.A5_License, false);
            var list = new ObservableCollection<Order>()
            {
                new Order()
                {
                    VendorId = _distributorLogin,
                    VendorType = UserType.DISTRIBUTOR,
                    ClientId = _adminLogin,
                    ClientType = UserType.ADMIN,
                    ClientName = (_adminName + " " + _adminSurname).ToUpper(),
                    SellerName = (_distributorName + " " + _distributorSurname).ToUpper(),
                    SellerId = _distributorLogin,
                    Products = new ObservableCollection<Product>()
                    {
                        distributorProduct
                    },
                    Created = DateTime.Now,
                    LastStatusChanged = DateTime.Now,
                    Status = OrderStatus.Accepted,
                    Comments = GetBrochureText("sampleComment"),
                    OrderId = 31
                },
                new Order()
                {
                    VendorId = _distributorLogin,
                    VendorType = UserType.DISTRIBUTOR,
                    ClientId = _adminLogin,
                    ClientType = UserType.ADMIN,
                    ClientName = (_adminName + " " + _adminSurname).ToUpper(),
                    SellerName = (_distributorName + " " + _distributorSurname).ToUpper(),
                    SellerId = _distributorLogin,
                    Products = new ObservableCollection<Product>()
                    {
                        distributorProduct
                    },
                    Created = DateTime.Now.AddMonths(-2).AddDays(-4),
                    Status = OrderStatus.Processed,
                    OrderId = 30
                }
            };

            return list;
        }

        private ScreenShotPage FakeOrdersPatients(string visualState = "")
        {
            return new ScreenShotPage("Evvanor.VR.AppTherapist.DistributorViews.OrdersView", "SharedViews/OrdersView.xaml", FakeOrdersPatientViewModel(), visualState);
        }
        public OrdersViewModel FakeOrdersPatientViewModel()
        {
            // Here the patient is the client type and the admin the vendor type, the reverse of
            // the distributor setup.
            OrdersModel model = new OrdersModel("", UserType.PAYMENT_PATIENT, "a", UserType.ADMIN, OrderStatus.Undefined, false);
            ObservableCollection<Order> orders = FakeOrdersPatientList();
            return OrdersViewModel.FakeOrdersViewModel(model, orders);
        }

        private ScreenShotPage FakeOrderDetailsPatients(string visualState = "")
        {
            return new ScreenShotPage("Evvanor.VR.AppTherapist.SharedViews.OrderDetailsView", "SharedViews/OrderDetailsView.xaml", FakeOrderPatientDetailsViewModel(), visualState);
        }
        public OrderDetailsViewModel FakeOrderPatientDetailsViewModel()
        {
            var order = FakeOrdersPatientList().FirstOrDefault();
            return FakeOrderDetailsViewModel(order);
        }
        /// <summary>
        /// Builds two orders in which the sample patient buys from the admin, who is both vendor
        /// and seller, and both share one product instance. Order 20 is Sent, is stamped now and
        /// has a comment. Order 19 is Rejected and was created two months and four days earlier.
        /// FakeOrderPatientDetailsViewModel shows order 20.
        /// </summary>
        private ObservableCollection<Order> FakeOrdersPatientList()
        {
            var hometherapyProduct = new HomeTherapyProduct(UserType.PAYMENT_PATIENT, 30);
            var list = new ObservableCollection<Order>()
            {
                new Order()
                {
                    VendorId = _adminLogin,
                    VendorType = UserType.ADMIN,
                    ClientId = _patientLogin,
                    ClientType = UserType.PAYMENT_PATIENT,
                    ClientName = (_patientName + " " + _patientSurname).ToUpper(),
                    SellerName = (_adminName + " " + _adminSurname).ToUpper(),
                    SellerId = _adminLogin,
                    Products = new ObservableCollection<Product>()
                    {
                        hometherapyProduct
                    },
                    Created = DateTime.Now,
                    LastStatusChanged = DateTime.Now,
                    Status = OrderStatus.Sent,
                    Comments = GetBrochureText("sampleComment"),
                    OrderId = 20
                },
                new Order()
                {
                    VendorId = _adminLogin,
                    VendorType = UserType.ADMIN,
                    ClientId = _patientLogin,
                    ClientType = UserType.PAYMENT_PATIENT,
                    ClientName = (_patientName + " " + _patientSurname).ToUpper(),
                    SellerName = (_adminName + " " + _adminSurname).ToUpper(),
                    SellerId = _adminLogin,
                    Products = new ObservableCollection<Product>()
                    {
                        hometherapyProduct
                    },
                    Created = DateTime.Now.AddMonths(-2).AddDays(-4),
                    Status = OrderStatus.Rejected,
                    OrderId = 19
                }
            };

            return list;
        }

        /// <summary>
        /// Wraps the order in an OrderDetailModel and hands it to OrderDetailsViewModel.Fake. Both
        /// order-detail pages go through this method.
        /// </summary>
        public OrderDetailsViewModel FakeOrderDetailsViewModel(Order order)
        {
            return OrderDetailsViewModel.Fake(new OrderDetailModel(order)
            ); ;
        }


        /// <summary>
        /// Reuses the ordinary dashboard page and turns on IsErrorTriangleVisible. The first
        /// ErrorLogs callout points at that triangle.
        /// </summary>
        private ScreenShotPage FakeAdminDashboardError(string visualState = "")
        {
            var p = FakeAdminDashboard("");
            p.IsErrorTriangleVisible = true;
            return p;
        }

        private ScreenShotPage FakeErrorsList(string visualState = "")
        {
            return new ScreenShotPage("Evvanor.VR.AppTherapist.ErrorsListView", "Views/ErrorsListView.xaml", FakeErrorsListViewModel(), visualState);
        }
        /// <summary>
        /// Returns a default-constructed ErrorsListViewModel with no sample entries added here.
        /// </summary>
        public ErrorsListViewModel FakeErrorsListViewModel()
        {
            return new ErrorsListViewModel();
        }
        #endregion
    }
}
