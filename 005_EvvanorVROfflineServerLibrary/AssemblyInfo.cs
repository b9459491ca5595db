using System.Runtime.CompilerServices;

// The tests log in from just behind the Sentinel licence check (OfflineServer.loginTherapist).
[assembly: InternalsVisibleTo("Evvanor.Tests")]
