/*
 * Backs a screen that sets a new password on the User of a UserPasswordChangeModel that the caller
 * hands to Initialize and reads back after navigation returns. The two bound password fields hold
 * encrypted text, decrypted through StringEncryptionUtility for validation and for the stored
 * value. Either password command, on success, writes the plaintext password into Model.User and
 * sets PasswordChanged before going back; BackCommand leaves both untouched.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using Evvanor.VR.Shared.Utility;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Command;
using System;

#pragma warning disable CS1591

namespace Evvanor.VR.ViewModel.ViewModels
{
    public class UserPasswordChangeViewModel : BaseViewModel, IViewModel
    {
        #region Fields

        private INavigationService navigationService;
        private IDialogService dialogService;

        private bool _isBusy;

        private UserPasswordChangeModel _model;

        #endregion

        #region Constructors

        // desing constructor
        public UserPasswordChangeViewModel()
        {
            // No commands are created on this path, so they stay null here.
            dialogService = InstanceFactory.GetInstance<IDialogService>();
        }

        public UserPasswordChangeViewModel(
            INavigationService navigationService, IDialogService dialogService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;

            InitializeCommands();
            RegisterMe(this);
        }

        #endregion

        #region Properties
        public string Title
        {
            get
            {
                return dialogService.GetText(StringResourcesAccessor.Labels.changeUserPassword);
            }
        }

        public string SubTitle
        {
            get
            {
                return string.Empty;
            }
        }

        public RelayCommand BackCommand { get; set; }

        public RelayCommand SetRandomPasswordCommand { get; set; }

        public RelayCommand ChangePasswordCommand { get; set; }
        #endregion

        public bool IsBusy
        {
            get { return _isBusy; }
            set { _isBusy = value; RaisePropertyChanged("IsBusy"); }
        }

        /// <summary>
        /// Encrypted input from the view, with no change notification; Initialize resets both
        /// fields to empty.
        /// </summary>
        public string PasswordEncrypted { get; set; }

        public string PasswordEncryptedConfirmation { get; set; }

        #region Implementation

        public void Initialize(object param, string visualStateName = null)
        {
            // The type test is exact, and a null param throws from GetType before it.
            if (param.GetType() != typeof(UserPasswordChangeModel))
            {
                throw new Exception("Invalid model passed to user password change view model");
            }

            Model = param as UserPasswordChangeModel;
            PasswordEncrypted = string.Empty;
            PasswordEncryptedConfirmation = string.Empty;
        }

        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                await navigationService.GoBack(Key);
            });

            // The random password skips IsPasswordValid and is not shown on this screen;
            // TherapistManagerViewModel prints the therapist details after a change.
            SetRandomPasswordCommand = new RelayCommand(async () =>
            {
                Model.User.Password = PasswordManager.GenerateStrongPassword();
                Model.PasswordChanged = true;
                await navigationService.GoBack(Key);
            });

            // Leaves the model untouched when validation fails, so the screen stays open for
            // another try.
            ChangePasswordCommand = new RelayCommand(async () =>
            {
                if (!IsPasswordValid())
                {
                    return;
                }

                Model.User.Password = Decrypt(PasswordEncrypted);
                Model.PasswordChanged = true;
                await navigationService.GoBack(Key);
            });
        }

        /// <summary>
        /// Checks in order: either field empty or the decrypted password blank, then a mismatch of
        /// the decrypted values, then weakness. The dialog call is not awaited, so false returns
        /// while the message is still showing.
        /// </summary>
        private bool IsPasswordValid()
        {
            if (string.IsNullOrEmpty(PasswordEncrypted) ||
                string.IsNullOrEmpty(PasswordEncryptedConfirmation) ||
                string.IsNullOrWhiteSpace(Decrypt(PasswordEncrypted)))
            {
                dialogService.ShowMessage(StringResourcesAccessor.Statements.passwordCannotBeEmpty, "", useInvalidImage: true);
                return false;
            }

            if (Decrypt(PasswordEncrypted) != Decrypt(PasswordEncryptedConfirmation))
            {
                dialogService.ShowMessage(StringResourcesAccessor.Statements.passwordsDoNotMatch, "", useInvalidImage: true);
                return false;
            }

            if (!PasswordManager.IsPasswordStrong(Decrypt(PasswordEncrypted)))
            {
                dialogService.ShowMessage(StringResourcesAccessor.Statements.passwordWeak, "", useInvalidImage: true);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Null or empty input gives an empty string. Any other input returns whatever Decrypt puts
        /// in its out parameter, and Decrypt's return value is not checked.
        /// </summary>
        private string Decrypt(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }

            string decrypt;
            StringEncryptionUtility.Decrypt(s, out decrypt);
            return decrypt;
        }

        void IViewModel.OnNavigatedBack()
        {
            base.OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut()
        {
            base.OnNavigatingOut();
        }

        public UserPasswordChangeModel Model
        {
            get
            {
                return _model;
            }
            set
            {
                _model = value;
                RaisePropertyChanged("Model");
            }
        }
        NavigationKeys IViewModel.Key => base.Key;

        #endregion
    }
}
