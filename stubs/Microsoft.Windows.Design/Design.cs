// Stand-in for the Visual Studio WPF designer host API (Microsoft.Windows.Design), written from
// this project's calls only. The real types come from the designer host; this is not a copy of them.
using System;
using System.Collections.Generic;

namespace Microsoft.Windows.Design
{
    /// <summary>
    /// Tells the designer whether a control class is shown in the toolbox.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ToolboxBrowsableAttribute : Attribute
    {
        private readonly bool m_bBrowsable;

        public ToolboxBrowsableAttribute(bool browsable)
        {
            m_bBrowsable = browsable;
        }

        /// <summary>
        /// Whether the class is shown in the toolbox.
        /// </summary>
        public bool Browsable
        {
            get { return m_bBrowsable; }
        }
    }

    /// <summary>
    /// The designer's editing context, supplied by the host: its services and its context items.
    /// </summary>
    public abstract class EditingContext
    {
        public abstract ServiceManager Services { get; }

        public abstract ContextItemManager Items { get; }
    }

    /// <summary>
    /// A piece of state held by the editing context (for example the selection).
    /// </summary>
    public abstract class ContextItem
    {
    }

    /// <summary>
    /// The context items of an editing context, supplied by the host.
    /// </summary>
    public abstract class ContextItemManager : IEnumerable<ContextItem>
    {
        /// <summary>
        /// Stores <paramref name="value"/>, replacing the item of the same type.
        /// </summary>
        public abstract void SetValue(ContextItem value);

        public abstract IEnumerator<ContextItem> GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// The services of an editing context, supplied by the host.
    /// </summary>
    public abstract class ServiceManager : IServiceProvider
    {
        public abstract object GetService(Type serviceType);

        /// <summary>
        /// Gets the service of type <typeparamref name="TServiceType"/>, or null if the host has none.
        /// </summary>
        public TServiceType GetService<TServiceType>() where TServiceType : class
        {
            return GetService(typeof(TServiceType)) as TServiceType;
        }
    }
}
