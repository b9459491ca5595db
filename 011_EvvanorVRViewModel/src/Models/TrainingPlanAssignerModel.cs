/*
 * Collects the choices for assigning a training plan to a patient: start date, weekdays and target
 * server. The patient Id is fixed at construction, while the plan and the other fields stay
 * settable.
 */
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight;
using System;

namespace Evvanor.VR.ViewModel.Models
{
    public class TrainingPlanAssignerModel : ObservableObject
    {
        private DateTime _startDate;
        private AppTherapist.ServerElement _selectedServer;
        private string _patientId;

        public TrainingPlanAssignerModel(string patientId, TrainingPlan trainingPlan)
        {
            _patientId = patientId;
            TrainingPlan = trainingPlan;
        }

        /// <summary>
        /// Read-only; the constructor is the only place it is set.
        /// </summary>
        public string PatientId
        {
            get { return _patientId; }
        }


        public bool CanceledEdit { get; set; }

        public TrainingPlan TrainingPlan { get; set; }


        /// <summary>
        /// Raises PropertyChanged with the literal name "StartDate", so renaming the property needs
        /// the string changed too. The weekday flags and other auto-properties raise no
        /// notification.
        /// </summary>
        public DateTime StartDate
        {
            get
            {
                return _startDate;
            }
            set
            {
                _startDate = value;
                RaisePropertyChanged("StartDate");
            }
        }

        public bool Monday { get; set; }
        public bool Tuesday { get; set; }
        public bool Wednesday { get; set; }
        public bool Thursday { get; set; }
        public bool Friday { get; set; }
        public bool Saturday { get; set; }
        public bool Sunday { get; set; }

        public AppTherapist.ServerElement SelectedServer
        {
            get
            {
                return _selectedServer;
            }
            set
            {
                _selectedServer = value;
                RaisePropertyChanged("SelectedServer");
            }
        }
    }
}
