using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Evvanor.Common.Utility
{
    /// <summary>
    /// Logs an exception with the short signature of the method that caught it and that method's arguments.
    /// </summary>
    public static class ExceptionHandler
    {
        public static void Handle(this Exception exception, string signature = "", params object[] args)
        {
            var arguments = args == null ? "" : string.Join(", ", args.Select(a => a ?? "null"));
            Trace.TraceError("{0:o} {1}({2}): {3}", DateTime.Now, signature, arguments, exception);
            lock (UserLogMessages)
            {
                UserLogMessages.Add(new UserLogMessage(exception, signature));
            }
        }

        /// <summary>
        /// The errors handled since the start (or since the user cleared the list), shown by the errors list.
        /// </summary>
        public static List<UserLogMessage> UserLogMessages { get; } = new List<UserLogMessage>();
    }
}
