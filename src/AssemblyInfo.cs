// The tests (tests/Tests.csproj) call the game where its own callers do, some of which are internal.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
