using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Diagnostics;

namespace Caffeine.Model
{
    /// <summary>
    /// Container for all the extension methods for the view model.
    /// The extension methods are available to both internal and public
    /// calling to help make using the view model easier.
    /// </summary>
    public static class ViewModelExtensions
    {
        // the only reserved numbers for our own internal stuff are starting with 1000 and incriminting by 1
        // any numbers outside of the 1000 range should be used by the user

        internal const int IsAddedToCollectionStateKey = 2001;
        internal const int IsCommittedToCollectionStateKey = 2002;
        internal const int ViewModelNameKey = 2004;
        internal const int ExtensibleDataKey = 2005;

        #region Private Methods

        /// <summary>
        /// Returns committed and added items from each collection, and only removed items when
        /// getRemoved is set. A child property gives its current value, plus its committed value
        /// when it is dirty and getRemoved is set.
        /// </summary>
        private static IEnumerable<ViewModel> GetDirectChildren(this ViewModel viewModel, bool getRemoved)
        {
            var children = new List<ViewModel>();
            var viewModelChildType = typeof(ViewModelChildProperty<>);

            foreach (ICommittableProperty property in viewModel.ViewModelProperties)
            {
                Debug.Assert(property != null);

                var type = property.GetType();
                // Any property that is not a child property is assumed to be a collection; the
                // assert is the only guard.
                if (property is IViewModelProperty)
                {
                    if (type.IsGenericType && type.GetGenericTypeDefinition() == viewModelChildType)
                    {
                        var viewModelProperty = property as IViewModelProperty;
                        if (viewModelProperty.Value != null)
                        {
                            children.Add(viewModelProperty.Value as ViewModel);
                        }

                        if (getRemoved && viewModelProperty.IsDirty && viewModelProperty.CommittedValue != null)
                        {
                            children.Add(viewModelProperty.CommittedValue as ViewModel);
                        }
                    }
                }
                else
                {
                    Debug.Assert(property is IViewModelCollection);

                    var collection = property as IViewModelCollection;
                    children.AddRange(collection.CommittedViewModels);
                    children.AddRange(collection.AddedViewModels);

                    if (getRemoved)
                    {
                        children.AddRange(collection.RemovedViewModels);
                    }
                }
            }

            return children;
        }

        /// <summary>
        /// Children are validated before the parent, and a later entry overwrites an earlier one
        /// for the same property key.
        /// </summary>
        private static void ValidateGraphInternal(this ViewModel viewModel, IDictionary<ICommittableProperty, string[]> invalidProperties)
        {
            var children = GetDirectChildren(viewModel, false);

            // validate all children first
            foreach (var child in children)
            {
                ValidateGraphInternal(child, invalidProperties);
            }

            // validate this viewmodel's properties
            var invalidChildProperties = viewModel.Validate();
            foreach (var invalidProp in invalidChildProperties)
            {
                invalidProperties[invalidProp.Key] = invalidProp.Value;
            }
        }

        /// <summary>
        /// Recursion adds 1 to currentDepth; with recursionLevel 0 only direct children are
        /// visited, and with recursionLevel 1 grandchildren are visited as well.
        /// </summary>
        private static void GetChildren(this ViewModel viewModel, ViewModelState state, uint recursionLevel, uint currentDepth, string name, List<ViewModelContainer> children, ProcessViewModelContainerDel processChildViewModel)
        {
            bool shouldGetGrandChildren;
            bool shouldIncludeChild;

            // Committed is always fetched so the walk can descend through committed children even
            // when the caller did not ask for them in the result.
            foreach (var container in GetChildren(viewModel, state | ViewModelState.Committed))
            {
                // start by assuming we should recursive down throughout the view models
                shouldGetGrandChildren = true;

                // The container's state must be contained in the requested flags, so committed
                // entries fetched only for descent are filtered out here.
                if ((state & container.State) == container.State)
                {
                    // optional filter by name here
                    if (String.IsNullOrEmpty(name) || name == container.ViewModel.GetViewModelName())
                    {
                        // assume that we should include each child
                        shouldIncludeChild = true;

                        if (processChildViewModel != null)
                        {
                            // did the entry actually want to participate in recursion
                            processChildViewModel(container, currentDepth, children, ref shouldIncludeChild, ref shouldGetGrandChildren);
                        }

                        if (shouldIncludeChild)
                        {
                            // add the view model to the children list
                            children.Add(container);
                        }
                    }
                }

                // don't recurse down into children that have not been committed yet.  They do not
                // have complete collections yet.  If we did, we could be getting deleted items and such.

                // recursion up to a certain point starting at recursionLevel
                if (currentDepth < recursionLevel && (container.State & ViewModelState.Committed) == ViewModelState.Committed)
                {
                    if (shouldGetGrandChildren)
                    {
                        container.ViewModel.GetChildren(state, recursionLevel, currentDepth + 1, name, children, processChildViewModel);
                    }
                }
            }
        }

        #endregion

        #region Internal Methods

        internal static bool GetIsInViewModelCollection<T>(this T viewModel)
            where T : ViewModel
        {
            return viewModel.GetIsCommittedToCollection() || viewModel.GetIsAddedToCollectionAndUnCommitted();
        }

        internal static bool GetIsAddedToCollectionAndUnCommitted<T>(this T viewModel)
            where T : ViewModel
        {
            return viewModel.GetFlagState(IsAddedToCollectionStateKey);
        }

        /// <summary>
        /// The assert requires the committed flag to be cleared first; segment moves therefore
        /// always remove the item before adding it.
        /// </summary>
        internal static void SetIsAddedToCollectionAndUnCommitted<T>(this T viewModel, bool value)
            where T : ViewModel
        {
            // a viewmodel can only be in one added/committed state
            Debug.Assert(!viewModel.GetFlagState(IsCommittedToCollectionStateKey), "The view model cannot have two different collection states at the same time");
            viewModel.AddFlagState(IsAddedToCollectionStateKey, value);
        }

        internal static bool GetIsCommittedToCollection<T>(this T viewModel)
            where T : ViewModel
        {
            return viewModel.GetFlagState(IsCommittedToCollectionStateKey);
        }

        internal static void SetIsCommittedToCollection<T>(this T viewModel, bool value)
            where T : ViewModel
        {
            // a viewmodel can only be in one added/committed state
            Debug.Assert(!viewModel.GetFlagState(IsAddedToCollectionStateKey), "The view model cannot have two different collection states at the same time");
            viewModel.AddFlagState(IsCommittedToCollectionStateKey, value);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Sets the view model to remember the name it was stored with
        /// so that we can find entries that were stored via name that were
        /// serialized/deserialized.
        /// </summary>
        public static void SetViewModelName(this ViewModel viewModel, string name)
        {
            // A null or empty name removes the stored name instead of storing it.
            if (string.IsNullOrEmpty(name))
            {
                // remove any entry of ourself in the parent container
                viewModel.RemoveState(ViewModelNameKey);
                return;
            }

            viewModel.AddState(ViewModelNameKey, name);
        }

        /// <summary>
        /// Gets the name of the view model that as registered by the parent view model.
        /// Having the child be aware of the name allows storing of 'named' view models
        /// within viewmodelcollections.
        /// If the parent is not a dictionary, this will return null.
        /// </summary>
        public static string GetViewModelName(this ViewModel viewModel)
        {
            return viewModel.GetState(ViewModelNameKey) as string;
        }

        ///<summary>
        ///Commits the model and its children who have commit changes.
        ///</summary>
        public static void CommitGraph(this ViewModel viewModel)
        {
            // Removed children are included so that committing them clears their own pending
            // changes too. Children are committed before the parent.
            var children = GetDirectChildren(viewModel, true);

            foreach (var child in children)
            {
                CommitGraph(child);
            }

            viewModel.Commit();
        }

        public static IDictionary<ICommittableProperty, string[]> ValidateGraph(this ViewModel viewModel)
        {
            var invalidProperties = new Dictionary<ICommittableProperty, string[]>();
            ValidateGraphInternal(viewModel, invalidProperties);
            return invalidProperties;
        }

        public static void ResetGraph(this ViewModel viewModel)
        {
            // Children, removed ones included, are reset before the parent, because the parent's
            // reset moves removed items back.
            var children = GetDirectChildren(viewModel, true);

            // reset all the children first
            foreach (var child in children)
            {
                ResetGraph(child);
            }

            viewModel.Reset();
        }

        /// <summary>
        /// Gets the current parent of the view model.
        /// Accessing this allows for discovering wether or not there is a parent in the
        /// view model chain.  If there is no parent a null is returned.
        /// </summary>
        public static ViewModel GetParent(this ViewModel viewModel)
        {
            return viewModel.Parent;
        }

        /// <summary>
        /// Gets the current parent of the view model.  The parent that is found must also
        /// be of the correct type.
        /// </summary>
        public static ViewModel GetParent(this ViewModel viewModel, Type parentType)
        {
            return GetParent(viewModel, parentType, 0);
        }

        /// <summary>
        /// Gets the current parent of the view model.  The parent that is found must also
        /// be of the correct type.  It is possible that the model will be looking up
        /// the chain of view models looking for the first instance of a specific type.
        /// However, the instance it is looking for is not the one that is going to be
        /// returned.  If skipCount is 0 then the first time the model encounters class X
        /// is returned.  If skipCount is 1, the second time class X is encountered
        /// is returned and so on.
        /// </summary>
        public static ViewModel GetParent(this ViewModel viewModel, Type parentType, int skipCount)
        {
            // The search starts at the parent, so the view model itself is never returned.
            var parent = GetParent(viewModel);
            int instanceCount = 0;

            while (parent != null)
            {
                // The type must match exactly, so subclasses of parentType do not count.
                if (parent.GetType() == parentType)
                {
                    // is this the one?  skip 0 means get the first parent, skip 1 means get the second
                    if (instanceCount == skipCount)
                    {
                        break;
                    }
                    else
                    {
                        instanceCount++;
                        parent = GetParent(parent);
                    }
                }
                else
                {
                    parent = GetParent(parent);
                }
            }

            // Returns null when the chain ends before the skipCount-th match.
            return parent;
        }

        /// <summary>
        /// Breadth walking finds all the children in the chain of properties attached to
        /// a view model.
        /// The child contains the container which stores the parent, name, type etc so
        /// we can extract things out nicely.
        /// The child also contains the child view model.
        /// This also takes the containing state of the child view model into account
        /// for added, committed, removed.
        /// </summary>
        public static IEnumerable<ViewModelContainer> GetChildren(this ViewModel viewModel, ViewModelState state)
        {
            // Enumeration is lazy; each property's segments are read only while the caller
            // iterates.
            var viewModelChildType = typeof(ViewModelChildProperty<>);
            var viewModelCollectionType = typeof(ViewModelCollection<>);

            foreach (var property in viewModel.ViewModelProperties)
            {
                var propertyType = property.GetType();

                if (propertyType.IsGenericType)
                {
                    var genericType = propertyType.GetGenericTypeDefinition();
                    if (genericType == viewModelChildType)
                    {
                        var viewModelProperty = property as IViewModelProperty;

                        // A child property's value is reported as committed only when the property
                        // is not dirty; when it is dirty, the current value is reported as added
                        // and the committed value as removed.
                        if ((state & ViewModelState.Committed) == ViewModelState.Committed && !viewModelProperty.IsDirty && viewModelProperty.Value != null)
                        {
                            yield return new ViewModelContainer(viewModelProperty.Value as ViewModel, ViewModelState.Committed, property);
                        }

                        if ((state & ViewModelState.Added) == ViewModelState.Added && viewModelProperty.IsDirty && viewModelProperty.Value != null)
                        {
                            yield return new ViewModelContainer(viewModelProperty.Value as ViewModel, ViewModelState.Added, property);
                        }

                        if ((state & ViewModelState.Removed) == ViewModelState.Removed && viewModelProperty.IsDirty && viewModelProperty.CommittedValue != null)
                        {
                            yield return new ViewModelContainer(viewModelProperty.CommittedValue as ViewModel, ViewModelState.Removed, property);
                        }
                    }
                    else if (genericType == viewModelCollectionType)
                    {
                        var collection = property as IViewModelCollection;

                        if ((state & ViewModelState.Committed) == ViewModelState.Committed)
                        {
                            foreach (var childViewModel in collection.CommittedViewModels)
                            {
                                yield return new ViewModelContainer(childViewModel, ViewModelState.Committed, property);
                            }
                        }

                        if ((state & ViewModelState.Added) == ViewModelState.Added)
                        {
                            foreach (var childViewModel in collection.AddedViewModels)
                            {
                                yield return new ViewModelContainer(childViewModel, ViewModelState.Added, property);
                            }
                        }

                        if ((state & ViewModelState.Removed) == ViewModelState.Removed)
                        {
                            foreach (var childViewModel in collection.RemovedViewModels)
                            {
                                yield return new ViewModelContainer(childViewModel, ViewModelState.Removed, property);
                            }
                        }
                    }
                }
            }
        }

        public static IEnumerable<ViewModelContainer> GetChildren(this ViewModel viewModel, ViewModelState state, uint recursionLevel)
        {
            var children = new List<ViewModelContainer>();
            GetChildren(viewModel, state, recursionLevel, 0, string.Empty, children, null);
            return children;
        }

        public static IEnumerable<ViewModelContainer> GetChildren(this ViewModel viewModel, ViewModelState state, uint recursionLevel, string name)
        {
            var children = new List<ViewModelContainer>();
            GetChildren(viewModel, state, recursionLevel, 0, name, children, null);
            return children;
        }

        public static IEnumerable<ViewModelContainer> GetChildren(this ViewModel viewModel, ViewModelState state, uint recursionLevel, string name, ProcessViewModelContainerDel processChildViewModel)
        {
            var children = new List<ViewModelContainer>();
            GetChildren(viewModel, state, recursionLevel, 0, name, children, processChildViewModel);
            return children;
        }

        /// <summary>
        /// The copy is a deep copy made through binary serialization, so every object in the graph
        /// must be serializable; event subscribers are not copied.
        /// </summary>
        public static T CloneGraph<T>(this T viewModel)
            where T : ViewModel
        {
            object obj = null;
            using (var stream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, viewModel);
                stream.Position = 0;
                obj = formatter.Deserialize(stream);
            }

            return obj as T;
        }

        public static void SetExtensibleData(this ViewModel viewModel, IEnumerable<object> extensibleData)
        {
            viewModel.AddState(ExtensibleDataKey, extensibleData);
        }

        public static void ClearExtensibleData(this ViewModel viewModel)
        {
            viewModel.RemoveState(ExtensibleDataKey);
        }

        public static IEnumerable<object> GetExtensibleData(this ViewModel viewModel)
        {
            return viewModel.GetState(ExtensibleDataKey) as IEnumerable<object>;
        }

        #endregion
    }
}
