// Stand-in for the Visual Studio WPF designer host API (Microsoft.Windows.Design.Metadata), written
// from this project's calls only.
using System;
using System.Collections.Generic;

namespace Microsoft.Windows.Design.Metadata
{
    /// <summary>
    /// Implemented by the class of a design assembly that hands its attribute table to the host.
    /// </summary>
    public interface IProvideAttributeTable
    {
        AttributeTable AttributeTable { get; }
    }

    /// <summary>
    /// Names the IProvideAttributeTable class of a design assembly, which the host looks for.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ProvideMetadataAttribute : Attribute
    {
        public ProvideMetadataAttribute(Type metadataProviderType)
        {
            MetadataProviderType = metadataProviderType;
        }

        public Type MetadataProviderType { get; private set; }
    }

    /// <summary>
    /// Adds attributes for one type when the table is asked for them.
    /// </summary>
    public delegate void AttributeCallback(AttributeCallbackBuilder builder);

    /// <summary>
    /// Collects the attributes that an AttributeCallback adds.
    /// </summary>
    public sealed class AttributeCallbackBuilder
    {
        private readonly List<Attribute> m_lsAttributes = new List<Attribute>();

        internal AttributeCallbackBuilder()
        {
        }

        public void AddCustomAttributes(params Attribute[] attributes)
        {
            if (attributes == null)
                throw new ArgumentNullException("attributes");
            m_lsAttributes.AddRange(attributes);
        }

        internal List<Attribute> Attributes
        {
            get { return m_lsAttributes; }
        }
    }

    /// <summary>
    /// Attributes for types, held as callbacks that run when the attributes of a type are asked for.
    /// </summary>
    public sealed class AttributeTable
    {
        private readonly Dictionary<Type, List<AttributeCallback>> m_Callbacks;

        internal AttributeTable(Dictionary<Type, List<AttributeCallback>> callbacks)
        {
            m_Callbacks = callbacks;
        }

        /// <summary>
        /// Runs the callbacks registered for <paramref name="type"/> and returns the attributes they add.
        /// </summary>
        public IEnumerable<Attribute> GetCustomAttributes(Type type)
        {
            AttributeCallbackBuilder builder = new AttributeCallbackBuilder();
            List<AttributeCallback> callbacks;
            if (m_Callbacks.TryGetValue(type, out callbacks))
            {
                foreach (AttributeCallback callback in callbacks)
                    callback(builder);
            }
            return builder.Attributes.ToArray();
        }
    }

    /// <summary>
    /// Collects attribute callbacks per type and builds an AttributeTable from them.
    /// </summary>
    public class AttributeTableBuilder
    {
        private readonly Dictionary<Type, List<AttributeCallback>> m_Callbacks =
            new Dictionary<Type, List<AttributeCallback>>();

        public void AddCallback(Type type, AttributeCallback callback)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            if (callback == null)
                throw new ArgumentNullException("callback");
            List<AttributeCallback> callbacks;
            if (!m_Callbacks.TryGetValue(type, out callbacks))
            {
                callbacks = new List<AttributeCallback>();
                m_Callbacks.Add(type, callbacks);
            }
            callbacks.Add(callback);
        }

        /// <summary>
        /// Builds a table holding a copy of the callbacks added so far.
        /// </summary>
        public AttributeTable CreateTable()
        {
            Dictionary<Type, List<AttributeCallback>> copy = new Dictionary<Type, List<AttributeCallback>>();
            foreach (KeyValuePair<Type, List<AttributeCallback>> pair in m_Callbacks)
                copy.Add(pair.Key, new List<AttributeCallback>(pair.Value));
            return new AttributeTable(copy);
        }
    }
}
