/*
 * Declares a dialog and text service that shows exceptions and messages (raw text, translatable
 * ids, yes/no, system and styled dialogs) and reports the user's choice as a DialogResponse. It
 * also looks up texts and expressions, loads dictionaries and lists languages. It extends the
 * shared language service but redeclares LanguageChanged and LanguageId with new, so code holding
 * an IDialogService reaches these members rather than the inherited ones.
 */
using Evvanor.VR.Shared;
using System;
using System.Threading.Tasks;

namespace Evvanor.Common.Services
{
	public interface IDialogService : VR.Shared.ILanguageService
	{
		/// <summary>
		/// Only exception display returns its response synchronously; every other show method
		/// returns a Task.
		/// </summary>
		DialogResponse ShowException(string message, DialogImage image = DialogImage.Error);
		// shows a message dialog
		Task<DialogResponse> ShowMessage(
			string message,
			string caption,
			DialogButton button,
			DialogImage image);

		Task<DialogResponse> ShowMessage(
			string messageId,
			string captionId = "",
			bool translateMessage = true,
			bool isWarning = false,
			bool isError = false,
			bool isTextKey = false,
			bool useInvalidImage = false);

		Task<DialogResponse> ShowMessage(
			string messageId,
			string captionId,
			string additionalText);

		Task<DialogResponse> ShowYesNoMessage(string messageId, string captionId = "", string tag = null);
		Task<DialogResponse> ShowYesNoMessage(string messageId, string captionId, bool translateMessage);

		Task<DialogResponse> ShowMetroDialogAsync(string messageId, string captionId = "", bool translateMessage = true, DialogButton buttons = DialogButton.YesNo, bool showCancelButton = false);

		/// <summary>
		/// A call passing a single bool after the caption binds to the translateMessage overload,
		/// not this params one, because it needs no boxing or expanded form.
		/// </summary>
		Task<DialogResponse> ShowYesNoMessage(string messageId, string captionId, params object[] args);

		Task<DialogResponse> ShowSystemMessage(
			string messageId,
			string captionId,
			bool translateMessage = true);

		string GetText(string id);
		Expression GetExpression(string id, string language = null);
		string GetFullLanguageNameFromLanguageId(string languageId);
		void LoadExpressions(string dictionaryPath);
		void SaveLog();
		bool IsAnyDialogVisible();

		new event EventHandler LanguageChanged;
		new string LanguageId { get; set; }

		/// <summary>
		/// Context can only be set through this interface.
		/// </summary>
		object Context { set; }

		Task<DialogResponse> ShowMessage(string messageId, string captionId, DialogImage image);

		// ids of the languages the dictionary holds texts in
		System.Collections.Generic.List<string> GetLanguages();
	}
}
