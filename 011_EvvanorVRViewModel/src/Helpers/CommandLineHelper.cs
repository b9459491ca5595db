using System.Collections.Generic;

using Evvanor.VR.Shared;

using Evvanor.Common.Utility;

namespace Evvanor.VR.ViewModel.Helpers
{
    public static class CommandLineHelper
    {
        private enum CommandLineActions
        {
            DataExport,
            Unknown
        }

        /// <summary>
        /// Environment command line should be in such format
        /// -action DataExport -login ? -password ? -startDate ? -endDate ? -filePath ?
        /// </summary>
        public static Dictionary<string,string> GetCommandLineArguments()
        {
            Dictionary<string, string> commandLineArguments = new Dictionary<string, string>();
           string[] args =  System.Environment.GetCommandLineArgs();
            for (int i = 1; i + 1 < args.Length;i = i+2)
            {
                string key = args[i].Replace("-", "");
                commandLineArguments.Add(key, args[i + 1]);
            }

            return commandLineArguments;
        }

        public static void PerformActionIfRequested()
        {
            Dictionary<string, string> commandLineArguments = CommandLineHelper.GetCommandLineArguments();
            if (commandLineArguments.ContainsKey("action"))
            {
                CommandLineActions action = StaticHelpers.ParseEnum<CommandLineActions>(commandLineArguments["action"], CommandLineActions.Unknown);
                switch (action)
                {
                    case CommandLineActions.DataExport:
                        CommandLineDataExportHelper.RunAndWait();
                        break;
                    default:
                        ShowMessage("Not supported command line action");
                        break;
                }

                System.Environment.Exit(0);
            }
        }

        /// <summary>
        /// Shows the message in a WPF message box. Called through here, a method that shows one still compiles where
        /// WPF cannot be loaded (Mono).
        /// </summary>
        internal static void ShowMessage(string message)
        {
            System.Windows.MessageBox.Show(message);
        }


    }
}
