/*
 * Drives a brochure print-out screen: it holds a BrochurePrintOutModel, derives a title from it,
 * and exposes commands that leave the screen. The constructor that takes services creates the
 * commands and registers the instance, and Initialize must then supply the model. The
 * parameterless constructor instead fills Model with one hard-coded task page, with no services or
 * commands, so a view has something to render. Setting IsBrochureConverted to true runs
 * BackCommand, which broadcasts a navigating-back message, empties the model's pages and returns
 * to the previous page.
 */
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using Evvanor.VR.ViewModel.Helpers.Entities;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Evvanor.VR.ViewModel
{
    public class BrochurePrintOutViewModel : BaseViewModel, IViewModel
    {
        #region Private Variables
        private string _title;
        private INavigationService navigationService;
        private IDialogService dialogService;
        private BrochurePrintOutModel _model;
        private bool _isBusy;
        private bool _isBrochureConverted;
        #endregion

        #region Constructor
        public BrochurePrintOutViewModel()
        {
            // Sample content for the parameterless constructor; the parameters and objectives
            // lists are handed to the single page built below.
            List<IBrochurePagePrintOutModel> pages = new List<IBrochurePagePrintOutModel>();
            List<string> parameters = new List<string>();
            List<string> objectives = new List<string>();
            parameters.Add("• Graph shape (sinus or square, amplitude, border, etc.)");
            parameters.Add("• Force to stay in place (on or off)");
            objectives.Add("• Multi purpose task");
            objectives.Add("• Graph shape (sinus or square, amplitude, border, etc.)");
            XElement xelement = XElement.Parse("\r\n        <workout Id='635864590888371358' TimeFinished='635864605501707838' AvgAccuracy='70'>\r\n          <workoutSegment HardwareType='KinectOne' Id='2c554b5e-9f82-45aa-8803-63305d2b7b4e'>\r\n            <therapeuticTask TimeStarted='635864604752974537' TherapeuticTaskId='101' InstanceId='5899c02a-a987-4d5d-a09c-fcac5b810a85' Config='f671a70d' ControlModeId='11'>\r\n              <statistics Config='f671a70d' ControlModeId='11' TimeStarted='635864604752974537' TimeFinished='635864605501337572'>\r\n                <parameters Level='68145564'>\r\n                  <Duration>360</Duration>\r\n                </parameters>\r\n                <statistic CategoryId='110' Type='3'>\r\n                  <i t='635864604763068129' v='123' />\r\n                  <i t='635864604773003173' v='119' />\r\n                  <i t='635864604783113678' v='105' />\r\n                </statistic>\r\n                <statistic CategoryId='110' Type='4'>\r\n                  <i t='635864604763068129' v='103' />\r\n                  <i t='635864604773003173' v='119' />\r\n                  <i t='635864604783113678' v='105' />\r\n                </statistic>\r\n              </statistics>\r\n            </therapeuticTask>\r\n          </workoutSegment>\r\n        </workout>\r\n");
            pages.Add(new BrochureTaskPrintOutModel("Sorter", 101, "Divided attention", "Measure and train individual's skills to successfully execute more than one action at a time, while paying attention to two or more channels of information.", "Romberg test. Try to stand as steadily as you can. First with eyes open, then with eyes closed", new List<ControlMode>()
      {
        new ControlMode(1, null, (Variants) 2, ""),
        new ControlMode(2, null, (Variants) 2, ""),
        new ControlMode(3, null, (Variants) 2, ""),
        new ControlMode(4, null, (Variants) 2, "")
      }, HardwareType.Kinect.ToString(), parameters, objectives, 0, new string[0]));
            // Nothing is injected and InitializeCommands is not called on this path, so
            // BackCommand and FinishCommnad stay null for an instance built this way.
            this.Model = new BrochurePrintOutModel(pages, new Brochure("Manual", BrochureTypes.MULTIPLE_TASKS_SCREENSHOOTS, 0), "en", null);
        }

        public BrochurePrintOutViewModel(INavigationService navigationService, IDialogService dialogService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            // Commands exist only on instances built through this constructor, and the navigation
            // service they use comes from here.
            this.InitializeCommands();
            this.RegisterMe<BrochurePrintOutViewModel>(this);
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Go back to the previous page.
        /// </summary>
        public RelayCommand BackCommand { get; set; }
        public RelayCommand FinishCommnad { get; set; }
        public bool IsBusy
        {
            get
            {
                return this._isBusy;
            }
            set
            {
                // Change notification is raised on every assignment, even when the value is
                // unchanged.
                this._isBusy = value;
                this.RaisePropertyChanged("IsBusy");
            }
        }

        public bool IsBrochureConverted
        {
            get
            {
                return this._isBrochureConverted;
            }
            set
            {
                // Assigning true has the same effect as pressing back, because it runs
                // BackCommand; assigning false is only stored. No change notification is raised
                // either way.
                this._isBrochureConverted = value;
                if (!this._isBrochureConverted)
                    return;
                this.BackCommand.Execute(null);
            }
        }

        public string SubTitle
        {
            get
            {
                // Always empty, whatever the model holds.
                return string.Empty;
            }
        }

        public string Title
        {
            get
            {
                return this._title;
            }
            set
            {
                this._title = value;
                this.RaisePropertyChanged(nameof(Title));
            }
        }

        public BrochurePrintOutModel Model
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
        #endregion

        #region Override Members
        public void Initialize(object parameter, string visualStateName = null)
        {
            // The flag is reset through the field rather than the property, so re-entering the
            // screen neither runs BackCommand nor raises a change notification.
            this._isBrochureConverted = false;
            // Only a BrochurePrintOutModel is accepted; any other parameter, including null, ends
            // in the exception below and leaves Model and Title unchanged.
            if (parameter is BrochurePrintOutModel)
            {
                this.Model = parameter as BrochurePrintOutModel;
                // Brochure name and lower-cased language joined by an underscore, e.g. name
                // "Manual" with language "EN" gives "Manual_en"; a null Brochure or Language
                // throws here.
                this.Title = this.Model.Brochure.Name + "_" + this.Model.Language.ToLower();
            }
            else
            {
                throw new EvvanorException("Invalid arguments when initializing patient passrowd printout.");
            }
        }

        private void InitializeCommands()
        {
            this.BackCommand = new RelayCommand(async () =>
            {
                // The message is sent before the pages are cleared, and MvvmLight's default
                // messenger delivers synchronously, so recipients run while the model is still
                // populated. Clearing needs a Model to have been set.
                Messenger.Default.Send<BrochureMessengerInfos>(BrochureMessengerInfos.BrochureGenerationNavigatingBack);
                _model.Pages.Clear();
                await navigationService.GoBack(Key);
            });
            // Unlike BackCommand, this only navigates back: no message is sent and the pages are
            // kept.
            this.FinishCommnad = new RelayCommand(async () => await navigationService.GoBack(Key));
        }

        void IViewModel.OnNavigatedBack()
        {
            // The explicit interface members forward to BaseViewModel, so navigation hooks and the
            // Key come from the base class.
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
        #endregion
    }
}
