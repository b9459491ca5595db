using System;

namespace Evvanor.Common.Utility
{
    /// <summary>
    /// An error handled by ExceptionHandler, as the errors list shows it and the feedback mail reports it.
    /// </summary>
    public class UserLogMessage
    {
        public UserLogMessage(Exception exception, string signature)
        {
            ExDate = DateTime.Now;
            ExMessage = string.IsNullOrEmpty(signature) ? exception.Message : signature + ": " + exception.Message;
        }

        public DateTime ExDate { get; }

        public string ExMessage { get; }
    }
}
