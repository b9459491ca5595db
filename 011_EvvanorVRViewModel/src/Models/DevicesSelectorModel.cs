/*
 * Holds a bindable collection of chosen devices plus a patient panel instance reference, with no
 * logic linking the two.
 */
using Evvanor.VR.WebServicesClient.Server;
using System.Collections.ObjectModel;

namespace Evvanor.VR.ViewModel.Models
{
    public class DevicesSelectorModel
    {

        private ObservableCollection<Device> _selectedDevices;
        public ObservableCollection<Device> SelectedDevices
        {
            // Created empty on first read, so reading never yields null; after null is assigned,
            // the next read replaces it with a fresh empty collection.
            get
            {
                if (_selectedDevices == null)
                {
                    _selectedDevices = new ObservableCollection<Device>();
                }
                return _selectedDevices;
            }
            set
            {
                _selectedDevices = value;
            }
        }

        private PatientPanelInstance _ppiWhereWorkoutWillBeStarted;
        public PatientPanelInstance PpiWhereWorkoutWillBeStarted
        {
            get
            {
                return _ppiWhereWorkoutWillBeStarted;
            }
            set
            {
                _ppiWhereWorkoutWillBeStarted = value;
            }
        }
    }
}
