using System;

namespace Caffeine.Wpf
{
	/// <summary>
	/// A command without a parent view model that runs an action, enabled by an optional predicate.
	/// </summary>
	public class ActionCommand : ViewModelCommand
	{
		readonly Action<object> _execute;
		readonly Func<object, bool> _canExecute;

		public ActionCommand( Action<object> execute )
			: this( execute, null )
		{
		}

		public ActionCommand( Action<object> execute, Func<object, bool> canExecute )
		{
			_execute = execute;
			_canExecute = canExecute;
		}

		protected override bool OnCanExecute( object parameter )
		{
			// Without a predicate the command is always enabled.
			return _canExecute == null || _canExecute( parameter );
		}

		protected override void OnExecute( object parameter )
		{
			_execute( parameter );
		}
	}
}
