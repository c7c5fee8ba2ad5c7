using System.Windows.Controls;

namespace Caffeine.Examples.Contacts.View
{
    /// <summary>
    /// Interaction logic for AddressView.xaml
    /// </summary>
    public partial class AddressView : UserControl
    {
        public AddressView()
        {
            // Builds the control from AddressView.xaml; skipping it leaves the control empty.
            InitializeComponent();
        }
    }
}
