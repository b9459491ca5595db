/*
 * Stores an XML note in its owner's partition. The row key joins the prefix, the subject id and
 * the note id, so subject "p7" with note 3 gives "note_p7_3".
 */
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.Table;

namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    public class NoteEntity : TableEntity
    {
        public const string NOTE_PREFIX = "note_";

        public NoteEntity() : base()
        { }

        public NoteEntity(string xNote, long noteId, string ownerId, string subjectId) : base(ownerId, string.Format(NOTE_PREFIX + "{0}_{1}", subjectId, noteId))
        {
            this.xNote = xNote;
        }

        public string xNote { get; set; }
    }
}
