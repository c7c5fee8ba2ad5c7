using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Diagnostics;

namespace Caffeine.Model
{
    /// <summary>
    /// All properties belonging to a view model derive from this.
    /// </summary>
    /// <typeparam name="T">The type of the underlying backing value.</typeparam>
    [Serializable]
    public abstract class ViewModelProperty<T> : INotifyPropertyChanged, IViewModelProperty, ICommittableProperty, IDataErrorInfo
    {
        private T _value;
        private T _committedValue;
        private bool _isDirty;
        private bool _isInvalid;
        private String[] _validationErrors;
        private Func<T, ViewModelProperty<T>, List<string>, bool> _validationMethod;
        /// <summary>
        /// Set once in the constructor and never null; every dirty and invalid change votes on it.
        /// </summary>
        private readonly ViewModel _parent;
        private readonly string _name;
        [NonSerialized]
        private PropertyChangedEventHandler _propertyChanged;

        // Must be implemented by derived classes as it specifies how to compare two values without boxing.
        protected abstract bool OnCompareValues(T currentValue, T newValue);

        internal ViewModelProperty(ViewModel parent, string name)
        {
            Debug.Assert(parent != null);
            Debug.Assert(!string.IsNullOrEmpty(name));
            _parent = parent;
            _name = name;

            // This must be called in constructor because the derived class type initializes after the base class.
            // Any call to GetDefaultValue() would call the abstract method to early.
            _value = GetDefaultValue();
            // Starting with committed equal to current means a new property is not dirty.
            _committedValue = _value;
        }

        /// <summary>
        /// Boxing is necessary because of ICommittableProperty and IViewModelProperty.
        /// </summary>
        object IViewModelProperty.Value
        {
            get
            {
                return Value;
            }
        }

        /// <summary>
        /// Boxing is necessary because of ICommittableProperty and IViewModelProperty.
        /// </summary>
        object IViewModelProperty.CommittedValue
        {
            get
            {
                return CommittedValue;
            }
        }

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
        /// Gets the view model that contains this property.
        /// </summary>
        public ViewModel Parent
        {
            get 
            {
                return _parent;
            }
        }
        
        /// <summary>
        /// Gets the name of the underlying property on the view model.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// Gets whether this property is dirty. This value will return true if the properties current value is not
        /// equal to the property's committed value.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return _isDirty;
            }
            private set
            {
                if (_isDirty != value)
                {
                    _isDirty = value;
                    NotifyPropertyChanged("IsDirty");
                    // Every change of this flag casts one vote, so the parent's IsDirty count
                    // equals its number of dirty properties.
                    Parent.CastVote(ViewModel.IsDirtyVoteKey, value);
                }
            }
        }
        
        /// <summary>
        /// Gets whether the property is invalid. This value will return true if the property has a validation method
        /// set on it and calculated the value is not valid.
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
                    NotifyPropertyChanged("IsInvalid");
                    // Every change of this flag casts one vote, so the parent's IsInvalid count
                    // equals its number of invalid properties.
                    Parent.CastVote(ViewModel.IsInvalidVoteKey, value);
                }
            }
        }
         
        /// <summary>
        /// Gets a list of reasons why the view model is invalid; useful for providing feedback to the end user.
        /// </summary>
        public String[] ValidationErrors
        {
            get
            {
                return _validationErrors;
            }
            private set
            {
                if (_validationErrors != value)
                {
                    _validationErrors = value;
                    NotifyPropertyChanged("ValidationErrors");
                }
            }
        }

        /// <summary>
        /// Gets or sets the current value for this property.
        /// </summary>
        public virtual T Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Compare uses CompareMethod when one is set, else OnCompareValues.
                if (Compare(_value, value) == false)
                {
                    _value = value;
                    // Dirty is recomputed against the committed value, so setting a value back to
                    // the committed one clears the dirty state.
                    IsDirty = !Compare(_value, this.CommittedValue);

                    // Run the validation if specified.
                    if (ValidationMethod != null)
                    {
                        // Store validation errors in a list, as you can not find out easy find out if an IEnumerable is empty or not.
                        List<string> validationErrors = new List<string>();
                        // The validator returns true for valid and adds its reasons to the list it
                        // is given.
                        IsInvalid = !ValidationMethod(_value, this, validationErrors);
                        SetValidationFailureReasons(IsInvalid, validationErrors);
                    }

                    NotifyPropertyChanged("Value");
                }
            }
        }
        
        /// <summary>
        /// Gets the value that was last committed to the view model.
        /// </summary>
        public T CommittedValue
        {
            get
            {
                return _committedValue;
            }
            private set
            {
                if (Compare(_committedValue, value) == false)
                {
                    _committedValue = value;
                    NotifyPropertyChanged("CommittedValue");
                }
            }
        }

        /// <summary>
        /// Gets or sets a delegate used to set how values are compared; overriding the default logic.
        /// </summary>
        public Func<T, T, bool> CompareMethod
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a delegate used to test if the property's value is valid.
        /// </summary>
        public Func<T, ViewModelProperty<T>, List<string>, bool> ValidationMethod
        {
            get 
            {
                return _validationMethod;
            }
            set
            {
                if (_validationMethod != value)
                {
                    _validationMethod = value;
                    // Removing the validator clears any earlier invalid state, which also
                    // withdraws this property's vote from the parent.
                    if (_validationMethod == null)
                    {
                        IsInvalid = false;
                        ValidationErrors = null;
                    }
                }  
            }
        }
        
        #endregion

        #region ICommittableProperty Members

        string IDataErrorInfo.Error
        {
            get
            {
                string error = string.Empty;
                if (ValidationErrors != null)
                {
                    error = ValidationErrors.FirstOrDefault();
                }

                return error;
            }
        }

        string IDataErrorInfo.this[string propertyName]
        {
            get
            {
                // Only "Value" is expected as the column name; other names return the same first
                // error in release builds.
                Debug.Assert(propertyName == "Value");
                string error = string.Empty;
                if (ValidationErrors != null)
                {
                    error = ValidationErrors.FirstOrDefault();
                }

                return error;
            }
        }

        /// <summary>
        /// Commits the properties difference value to the underlying committed value.
        /// </summary>
        public void Commit()
        {
            // IsDirty is cleared explicitly because assigning CommittedValue does not recompute
            // it.
            this.CommittedValue = this.Value;
            this.IsDirty = false;
        }

        /// <summary>
        /// Discards any difference between the properties value and its committed value.
        /// </summary>
        public void Reset()
        {
            // Going through the Value setter recomputes dirty state, revalidates and, for child
            // view models, re-links parents.
            Value = CommittedValue;
        }

        /// <summary>
        /// Validates the current value of the property given its validate delegate; this does nothing if no validation method was specified.
        /// </summary>
        public void Validate()
        {
            // Run the validation if specified.
            if (ValidationMethod != null)
            {
                List<string> validationErrors = new List<string>();
                IsInvalid = !ValidationMethod(Value, this, validationErrors);
                SetValidationFailureReasons(IsInvalid, validationErrors);
            }


            // Raised even when the value did not change, so bound displays query IDataErrorInfo
            // again.
            NotifyPropertyChanged("Value");
        }

 

        #endregion

        #region Protected Members

        /// <summary>
        /// Called from the base constructor, before derived constructors run; overrides must not
        /// depend on derived-class fields.
        /// </summary>
        protected virtual T GetDefaultValue()
        {
            return default(T);
        }

        #endregion // Protected Members

        #region Private Methods

        private bool Compare(T currentValue, T newValue)
        {
            bool result;
            if (CompareMethod != null)
            {
                result = CompareMethod(currentValue, newValue);
            }
            else
            {
                result = OnCompareValues(currentValue, newValue);
            }

            return result;
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void SetValidationFailureReasons(bool isInvalid, List<string> validationFailureReasons)
        {
            // An invalid result with no reasons still clears ValidationErrors, so IsInvalid can be
            // true while the errors are null.
            if (isInvalid == false || validationFailureReasons.Count == 0)
            {
                ValidationErrors = null;
            }
            else
            {
                ValidationErrors = validationFailureReasons.ToArray();
            }
        }

        #endregion // Private Methods
    }
}
