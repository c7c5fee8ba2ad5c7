using Caffeine.Core;
using Caffeine.Wpf;

namespace Caffeine.Examples.Contacts.ViewModel {
  /// <summary>
  /// Provides a command to commit all changes to the form and reset the form
  /// </summary>
  public class CommitFormCommand : ViewModelCommand {
    public CommitFormCommand(ViewModelBase parent) : base (parent) {}

    protected override bool OnCanExecute(object parameter) {
      // Commit only when there are unsaved changes and no validation failure.
      return Parent.IsDirty && !Parent.IsInvalid;
    }

    protected override void OnExecute(object parameter) {
      Parent.Commit();
    }
  }
}
