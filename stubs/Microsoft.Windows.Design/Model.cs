// Stand-in for the Visual Studio WPF designer host API (Microsoft.Windows.Design.Model), written
// from this project's calls only. The model objects are supplied by the host, so they stay abstract.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using Microsoft.Windows.Design.Interaction;
using Microsoft.Windows.Design.Services;

namespace Microsoft.Windows.Design.Model
{
    /// <summary>
    /// An object of the edited document as the designer's model sees it.
    /// </summary>
    public abstract class ModelItem : INotifyPropertyChanged
    {
        public abstract event PropertyChangedEventHandler PropertyChanged;

        public abstract ModelItem Parent { get; }

        public abstract ModelItem Root { get; }

        public abstract ModelPropertyCollection Properties { get; }

        /// <summary>
        /// The property named by the item's ContentPropertyAttribute, or null.
        /// </summary>
        public abstract ModelProperty Content { get; }

        public abstract ViewItem View { get; }

        /// <summary>
        /// Gets the live instance that this item stands for.
        /// </summary>
        public abstract object GetCurrentValue();

        /// <summary>
        /// Opens an editing scope in which changes to the model are grouped.
        /// </summary>
        public abstract ModelEditingScope BeginEdit();
    }

    /// <summary>
    /// A model item that is a collection of model items.
    /// </summary>
    public abstract class ModelItemCollection : ModelItem, IEnumerable<ModelItem>, INotifyCollectionChanged
    {
        public abstract event NotifyCollectionChangedEventHandler CollectionChanged;

        public abstract int Count { get; }

        public abstract ModelItem this[int index] { get; }

        public abstract void Add(ModelItem value);

        public abstract bool Remove(ModelItem item);

        public abstract IEnumerator<ModelItem> GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A property of a model item.
    /// </summary>
    public abstract class ModelProperty
    {
        public abstract string Name { get; }

        /// <summary>
        /// The type declaring the property if it is an attached property, otherwise null.
        /// </summary>
        public abstract Type AttachedOwnerType { get; }

        public abstract bool IsCollection { get; }

        /// <summary>
        /// The value of a collection property as a collection.
        /// </summary>
        public abstract ModelItemCollection Collection { get; }

        /// <summary>
        /// The locally set value, or null.
        /// </summary>
        public abstract ModelItem Value { get; }

        /// <summary>
        /// The value in effect, local or not.
        /// </summary>
        public abstract object ComputedValue { get; }

        public abstract ModelItem SetValue(object value);

        public abstract void ClearValue();
    }

    /// <summary>
    /// The properties of a model item.
    /// </summary>
    public abstract class ModelPropertyCollection : IEnumerable<ModelProperty>
    {
        public abstract ModelProperty this[string name] { get; }

        /// <summary>
        /// Gets the property named <paramref name="name"/>, or null if there is none.
        /// </summary>
        public abstract ModelProperty Find(string name);

        public abstract IEnumerator<ModelProperty> GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A group of model changes that is committed with Complete, or undone when disposed
    /// uncompleted.
    /// </summary>
    public abstract class ModelEditingScope : IDisposable
    {
        // The name is the one DesignerUtility.CanComplete looks for.
        private bool _completed;

        private bool _reverted;

        /// <summary>
        /// Commits the changes made in this scope.
        /// </summary>
        public void Complete()
        {
            if (_completed || _reverted)
                return;
            OnComplete();
            _completed = true;
        }

        /// <summary>
        /// Undoes the changes of a scope that was not completed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_completed || _reverted)
                return;
            OnRevert(!disposing);
            _reverted = true;
        }

        protected abstract void OnComplete();

        protected abstract void OnRevert(bool finalizing);
    }

    /// <summary>
    /// Creates new model items through the model service of an editing context.
    /// </summary>
    public static class ModelFactory
    {
        public static ModelItem CreateItem(EditingContext context, Type itemType, params object[] arguments)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            ModelService service = context.Services.GetService<ModelService>();
            if (service == null)
                throw new InvalidOperationException("The editing context has no ModelService.");
            return service.CreateItem(itemType, arguments);
        }
    }

    /// <summary>
    /// Places a model item in the content of another.
    /// </summary>
    public static class ModelParent
    {
        /// <summary>
        /// Adds <paramref name="child"/> to the content property of <paramref name="parent"/>:
        /// appended if the content is a collection, set as the value otherwise.
        /// </summary>
        public static void Parent(EditingContext context, ModelItem parent, ModelItem child)
        {
            if (parent == null)
                throw new ArgumentNullException("parent");
            ModelProperty content = parent.Content;
            if (content == null)
                throw new InvalidOperationException("The parent item has no content property.");
            if (content.IsCollection)
                content.Collection.Add(child);
            else
                content.SetValue(child);
        }
    }
}
