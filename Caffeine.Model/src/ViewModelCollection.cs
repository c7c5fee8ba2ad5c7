using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Caffeine.Model
{
    /// <summary>
    /// An observable collection of <see cref="ViewModel"/>s.
    /// Maintains the set of added and removed view models at any given point in time.
    /// Added view models are determined by those contained within the underlying collection
    /// of this object and have not yet been committed.
    /// Removed view models are determined by those that are no longer in the underlying collection
    /// and have not been committed.
    /// Committed view models are determined by those that were not added later and not removed later.
    /// </summary>
    /// <typeparam name="T">The view model type.</typeparam>
    [Serializable]
    public sealed partial class ViewModelCollection<T> : ObservableCollection<T>, IViewModelCollection, ICommittableProperty, IDeserializationCallback
        where T : ViewModel
    {
        /// <summary>
        /// Set only through the IsDirty setter, which votes on the parent's dirty state with
        /// ViewModel.IsDirtyVoteKey each time the value flips.
        /// </summary>
        private bool _isDirty;
        private bool _containsAddedViewModels;
        private bool _containsRemovedViewModels;
        private bool _containsCommittedViewModels;
        private readonly string _name;
        private readonly ViewModel _parent;
        /// <summary>
        /// The three segments are created once in the constructor and never replaced, so handlers
        /// attached to them stay valid for the life of the collection.
        /// </summary>
        private readonly ReadOnlyViewModelCollection<T> _removedViewModels;
        private readonly ReadOnlyViewModelCollection<T> _addedViewModels;
        private readonly ReadOnlyViewModelCollection<T> _committedViewModels;

        /// <summary>
        /// Subscribers are not serialized; after deserialization the handler lists start empty and
        /// must be attached again.
        /// </summary>
        [NonSerialized]
        private PropertyChangedEventHandler _propertyChanged;

        [NonSerialized]
        private NotifyCollectionChangedEventHandler _collectionChanged;

        /// <summary>
        /// The parent must be non-null because the IsDirty setter and every ownership change read
        /// Parent without a null check.
        /// </summary>
        internal ViewModelCollection(ViewModel parent, string name)
        {
            Debug.Assert(parent != null);
            Debug.Assert(!string.IsNullOrEmpty(name));

            _parent = parent;
            _name = name;
            _removedViewModels = new ReadOnlyViewModelCollection<T>();
            _addedViewModels = new ReadOnlyViewModelCollection<T>();
            _committedViewModels = new ReadOnlyViewModelCollection<T>();
            // Must run after the three segments exist, because it hooks their change events.
            AttachHandlers();
        }

        #region IViewModelCollection

        IEnumerable<ViewModel> IViewModelCollection.AddedViewModels
        {
            get
            {
                return AddedViewModels;
            }
        }

        IEnumerable<ViewModel> IViewModelCollection.CommittedViewModels
        {
            get
            {
                return CommittedViewModels;
            }
        }

        IEnumerable<ViewModel> IViewModelCollection.RemovedViewModels
        {
            get
            {
                return RemovedViewModels;
            }
        }

        #endregion

        #region Notification Events

        /// <summary>
        /// Subscribers are stored in a non-serialized field, so listeners of a deserialized copy do
        /// not carry over.
        /// </summary>
        public override event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add
            {
                _collectionChanged += value;
            }
            remove
            {
                _collectionChanged -= value;
            }
        }

        #endregion

        #region Public Properties

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public ViewModel Parent
        {
            get
            {
                return _parent;
            }
        }

        /// <summary>
        /// A view model using this collection in a command context would
        /// need to check this property to determine what changes need to
        /// be committed or undone.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return _isDirty;
            }

            // Only a real change raises the notification and the vote, so the parent never
            // receives a repeated vote for the same state.
            private set
            {
                if (_isDirty != value)
                {
                    _isDirty = value;
                    NotifyPropertyChanged("IsDirty");

                    // voting system used to determine when the parent is dirty
                    Parent.CastVote(ViewModel.IsDirtyVoteKey, value);
                }
            }
        }

        public bool ContainsAddedViewModels
        {
            get
            {
                return _containsAddedViewModels;
            }

            private set
            {
                if (_containsAddedViewModels != value)
                {
                    _containsAddedViewModels = value;
                    NotifyPropertyChanged("ContainsAddedViewModels");
                    // Dirty state is derived from the added and removed segments together, so each
                    // change here recomputes it.
                    RecalculateIsDirty();
                }
            }
        }

        public bool ContainsRemovedViewModels
        {
            get
            {
                return _containsRemovedViewModels;
            }

            private set
            {
                if (_containsRemovedViewModels != value)
                {
                    _containsRemovedViewModels = value;
                    NotifyPropertyChanged("ContainsRemovedViewModels");
                    RecalculateIsDirty();
                }
            }
        }

        public bool ContainsCommittedViewModels
        {
            get
            {
                return _containsCommittedViewModels;
            }

            // Committed items do not affect dirty state, so this setter does not call
            // RecalculateIsDirty.
            private set
            {
                if (_containsCommittedViewModels != value)
                {
                    _containsCommittedViewModels = value;
                    NotifyPropertyChanged("ContainsCommittedViewModels");
                }
            }
        }

        public ReadOnlyViewModelCollection<T> RemovedViewModels
        {
            get
            {
                return _removedViewModels;
            }
        }

        public ReadOnlyViewModelCollection<T> AddedViewModels
        {
            get
            {
                return _addedViewModels;
            }
        }

        public ReadOnlyViewModelCollection<T> CommittedViewModels
        {
            get
            {
                return _committedViewModels;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Resets the current collection to the committed state.
        /// The result of this operation essentially nullifies any operations that
        /// already took place. 
        /// Some examples of the state of this collection are:
        /// A) When in the committed state, this method will remove all the
        /// removed view models and put them back into the 'Committed' segment.
        /// The collection itself does not change.
        /// B) When in the added state, this method will remove all the
        /// added view models and put them back into the 'Committed' segment.
        /// The collection itself will contain all the previously added view
        /// models.
        /// C) When in the removed state, this method will remove all the
        /// removed view models and put them back into the 'Committed' segment.
        /// The collection itself does not change.
        /// </summary>
        public void Reset()
        {
            // Both segments are edited inside the loop, so both edit contexts stay open for all of
            // it.
            using (RemovedViewModels.GetEditContext())
            using (CommittedViewModels.GetEditContext())
            {
                // move all the removed view models back into the collection
                foreach (var removedItem in RemovedViewModels.ToArray())
                {
                    // move back into internal collection
                    RemovedViewModels.Remove(removedItem);
                    // Suppresses the checks and added-segment bookkeeping in InsertItem, so a
                    // restored item goes back to committed rather than added.
                    UndoRemoveOperationInProgress = true;
                    Add(removedItem);
                    UndoRemoveOperationInProgress = false;

                    // change ownership
                    removedItem.Parent = Parent;

                    // move into the committed collection
                    CommittedViewModels.Add(removedItem);
                }
            }

            // remove all the added items back out of the main collection
            foreach (var addedItem in AddedViewModels.ToArray())
            {
                // RemoveItem sees an uncommitted item and takes it out of the added segment, so
                // the added segment ends empty.
                base.Remove(addedItem);
            }
        }

        /// <summary>
        /// Commits all added and removed view models.
        /// In theory the result would be that the added and removed segments would be
        /// empty while the committed segment would contain everything.
        /// </summary>
        public void Commit()
        {
            // Added items are moved before removed ones are dropped; the two steps are
            // independent, so the order does not change the result.
            using (AddedViewModels.GetEditContext())
            using (CommittedViewModels.GetEditContext())
            {
                foreach (var addedItem in AddedViewModels.ToArray())
                {
                    // Removing before adding keeps the added and committed flags from both being
                    // true, which the flag setters assert against.
                    AddedViewModels.Remove(addedItem);
                    CommittedViewModels.Add(addedItem);
                }
            }

            using (RemovedViewModels.GetEditContext())
            {
                // Dropping a removed item commits its removal; it is already out of the main
                // collection.
                foreach (var removedItem in RemovedViewModels.ToArray())
                {
                    RemovedViewModels.Remove(removedItem);
                }
            }
        }

        /// <summary>
        /// Commits a single view model, regardless if it was added or removed.
        /// </summary>
        /// <param name="viewModel">The view model to commit.</param>
        public void Commit(T viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException("viewModel");
            }

            // Checked first, so an already-committed item gives this message and not the "does not
            // belong" one.
            if (CommittedViewModels.Contains(viewModel))
            {
                throw new ArgumentException("This view model has already been committed", "viewModel");
            }

            if (!AddedViewModels.Contains(viewModel) && !RemovedViewModels.Contains(viewModel))
            {
                throw new ArgumentException("This view model does not belong to this collection", "viewModel");
            }

            // The item is in the added or removed segment; the added flag decides which of the
            // two.
            if (viewModel.GetIsAddedToCollectionAndUnCommitted())
            {
                // was a new view model that is getting committed
                using (AddedViewModels.GetEditContext())
                {
                    // Removal happens in its own edit context before the add, so the item never
                    // holds both flags.
                    AddedViewModels.Remove(viewModel);
                }

                using (CommittedViewModels.GetEditContext())
                {
                    CommittedViewModels.Add(viewModel);
                }
            }
            else
            {
                // was a view model that was removed we are committing the removal
                using (RemovedViewModels.GetEditContext())
                {
                    RemovedViewModels.Remove(viewModel);
                }
            }
        }

        /// <summary>
        /// Puts one previously committed item that was removed back into the collection and the
        /// committed segment. The item must be in the removed segment.
        /// </summary>
        public void UndoRemovedViewModel(T viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException("viewModel");
            }

            if (!RemovedViewModels.Contains(viewModel))
            {
                throw new ArgumentException("View model is not marked as a previously committed view model which is waiting to be removed", "viewModel");
            }

            // remove the view model from undone list, then need to re-add the view model if it was
            // previously committed
            using (RemovedViewModels.GetEditContext())
            {
                RemovedViewModels.Remove(viewModel);
            }

            // Skips the InsertItem checks, which would reject a committed item that is being
            // restored.
            UndoRemoveOperationInProgress = true;
            Add(viewModel);
            UndoRemoveOperationInProgress = false;

            // link the child to the parent
            viewModel.Parent = Parent;

            using (CommittedViewModels.GetEditContext())
            {
                CommittedViewModels.Add(viewModel);
            }
        }

        #endregion

        #region ISerializable Member

        /// <summary>
        /// Restores the segment subscriptions, which are not serialized.
        /// </summary>
        void IDeserializationCallback.OnDeserialization(object sender)
        {
            AttachHandlers();
        }

        #endregion

        #region Protected Event Overrides

        /// <summary>
        /// Subscribers are stored in a non-serialized field, as with CollectionChanged.
        /// </summary>
        protected override event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                _propertyChanged += value;
            }
            remove
            {
                _propertyChanged -= value;
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// if items were added that have not been committed along with removed items
        /// which had been commited then clear out only the added items.  The committed
        /// items need to stay in the collection because after being serialized and
        /// deserialized, we need to know what items were previously committed.
        /// </summary>
        protected override void ClearItems()
        {
            // create a temporary readonly r/w lock. This uses the dispose pattern in order to
            // prevent any iterate/modify exceptions being throw when the Parent property is set to null.
            // If the Parent property is set to null, we don't want anything that inspects the
            // readonly collections to get messed up if it starts numerating all the parents
            // connected back in an endless loop.
            using (CommittedViewModels.GetEditContext())
            using (RemovedViewModels.GetEditContext())
            {
                // Setting Parent to null on each child before the Remove is what the inline
                // comment below requires.
                foreach (var committedItem in CommittedViewModels.ToArray())
                {
                    // pull this item out of the committed collection
                    committedItem.Parent = null; // this must be before the Remove needed to avoid iterate/modify exceptions
                    CommittedViewModels.Remove(committedItem);
                    RemovedViewModels.Add(committedItem);
                }
            }

            using (AddedViewModels.GetEditContext())
            {
                // remove all the added view models
                foreach (var addedItem in AddedViewModels.ToArray())
                {
                    addedItem.Parent = null; // this must be before the Remove needed to avoid iterate/modify exceptions
                    AddedViewModels.Remove(addedItem);
                }
            }

            // Runs last, after the segments are updated, so the change notification reflects the
            // new segment state.
            base.ClearItems();
        }

        /// <summary>
        /// When an undo is in progress, the null, membership and parent checks and the
        /// added-segment entry are all skipped, and only the base insert runs.
        /// </summary>
        protected override void InsertItem(int index, T viewModel)
        {
            if (!UndoRemoveOperationInProgress)
            {
                // validate state of model
                if (viewModel == null)
                {
                    throw new ArgumentNullException("viewModel");
                }

                // An item already in any collection, this one included, is rejected, so duplicates
                // cannot be added.
                if (viewModel.GetIsInViewModelCollection())
                {
                    throw new ArgumentException("View model already exists in a collection");
                }

                if (viewModel.Parent != null)
                {
                    throw new ArgumentException("View model is already a child of another view model");
                }

                // link the child to the parent
                viewModel.Parent = Parent;

                // ViewModelCollection class has custom read/write locks because we do something strange here.
                // We update the internal viewmodel collections before we update the collection itself.  This should
                // be the opposite.  But we need a hook to be able to recognize when this happens so we can't
                // just update the collection straight away.  Instead the end result is that we are modifying
                // the internal viewmodel collection twice (or more times) which means we need locks that are
                // more complex which allow two additions to take place at the same time.

                // the custom read/write lock has the effect of:
                // 1) still allowing concurrent reads during any edit or write - good
                // 2) allowing two writes at the same exact time - if any reads are happening while
                //    these writes are happening, the reader will get a not so predictable answer - good (or exception is fine)
                using (AddedViewModels.GetEditContext())
                {
                    // put the new view model into the added collection
                    AddedViewModels.Add(viewModel);
                }
            }

            // Runs after the segment update, so subscribers to the added segment see the item
            // before it is in the main list.
            base.InsertItem(index, viewModel);
        }

        protected override void RemoveItem(int index)
        {
            var viewModel = this[index];
            Debug.Assert(viewModel != null, "Null view models should not have been allowed into this collection.");

            // Unlinked first, before the segment moves clear the collection flags.
            viewModel.Parent = null;

            // A committed item goes to removed so the removal can be undone; an uncommitted item
            // is simply dropped.
            if (viewModel.GetIsCommittedToCollection())
            {
                // remove this view model from the committed collection
                using (CommittedViewModels.GetEditContext())
                {
                    CommittedViewModels.Remove(viewModel);
                }

                // this view model was previously committed
                using (RemovedViewModels.GetEditContext())
                {
                    RemovedViewModels.Add(viewModel);
                }
            }
            else
            {
                Debug.Assert(viewModel.GetIsAddedToCollectionAndUnCommitted(), "If the view model was not marked as being committed, it should have been marked as being added and uncommitted.");

                // remove the view model from the added collection
                using (AddedViewModels.GetEditContext())
                {
                    AddedViewModels.Remove(viewModel);
                }
            }

            base.RemoveItem(index);
        }

        /// <summary>
        /// An index assignment is split into a remove and an insert so the old item is recorded as
        /// removed and the new one as added, with both sets of checks applied.
        /// </summary>
        protected override void SetItem(int index, T viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException("viewModel", "Null values are not allowed in this collection");
            }

            // internally we need to remove what was located at the given index
            // then we need to properly insert the new view model
            RemoveAt(index);
            InsertItem(index, viewModel);
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_collectionChanged != null)
            {
                _collectionChanged(this, e);
            }
        }

        /// <summary>
        /// The base handler also fires, after the private subscribers.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (_propertyChanged != null)
            {
                _propertyChanged(this, e);
            }
            base.OnPropertyChanged(e);
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Not serialized state; it is set to true only around single Add calls and cleared right
        /// after.
        /// </summary>
        private bool UndoRemoveOperationInProgress { get; set; }

        #endregion

        #region Private Methods

        /// <summary>
        /// Hooks each segment's change event to its handler; the subscriptions are not serialized.
        /// </summary>
        private void AttachHandlers()
        {
            AddedViewModels.CollectionChanged += AddedViewModelsChanged;
            CommittedViewModels.CollectionChanged += CommittedViewModelsChanged;
            RemovedViewModels.CollectionChanged += RemovedViewModelsChanged;
        }

        /// <summary>
        /// Keeps the per-item added flag in step with membership in the added segment, and
        /// recomputes dirty state from its count.
        /// </summary>
        private void AddedViewModelsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var collection = sender as ReadOnlyViewModelCollection<T>;
            // The cast is assumed to succeed; these handlers are attached only to the segment
            // collections.
            ContainsAddedViewModels = collection.Count > 0;

            if (e.NewItems != null)
            {
                foreach (T newViewModel in e.NewItems)
                {
                    newViewModel.SetIsAddedToCollectionAndUnCommitted(true);
                }
            }

            if (e.OldItems != null)
            {
                foreach (T oldViewModel in e.OldItems)
                {
                    oldViewModel.SetIsAddedToCollectionAndUnCommitted(false);
                }
            }
        }

        /// <summary>
        /// Keeps the per-item committed flag in step with membership in the committed segment.
        /// </summary>
        private void CommittedViewModelsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var collection = sender as ReadOnlyViewModelCollection<T>;
            ContainsCommittedViewModels = collection.Count > 0;

            if (e.NewItems != null)
            {
                foreach (T newViewModel in e.NewItems)
                {
                    newViewModel.SetIsCommittedToCollection(true);
                }
            }

            if (e.OldItems != null)
            {
                foreach (T oldViewModel in e.OldItems)
                {
                    oldViewModel.SetIsCommittedToCollection(false);
                }
            }
        }

        /// <summary>
        /// Removed items carry no per-item flag, so only the count is tracked here.
        /// </summary>
        private void RemovedViewModelsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var collection = sender as ReadOnlyViewModelCollection<T>;
            ContainsRemovedViewModels = collection.Count > 0;
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Dirty means there is at least one uncommitted add or removal; committed items alone
        /// never make the collection dirty.
        /// </summary>
        private void RecalculateIsDirty()
        {
            IsDirty = (ContainsAddedViewModels || ContainsRemovedViewModels);
        }

        #endregion
    }
}
