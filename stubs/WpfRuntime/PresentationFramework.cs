// Stands in, at run time under Mono only, for WPF's PresentationFramework assembly, which Mono does not have.
// The code compiles against the real reference assembly; this one is copied beside the tests so that types naming
// WPF types in their signatures or fields load: INavigationService (its Frame) and MainViewModel (its WindowState).
// Only those types are here; nothing of WPF runs.
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Windows.Controls
{
    public class Frame
    {
    }
}

namespace System.Windows
{
    public enum WindowState
    {
        Normal,
        Minimized,
        Maximized
    }
}
