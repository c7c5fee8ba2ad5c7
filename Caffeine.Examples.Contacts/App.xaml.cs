using System;
using System.IO;
using System.Windows;
using Caffeine.Examples.Contacts.Repository;
using Caffeine.Examples.Contacts.View;
using Caffeine.Examples.Contacts.ViewModel;
using Unity;

namespace Caffeine.Examples.Contacts {
  /// <summary>
  /// Starts the program: the container holds the repository on the data file beside the program, and the
  /// main window shows the loaded contact manager.
  /// </summary>
  public partial class App : Application {
    private void OnStartup(object sender, StartupEventArgs e) {
      var container = new UnityContainer();
      container.RegisterInstance(new ContactRepository(Path.Combine(AppContext.BaseDirectory, "contacts.xml")));

      var contactManager = container.Resolve<ContactManagerViewModel>();
      contactManager.Load();

      new MainWindow { DataContext = contactManager }.Show();
    }
  }
}
