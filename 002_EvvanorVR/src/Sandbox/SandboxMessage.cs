/*
 * Keeps a Message behind copy-on-read-and-write access and exposes its sender, receiver and send
 * date.
 */
using System;
using Evvanor.Common.Utility;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.Business.Sandbox
{
    public class SandboxMessage : SandboxObjectContainer<Message>
    {
        public SandboxMessage(Message message)
        {
            SetContent(message);
        }

        public string SenderName => _content.SenderName;
        public string ReciverName => _content.ReciverName;
        /// <summary>
        /// Building a new DateTime from the ticks gives a value with DateTimeKind.Unspecified,
        /// whatever Kind the stored send date had.
        /// </summary>
        public DateTime SendDate => new DateTime(_content.SendDate.Ticks);

        protected override Message CopyObject(Message objectToCopy)
        {
            // Builds a fresh Message and then lets StaticHelpers.CopyProperties fill it from the
            // source.
            var message = new Message(UserType.Admin, "", "", DateTime.Now, "");
            StaticHelpers.CopyProperties(objectToCopy, message);
            return message;
        }
    }
}
