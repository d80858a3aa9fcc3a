// Stand-in for the Visual Studio WPF designer host API (Microsoft.Windows.Design.Features), written
// from this project's calls only.
using System;

namespace Microsoft.Windows.Design.Features
{
    /// <summary>
    /// Base of the classes that add design-time behaviour to a control.
    /// </summary>
    public abstract class FeatureProvider
    {
    }

    /// <summary>
    /// Attaches a feature provider type to a control type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class FeatureAttribute : Attribute
    {
        private readonly Type m_FeatureProviderType;

        public FeatureAttribute(Type featureProviderType)
        {
            if (featureProviderType == null)
                throw new ArgumentNullException("featureProviderType");
            m_FeatureProviderType = featureProviderType;
        }

        public Type FeatureProviderType
        {
            get { return m_FeatureProviderType; }
        }
    }
}
