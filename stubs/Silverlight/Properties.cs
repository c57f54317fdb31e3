// Lets the host program, the maker's stand-in libraries and the tests reach the stand-in's internal hooks.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("HelpBurnerApplication.Tests")]
[assembly: InternalsVisibleTo("SilverlightHost")]
[assembly: InternalsVisibleTo("C1.Silverlight")]
