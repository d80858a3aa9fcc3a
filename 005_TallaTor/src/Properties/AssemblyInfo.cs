using System.Runtime.CompilerServices;

// The tests fill the border buffers directly, since RecalculateNcSize needs a window DC.
[assembly: InternalsVisibleTo("TallaTor.Tests")]
