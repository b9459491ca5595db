/*
 * Wraps a Therapist, copied through its Copy method, and keeps a password beside it on the
 * wrapper.
 */
using System;
using Evvanor.Common;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.Business.Sandbox
{
    public class SandboxTherapist : SandboxObjectContainer<Therapist>
    {
        
        private string _password;
        public string Password 
        { 
            get => _password; 
            // The assigned value is stored only after SymmetricEncryptor.Encrypt, so the getter
            // returns the encrypted form, not the text that was assigned.
            set => _password = SymmetricEncryptor.Encrypt(value); 
        }

        public SandboxTherapist(Therapist therapist)
        {
            SetContent(therapist);
        }

        public string ID => _content.ID;
        public DateTime LastTimePasswordChanged
        {
            get => new DateTime(_content.LastTimePasswordChanged.Ticks);
            set => _content.LastTimePasswordChanged = value;
        }

        protected override Therapist CopyObject(Therapist objectToCopy)
        {
            return objectToCopy.Copy();
        }
    }
}
