/*
 * Wraps an Admin so that callers read and write it only through copies: the constructor stores a
 * copy of the given object, and each copy is made by serializing the object to a string and
 * parsing that string back into a new Admin.
 */
using Evvanor.Common.Utility;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.Business.Sandbox
{
    public class SandboxAdmin : SandboxObjectContainer<Admin>
    {

        public SandboxAdmin(Admin admin)
        {
            SetContent(admin);
        }

        public string ID => _content.ID;

        public int HomeSubscriptionDaysLeft
        {
            get => _content.HomeSubscriptionDaysLeft;
            set => _content.HomeSubscriptionDaysLeft = value;
        }

        public string Language => _content.Language;

        protected override Admin CopyObject(Admin objectToCopy)
        {
            return Serialization.FromString<Admin>(Serialization.SerializeToString(objectToCopy));
        }
    }
}
