using System.Runtime.CompilerServices;

// Customization.dll, loaded by path beside TallaTor.dll, and the designer plug-in work on the
// library's internal members.
[assembly: InternalsVisibleTo("Customization")]
[assembly: InternalsVisibleTo("TallaTor.Design")]
[assembly: InternalsVisibleTo("TallaTor.Tests")]
