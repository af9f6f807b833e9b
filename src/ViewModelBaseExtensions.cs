/*
 * Adds a helper that builds a RelayCommand for an action once and caches it in the caller's field.
 */
using System;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace Mvvm.Core
{
	public static class ViewModelBaseExtensions
	{
		public static ICommand LazyCommand(this ViewModelBase viewModel, Action action, ref ICommand storage)
		{
			return storage ?? (storage = new RelayCommand(action, false));
		}
	}
}
