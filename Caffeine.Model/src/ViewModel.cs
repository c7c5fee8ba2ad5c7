/*
 * Tracks whether a view model or anything beneath it is dirty or invalid, and passes that state up
 * a chain of parent view models by counting votes. Each registered property casts a vote on
 * IsDirtyVoteKey or IsInvalidVoteKey when its own flag flips, CastVote keeps a count per key, and
 * OnVoteCountChanged turns a count above zero into the matching flag. When IsDirty or
 * IsDirtyWithin (or the invalid pair) changes, the combined state is recalculated and, only when
 * it flips, one vote is cast on the parent's Within key, so each child counts once however many of
 * its properties change. Derived types register their properties through the Register methods;
 * Validate, Commit, Reset and GetProperties iterate only those. Defining DEBUG here keeps every
 * Conditional("DEBUG") call made in this file, including Debug.Assert and CheckPropertyName,
 * compiled into every build.
 */
#define DEBUG

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace Caffeine.Model  
{
	/// <summary>
	/// A base class for all view models.
	/// </summary>
	[Serializable]
    public abstract class ViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Keys into the vote and flag dictionaries; OnVoteCountChanged maps each of these four to
        /// one public flag.
        /// </summary>
        internal const int IsDirtyVoteKey = 1001;
        internal const int IsDirtyWithinVoteKey = 1002;
        internal const int IsInvalidVoteKey = 1003;
        internal const int IsInvalidWithinVoteKey = 1004;

        #region Private Members

        /// <summary>
        /// Changed only through the Parent setter, which moves this view model's votes from the old
        /// parent to the new one.
        /// </summary>
        private ViewModel _parent;
        private bool _isInvalid;
        private bool _isInvalidWithin;
        /// <summary>
        /// Remembers what was last reported to the parent: true means exactly one yea vote is
        /// outstanding on the parent's matching Within key.
        /// </summary>
        private bool _isParentInvalidWithin;
        private bool _isDirty;
        private bool _isDirtyWithin;
        private bool _isParentDirtyWithin;
        /// <summary>
        /// Registration order is the order Validate, Commit and Reset visit the properties.
        /// </summary>
        private List<ICommittableProperty> _viewModelProperties;
        private Dictionary<int, object> _additionalState;
        private Dictionary<int, bool> _flagState;
        /// <summary>
        /// Count of outstanding yea votes per key; for example two dirty properties give
        /// IsDirtyVoteKey a count of 2, and IsDirty stays true until both are clean.
        /// </summary>
        private Dictionary<int, int> _votes;
        /// <summary>
        /// Handlers are not serialized, so after deserialization this is null until someone
        /// subscribes again; RaisePropertyChanged checks for that.
        /// </summary>
        [NonSerialized]
        private PropertyChangedEventHandler _propertyChanged;

        #endregion

        #region Public Events

        /// <summary>
        /// Occurs when the value of a property has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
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

        #region Public Properties

        /// <summary>
        /// Gets a value indicating whether the view model itself or any of its properties is dirty.
        /// </summary>
        public bool IsDirty 
        {
            get
            {
                return _isDirty;
            }

            private set 
            {
                // The guard ensures notification, the hook and the parent vote happen only on a
                // real change.
                if (_isDirty != value)
                {
                    _isDirty = value;
                    RaisePropertyChanged("IsDirty");
                    OnIsDirtyChanged();
                    // Runs last so the parent is told only after this view model's own listeners
                    // have seen the new value.
                    RecalculateIsParentDirtyWithin();                    
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether any of the properties of the view model is dirty.
        /// </summary>
        public bool IsDirtyWithin 
        {
            get
            {
                return _isDirtyWithin;
            }

            private set 
            {
                if (_isDirtyWithin != value)
                {
                    _isDirtyWithin = value;
                    RaisePropertyChanged("IsDirtyWithin");
                    OnIsDirtyWithinChanged();
                    RecalculateIsParentDirtyWithin();                    
                }
            }

           
        }

        /// <summary>
        /// Gets a value indicating whether the view model itself or any of its properties is invalid.
        /// </summary>
        public bool IsInvalid
        {
            get
            {
                return _isInvalid;
            }

            private set 
            {
                if (_isInvalid != value)
                {
                    _isInvalid = value;
                    RaisePropertyChanged("IsInvalid");
                    OnIsInvalidChanged();
                    RecalculateIsParentInvalidWithin();                    
                }
            }
        }


        /// <summary>
        /// Gets a value indicating whether any of the properties of the view model is invalid.
        /// </summary>
        public bool IsInvalidWithin
        {
            get
            {
                return _isInvalidWithin;
            }

            private set 
            {
                if (_isInvalidWithin!= value)
                {
                    _isInvalidWithin = value;
                    RaisePropertyChanged("IsInvalidWithin");
                    OnIsInvalidWithinChanged();
                    RecalculateIsParentInvalidWithin();
                }
            }
        }

        #endregion // Public Members

        #region Public Methods

        /// <summary>
        /// Runs over all of the properties and validates their value.
        /// Returns a dictionary of only the invalid properties along with a list of their validation errors.
        /// </summary>
        public virtual IDictionary<ICommittableProperty, string[]> Validate()
        {
            Dictionary<ICommittableProperty, string[]> invalidProperties = new Dictionary<ICommittableProperty, string[]>();
            // Entries that do not also implement IViewModelProperty are skipped. Each Validate
            // call may flip the property's IsInvalid and so cast a vote on this view model.
            foreach(IViewModelProperty property in ViewModelProperties.OfType<IViewModelProperty>())
            {
                property.Validate();
                if(property.IsInvalid)
                {
                    // A property that is invalid but reported no messages has null errors, so an
                    // empty array is stored instead and every value in the result is non-null.
                    invalidProperties[property] = property.ValidationErrors ?? new string[0];
                }
            }

            return invalidProperties;
        }

        /// <summary>
        /// Commits all the current values of the properties to be their committed values.
        /// </summary>
        public virtual void Commit()
        {
            // Each Commit sets the property's IsDirty to false, withdrawing its dirty vote, so
            // IsDirty falls to false once all properties have committed.
            foreach(ICommittableProperty property in ViewModelProperties)
            {
                property.Commit();
            }
        }

        /// <summary>
        /// Resets all the current values of the properties to be the last committed values.
        /// </summary>
        public virtual void Reset()
        {
            foreach(ICommittableProperty property in ViewModelProperties)
            {
                // Goes through each property's Value setter, which recomputes its dirty flag and
                // reruns its validation method.
                property.Reset();
            }            
        }

        /// <summary>
        /// Gets the pieces of data that make up this view model.
        /// </summary>
        /// <returns>A collection of properties that match that enum value.</returns>
        public IEnumerable<ICommittableProperty> GetProperties(ViewModelPropertyState propertyState)
        {
            IEnumerable<ICommittableProperty> properties;

            // The state is a bit set; each bit is tested on its own.
            bool getCommittedProps = (propertyState & ViewModelPropertyState.Committed) == ViewModelPropertyState.Committed;
            bool getDirtyProps = (propertyState & ViewModelPropertyState.Dirty) == ViewModelPropertyState.Dirty;

            // Both bits requested means every registered property.
            if(getCommittedProps && getDirtyProps != false)
            {
                properties = ViewModelProperties;
            }
            else if(getCommittedProps)
            {
                // Where is evaluated lazily, so the dirty test runs when the caller enumerates,
                // not when this method returns.
                properties = ViewModelProperties.Where(property => property.IsDirty == false);
            }
            else
            {
                // Any request without the Committed bit lands here; the asserts check that callers
                // set the Dirty bit in that case.
                Debug.Assert(getCommittedProps == false);
                Debug.Assert(getDirtyProps == true);
                properties = ViewModelProperties.Where(property => property.IsDirty == true);
            }  
        
            return properties;
        }

        #endregion

        #region Private Properties

        internal ViewModel Parent
        {
            get
            {
                return _parent;
            }

            set
            {
                if (_parent != value)
                {
                    // Called before any vote moves, so an override still sees the old parent.
                    OnBeforeParentChanged();

                    // Cleanup the existing parent if there is one.
                    if (_parent != null)
                    {
                        // A vote is withdrawn only if one was cast; withdrawing on a key that
                        // never received a yea would throw in CastVote.
                        if (IsParentDirtyWithin)
                        {
                            _parent.CastVote(IsDirtyWithinVoteKey, false);
                        }

                        if (IsParentInvalidWithin)
                        {
                            _parent.CastVote(IsInvalidWithinVoteKey, false);
                        }
                    }

                    _parent = value;

                    // Apply our current state with the new parent viewmodel.
                    if (_parent != null && IsParentDirtyWithin)
                    {
                        // Re-casts the current state on the new parent, so it counts this view
                        // model as soon as it is attached.
                        _parent.CastVote(IsDirtyWithinVoteKey, true);
                    }

                    if (_parent != null && IsParentInvalidWithin)
                    {
                        _parent.CastVote(IsInvalidWithinVoteKey, true);
                    }

                    // Called after votes are settled, so an override sees the new parent's updated
                    // flags.
                    OnParentChanged();
                }
            }
        }

        private bool IsParentInvalidWithin
        {
            get
            {
                return _isParentInvalidWithin;
            }
            set
            {
                // Only a change casts a vote, keeping yea and nay votes paired. Example: children
                // A and B both dirty give the parent a count of 2; A committing drops it to 1 and
                // the parent stays dirty within.
                if (_isParentInvalidWithin != value)
                {
                    _isParentInvalidWithin = value;

                    if (Parent != null)
                    {
                        // The parent's own IsDirtyWithin or IsInvalidWithin setter then
                        // recalculates its combined state, which carries the change further up the
                        // chain.
                        Parent.CastVote(IsInvalidWithinVoteKey, value);
                    }                    
                }
            }
        }

        private bool IsParentDirtyWithin
        {
            get
            {
                return _isParentDirtyWithin;
            }
            set
            {
                if (_isParentDirtyWithin != value)
                {
                    _isParentDirtyWithin = value;
                    
                    if (Parent != null)
                    {
                        Parent.CastVote(IsDirtyWithinVoteKey, value);
                    }  
                }
            }
        }

        private Dictionary<int, int> Votes
        {
            get 
            {
                // Created on first use.
                if (_votes == null)
                {
                    _votes = new Dictionary<int, int>();
                }

                return _votes;
            }
        }

        private Dictionary<int, object> AdditionalState
        {
            get
            {
                if (_additionalState == null)
                {
                    _additionalState = new Dictionary<int, object>();
                }
                return _additionalState;
            }
        }

        private Dictionary<int, bool> FlagState
        {
            get
            {
                if(_flagState == null)
                {
                    _flagState = new Dictionary<int, bool>();
                }

                return _flagState;
            }
        }

        #endregion

        #region Internal Methods

        internal void CastVote(int voteKey, bool yea)
        {
            int currentVoteCount; 
            
            // An absent key means no yea vote was ever cast for it, so a nay is rejected; a key
            // once counted stays in the dictionary even at zero. Example: yea, yea, nay leaves a
            // count of 1.
            if(Votes.TryGetValue(voteKey, out currentVoteCount))
            {
                if(yea == true)
                {
                    currentVoteCount++;
                }
                else
                {
                    currentVoteCount--;
                }
            }
            else
            {
                if(yea == false)
                {
                    throw new InvalidOperationException("Vote count is already at zero");
                }
                currentVoteCount = 1;                
            }

            Debug.Assert(currentVoteCount >= 0, "There should never be a negative number of votes");
            Votes[voteKey] = currentVoteCount;
            // Called on every vote, even when the resulting flag does not change; the flag setters
            // ignore repeated values.
            OnVoteCountChanged(voteKey, currentVoteCount);
        }

        internal void AddState(int stateKey, object state)
        {
            // Overwrites any state already stored under the key.
            AdditionalState[stateKey] = state;
        }

        internal void RemoveState(int stateKey)
        {
            AdditionalState.Remove(stateKey);
        }

        internal object GetState(int stateKey)
        {
            object state;
            // A missing key leaves state null, which is what is returned.
            AdditionalState.TryGetValue(stateKey, out state);

            return state;
        }

        internal void AddFlagState(int stateKey, bool state)
        {
            // Only true is stored and false removes the key; since GetFlagState returns false for
            // a missing key, both read the same.
            if(state == true)
            {
                FlagState[stateKey] = state;
            }
            else
            {
                FlagState.Remove(stateKey);
            }
        }

        internal bool GetFlagState(int stateKey)
        {
            bool state;

            bool exists = FlagState.TryGetValue(stateKey, out state);

            if(exists == false)
            {
                return false;
            }

            return state;
        }

        internal List<ICommittableProperty> ViewModelProperties
        {
            get
            {
                if (_viewModelProperties == null)
                {
                    _viewModelProperties = new List<ICommittableProperty>();
                }

                return _viewModelProperties;
            }
        }

        #endregion // Internal Members

        #region Protected Methods

        protected ViewModelProperty<T> RegisterValueTypeProperty<T>(string name) where T : struct, IEquatable<T>
        {
            // Each Register method checks the name matches a public instance property on the
            // concrete type before adding the property to ViewModelProperties.
            CheckPropertyName(name);
            ValueTypeProperty<T> property = new ValueTypeProperty<T>(this, name);
            ViewModelProperties.Add(property);
            return property;
        }

        protected ViewModelProperty<string> RegisterStringProperty(string name)
        {
            CheckPropertyName(name);
            StringProperty property = new StringProperty(this, name);
            ViewModelProperties.Add(property);
            return property;
        }

        protected ViewModelProperty<T?> RegisterNullableValueTypeProperty<T>(string name) where T : struct, IEquatable<T>
        {
            CheckPropertyName(name);
            NullableValueTypeProperty<T> property = new NullableValueTypeProperty<T>(this, name);
            ViewModelProperties.Add(property);
            return property;
        }

        protected ViewModelProperty<T> RegisterChildViewModelProperty<T>(string name) where T : ViewModel
        {
            CheckPropertyName(name);
            // Assigning a view model to this property sets that child's Parent to this view model,
            // which brings its dirty and invalid votes with it.
            ViewModelProperty<T> property = new ViewModelChildProperty<T>(this, name);
            ViewModelProperties.Add(property);
            return property;
        }

        protected  ViewModelCollection<T> RegisterViewModelCollectionProperty<T>(string name) where T : ViewModel
        {
            CheckPropertyName(name);
            ViewModelCollection<T> property = new ViewModelCollection<T>(this, name);
            ViewModelProperties.Add(property);
            return property;
        }

        protected virtual void OnBeforeParentChanged()
        {
        }

        protected virtual void OnParentChanged()
        {
        }

        protected virtual void OnIsDirtyChanged()
        {            
        }

        protected virtual void OnIsDirtyWithinChanged()
        {
        }

        protected virtual void OnIsInvalidChanged()
        {            
        }

        protected virtual void OnIsInvalidWithinChanged()
        {
        }

        #endregion // Protected Members

        #region Protected Methods

        /// <summary>
        /// Overrides handling extra keys should call the base to keep the four flags up to date.
        /// </summary>
        protected virtual void OnVoteCountChanged(int voteKey, int currentVoteCount)
        {
            switch (voteKey)
            {
                case IsDirtyVoteKey:
                    // A count of zero or less clears the flag; any positive count sets it.
                    IsDirty = currentVoteCount > 0;
                    break;
                case IsDirtyWithinVoteKey:
                    IsDirtyWithin  = currentVoteCount > 0;
                    break;
                case IsInvalidVoteKey:
                    IsInvalid = currentVoteCount > 0;
                    break;
                case IsInvalidWithinVoteKey:
                    IsInvalidWithin = currentVoteCount > 0;
                    break;
            }
        }

        /// <summary>
        /// Raised on this view model's own handlers only; property-level events are raised
        /// separately by each property.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Private Methods

        [Conditional("DEBUG")]
        private void CheckPropertyName(string name)
        {
            // An empty name is rejected with the same exception as null.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            // The name must equal a public instance property of the runtime type, so registration
            // in a base constructor is checked against the most derived type.
            if (GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public).SingleOrDefault(p => p.Name == name) == null)
            {
                throw new ArgumentException(string.Format("Name '{0}' does match an existing public property on type {1}", name, GetType().FullName));
            }
        }

        [Conditional("DEBUG")]
        private void CheckCollectionIntegrationPropertyChange()
        {
            // Frame 0 is this method and frame 1 its caller, so frame 2 is the method that called
            // the caller.
            StackFrame frame = new StackFrame(2);
            if (frame.GetMethod().DeclaringType != typeof(ViewModelCollection<>))
            {
                throw new InvalidOperationException("Properties from the IViewModelCollectionIntegration interface are meant to be changed only from the ViewModelCollection<T> type. The properties are exposed for the sole purpose of providing metadata to a ViewModelCollection<> in order to increase performane.");                 
            }
        }

        private void RecalculateIsParentDirtyWithin()
        {
            // Either its own properties are dirty or some child is dirty within. Example: one
            // dirty property and no dirty children yields true and casts one yea on the parent.
            IsParentDirtyWithin = IsDirty || IsDirtyWithin;
        }

        private void RecalculateIsParentInvalidWithin()
        {
            // Same rule as RecalculateIsParentDirtyWithin, for the invalid flags and the parent's
            // IsInvalidWithinVoteKey.
            IsParentInvalidWithin = IsInvalid || IsInvalidWithin;
        }
        #endregion // Private Methods        
    }
}
