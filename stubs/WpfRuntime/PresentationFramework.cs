// Stands in, at run time under Mono only, for WPF's PresentationFramework assembly, which Mono does not have.
// The code compiles against the real reference assembly; this one is copied beside the tests so that the main
// window's view model (MainViewModel, whose fields include a WindowState), which the login screen looks up, loads.
// Only that type is here; nothing of WPF runs.
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Windows
{
    public enum WindowState
    {
        Normal,
        Minimized,
        Maximized
    }
}
