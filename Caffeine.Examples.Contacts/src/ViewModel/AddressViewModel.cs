using Caffeine.Core;
using Unity;

namespace Caffeine.Examples.Contacts.ViewModel {
  /// <summary>
  /// One address of a contact; it has no fields yet.
  /// </summary>
  public class AddressViewModel : ViewModelBase {
    public AddressViewModel(IUnityContainer container) {
      _container = container;
    }

    public IUnityContainer Container { get { return _container; } }

    private readonly IUnityContainer _container;
  }
}
