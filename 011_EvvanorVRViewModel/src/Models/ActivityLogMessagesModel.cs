/*
 * Holds a from/to date pair beside an observable message collection; nothing here checks the range
 * or filters the messages by it.
 */
using Evvanor.VR.WebServicesClient.Server;
using System;
using System.Collections.ObjectModel;

namespace Evvanor.VR.ViewModel.Models
{
    public class ActivityLogMessagesModel
    {
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
        public ObservableCollection<ActivityLogMessage> ActivityLogMessages { get; set; }
    }
}
