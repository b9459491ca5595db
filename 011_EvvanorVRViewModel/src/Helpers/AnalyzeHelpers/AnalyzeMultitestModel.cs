/*
 * Bundles what is needed to analyse a multitest: the raw report parts and the protocol parameter
 * of the therapeutic task. Patient, workout, task, metadata and the optional movie path go to the
 * base model.
 */
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;
using Evvanor.VR.WebServicesClient._TrainingRoom;
using System;
using System.Linq;
using System.Xml.Linq;

namespace Evvanor.VR.ViewModel.Helpers.AnalyzeHelpers
{
    public class AnalyzeMultitestModel : BaseAnalyzeModel
    {
        private ParamProtocol _protocol;
        private MultitestReportParts _rawData;

        public AnalyzeMultitestModel(
            MultitestReportParts rawData,
            string patientId, long workoutId, 
            Evvanor.VR.WebServicesClient._TrainingRoom.TherapeuticTaskResults therapeuticTask, XElement xMetaData, Uri moviePath = null)
            : base(patientId, workoutId, therapeuticTask, xMetaData, moviePath)
        {
            // Takes the first task parameter whose type is Protocol; the as-cast leaves the field
            // null when none exists or when it is not a ParamProtocol.
            _protocol = therapeuticTask.TherapeuticTask.Parameters.FirstOrDefault(e => e.Type == ParamTypes.Protocol) as ParamProtocol;
            _rawData = rawData;
        }

        public ParamProtocol Protocol
        {
            get { return _protocol; }
            set { _protocol = value; }
        }

        public MultitestReportParts RawData
        {
            get { return _rawData; }
            set { _rawData = value; }
        }
    }
}
