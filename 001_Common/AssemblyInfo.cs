using System.Runtime.CompilerServices;

// The tests create the local database from just behind the Sentinel licence check (LocalServerDatabaseManager).
[assembly: InternalsVisibleTo("Evvanor.Tests")]
