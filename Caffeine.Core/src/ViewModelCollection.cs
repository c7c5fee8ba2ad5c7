using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Caffeine.Core
{
    /// <summary>
    /// An observable collection of view models that keeps the view models added and removed since the last commit,
    /// and the committed ones, in three segments. It is dirty while a view model is added or removed and not committed
    /// </summary>
    /// <typeparam name="T">The view model type</typeparam>
    [Serializable()]
    public sealed class ViewModelCollection<T> : ObservableCollection<T>, ICommittableProperty where T : ViewModelBase
    {
        #region Attributes

        /// <summary>
        /// Is an added or removed view model not committed yet?
        /// </summary>
        private bool _isDirty;

        /// <summary>
        /// The view model that owns this collection; the parent of the view models in it
        /// </summary>
        private readonly ViewModelBase _parent;

        /// <summary>
        /// The property name
        /// </summary>
        private readonly string _name;

        /// <summary>
        /// The segments, changed by this collection only
        /// </summary>
        private readonly ObservableCollection<T> _addedViewModels = new ObservableCollection<T>();
        private readonly ObservableCollection<T> _removedViewModels = new ObservableCollection<T>();
        private readonly ObservableCollection<T> _committedViewModels = new ObservableCollection<T>();

        /// <summary>
        /// The segments as callers see them
        /// </summary>
        private readonly ReadOnlyObservableCollection<T> _readOnlyAddedViewModels;
        private readonly ReadOnlyObservableCollection<T> _readOnlyRemovedViewModels;
        private readonly ReadOnlyObservableCollection<T> _readOnlyCommittedViewModels;

        #endregion Attributes
        #region Constructors

        /// <summary>
        /// Initialises an instance of ViewModelCollection
        /// </summary>
        /// <param name="parent">The view model that owns this collection</param>
        /// <param name="name">The property name. Not null or empty</param>
        internal ViewModelCollection(ViewModelBase parent, string name)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            _parent = parent;
            _name = name;
            _readOnlyAddedViewModels = new ReadOnlyObservableCollection<T>(_addedViewModels);
            _readOnlyRemovedViewModels = new ReadOnlyObservableCollection<T>(_removedViewModels);
            _readOnlyCommittedViewModels = new ReadOnlyObservableCollection<T>(_committedViewModels);

            // Only the added and removed segments make the collection dirty
            _addedViewModels.CollectionChanged += this.UncommittedViewModelsChanged;
            _removedViewModels.CollectionChanged += this.UncommittedViewModelsChanged;
        }

        #endregion Constructors
        #region Public Properties

        /// <summary>
        /// The view model that owns this collection
        /// </summary>
        public ViewModelBase Parent { get { return _parent; } }

        /// <summary>
        /// The property name
        /// </summary>
        public string Name { get { return _name; } }

        /// <summary>
        /// Is an added or removed view model not committed yet? Each change votes on the parent's IsDirty
        /// </summary>
        public bool IsDirty
        {
            get { return _isDirty; }
            private set
            {
                if (_isDirty != value)
                {
                    _isDirty = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs("IsDirty"));
                    this.Parent.CastVote(ViewModelBase.IsDirtyVoteKey, value);
                }
            }
        }

        /// <summary>
        /// The view models added and not committed
        /// </summary>
        public ReadOnlyObservableCollection<T> AddedViewModels { get { return _readOnlyAddedViewModels; } }

        /// <summary>
        /// The committed view models removed and not committed; they are no longer in the collection
        /// </summary>
        public ReadOnlyObservableCollection<T> RemovedViewModels { get { return _readOnlyRemovedViewModels; } }

        /// <summary>
        /// The committed view models in the collection
        /// </summary>
        public ReadOnlyObservableCollection<T> CommittedViewModels { get { return _readOnlyCommittedViewModels; } }

        #endregion Public Properties
        #region Public Methods

        /// <summary>
        /// Adds a view model straight into the committed segment, as one that was loaded
        /// </summary>
        /// <param name="viewModel">The view model to add</param>
        public void AddCommitted(T viewModel)
        {
            this.CheckNewViewModel(viewModel);
            this.InsertCommitted(viewModel);
        }

        /// <summary>
        /// Commits every added and removed view model
        /// </summary>
        public void Commit()
        {
            foreach (T addedViewModel in _addedViewModels.ToArray())
            {
                _addedViewModels.Remove(addedViewModel);
                _committedViewModels.Add(addedViewModel);
            }

            _removedViewModels.Clear();
        }

        /// <summary>
        /// Commits one added or removed view model
        /// </summary>
        /// <param name="viewModel">The view model to commit</param>
        public void Commit(T viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException("viewModel");
            }

            if (_committedViewModels.Contains(viewModel))
            {
                throw new ArgumentException("This view model has already been committed", "viewModel");
            }

            if (_addedViewModels.Remove(viewModel) == true)
            {
                _committedViewModels.Add(viewModel);
            }
            else if (_removedViewModels.Remove(viewModel) == false)
            {
                throw new ArgumentException("This view model does not belong to this collection", "viewModel");
            }
        }

        /// <summary>
        /// Puts the removed view models back into the collection as committed and takes the added ones out
        /// </summary>
        public void Reset()
        {
            foreach (T removedViewModel in _removedViewModels.ToArray())
            {
                _removedViewModels.Remove(removedViewModel);
                this.InsertCommitted(removedViewModel);
            }

            foreach (T addedViewModel in _addedViewModels.ToArray())
            {
                this.Remove(addedViewModel);
            }
        }

        /// <summary>
        /// Puts a removed view model back into the collection as committed
        /// </summary>
        /// <param name="viewModel">A view model in the removed segment</param>
        public void UndoRemovedViewModel(T viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException("viewModel");
            }

            if (_removedViewModels.Remove(viewModel) == false)
            {
                throw new ArgumentException("View model is not marked as a previously committed view model which is waiting to be removed", "viewModel");
            }

            this.InsertCommitted(viewModel);
        }

        #endregion Public Methods
        #region Protected Methods

        /// <summary>
        /// Committed view models move to the removed segment and added ones are dropped
        /// </summary>
        protected override void ClearItems()
        {
            foreach (T viewModel in this)
            {
                this.UnlinkViewModel(viewModel);
            }

            base.ClearItems();
        }

        /// <summary>
        /// An inserted view model is linked to the parent and goes into the added segment
        /// </summary>
        protected override void InsertItem(int index, T viewModel)
        {
            this.CheckNewViewModel(viewModel);
            viewModel.Parent = this.Parent;
            _addedViewModels.Add(viewModel);
            base.InsertItem(index, viewModel);
        }

        /// <summary>
        /// A removed committed view model goes into the removed segment, so that its removal can be undone; an added
        /// one is dropped
        /// </summary>
        protected override void RemoveItem(int index)
        {
            this.UnlinkViewModel(this[index]);
            base.RemoveItem(index);
        }

        /// <summary>
        /// The replaced view model is removed and the new one inserted, with the bookkeeping of both
        /// </summary>
        protected override void SetItem(int index, T viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException("viewModel", "Null values are not allowed in this collection");
            }

            this.RemoveAt(index);
            this.InsertItem(index, viewModel);
        }

        #endregion Protected Methods
        #region Private Methods

        /// <summary>
        /// Refuses a null view model and one that already has a parent
        /// </summary>
        private void CheckNewViewModel(T viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException("viewModel");
            }

            if (viewModel.Parent != null)
            {
                throw new ArgumentException("View model is already a child of another view model", "viewModel");
            }
        }

        /// <summary>
        /// Links a view model to the parent and adds it to the collection and the committed segment
        /// </summary>
        private void InsertCommitted(T viewModel)
        {
            viewModel.Parent = this.Parent;
            _committedViewModels.Add(viewModel);
            base.InsertItem(this.Count, viewModel);
        }

        /// <summary>
        /// Unlinks a view model from the parent; a committed one goes into the removed segment and an added one is
        /// dropped
        /// </summary>
        private void UnlinkViewModel(T viewModel)
        {
            viewModel.Parent = null;

            if (_committedViewModels.Remove(viewModel) == true)
            {
                _removedViewModels.Add(viewModel);
            }
            else
            {
                _addedViewModels.Remove(viewModel);
            }
        }

        /// <summary>
        /// Recalculates IsDirty when the added or removed segment changes
        /// </summary>
        private void UncommittedViewModelsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.IsDirty = (_addedViewModels.Count > 0) || (_removedViewModels.Count > 0);
        }

        #endregion Private Methods
    }
}
