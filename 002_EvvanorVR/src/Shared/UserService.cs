/*
 * Sends a user's agreement acceptances to one or two servers resolved through InstanceFactory, and
 * asks the user whether to retry after each failure. For a local user, the server registered as
 * "WS" replaces the default server when the user is local-only. Otherwise, the "WS" server is also
 * sent the agreements as a companion when it differs from the default. Failures go through
 * HandleStandardSessionCheckFaults and the exception log. If the user declines a retry, an
 * EvvanorException is thrown. The failure paths use dialogService, which only the second
 * constructor sets.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using Evvanor.VR.WebServicesClient.Server;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Windows;

namespace Evvanor.VR.Business.Shared
{
	public class UserService : IUserService
	{
		#region Fields
		private IDialogService dialogService;
		#endregion


		#region Constructors
		public UserService()
		{
		}

		public UserService(IDialogService dialogService)
		{
			this.dialogService = dialogService;
		}
		#endregion


		#region Public Methods
		public async Task DeliverAgreement(User user, IEnumerable<AgreementAcceptanceInfo> agreements)
		{
			IServer server = InstanceFactory.GetInstance<IServer>();
			SessionInfo sessionInfo = InstanceFactory.GetInstance<SessionInfo>();

			IServer companionServer = null;
			SessionInfo companionServerSessionInfo = null;
			if (user is ILocalUser)
			{
				// Each "WS" lookup yields null when nothing is registered, so a local-only user
				// with no "WS" server skips delivery and still returns normally.
				IServer wsServer = InstanceFactory.HasRegistered<IServer>("WS") ? InstanceFactory.GetInstance<IServer>("WS") : null;
				SessionInfo wsSessionInfo = InstanceFactory.HasRegistered<SessionInfo>("WS") ? InstanceFactory.GetInstance<SessionInfo>("WS") : null;

				if ((user as ILocalUser).IsLocalOnly)
				{
					server = wsServer;
					sessionInfo = wsSessionInfo;
				}
				else
				{
					if (server != wsServer)
					{
						companionServer = wsServer;
						companionServerSessionInfo = wsSessionInfo;
					}
				}
			}

			// Materialized once so every retry and the failure log reuse the same list.
			ObservableCollection<AgreementAcceptanceInfo> agreementsCollection = new ObservableCollection<AgreementAcceptanceInfo>(agreements.ToList());

			// An ActionNotSupportedException is shown and logged but swallowed, so the delivery
			// counts as done. Any other exception propagates to the caller's catch.
			async Task DeliverAgreementToServer(IServer iServer, SessionInfo iServerSessionInfo)
			{
				try
				{
					await iServer.DeliverAgreementAsync(user.MinimalDataToIdentifyUserInDatabase, agreementsCollection, iServerSessionInfo);
				}
				catch (ActionNotSupportedException ex)
				{
					await dialogService.ShowMessage("operationPartiallyFailed", "", true);
					ExceptionHandler.Handle(ex, "DA(U u, A a)", user);
				}
			}

			DialogResponse dr = DialogResponse.No;

			do
			{
				try
				{
					if (server != null)
					{
						await DeliverAgreementToServer(server, sessionInfo);
					}
					
					if (companionServer != null && companionServerSessionInfo != null)
					{
						// Companion failures are ignored and never trigger the retry dialog.
						try
						{
							await DeliverAgreementToServer(companionServer, companionServerSessionInfo);
						}
						catch { }
					}

					// Only a failed attempt reaches the loop condition.
					return;
				}
				catch (Exception ex)
				{
					EvvanorExceptionType type = EvvanorException.GetEvvanorExceptionTypeFromFaultException(ex, EvvanorExceptionType.UnexpectedFaultException);

					// UnknownSession shows a message and shuts down, then falls through to the
					// retry prompt. Protocol-version faults throw straight out of
					// DeliverAgreement, bypassing the retry.
					await HandleStandardSessionCheckFaults(type);

					// Joins the agreement types with spaces, e.g. two types X and Y give "X Y".
					string param = agreementsCollection.Select(a => a.AgreementAcceptance.Type.ToString()).Aggregate((i, j) => i + " " + j);

					ExceptionHandler.Handle(ex, "DA(U u, A a)", user, param);
					dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "DeliverAgreement");
				}
			} while (dr == DialogResponse.Yes);

			// Reached when the dialog answer is anything but Yes.
			throw new EvvanorException(EvvanorExceptionType.NotUmploadPerformed);
		}
		#endregion


		#region Private Methods
		/// <summary>
		/// Maps a fault type to a user message; only the two protocol-version cases throw.
		/// </summary>
		private async Task HandleStandardSessionCheckFaults(EvvanorExceptionType type)
		{
			switch (type)
			{
				case EvvanorExceptionType.UnknownSession:
					await dialogService.ShowMessage("invalidSession", "", true); // The session is invalid.
					ServiceFaults.Shutdown();
					break;
				case EvvanorExceptionType.ServerProtocolVersionTooLow:
					await dialogService.ShowMessage("serverProtocolVersionTooLow", "", true);
					throw new EvvanorException(EvvanorExceptionType.ServerProtocolVersionTooLow);
				case EvvanorExceptionType.ClientProtocolVersionTooLow:
					await dialogService.ShowMessage("clientProtocolVersionTooLow", "", true);
					throw new EvvanorException(EvvanorExceptionType.ClientProtocolVersionTooLow);
				default:
					break;
			}
		}
		#endregion

	}
}
