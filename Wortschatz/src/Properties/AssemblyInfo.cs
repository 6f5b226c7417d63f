using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("Wortschatz")]
[assembly: AssemblyProduct("Wortschatz")]
[assembly: AssemblyCopyright("Copyright ©")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: AssemblyInformationalVersion("1.0")]
// Names the lock that keeps a second copy from starting.
[assembly: Guid("5b0e3d7a-8c41-4f6e-9a2d-3e7f1c9b6a05")]
[assembly: InternalsVisibleTo("Tests")]
