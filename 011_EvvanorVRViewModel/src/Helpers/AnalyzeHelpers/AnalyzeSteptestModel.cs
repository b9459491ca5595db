/*
 * Analysis model for a step test: it stores the nested lists of extended data points as given and
 * passes the patient, workout, task, metadata and optional movie path to the base model.
 */
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WebServicesClient._TrainingRoom;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Evvanor.VR.ViewModel.Helpers.AnalyzeHelpers
{
    public class AnalyzeSteptestModel : BaseAnalyzeModel
    {
        /// <summary>
        /// The caller's list reference is stored as-is, and the setter replaces it.
        /// </summary>
        private List<List<DataPointEx>> _rawData;

        public AnalyzeSteptestModel(
            List<List<DataPointEx>> rawData,
            string patientId, long workoutId,
            Evvanor.VR.WebServicesClient._TrainingRoom.TherapeuticTaskResults therapeuticTask, XElement xMetaData, Uri moviePath = null)
            : base(patientId, workoutId, therapeuticTask, xMetaData, moviePath)
        {
            _rawData = rawData;
        }

        public List<List<DataPointEx>> RawData
        {
            get { return _rawData; }
            set { _rawData = value; }
        }
    }
}
