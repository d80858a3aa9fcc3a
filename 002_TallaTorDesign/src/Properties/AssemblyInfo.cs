using Microsoft.Windows.Design.Metadata;

// The designer finds the attribute table of this design assembly through this attribute.
[assembly: ProvideMetadata(typeof(TallaTor.Design.Metadata))]
