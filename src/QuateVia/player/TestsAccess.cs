// The tests (tests/Tests.csproj) start the jobs where the game's own callers do, some of which are internal.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
