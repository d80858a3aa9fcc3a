using System;
using System.Reflection;
using Microsoft.Windows.Design.Metadata;
using Xunit;

namespace TallaTor.Tests
{
    // The designer looks for the design assembly's ProvideMetadata attribute and then for the
    // attribute table class it names; building the table itself loads WPF themes.
    public class DesignMetadataTests
    {
        [Fact]
        public void DesignAssemblyNamesItsAttributeTableProvider()
        {
            ProvideMetadataAttribute attribute = (ProvideMetadataAttribute)Attribute.GetCustomAttribute(
                Assembly.Load("TallaTor.Design"), typeof(ProvideMetadataAttribute));

            Assert.Equal("TallaTor.Design.Metadata", attribute.MetadataProviderType.FullName);
            Assert.True(typeof(IProvideAttributeTable).IsAssignableFrom(attribute.MetadataProviderType));
        }
    }
}
