using System.Runtime.CompilerServices;

// Customization.dll, loaded by path beside TallaTor.dll, works on the library's internal members.
[assembly: InternalsVisibleTo("Customization")]
