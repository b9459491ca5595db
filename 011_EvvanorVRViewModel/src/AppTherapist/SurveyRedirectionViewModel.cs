/*
 * Gives the therapist a patient's survey link in several forms: a QR code image, a clipboard copy,
 * a Process.Start launch and an email. Initialize takes a SurveyRedirectionModel, renders its Uri
 * into QRCode and prefills Email from the patient; after that, the commands all work from
 * Model.Uri. Email stays editable. Sending first checks the address, and a bad address or a failed
 * send is reported through the dialog service instead of throwing.
 */
#region

using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using Evvanor.Common;
using QRCoder;
using Evvanor.VR.Contracts;
using Evvanor.VR.ViewModel.Models;
using GalaSoft.MvvmLight.Command;
using Evvanor.Common.Utility;
using Evvanor.Common.Services;
using Evvanor.VR.WebServicesClient.Server;

#endregion

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class SurveyRedirectionViewModel : BaseViewModel, IViewModel
    {
        private readonly INavigationService navigationService;
        private readonly ISharedService sharedService;
        private readonly IDialogService dialogService;

        public SurveyRedirectionViewModel(
            INavigationService navigationService,
            ISharedService sharedService,
            IDialogService dialogService)
        {
            this.navigationService = navigationService;
            this.sharedService = sharedService;
            this.dialogService = dialogService;

            InitializeCommands();

            RegisterMe(this);
        }

        private SurveyRedirectionViewModel()
        {
        }

        #region Public Members

        public string Title => "Ankieta";
        /// <summary>
        /// Needs Model and its Patient to be set.
        /// </summary>
        public string SubTitle => Model.Patient.DisplayedName;

        /// <summary>
        /// The private setter does not notify, so Initialize raises the change itself after
        /// assigning it.
        /// </summary>
        public BitmapImage QRCode { get; private set; }

        private SurveyRedirectionModel _model;

        public SurveyRedirectionModel Model
        {
            get => _model;
            set
            {
                _model = value;
                RaisePropertyChanged("Model");
            }
        }

        private bool _isBusy;

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        private string _email;

        public string Email
        {
            get => _email;
            set
            {
                _email = value;
                RaisePropertyChanged("Email");
            }
        }

        public RelayCommand BackCommand { get; set; }
        public RelayCommand CopyAddressToClipboardCommand { get; set; }
        public RelayCommand LaunchInBrowserCommand { get; set; }
        public RelayCommand SendViaMailCommand { get; set; }

        #endregion

        #region Fake

        /// <summary>
        /// Design-time instance with a sample patient; the QR code is rendered here because
        /// Initialize is not called.
        /// </summary>
        public static SurveyRedirectionViewModel Fake()
        {
            var viewModel = new SurveyRedirectionViewModel()
            {
                Model = new SurveyRedirectionModel(Patient.Fake()),
            };
            viewModel.QRCode = GetQRCodeImage(viewModel.Model.Uri);

            return viewModel;
        }

        #endregion

        #region Public Methods

        public void Initialize(object param, string visualStateName = null)
        {
            // param must be a SurveyRedirectionModel: with anything else Model is null and the
            // next line throws.
            Model = param as SurveyRedirectionModel;

            QRCode = GetQRCodeImage(Model.Uri);

            Email = Model.Patient.Email;

            RaisePropertyChanged("QRCode");
        }

        #endregion

        #region Private Members

        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () => await navigationService.GoBack(Key));

            CopyAddressToClipboardCommand = new RelayCommand(() =>
            {
                Clipboard.SetText(Model.Uri.AbsoluteUri);
            });

            LaunchInBrowserCommand = new RelayCommand(() =>
            {
                Process.Start(Model.Uri.AbsoluteUri);
            });

            SendViaMailCommand = new RelayCommand(async () =>
            {
                // An invalid address shows a message and returns before anything is sent.
                if (!StaticHelpers.IsEmailAddressValid(Email))
                {
                    await dialogService.ShowMessage("Niepoprawny adres email", string.Empty);
                    return;
                }

                try
                {
                    // Sends the bare link as the message body, together with the current
                    // SessionInfo from InstanceFactory. Any exception is caught and turned into a
                    // failure message.
                    await sharedService.SendMailMessage(
                        Email,
                        "Link do ankiety",
                        Model.Uri.AbsoluteUri,
                        InstanceFactory.GetInstance<SessionInfo>());
                }
                catch
                {
                    await dialogService.ShowMessage("operationFailed", "info", true);
                }
            });
        }

        /// <summary>
        /// Encodes the absolute URI as a QR code with error correction level Q, drawn at 20 pixels
        /// per module. The result is saved as BMP into memory and loaded into a WPF BitmapImage.
        /// </summary>
        private static BitmapImage GetQRCodeImage(Uri uri)
        {
            using (var qrGenerator = new QRCodeGenerator())
            using (var qrData = qrGenerator.CreateQrCode(uri.AbsoluteUri, QRCodeGenerator.ECCLevel.Q))
            using (var qrCode = new QRCode(qrData))
            using (var memory = new MemoryStream())
            {
                qrCode.GetGraphic(20).Save(memory, System.Drawing.Imaging.ImageFormat.Bmp);
                // Rewinds the stream so the image reads the bitmap from its start.
                memory.Position = 0;

                var image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = memory;
                // OnLoad makes EndInit read the whole stream at once, so the image stays usable
                // after the using block disposes the stream.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();

                return image;
            }
        }
        #endregion

        #region IViewModel methods

        void IViewModel.OnNavigatedBack()
        {
            OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut()
        {
            OnNavigatingOut();
        }

        NavigationKeys IViewModel.Key => Key;

        #endregion
    }
}
