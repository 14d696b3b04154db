using System.Runtime.CompilerServices;

// The tests (tests/Tests.csproj) run the add-in's jobs through its internal classes (App, RevitEvent, handlers).
[assembly: InternalsVisibleTo("Tests")]
