using Caffeine.Core;
using Caffeine.Wpf;

namespace Caffeine.Examples.Contacts.ViewModel {
  /// <summary>
  /// Provides a command to roll all changes to the form back to the committed values
  /// </summary>
  public class ResetFormCommand : ViewModelCommand {
    public ResetFormCommand(ViewModelBase parent) : base (parent) {}

    protected override bool OnCanExecute(object parameter) {
      // Reset only when there are unsaved changes.
      return Parent.IsDirty;
    }

    protected override void OnExecute(object parameter) {
      Parent.Reset();
    }
  }
}
