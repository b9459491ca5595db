/*
 * Lets a user edit an XML string in an external editor and hands the result back to the caller
 * through a shared ProductsModel. Initialize takes the model passed in by navigation. On a
 * confirmed change, EditCommand runs its XString through editXData, writes the result into the
 * same model and navigates back. BackCommand marks the model cancelled. The caller reads both
 * fields after navigation returns.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.ViewModel.Helpers.Utility;
using GalaSoft.MvvmLight.Command;
using System;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace Evvanor.VR.ViewModel.AppProducer
{
    /// <summary>
    /// This class contains properties that the main View can data bind to.
    /// <para>
    /// Use the <strong>mvvminpc</strong> snippet to add bindable properties to this ViewModel.
    /// </para>
    /// <para>
    /// You can also use Blend to data bind with the tool's support.
    /// </para>
    /// <para>
    /// See http://www.galasoft.ch/mvvm
    /// </para>
    /// </summary>
    public class ProductsViewModel : BaseViewModel, IViewModel
    {
        private INavigationService navigationService;
        private IDialogService dialogService;

        /// <summary>
        /// The parameterless instance gets a sample price document, so Model and its XString are
        /// not null; it has no services or commands.
        /// </summary>
        public ProductsViewModel()
        {
            string xprices = @"<xPrices>
    <Product id=""1"">
      <PerDayPrice USD=""4"" EUR=""3.2"" />
      <LicensePrice USD=""2999"" EUR=""2400"" />
    </Product>
    <Product id=""2"">
      <PerDayPrice USD=""0.5"" EUR=""0.4"" />
    </Product>
    <Product id=""3"">
      <PerDayPrice USD=""1"" EUR=""0.75"" />
      <LicensePrice USD=""2000"" EUR=""1500"" />
    </Product>
    <Product id=""4"">
      <PerDayPrice USD=""1"" EUR=""0.75"" />
      <LicensePrice USD=""2000"" EUR=""1500"" />
    </Product>
  </xPrices>";
            Model = new ProductsModel() { XString = xprices };
        }

        public ProductsViewModel(INavigationService navigationService, IDialogService dialogService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;

            InitializeCommands();
            RegisterMe(this);
        }

        #region Properties

        public string Title
        {
            get { return dialogService.GetText("products"); }
        }

        public string SubTitle
        {
            get { return string.Empty; }
        }

        public RelayCommand BackCommand { get; set; }

        public RelayCommand EditCommand { get; set; }

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set { _isBusy = value; RaisePropertyChanged("IsBusy"); }
        }

        private ProductsModel _model;
        public ProductsModel Model
        {
            get { return _model; }
            set { _model = value; RaisePropertyChanged("Model"); }
        }

        #endregion

        #region Methods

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

        /// <summary>
        /// A param that is not a ProductsModel throws InvalidCastException; null leaves Model null.
        /// </summary>
        public void Initialize(object param, string visualStateName = null)
        {
            Model =  (ProductsModel)param;
        }

        #endregion

        #region Command methods

        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                Model.CanceledEdit = true;
                await navigationService.GoBack(Key);
            });

            // Stays on the view when the text is unchanged, when the change is declined, or when
            // the stored or edited text is not valid XML; that XmlException is swallowed, and
            // finally clears IsBusy on every path.
            EditCommand = new RelayCommand(async () =>
            {
                IsBusy = true;

                try
                {
                    string newxmlData = await editXData(Model.XString);
                    // An empty string means no accepted change; a confirmed edit cannot be empty,
                    // because it had to parse as XML.
                    if (newxmlData != "")
                    {
                        Model.XString = newxmlData;
                        await navigationService.GoBack(Key);
                    }
                }
                catch (XmlException)
                {
                }
                finally
                {
                    IsBusy = false;
                }
            });
        }
        #endregion

        #region Methods
        /// <summary>
        /// Null or empty input opens a bare Data element instead of failing to parse.
        /// </summary>
        private async Task<string> editXData(string xData)
        {
            XElement xmlToOpen = string.IsNullOrEmpty(xData) ? new XElement("Data") : XElement.Parse(xData);
            string modified = await FilesComparer.OpenInVisualStudio(xmlToOpen);

            // Both sides are serialized from parsed elements, so changes to layout and indentation
            // alone do not count as edits; only differences in content reach the save prompt.
            string original = xmlToOpen.ToString();
            var edited = XElement.Parse(modified).ToString();
            if (original != edited)
            {
                if (await dialogService.ShowYesNoMessage("sav0", "dataHaveChanged") == DialogResponse.Yes)
                {
                    // Returns the editor's raw text, not the reformatted copy used for the
                    // comparison.
                    return modified;
                }
            }
            return "";
        }
        #endregion
    }
}
