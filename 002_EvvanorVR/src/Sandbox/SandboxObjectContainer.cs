/*
 * Gives each sandbox wrapper one stored instance of its model object. SetContent and GetContent
 * both pass through the subclass's CopyObject, so the caller's object and the stored one are
 * separate instances. GetOriginObject, however, returns the stored instance itself, so any change
 * made through it changes the sandbox state.
 */
using System;

namespace Evvanor.VR.Business.Sandbox
{
    public abstract class SandboxObjectContainer<T> : ISandboxObjectContainer<T>
    {
        protected T _content;
        protected abstract T CopyObject(T objectToCopy);

        public T GetContent()
        {
            return CopyObject(_content);
        }

        public void SetContent(T newContent)
        {
            _content = CopyObject(newContent);
        }

        public T GetOriginObject() => _content;
    }

    /// <summary>
    /// Stores a Note together with a SubjectId that is kept on the wrapper, not in the note. Each
    /// copy round-trips through the note's serialized form for UserType.Therapist.
    /// </summary>
    public class SandboxNote : SandboxObjectContainer<WebServicesClient.Server.Note>
    {
        public string SubjectId { get; set; }

        public SandboxNote(WebServicesClient.Server.Note note)
        {
            SetContent(note);
        }

        public DateTime Created => new DateTime(_content.Created.Ticks);


        protected override WebServicesClient.Server.Note CopyObject(WebServicesClient.Server.Note objectToCopy)
        {
            return WebServicesClient.Server.Note.DeserializeNote(objectToCopy.GetSerializedNote(WebServicesClient.Server.UserType.Therapist), WebServicesClient.Server.UserType.Therapist);
        }
    }
}
