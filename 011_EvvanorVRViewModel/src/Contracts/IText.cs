/*
 * Anything that exposes read-only text through a single Text property.
 */
namespace Evvanor.VR.ViewModel
{
    public interface IText
    {
        public string Text { get; }
    }
}
