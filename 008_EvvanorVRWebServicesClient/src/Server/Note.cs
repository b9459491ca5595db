using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// A note a user writes about another (a therapist about a patient, a distributor about an admin...), optionally
    /// assigned to days of the calendar. The server keeps it as the XML string GetSerializedNote gives, under the id Created.Ticks:
    /// &lt;Note Created LastUpdate AuthorFirstName AuthorLastName&gt;&lt;Text/&gt;&lt;DaysAssignedTo&gt;&lt;Day&gt;ticks&lt;/Day&gt;...
    /// </summary>
    public class Note
    {
        public DateTime Created { get; set; }

        public DateTime LastUpdate { get; set; }

        public string Text { get; set; }

        public string AuthorFirstName { get; set; }

        public string AuthorLastName { get; set; }

        public ObservableCollection<DateTime> DaysAssignedTo { get; set; } = new ObservableCollection<DateTime>();

        /// <summary>
        /// The note as the server keeps it; subjectType is the kind of user the note is about (the XML is the same for all).
        /// </summary>
        public string GetSerializedNote(UserType subjectType)
        {
            return new XElement("Note",
                new XAttribute("Created", Created.Ticks),
                new XAttribute("LastUpdate", LastUpdate.Ticks),
                new XAttribute("AuthorFirstName", AuthorFirstName ?? string.Empty),
                new XAttribute("AuthorLastName", AuthorLastName ?? string.Empty),
                new XElement("Text", Text ?? string.Empty),
                new XElement("DaysAssignedTo", DaysAssignedTo.Select(day => new XElement("Day", day.Ticks)))).ToString();
        }

        /// <summary>
        /// Reads a note kept by the server (see GetSerializedNote).
        /// </summary>
        public static Note DeserializeNote(string xNote, UserType subjectType)
        {
            XElement note = XElement.Parse(xNote);
            return new Note
            {
                Created = new DateTime((long)note.Attribute("Created")),
                LastUpdate = new DateTime((long)note.Attribute("LastUpdate")),
                AuthorFirstName = (string)note.Attribute("AuthorFirstName"),
                AuthorLastName = (string)note.Attribute("AuthorLastName"),
                Text = (string)note.Element("Text"),
                DaysAssignedTo = new ObservableCollection<DateTime>(note.Element("DaysAssignedTo").Elements("Day").Select(day => new DateTime((long)day)))
            };
        }

        public bool IsSelected { get; set; }

        /// <summary>
        /// A sample note written now with the text, for the screens' design-time data.
        /// </summary>
        public static Note FakeNote(string text)
        {
            return new Note { Created = DateTime.Now, LastUpdate = DateTime.Now, Text = text, AuthorFirstName = "John", AuthorLastName = "Doe" };
        }
    }
}
