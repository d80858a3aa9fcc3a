// Stand-in for the Visual Studio WPF designer host API (Microsoft.Windows.Design.Services), written
// from this project's calls only. The model service is supplied by the host, so it stays abstract.
using System;
using System.Collections.Generic;
using Microsoft.Windows.Design.Model;

namespace Microsoft.Windows.Design.Services
{
    /// <summary>
    /// The host's access to the edited document's model.
    /// </summary>
    public abstract class ModelService
    {
        public abstract event EventHandler<ModelChangedEventArgs> ModelChanged;

        public abstract ModelItem Root { get; }

        /// <summary>
        /// Creates a model item of <paramref name="itemType"/>; ModelFactory calls this.
        /// </summary>
        protected internal abstract ModelItem CreateItem(Type itemType, params object[] arguments);
    }

    /// <summary>
    /// Data of ModelService.ModelChanged.
    /// </summary>
    public abstract class ModelChangedEventArgs : EventArgs
    {
        public abstract IEnumerable<ModelItem> ItemsAdded { get; }

        public abstract IEnumerable<ModelItem> ItemsRemoved { get; }
    }
}
