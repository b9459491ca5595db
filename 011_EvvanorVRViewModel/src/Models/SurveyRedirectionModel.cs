/*
 * Builds a survey Uri from the patient's ID through Survey.GetAddress and keeps it with the
 * patient. The Uri constructor throws if the address is not a valid absolute URI.
 */
using System;
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.Models
{
    public class SurveyRedirectionModel
    {
        public SurveyRedirectionModel(Patient patient)
        {
            Uri = new Uri(Survey.GetAddress(patient.ID));
            Patient = patient;
        }

        public Uri Uri { get; }
        public Patient Patient { get; }
    }
}
