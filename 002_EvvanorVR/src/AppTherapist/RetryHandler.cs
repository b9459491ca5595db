/*
 * Runs a caller-supplied action or function and, when it throws, either lets an optional callback
 * deal with a known fault type or logs the exception and asks the user whether to try again. All
 * four public entry points share the same loop. Success returns at once. A caught exception goes
 * through HandleKnownOrRetry, and the loop repeats only while that returns true. When the loop
 * ends without success, an EvvanorException of type GenericExceptionAlreadyHandled is thrown. The
 * void synchronous overload wraps its action into the generic function form.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.Business.AppTherapist {
  public static class RetryHandler {
    public static async Task Do(
        Action action,
        IDialogService dialogService,
        string retryTag,
        string signature,
        List<string> paramsForFunctionDescription = null,
        Func<EvvanorExceptionType, IDialogService, Task<bool>> ExtraFaultHandling = null) {
      // Wraps the action in a function that returns null so the generic overload's loop is reused;
      // that null result is discarded.
      await Do(
          () => {
            action();
            return null as object;
          },
          dialogService,
          retryTag,
          signature,
          paramsForFunctionDescription,
          ExtraFaultHandling);
    }

    public static async Task<T> Do<T>(
        Func<T> function,
        IDialogService dialogService,
        string retryTag,
        string signature,
        List<string> paramsForFunctionDescription = null,
        Func<EvvanorExceptionType, IDialogService, Task<bool>> ExtraFaultHandling = null) {
      bool retry;
      do {
        try {
          return function();
        }
        catch (Exception ex) {
          retry = await HandleKnownOrRetry(ex, dialogService, signature, retryTag, paramsForFunctionDescription, ExtraFaultHandling);
        }
      } while (retry);

      // Reached when the user declines a retry or the extra fault callback returned true.
      throw new EvvanorException(EvvanorExceptionType.GenericExceptionAlreadyHandled);
    }

    public static async Task DoAsync(
        Func<Task> function,
        IDialogService dialogService,
        string retryTag,
        string signature,
        List<string> paramsForFunctionDescription = null,
        Func<EvvanorExceptionType, IDialogService, Task<bool>> ExtraFaultHandling = null) {
      bool retry;
      do {
        try {
          // Exceptions from the awaited task are caught here just like synchronous throws, and the
          // return after the await is what leaves the loop on success.
          await function();
          return;
        }
        catch (Exception ex) {
          retry = await HandleKnownOrRetry(ex, dialogService, signature, retryTag, paramsForFunctionDescription, ExtraFaultHandling);
        }
      } while (retry);

      throw new EvvanorException(EvvanorExceptionType.GenericExceptionAlreadyHandled);
    }

    public static async Task<T> DoAsync<T>(
        Func<Task<T>> function,
        IDialogService dialogService,
        string retryTag,
        string signature,
        List<string> paramsForFunctionDescription = null,
        Func<EvvanorExceptionType, IDialogService, Task<bool>> ExtraFaultHandling = null) {
      bool retry;
      do {
        try {
          return await function();
        }
        catch (Exception ex) {
          retry = await HandleKnownOrRetry(ex, dialogService, signature, retryTag, paramsForFunctionDescription, ExtraFaultHandling);
        }
      } while (retry);

      throw new EvvanorException(EvvanorExceptionType.GenericExceptionAlreadyHandled);
    }

    private static async Task<bool> HandleKnownOrRetry(Exception ex, IDialogService dialogService, string methodName, string messageTag,
        List<string> paramList = null, Func<EvvanorExceptionType, IDialogService, Task<bool>> handleKnownExceptions = null) {
      // A true result from the callback means the fault was dealt with, so there is no log entry
      // and no prompt, and the caller gets the already-handled exception.
      if (await TryHandleKnownException(ex, dialogService, handleKnownExceptions)) {
        return false;
      }
      return await HandleAndAskForRetry(ex, dialogService, methodName, messageTag, paramList);
    }

    private static async Task<bool> TryHandleKnownException(Exception ex, IDialogService dialogService, Func<EvvanorExceptionType, IDialogService, Task<bool>> handleKnownExceptions) {
      // Without a callback, every exception falls through to logging and the yes/no prompt.
      if (handleKnownExceptions == null) {
        return false;
      }

      // The callback receives only the EvvanorExceptionType derived from the exception, not the
      // exception itself.
      var knownException = EvvanorException.GetEvvanorExceptionTypeFromFaultException(ex);
      return await handleKnownExceptions(knownException, dialogService);
    }

    private static async Task<bool> HandleAndAskForRetry(Exception ex, IDialogService dialogService, string methodName, string messageTag,
          List<string> paramList = null) {
      // Logging happens before the prompt, so each failed attempt is passed to ExceptionHandler
      // once, even if the user keeps retrying.
      Handle(ex, methodName, paramList);
      // Only an explicit Yes leads to a retry; any other response ends the loop.
      return (await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, messageTag)) == DialogResponse.Yes;
    }

    private static void Handle(Exception ex, string methodName, List<string> paramList = null) {
      // ExceptionHandler.Handle takes up to eight extra values, and any slot without a list entry
      // stays null.
      object param1 = null, param2 = null, param3 = null, param4 = null, param5 = null, param6 = null, param7 = null, param8 = null;

      if (paramList != null) {
        // Entries beyond the eighth are dropped. For example, a list of three fills param1 to
        // param3 and leaves param4 to param8 null.
        if (paramList.Count > 7) {
          param8 = paramList[7];
        }

        if (paramList.Count > 6) {
          param7 = paramList[6];
        }

        if (paramList.Count > 5) {
          param6 = paramList[5];
        }

        if (paramList.Count > 4) {
          param5 = paramList[4];
        }

        if (paramList.Count > 3) {
          param4 = paramList[3];
        }

        if (paramList.Count > 2) {
          param3 = paramList[2];
        }

        if (paramList.Count > 1) {
          param2 = paramList[1];
        }

        if (paramList.Count > 0) {
          param1 = paramList[0];
        }
      }

      // methodName is the signature argument from the public overloads; the retry tag goes only to
      // the dialog.
      ExceptionHandler.Handle(ex, methodName, param1, param2, param3, param4, param5, param6, param7, param8);
    }
  }
}
