using System.Windows;
using System.Windows.Input;

namespace Caffeine.Wpf
{
	/// <summary>
	/// Traps the events of the element that it is attached to (EventTrap.Trap in XAML) and raises them with that
	/// element as the sender.
	/// </summary>
	public abstract class EventTrap
	{
		public static readonly DependencyProperty TrapProperty = DependencyProperty.RegisterAttached(
			"Trap", typeof( EventTrap ), typeof( EventTrap ), new PropertyMetadata( null, OnTrapChanged ) );

		public event MouseButtonEventHandler MouseLeftButtonDown;

		public static EventTrap GetTrap( UIElement element )
		{
			return (EventTrap)element.GetValue( TrapProperty );
		}

		public static void SetTrap( UIElement element, EventTrap value )
		{
			element.SetValue( TrapProperty, value );
		}

		static void OnTrapChanged( DependencyObject element, DependencyPropertyChangedEventArgs e )
		{
			// Hooked once per element; handled events too, since a list item marks its clicks handled.
			if ( e.OldValue == null )
				( (UIElement)element ).AddHandler( UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler( OnMouseLeftButtonDown ), true );
		}

		static void OnMouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			var trap = GetTrap( (UIElement)sender );
			if ( trap != null && trap.MouseLeftButtonDown != null )
				trap.MouseLeftButtonDown( sender, e );
		}
	}
}
