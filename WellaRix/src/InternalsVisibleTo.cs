// The xunit tests (tests/Tests.csproj) drive the client's internal classes (CManager, CWndManager,
// the pages) in their own process.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
