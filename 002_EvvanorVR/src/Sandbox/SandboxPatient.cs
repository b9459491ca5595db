/*
 * Wraps a Patient whose ID is rewritten into the sandbox form with a leading '#'. It also keeps a
 * Password string beside the patient, outside the wrapped object. Copies go through the patient's
 * own SerializeToString, are parsed back, and then have OnDeserialize called on them. The
 * agreement list is cloned item by item on both read and write, so callers never hold the stored
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evvanor.Common;
using Evvanor.Common.Utility;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.Business.Sandbox
{
    public class SandboxPatient : SandboxObjectContainer<Patient>
    {
        public string Password { get; set; } = "";

        public SandboxPatient(Patient patient)
        {
            SetContent(patient);
            // The prefix is applied to the stored copy after SetContent, so the caller's Patient
            // keeps its original ID.
            _content.ID = CreateSandboxId(_content.ID);
        }

        public SandboxPatient(Patient patient, List<AgreementAcceptance> agreements)
        {
            SetContent(patient);
            _content.ID = CreateSandboxId(_content.ID);
            Agreements = agreements;
        }

        public string ID => _content.ID;

        public DateTime LastTimePasswordChanged
        {
            get => new DateTime(_content.LastTimePasswordChanged.Ticks);
            set => _content.LastTimePasswordChanged = value;
        }

        public DateTime LastTimeMessageRecived
        {
            get => new DateTime(_content.LastTimeMessageRecived.Ticks);
            set => _content.LastTimeMessageRecived = value;
        }

        public List<AgreementAcceptance> Agreements
        {
            get =>
                _content.Agreements
                    .Select(a => Serialization.FromString<AgreementAcceptance>(Serialization.SerializeToString(a)))
                    .ToList();

            set
            {
                // A null list makes Select throw before the stored agreements are touched.
                var clonedAgreements =
                    value.Select(a =>
                        Serialization.FromString<AgreementAcceptance>(Serialization.SerializeToString(a)));
                _content.Agreements = new System.Collections.ObjectModel.ObservableCollection<AgreementAcceptance>(
                    clonedAgreements);
            }
        }

        protected override Patient CopyObject(Patient objectToCopy)
        {
            var result = Serialization.FromString<Patient>(objectToCopy.SerializeToString());
            result.OnDeserialize();
            return result;
        }

        public static string CreateSandboxId(string originalId)
        {
            // Every '#' is stripped first, so the result always has exactly one leading '#'. For
            // example, "42" and "#42" both become "#42", and "#4#2" becomes "#42". A null ID
            // throws from Replace.
            var cleanId = originalId.Replace("#", "");
            return $"#{cleanId}";
        }
    }
}
