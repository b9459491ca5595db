/*
 * Table-of-contents levels with explicit values 1 to 3.
 */
namespace Evvanor.VR.ViewModel.Helpers
{
    public enum TOCLevels
    {
        First = 1,
        Second = 2,
        Third = 3
    }
}
