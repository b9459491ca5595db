/*
 * Bundles a note with its author's first and last name and user type, as plain settable
 * properties.
 */
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.Models
{
    public class AddNoteModel
    {
        public string AuthorFirstName { get; set; }
        public string AuthorLastName { get; set; }
        public UserType UserType { get; set; }
        public Note Note { get; set; }
    }
}
