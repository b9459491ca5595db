/*
 * Holds one patient's calendar state: the patient, their notes, the dates to pick from and a
 * chosen workout, with StartDate derived from the dates.
 */
using GalaSoft.MvvmLight;
using System;
using System.Linq;
using Evvanor.VR.WebServicesClient.Server;
using System.Collections.ObjectModel;

namespace Evvanor.VR.ViewModel.AppTherapist {
    public class PatientCalendarModel : ObservableObject {
        private ObservableCollection<DateTime> _datesToSelect;
        public PatientCalendarModel(IPatient patient, ObservableCollection<Note> notes)
        {
            Patient = patient;
            Notes = notes;
        }

        public IPatient Patient { get; private set; }
        public ObservableCollection<Note> Notes { get; private set; }
        public ObservableCollection<DateTime> DatesToSelect
        {
            get
            {
                // The collection is created on first read, so the getter never returns null.
                // Assigning null only makes the next read create a new empty collection.
                if (_datesToSelect == null)
                {
                    _datesToSelect = new ObservableCollection<DateTime>();
                }
                return _datesToSelect;
            }
            set { _datesToSelect = value; }
        }

        public DateTime StartDate
        {
            get
            {
                // StartDate is the first date in collection order, not the earliest. Dates added
                // as 5 March then 2 March give 5 March, and an empty list gives DateTime.MinValue.
                if (DatesToSelect.Any())
                {
                    return DatesToSelect.First();
                }
                return DateTime.MinValue;
            }
        }
        public Workout ChosenWorkout { get; set; }
    }
}
