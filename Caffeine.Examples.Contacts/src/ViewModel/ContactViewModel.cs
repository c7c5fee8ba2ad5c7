/*
 * Represents one editable contact: its names, addresses, and selection and hydration flags, plus
 * commands that add, remove, undo or cancel entries in the shared Contacts collection it was
 * given. The constructor builds the commands, registers the properties and then wires validation,
 * in that order. Name changes recompute IsFullNameValid. The vote, dirty and invalid overrides
 * rebuild the error list and re-query form command availability.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Caffeine.Core;
using Caffeine.Wpf;
using Unity;

namespace Caffeine.Examples.Contacts.ViewModel {
  public class ContactViewModel : ViewModelBase {
    #region Constructor
    /// <summary>
    /// In ContactManagerViewModel this is the manager's own Contacts, which the remove, undo and
    /// cancel commands below modify.
    /// </summary>
    public ContactViewModel(IUnityContainer container, ViewModelCollection<ContactViewModel> contacts) {
      _container = container;
      _contacts = contacts;

      _resetForm = new ResetFormCommand(this);
      _commitForm = new CommitFormCommand(this);

      // The command parameter is cast with as, so a parameter that is not an AddressViewModel
      // reaches the collection as null.
      _commitRemoveFromContact = new ActionCommand(
        address => Addresses.Commit(address as AddressViewModel)
      );

      _undoRemoveFromContact = new ActionCommand(
        address => Addresses.UndoRemovedViewModel(address as AddressViewModel)
      );

      _removeAddress = new ActionCommand(
        address => Addresses.Remove(address as AddressViewModel)
      );

      // Remove, undo and cancel are each enabled for just one state of this contact in Contacts:
      // committed, removed or added; after each runs, RefreshCommands re-queries all three because
      // the contact has moved to another state.
      _removeContact = new ActionCommand(
        e => {
          Contacts.Remove(this);
          RefreshCommands();
        },
        e => Contacts.CommittedViewModels.Contains(this)
      );

      _undoRemoveContact = new ActionCommand(
        e => {
          Contacts.UndoRemovedViewModel(this);
          RefreshCommands();
        },
        e => Contacts.RemovedViewModels.Contains(this)
      );

      // Cancelling an added contact also goes through Remove; the differing can-execute test is
      // what separates it from RemoveContact.
      _cancelAddContact = new ActionCommand(
        e => {
          Contacts.Remove(this);
          RefreshCommands();
        },
        e => Contacts.AddedViewModels.Contains(this)
      );

      _addAddress = new ActionCommand(
        e => Addresses.Add(new AddressViewModel(Container))
      );

      _isSelected = RegisterValueTypeProperty<bool>("IsSelected");
      _isHydrated = RegisterValueTypeProperty<bool>("IsHydrated");

      _firstName = RegisterStringProperty("FirstName");
      _lastName = RegisterStringProperty("LastName");

      // IsFullNameValid is not edited directly; ValidateFullName sets it whenever either name
      // changes.
      _isFullNameValid = RegisterProperty<bool>(
        "IsFullNameValid",
        ViewModelPropertyBehavior.CopyFromCommitted |
        ViewModelPropertyBehavior.SuspendEvents
      );

      _addresses = RegisterViewModelCollectionProperty<AddressViewModel>("Addresses");

      // Validation is wired last because it attaches to FirstName, LastName and IsFullNameValid,
      // which must already be registered.
      ArrangeValidation();
    }
    #endregion

    public IUnityContainer Container { get { return _container; } }

    public ActionCommand CommitRemoveFromContact     { get { return _commitRemoveFromContact; } }
    public ActionCommand UndoRemoveFromContact       { get { return _undoRemoveFromContact; } }
    public ActionCommand RemoveAddress               { get { return _removeAddress; } }

    public ViewModelCommand ResetForm                { get { return _resetForm; } }
    public ViewModelCommand CommitForm               { get { return _commitForm; } }

    public ActionCommand AddAddress                  { get { return _addAddress; } }

    public ActionCommand RemoveContact               { get { return _removeContact; } }
    public ActionCommand UndoRemoveContact           { get { return _undoRemoveContact; } }
    public ActionCommand CancelAddContact            { get { return _cancelAddContact; } }

    public ViewModelProperty<bool> IsSelected        { get { return _isSelected; } }
    public ViewModelProperty<bool> IsHydrated        { get { return _isHydrated; } }
    public ViewModelProperty<string> FirstName       { get { return _firstName; } }
    public ViewModelProperty<string> LastName        { get { return _lastName; } }
    public ViewModelProperty<bool> IsFullNameValid   { get { return _isFullNameValid; } }

    public ViewModelCollection<AddressViewModel> Addresses { get { return _addresses; } }
    public ViewModelCollection<ContactViewModel> Contacts { get { return _contacts; } }

    public IEnumerable<ValidationError> ValidationErrors {
      get { return _validationErrors; }
      private set {
        // The comparison is by reference, and each rebuild produces a new list, so every rebuild
        // raises PropertyChanged even when the errors are unchanged.
        if (_validationErrors != value) {
          _validationErrors = value;
          RaisePropertyChanged<ContactViewModel>(viewModel => viewModel.ValidationErrors);
        }
      }
    }

    #region Validation
    private IEnumerable<ValidationError> _validationErrors;

    /// <summary>
    /// Every vote on key 1003 rebuilds the error list, the last withdrawal included, which empties
    /// it; every other key just passes through to the base.
    /// </summary>
    protected override void OnVoteCountChanged(int voteKey, uint currentVoteCount) {
      if (voteKey == 1003) {
        // The grouped results of Validate are flattened into one list of errors.
        ValidationErrors = Validate().SelectMany(kvp => kvp.Value).ToList();
      }

      base.OnVoteCountChanged(voteKey, currentVoteCount);
    }

    protected override void OnIsInvalidChanged() {
      // CommitForm can execute only when the form is dirty and valid, so a change in validity must
      // re-query it.
      CommitForm.RaiseCanExecuteChanged();

      base.OnIsInvalidChanged();
    }

    protected override void OnIsDirtyChanged() {
      // ResetForm and CommitForm depend on IsDirty, so their availability is re-queried whenever dirtiness flips.
      ResetForm.RaiseCanExecuteChanged();
      CommitForm.RaiseCanExecuteChanged();

      base.OnIsDirtyChanged();
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Arranges validation for the ViewModel properties
    /// </summary>
    private void ArrangeValidation() {
      // The arguments ask for a required, trimmed first name of 2 to 20 characters.
      FirstName.ValidationMethod = ValidationHelper.GetStringValidationMethod(
        required: true,
        trim: true,
        minLength: 2u,
        maxLength: 20u,
        minLengthDescription: "First name must be at least {0} characters or more",
        maxLengthDescription: "First name cannot be more than {0} characters long"
      );

      // Last name gets the same rules and limits as first name.
      LastName.ValidationMethod = ValidationHelper.GetStringValidationMethod(
        required: true,
        trim: true,
        minLength: 2u,
        maxLength: 20u, 
        minLengthDescription: "Last name must be at least {0} characters or more",
        maxLengthDescription: "Last name cannot be more than {0} characters long"
      );

      // Do some work to define/validate the computed property: FullName
      FirstName.PropertyChanged += (sender, e) => ValidateFullName();
      // Any change notification from either name recomputes IsFullNameValid.
      LastName.PropertyChanged += (sender, e) => ValidateFullName();

      // This picks the three-parameter ValidateFullName overload, the one whose signature fits a
      // validation method; the parameterless overload only recomputes the value.
      IsFullNameValid.ValidationMethod = ValidateFullName;
    }

    /// <summary>
    /// Validates the FullName of the person
    /// </summary>
    private void ValidateFullName() {
      // IsNullOrEmpty does not trim, so a name of only spaces counts as present here; for example
      // FirstName "Al" with LastName null yields false.
      IsFullNameValid.Value = !String.IsNullOrEmpty(FirstName.Value)
        && !String.IsNullOrEmpty(LastName.Value);
    }

    /// <summary>
    /// Refreshes the contact commands
    /// </summary>
    private void RefreshCommands() {
      RemoveContact.RaiseCanExecuteChanged();
      UndoRemoveContact.RaiseCanExecuteChanged();
      CancelAddContact.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Validates that the last name and first name have values
    /// </summary>
    private bool ValidateFullName(
      bool newValue, ViewModelProperty<bool> property, List<ValidationError> errors) {
      // A false value adds a single error, and the value itself is returned as the verdict, so
      // validity mirrors whether both names are set.
      if (!newValue) {
        errors.Add(new ValidationError {
          ErrorDescription = "Both full name and last name must be specified"
        });
      }

      return newValue;
    }
    #endregion

    #region Private
    private readonly IUnityContainer _container;
    private readonly ViewModelCommand _resetForm;
    private readonly ViewModelCommand _commitForm;

    private readonly ActionCommand _commitRemoveFromContact;
    private readonly ActionCommand _undoRemoveFromContact;
    private readonly ActionCommand _removeAddress;
    private readonly ActionCommand _addAddress;

    private readonly ActionCommand _removeContact;
    private readonly ActionCommand _undoRemoveContact;
    private readonly ActionCommand _cancelAddContact;

    private readonly ViewModelProperty<bool> _isSelected;
    private readonly ViewModelProperty<bool> _isHydrated;
    private readonly ViewModelProperty<string> _firstName;
    private readonly ViewModelProperty<string> _lastName;
    private readonly ViewModelProperty<bool> _isFullNameValid;
    private readonly ViewModelCollection<AddressViewModel> _addresses;
    private readonly ViewModelCollection<ContactViewModel> _contacts;
    #endregion
  }
}
