using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Caffeine.Core
{
    /// <summary>
    /// Represents a committable, validatable view model observable property/field
    /// </summary>
    /// <typeparam name="T">Type of the view model property/field</typeparam>
    [Serializable()]
    public abstract class ViewModelProperty<T> : INotifyPropertyChanged, IViewModelProperty, ICommittableProperty, IDataErrorInfo
    {
        #region Attributes

        /// <summary>
        /// The current (active) value of the view model property/field
        /// </summary>
        private T _value;

        /// <summary>
        /// The (previously) committed value of the view model property/field
        /// </summary>
        private T _committedValue;

        /// <summary>
        /// Is the view model property value dirty?
        /// </summary>
        private bool _isDirty;

        /// <summary>
        /// Are the current property values considered invalid?
        /// </summary>
        private bool _isInvalid;

        /// <summary>
        /// A collection of validation errors or null if the current property values are valid
        /// </summary>
        private ValidationError[] _validationErrors;

        #endregion Attributes
        #region Dependency properties

        /// <summary>
        /// The view model that this property belongs to 
        /// </summary>
        private readonly ViewModelBase _parent;

        /// <summary>
        /// The resolved (i.e. not relative) property/field name (not the view model type name). Not null or empty 
        /// </summary>
        private readonly string _name;

        /// <summary>
        /// Does this property signal to the parent view model (that it owns) that it is dirty 
        /// </summary>
        private readonly bool _signalsIsDirty;

        /// <summary>
        /// Does this property signal to the parent view model that it is dirty
        /// </summary>
        private readonly bool _signalsParentIsDirty;

        /// <summary>
        /// Does this property signal to the parent view model (that it owns) that it is considered to be invalid according
        /// to it's validation rule(s)? 
        /// </summary>
        private readonly bool _signalsIsInvalid;

        /// <summary>
        /// Does this property signal to the parent view model that it is considered to be invalid according
        /// to it's validation rule(s)?
        /// </summary>
        private readonly bool _signalsParentIsInvalid;

        /// <summary>
        /// Is this property resettable?
        /// </summary>
        private readonly bool _isResettable;

        #endregion Dependency properties
        #region Events

        /// <summary>
        /// The INotifyPropertyChanged implementation
        /// </summary>
        [NonSerialized()]
        private PropertyChangedEventHandler _propertyChanged;

        /// <summary>
        /// A private event that is used to tell clients that the value of this property has been <b>retrieved</b>
        /// </summary>
        [NonSerialized()]
        private EventHandler _valueRetrieved;

        #endregion Events
        #region Constructors

        /// <summary>
        /// Initialises an instance of ViewModelProperty
        /// </summary>
        /// <param name="parent">The view model object that owns this property</param>
        /// <param name="name">The property name. Not null or empty</param>
        /// <param name="behavior">The behavior of this property or null for the default behavior</param>
        internal ViewModelProperty(ViewModelBase parent, string name, ViewModelPropertyBehavior? behavior)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            // An empty name is rejected as well as null, both with ArgumentNullException.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            _parent = parent;
            _name = name;

            // GetDefaultValue is virtual and is called from this base constructor. An override
            // runs before the derived constructor body, so it must not rely on fields set there.
            _value = GetDefaultValue();
            // The value and the committed value start equal, so a new property is not dirty.
            _committedValue = _value;

            if (behavior.HasValue)
            {
                // A flag is set only when all of its bits are present in behavior. A null behavior
                // leaves every flag off.
                _signalsIsDirty = ((behavior & ViewModelPropertyBehavior.SignalsIsDirty) == ViewModelPropertyBehavior.SignalsIsDirty);
                _signalsParentIsDirty = ((behavior & ViewModelPropertyBehavior.SignalsParentIsDirty) == ViewModelPropertyBehavior.SignalsParentIsDirty);
                _signalsIsInvalid = ((behavior & ViewModelPropertyBehavior.SignalsIsInvalid) == ViewModelPropertyBehavior.SignalsIsInvalid);
                _signalsParentIsInvalid = ((behavior & ViewModelPropertyBehavior.SignalsParentIsInvalid) == ViewModelPropertyBehavior.SignalsParentIsInvalid);
                _isResettable = ((behavior & ViewModelPropertyBehavior.IsResettable) == ViewModelPropertyBehavior.IsResettable);
            }
            else
            {
                _signalsIsDirty = false;
                _signalsParentIsDirty = false;
                _signalsIsInvalid = false;
                _signalsParentIsInvalid = false;
                _isResettable = false;
            }
        }

        #endregion Constructors
        #region IViewModelProperty Members

        /// <summary>
        /// Gets the current value
        /// </summary>
        object IViewModelProperty.Value { get { return this.Value; } }

        /// <summary>
        /// The current committed value or the default value if this property value hasn't been committed
        /// </summary>
        object IViewModelProperty.CommittedValue { get { return this.CommittedValue; } }

        #endregion IViewModelProperty Members
        #region Events

        /// <summary>
        /// INotifyPropertyChanged implementation
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }

        /// <summary>
        /// An event that is used to inform whoever is listening that this property value has been <b>retrieved</b>
        /// </summary>
        public event EventHandler ValueRetrieved
        {
            add { _valueRetrieved += value; }
            remove { _valueRetrieved -= value; }
        }

        #endregion Events
        #region Public Properties

        /// <summary>
        /// Does this property signal to it's parent view model (that is doesn owns) that it is dirty 
        /// </summary>
        public bool SignalsIsDirty { get { return _signalsIsDirty; } }

        /// <summary>
        /// Does this property signal to its parent view model that it is dirty
        /// </summary>
        public bool SignalsParentIsDirty { get { return _signalsParentIsDirty; } }

        /// <summary>
        /// Does this property signal to it's parent view model (that is doesn owns) that it is considered to be
        /// invalid according to it's validation rule(s)
        /// </summary>
        public bool SignalsIsInvalid { get { return _signalsIsInvalid; } }

        /// <summary>
        /// Does this property signal to its parent view model that it is considered to be invalid according to
        /// it's validation rule(s)?
        /// </summary>
        public bool SignalsParentIsInvalid { get { return _signalsParentIsInvalid; } }

        /// <summary>
        /// Is this property resettable?
        /// </summary>
        public bool IsResettable { get { return _isResettable; } }

        /// <summary>
        /// The view model that this property belongs to 
        /// </summary>
        public ViewModelBase Parent { get { return _parent; } }

        /// <summary>
        /// The resolved (not relative) property/field name
        /// </summary>
        public string Name { get { return _name; } }

        /// <summary>
        /// Is the value of this property dirty?
        /// </summary>
        public bool IsDirty
        {
            get { return _isDirty; }
            private set
            {
                // Only a real change of the flag raises notifications, so the parent gets one vote
                // per transition, carrying the new state.
                if (_isDirty != value)
                {
                    _isDirty = value;

                    this.RaiseNotifyPropertyChanged("IsDirty");

                    if (this.SignalsParentIsDirty == true)
                    {
                        // This runs only if SignalsParentIsDirty is set. It is independent of
                        // SignalsIsDirty, which controls whether SetValue computes the flag at
                        // all.
                        this.Parent.CastVote(ViewModelBase.IsDirtyVoteKey, value);
                    }
                }
            }
        }

        /// <summary>
        /// Are the current values invalid - according to property validation rules?
        /// </summary>
        public bool IsInvalid
        {
            get { return _isInvalid; }
            private set
            {
                if (_isInvalid != value)
                {
                    _isInvalid = value;

                    this.RaiseNotifyPropertyChanged("IsInvalid");

                    if (this.SignalsParentIsInvalid == true)
                    {
                        this.Parent.CastVote(ViewModelBase.IsInvalidVoteKey, value);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a collection of validation errors or null if the current property values are valid
        /// </summary>
        public ValidationError[] ValidationErrors
        {
            get { return _validationErrors; }
            private set
            {
                //value could be null if valid
                if (_validationErrors != value)
                {
                    _validationErrors = value;

                        this.RaiseNotifyPropertyChanged("ValidationErrors");
                }
            }
        }
        /// <summary>
        /// Gets/Sets the value of this view model property
        /// </summary>
        public virtual T Value
        {
            get
            {
                // The flag stops re-entry. A ValueRetrieved handler that reads Value gets the
                // stored value without raising the event again. Every read through Value raises
                // the event, including those in Commit, Validate and ToString.
                if (this.ValueRetrievedHasBeenCalled == false)
                {
                    this.ValueRetrievedHasBeenCalled = true;
                    this.RaiseValueRetrieved();
                    this.ValueRetrievedHasBeenCalled = false;
                }

                return _value;
            }
            set
            {
                // Public sets always recompute dirty against the committed value, when
                // SignalsIsDirty is on.
                this.SetValue(value, true);
            }
        }

        /// <summary>
        /// The last committed value - defaults to the default value for the view model property type
        /// </summary>
        public T CommittedValue
        {
            get { return _committedValue; }
            private set
            {
                // The committed value is replaced and announced only when Compare says it differs.
                if (Compare(_committedValue, value) == false)
                {
                    _committedValue = value;

                    this.RaiseNotifyPropertyChanged("CommittedValue");
                }
            }
        }

        /// <summary>
        /// A programtically set dynamic comparer method that can be used to determine whether a view model 
        /// property value/field is different from a previous value
        /// </summary>
        public Func<T, T, bool> CompareMethod { get; set; }

        /// <summary>
        /// A programtically set dynamic validation method - that can be used to validate the current property value
        /// </summary>
        public Func<T, ViewModelProperty<T>, List<ValidationError>, bool> ValidationMethod { get; set; }

        #endregion Public Properties
        #region IDataErrorInfo Members

        string IDataErrorInfo.Error
        {
            get
            {
                // An empty string is returned when there are no errors; a binding treats it as no
                // error. Only the first error is shown.
                string error = string.Empty;
                if (this.ValidationErrors != null)
                {
                    ValidationError validationError = this.ValidationErrors.FirstOrDefault();
                    if (validationError != null)
                    {
                        error = validationError.ToString();
                    }
                }

                return error;
            }
        }

        string IDataErrorInfo.this[string propertyName]
        {
            get
            {
                string error = string.Empty;
                // Only a binding on "Value" gets an error; any other name returns an empty string.
                if (propertyName == "Value")
                {
                    error = ((IDataErrorInfo)this).Error;
                }

                return error;
            }
        }

        #endregion IDataErrorInfo Members
        #region Methods

        /// <summary>
        /// Commits the current property value to the last committed value and clears the Is Dirty flag if set
        /// </summary>
        public void Commit()
        {
            // Reading through Value raises ValueRetrieved. IsDirty is cleared even when
            // SignalsIsDirty is off; it was never set then, so nothing is raised.
            this.CommittedValue = this.Value;
            this.IsDirty = false;
        }

        /// <summary>
        /// Rolls the current property value back to the last committed value
        /// </summary>
        public void Reset()
        {
            // Going through the public setter recomputes dirty, which ends false, and reruns
            // validation. A property that is not resettable is left unchanged.
            if (this.IsResettable == true)
            {
                this.Value = this.CommittedValue;
            }
        }

        /// <summary>
        /// Executes the validation method if any set and updates the IsInvalid flag accordingly
        /// </summary>
        public void Validate()
        {
            // Does nothing unless SignalsIsInvalid is set. Without a ValidationMethod, any earlier
            // errors are cleared.
            if (this.SignalsIsInvalid == true)
            {
                if (this.ValidationMethod != null)
                {
                    List<ValidationError> errors = new List<ValidationError>();
                    // IsInvalid is set before the errors. A listener on IsInvalid still sees the
                    // previous ValidationErrors.
                    this.IsInvalid = (this.ValidationMethod(this.Value, this, errors) == false);
                    this.SetValidationFailureReasons(this.IsInvalid, errors);
                }
                else
                {
                    this.IsInvalid = false;
                    this.ValidationErrors = null;
                }

                //ensure we regsiter as a valid value (as defined by internal rules) with the WPF GUI
                RaiseNotifyPropertyChanged("Value");
            }
        }

        /// <summary>
        /// Assigns the specified value as the committed value
        /// </summary>
        /// <param name="value">The value to assign as the committed value</param>
        public void AssignValueAsCommitted(T value)
        {
            // Only allowed while clean. For example, committed "a" and assign "b" gives value "b",
            // committed "b", not dirty; validation still runs in SetValue.
            if (this.IsDirty == true)
            {
                throw new InvalidOperationException("AssignValueAsCommitted cannot be called when property is dirty");
            }
            this.SetValue(value, false);
            this.Commit();
        }

        public override string ToString()
        {
            // Formatting a null value gives an empty string instead of throwing.
            return string.Format("{0}", this.Value);
        }

        #endregion Methods
        #region Protected Methods

        /// <summary>
        /// Overriden by derived classes to specify a comparison method that can be used to determine if the current property
        /// value or field is equal to a previous value - which is necessary when setting the IsDirty flag
        /// </summary>
        /// <param name="currentValue">The current value</param>
        /// <param name="newValue">The value being set - if you do not wish to change the current value return true</param>
        /// <returns>Returns true if the current and previous values are consdired to be the same</returns>
        protected abstract bool OnCompareValues(T currentValue, T newValue);

        /// <summary>
        /// Overriden by derived classes to specify a default view model property value 
        /// </summary>
        /// <returns>The default value - by default returns default(T)</returns>
        protected virtual T GetDefaultValue()
        {
            return default(T);
        }

        #endregion Protected Methods
        #region Private Methods

        /// <summary>
        /// Gets/Sets a flag indicating whether the ValueRetrieved event has been called
        /// </summary>
        private bool ValueRetrievedHasBeenCalled { get; set; }

        /// <summary>
        /// Executes a comparison method to determine if current value is equal to previous value
        /// </summary>
        private bool Compare(T currentValue, T newValue)
        {
            // When CompareMethod is set, it replaces OnCompareValues for every comparison: change
            // detection, dirty state and the committed value.
            bool equal;

            if (this.CompareMethod == null)
            {
                equal = OnCompareValues(currentValue, newValue);
            }
            else
            {
                equal = CompareMethod(currentValue, newValue);
            }

            return equal;
        }

        /// <summary>
        /// Raises the ValueRetrieved event
        /// </summary>
        private void RaiseValueRetrieved()
        {
            if (_valueRetrieved != null)
            {
                _valueRetrieved(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises the NotifyPropertyChanged event
        /// </summary>
        /// <param name="propertyName">The property name that changed</param>
        private void RaiseNotifyPropertyChanged(string propertyName)
        {
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Sets the validation failure reasons
        /// </summary>
        /// <param name="isInvalid">Is this property invalid?</param>
        /// <param name="validationFailureReasons">A collection or validation error strings</param>
        private void SetValidationFailureReasons(bool isInvalid, List<ValidationError> validationFailureReasons)
        {
            //if isInvalid is false then assigning null is correct
            if ((isInvalid == false) || (validationFailureReasons.Count == 0))
            {
                this.ValidationErrors = null;
            }
            else
            {
                // ToArray copies the list, so later changes to it do not alter the stored errors.
                this.ValidationErrors = validationFailureReasons.ToArray();
            }
        }

        /// <summary>
        /// Sets the value, configures the IsDirty/IsInvalid state (if required), as well as notifying listeners, sets the 
        /// validation state (if required) and invokes the validation method if required
        /// </summary>
        /// <param name="value">The value to set</param>
        /// <param name="setIsDirtyFlag">Set the IsDirtyFlag? Only set to false if creating a committed value - 
        /// can exploit this feature to avoid multiple notifications/executions of Compare/Validate</param>
        private void SetValue(T value, bool setIsDirtyFlag)
        {
            // An equal value, as Compare judges it, does nothing here: no dirty recompute, no
            // validation and no notification.
            if (Compare(_value, value) == false)
            {
                // The field is used directly from here on, so the checks below do not raise
                // ValueRetrieved.
                _value = value;

                if (this.SignalsIsDirty == true)
                {
                    if (setIsDirtyFlag == true)
                    {
                        // Dirty is measured against the committed value, not the previous one.
                        // With committed "a", setting "b" then "a" makes it dirty and then clean
                        // again.
                        this.IsDirty = (Compare(_value, this.CommittedValue) == false);
                    }
                }

                if (this.SignalsIsInvalid == true)
                {
                    // Without a ValidationMethod, IsInvalid and ValidationErrors keep their
                    // earlier values here, whereas Validate clears them.
                    if (this.ValidationMethod != null)
                    {
                        List<ValidationError> errors = new List<ValidationError>();
                        this.IsInvalid = (this.ValidationMethod(_value, this, errors) == false);
                        this.SetValidationFailureReasons(this.IsInvalid, errors);
                    }
                }

                // Value is announced last, after any IsDirty and IsInvalid notifications.
                RaiseNotifyPropertyChanged("Value");
            }
        }

        #endregion Private Methods
    }
}
