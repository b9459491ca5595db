namespace Evvanor.Common.Services
{
    /// <summary>
    /// An entry of the dictionary that the dialog service translates with (IDialogService.GetExpression).
    /// </summary>
    public class Expression
    {
    }
}
