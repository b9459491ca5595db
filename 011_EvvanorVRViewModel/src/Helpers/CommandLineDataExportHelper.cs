/*
 * Runs a therapist data export from the command line without the UI. The private constructor reads
 * login, password, filePath, startDate and endDate from the parsed arguments, and RunAndWait then
 * runs run() on a worker task and blocks until it ends. run() registers services in the instance
 * factory, waits for the server and logs in as therapist. It then has ExportDataHelper build the
 * XML, which it saves to filePath. Expected failures are raised as ExportException so their
 * message can be shown to the user, while anything else ends as a generic message.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

using System.Xml.Linq;

using Evvanor.Common;
using Evvanor.Common.Server;
using Evvanor.Common.Utility;

using Evvanor.VR.Business.Shared;

using Evvanor.VR.Shared;

using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;

namespace Evvanor.VR.ViewModel.Helpers
{
    public class CommandLineDataExportHelper
    {
        private string login;
        private string password;

        private string filePath;

        private string startDateString;
        private string endDateString;

        private DateTime startDate;
        private DateTime endDate;

        private CommandLineDataExportHelper()
        {
            // A missing key makes the indexer throw KeyNotFoundException, which the catch turns
            // into a usage message; extra keys are ignored.
            Dictionary<string, string> commandLineArguments = CommandLineHelper.GetCommandLineArguments();
            try
            {
                login = commandLineArguments["login"];
                password = commandLineArguments["password"];
                filePath = commandLineArguments["filePath"];
                startDateString = commandLineArguments["startDate"];
                endDateString = commandLineArguments["endDate"];
            }
            catch
            {
                throw new ExportException("Bad parameters set. -action DataExport -login ? -password ? -startDate? -endDate ? -filePath ?");
            }

            try
            {
                // DateTime.Parse uses the current culture, so the accepted date format depends on
                // the machine's settings.
                startDate = DateTime.Parse(startDateString);
                endDate = DateTime.Parse(endDateString);
            }
            catch
            {
                throw new ExportException("Unable to parse date");
            }
        }

        public static void RunAndWait()
        {
            try
            {
                CommandLineDataExportHelper obj = new CommandLineDataExportHelper();
                Task t1 = Task.Run(() => obj.run());
                // Wait wraps anything thrown inside run() in an AggregateException, which is why
                // that case is handled apart from an ExportException thrown directly by the
                // constructor.
                t1.Wait();
            }
            catch (ExportException ex)
            {
                CommandLineHelper.ShowMessage(ex.Message);
            }
            catch (AggregateException ae)
            {
                // Only the first ExportException's message is shown; any other failure, for
                // example from doc.Save, is reported as Unexpected error.
                if (ae.InnerExceptions.OfType<ExportException>().Any())
                {
                    CommandLineHelper.ShowMessage(ae.InnerExceptions.OfType<ExportException>().First().Message);
                }
                else
                {
                    CommandLineHelper.ShowMessage("Unexpected error");
                }
            }
        }

        private async Task run()
        {
            SystemHelpers.RegisterInstanceFactoryElements();

            SharedService sharedService = new SharedService();
            // This must run before ExportDataHelper is created: its constructor reads PanelType
            // from the registered ISharedService, and the Therapist value set here makes it
            // resolve ITherapistService.
            registerSharedService(sharedService);
            registerOtherStuff();

            // If the server cannot be detected, the export stops before any login attempt.
            if (!await sharedService.RegisterServerInstance(ServerOptions.OnExport, 30))
            {
                throw new ExportException("Unable to detect server");
            }

            ITherapistService therapistService = InstanceFactory.GetInstance<ITherapistService>();
            try
            {
                await therapistService.Login(login, password);
            }
            catch
            {
                throw new ExportException("Unable to authorize with given credentials");
            }

            ExportDataHelper exportDataHelper = new ExportDataHelper(startDate, endDate);
            XElement doc;
            try
            {
                doc = await exportDataHelper.GetWorkoutsAsXElement();
            }
            catch
            {
                throw new ExportException("Downloading results failed");
            }

            doc.Save(filePath);
        }

        private static void registerSharedService(ISharedService sharedService)
        {
            InstanceFactory.RegisterType<ISharedService, SharedService>();
            InstanceFactory.RegisterInstance<ISharedService>(sharedService);
            sharedService.PanelType = WebServicesClient.Server.UserType.Therapist;
        }

        private static void registerOtherStuff()
        {
            InstanceFactory.RegisterType<Common.Services.IDialogService, Common.Services.ModalDialogService>();
            InstanceFactory.RegisterInstance<UnitSystems>(UnitSystems.Metric);
            InstanceFactory.RegisterType<ITherapistService, Evvanor.VR.Business.AppTherapist.TherapistService>();
        }

        private class ExportException : Exception
        {
            public ExportException(string message) : base(message)
            {

            }
        }
    }
}
