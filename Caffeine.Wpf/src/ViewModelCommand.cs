/*
 * A WPF command base whose enablement comes from the subclass's OnCanExecute unless a nullable
 * override is set. Changing the override raises CanExecuteChanged; callers can also raise it
 * directly; Execute forwards to OnExecute.
 */
using Caffeine.Core;
using System;
using System.Windows.Input;

namespace Caffeine.Wpf
{
	public abstract class ViewModelCommand : ICommand
	{
		readonly ViewModelBase _parent;
		bool? _canExecuteOverride;

		public ViewModelCommand()
		{
		}

		public ViewModelCommand( ViewModelBase parent )
		{
			_parent = parent;
		}

		protected abstract bool OnCanExecute( object parameter );
		protected abstract void OnExecute( object parameter );

		public ViewModelBase Parent
		{
			get { return _parent; }
		}

		public event EventHandler CanExecuteChanged
		{
			add { _canExecuteChanged += value; }
			remove { _canExecuteChanged -= value; }
		}

		public bool? CanExecuteOverride
		{
			get
			{
				return _canExecuteOverride;
			}
			set
			{
				// Notifies only on a real change, so reassigning the same value raises nothing.
				if ( _canExecuteOverride != value )
				{
					_canExecuteOverride = value;
					RaiseCanExecuteChanged();
				}
			}
		}

		public bool CanExecute( object parameter )
		{
			var canExecuteOverride = CanExecuteOverride;

			// Null defers to the subclass; false disables regardless of OnCanExecute.
			if ( !canExecuteOverride.HasValue )
				return OnCanExecute( parameter );

			return canExecuteOverride.GetValueOrDefault();
		}
		public void Execute( object parameter )
		{
			OnExecute( parameter );
		}

		public void RaiseCanExecuteChanged()
		{
			// The local copy keeps the null check and the call on the same delegate.
			var handlers = _canExecuteChanged;
			if ( handlers != null )
				handlers( this, EventArgs.Empty );
		}

		private event EventHandler _canExecuteChanged;
	}
}
