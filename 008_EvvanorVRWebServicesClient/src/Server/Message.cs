using System;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// A message between a therapist and a patient.
    /// </summary>
    public class Message
    {
        public Message(UserType senderType, string senderName, string reciverName, DateTime sendDate, string text)
        {
            SenderType = senderType;
            SenderName = senderName;
            ReciverName = reciverName;
            SendDate = sendDate;
            Text = text;
        }

        public UserType SenderType { get; set; }

        public string SenderName { get; set; }

        public string ReciverName { get; set; }

        public DateTime SendDate { get; set; }

        public string Text { get; set; }
    }
}
