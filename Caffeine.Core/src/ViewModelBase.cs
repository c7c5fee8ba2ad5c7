using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using Caffeine.Core.ViewModelProperty;

namespace Caffeine.Core
{
    /// <summary>
    /// The base class of all view models. Its dirty and invalid state is counted from the votes of its properties and
    /// child view models, and is carried up to its parent view model
    /// </summary>
    [Serializable()]
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        #region Constants

        /// <summary>
        /// Vote keys name the four vote counts; a count above zero turns the matching flag on
        /// </summary>
        internal const int IsDirtyVoteKey = 1001;
        internal const int IsDirtyWithinVoteKey = 1002;
        internal const int IsInvalidVoteKey = 1003;
        internal const int IsInvalidWithinVoteKey = 1004;

        /// <summary>
        /// The behavior of an edited property: all five flags
        /// </summary>
        private const ViewModelPropertyBehavior EditableBehavior = ViewModelPropertyBehavior.SignalsIsDirty |
            ViewModelPropertyBehavior.SignalsParentIsDirty | ViewModelPropertyBehavior.SignalsIsInvalid |
            ViewModelPropertyBehavior.SignalsParentIsInvalid | ViewModelPropertyBehavior.IsResettable;

        #endregion Constants
        #region Attributes

        /// <summary>
        /// The view model this one is nested in; it receives this view model's dirty and invalid state as votes
        /// </summary>
        private ViewModelBase _parent;

        private bool _isDirty;
        private bool _isDirtyWithin;
        private bool _isInvalid;
        private bool _isInvalidWithin;

        /// <summary>
        /// Does this view model hold a vote on its parent's IsDirtyWithin count?
        /// </summary>
        private bool _isParentDirtyWithin;

        /// <summary>
        /// Does this view model hold a vote on its parent's IsInvalidWithin count?
        /// </summary>
        private bool _isParentInvalidWithin;

        /// <summary>
        /// The registered properties
        /// </summary>
        private readonly List<ICommittableProperty> _viewModelProperties = new List<ICommittableProperty>();

        /// <summary>
        /// The vote count of each vote key; an absent key means no votes
        /// </summary>
        private readonly Dictionary<int, uint> _votes = new Dictionary<int, uint>();

        /// <summary>
        /// The INotifyPropertyChanged implementation
        /// </summary>
        [NonSerialized()]
        private PropertyChangedEventHandler _propertyChanged;

        #endregion Attributes
        #region Events

        /// <summary>
        /// INotifyPropertyChanged implementation
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }

        #endregion Events
        #region Public Properties

        /// <summary>
        /// Is any property of this view model dirty?
        /// </summary>
        public bool IsDirty
        {
            get { return _isDirty; }
            private set
            {
                if (_isDirty != value)
                {
                    _isDirty = value;
                    this.RaisePropertyChanged("IsDirty");
                    this.OnIsDirtyChanged();
                    this.RecalculateIsParentDirtyWithin();
                }
            }
        }

        /// <summary>
        /// Is any child view model of this view model dirty?
        /// </summary>
        public bool IsDirtyWithin
        {
            get { return _isDirtyWithin; }
            private set
            {
                if (_isDirtyWithin != value)
                {
                    _isDirtyWithin = value;
                    this.RaisePropertyChanged("IsDirtyWithin");
                    this.RecalculateIsParentDirtyWithin();
                }
            }
        }

        /// <summary>
        /// Is any property of this view model invalid?
        /// </summary>
        public bool IsInvalid
        {
            get { return _isInvalid; }
            private set
            {
                if (_isInvalid != value)
                {
                    _isInvalid = value;
                    this.RaisePropertyChanged("IsInvalid");
                    this.OnIsInvalidChanged();
                    this.RecalculateIsParentInvalidWithin();
                }
            }
        }

        /// <summary>
        /// Is any child view model of this view model invalid?
        /// </summary>
        public bool IsInvalidWithin
        {
            get { return _isInvalidWithin; }
            private set
            {
                if (_isInvalidWithin != value)
                {
                    _isInvalidWithin = value;
                    this.RaisePropertyChanged("IsInvalidWithin");
                    this.RecalculateIsParentInvalidWithin();
                }
            }
        }

        #endregion Public Properties
        #region Public Methods

        /// <summary>
        /// Validates every property
        /// </summary>
        /// <returns>The invalid properties with their validation errors</returns>
        public virtual IDictionary<ICommittableProperty, ValidationError[]> Validate()
        {
            Dictionary<ICommittableProperty, ValidationError[]> invalidProperties = new Dictionary<ICommittableProperty, ValidationError[]>();

            foreach (IViewModelProperty property in this.ViewModelProperties.OfType<IViewModelProperty>())
            {
                property.Validate();
                if (property.IsInvalid == true)
                {
                    invalidProperties[property] = property.ValidationErrors ?? new ValidationError[0];
                }
            }

            return invalidProperties;
        }

        /// <summary>
        /// Commits every property
        /// </summary>
        public virtual void Commit()
        {
            foreach (ICommittableProperty property in this.ViewModelProperties)
            {
                property.Commit();
            }
        }

        /// <summary>
        /// Rolls every property back to its committed value
        /// </summary>
        public virtual void Reset()
        {
            foreach (ICommittableProperty property in this.ViewModelProperties)
            {
                property.Reset();
            }
        }

        #endregion Public Methods
        #region Internal Members

        /// <summary>
        /// The view model this one is nested in. Changing it moves this view model's within votes from the old parent
        /// to the new one
        /// </summary>
        internal ViewModelBase Parent
        {
            get { return _parent; }
            set
            {
                if (_parent != value)
                {
                    if (_parent != null)
                    {
                        if (_isParentDirtyWithin == true)
                        {
                            _parent.CastVote(IsDirtyWithinVoteKey, false);
                        }

                        if (_isParentInvalidWithin == true)
                        {
                            _parent.CastVote(IsInvalidWithinVoteKey, false);
                        }
                    }

                    _parent = value;

                    if (_parent != null)
                    {
                        if (_isParentDirtyWithin == true)
                        {
                            _parent.CastVote(IsDirtyWithinVoteKey, true);
                        }

                        if (_isParentInvalidWithin == true)
                        {
                            _parent.CastVote(IsInvalidWithinVoteKey, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a vote for (yea) or withdraws a vote from the count of a vote key
        /// </summary>
        /// <param name="voteKey">The vote key</param>
        /// <param name="yea">True to add a vote, false to withdraw one</param>
        internal void CastVote(int voteKey, bool yea)
        {
            uint currentVoteCount;
            _votes.TryGetValue(voteKey, out currentVoteCount);

            if (yea == true)
            {
                currentVoteCount++;
            }
            else
            {
                if (currentVoteCount == 0)
                {
                    throw new InvalidOperationException("Vote count is already at zero");
                }

                currentVoteCount--;
            }

            _votes[voteKey] = currentVoteCount;
            this.OnVoteCountChanged(voteKey, currentVoteCount);
        }

        /// <summary>
        /// The registered properties
        /// </summary>
        internal List<ICommittableProperty> ViewModelProperties { get { return _viewModelProperties; } }

        #endregion Internal Members
        #region Protected Methods

        /// <summary>
        /// Registers a property with the specified behavior
        /// </summary>
        /// <param name="name">The property name. Not null or empty</param>
        /// <param name="behavior">The behavior of the property or null for none</param>
        protected ViewModelProperty<T> RegisterProperty<T>(string name, ViewModelPropertyBehavior? behavior)
        {
            return this.AddProperty(new UnconstrainedProperty<T>(this, name, behavior));
        }

        /// <summary>
        /// Registers an edited string property: it makes this view model dirty and invalid, and is reset
        /// </summary>
        /// <param name="name">The property name. Not null or empty</param>
        protected ViewModelProperty<string> RegisterStringProperty(string name)
        {
            return this.RegisterProperty<string>(name, EditableBehavior);
        }

        /// <summary>
        /// Registers a plain value type property: it neither makes this view model dirty or invalid nor is reset
        /// </summary>
        /// <param name="name">The property name. Not null or empty</param>
        protected ViewModelProperty<T> RegisterValueTypeProperty<T>(string name) where T : struct
        {
            return this.RegisterProperty<T>(name, null);
        }

        /// <summary>
        /// Registers a property holding a child view model, whose dirty and invalid state reaches this view model
        /// </summary>
        /// <param name="name">The property name. Not null or empty</param>
        protected ViewModelProperty<T> RegisterChildViewModelProperty<T>(string name) where T : ViewModelBase
        {
            return this.AddProperty(new ViewModelChildProperty<T>(this, name, EditableBehavior));
        }

        /// <summary>
        /// Registers a collection of child view models
        /// </summary>
        /// <param name="name">The property name. Not null or empty</param>
        protected ViewModelCollection<T> RegisterViewModelCollectionProperty<T>(string name) where T : ViewModelBase
        {
            return this.AddProperty(new ViewModelCollection<T>(this, name));
        }

        /// <summary>
        /// Called when IsDirty changes
        /// </summary>
        protected virtual void OnIsDirtyChanged()
        {
        }

        /// <summary>
        /// Called when IsInvalid changes
        /// </summary>
        protected virtual void OnIsInvalidChanged()
        {
        }

        /// <summary>
        /// Called on every vote; sets the flag of the vote key from its current count
        /// </summary>
        /// <param name="voteKey">The vote key</param>
        /// <param name="currentVoteCount">The count after the vote</param>
        protected virtual void OnVoteCountChanged(int voteKey, uint currentVoteCount)
        {
            // An override may cast further votes before it calls this, so currentVoteCount can be out of date by
            // now: the flags follow the current count
            uint voteCount;
            _votes.TryGetValue(voteKey, out voteCount);

            switch (voteKey)
            {
                case IsDirtyVoteKey:
                    this.IsDirty = voteCount > 0;
                    break;
                case IsDirtyWithinVoteKey:
                    this.IsDirtyWithin = voteCount > 0;
                    break;
                case IsInvalidVoteKey:
                    this.IsInvalid = voteCount > 0;
                    break;
                case IsInvalidWithinVoteKey:
                    this.IsInvalidWithin = voteCount > 0;
                    break;
            }
        }

        /// <summary>
        /// Raises PropertyChanged for the member that the expression reads
        /// </summary>
        /// <param name="propertyExpression">An expression such as viewModel => viewModel.Property</param>
        protected void RaisePropertyChanged<TViewModel>(Expression<Func<TViewModel, object>> propertyExpression)
        {
            Expression body = propertyExpression.Body;

            // A value type member is boxed to object by a Convert node
            UnaryExpression conversion = body as UnaryExpression;
            if (conversion != null)
            {
                body = conversion.Operand;
            }

            this.RaisePropertyChanged(((MemberExpression)body).Member.Name);
        }

        #endregion Protected Methods
        #region Private Methods

        /// <summary>
        /// Adds a property to the registered properties
        /// </summary>
        private TProperty AddProperty<TProperty>(TProperty property) where TProperty : ICommittableProperty
        {
            this.ViewModelProperties.Add(property);
            return property;
        }

        /// <summary>
        /// Raises the PropertyChanged event
        /// </summary>
        /// <param name="propertyName">The property name that changed</param>
        private void RaisePropertyChanged(string propertyName)
        {
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// The parent counts this view model dirty when it or anything within it is dirty
        /// </summary>
        private void RecalculateIsParentDirtyWithin()
        {
            bool isParentDirtyWithin = this.IsDirty || this.IsDirtyWithin;
            if (_isParentDirtyWithin != isParentDirtyWithin)
            {
                _isParentDirtyWithin = isParentDirtyWithin;
                if (this.Parent != null)
                {
                    this.Parent.CastVote(IsDirtyWithinVoteKey, isParentDirtyWithin);
                }
            }
        }

        /// <summary>
        /// The parent counts this view model invalid when it or anything within it is invalid
        /// </summary>
        private void RecalculateIsParentInvalidWithin()
        {
            bool isParentInvalidWithin = this.IsInvalid || this.IsInvalidWithin;
            if (_isParentInvalidWithin != isParentInvalidWithin)
            {
                _isParentInvalidWithin = isParentInvalidWithin;
                if (this.Parent != null)
                {
                    this.Parent.CastVote(IsInvalidWithinVoteKey, isParentInvalidWithin);
                }
            }
        }

        #endregion Private Methods
    }
}
