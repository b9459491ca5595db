/*
 * Event arguments that carry one value of any type, set once at construction.
 */
namespace Evvanor.VR.ViewModel.Helpers.Utility
{
    public class EventArgs<T> : System.EventArgs
    {
        public T Value { get; private set; }

        public EventArgs(T val)
        {
            Value = val;
        }
    }
}
