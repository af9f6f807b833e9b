/*
 * Shows one screen and one dialog at a time and keeps every other request waiting in lists, one
 * list per priority. There is one set of lists for screens and one for dialogs. ShowView and
 * HideView send dialog requests to ShowDialog and HideDialog. Screen requests go through
 * InternalShowView and the screen lists. When the visible request is hidden, the next waiting one
 * of the same kind is shown. Views are built by the factory, cached on the request's message and
 * passed to the presenter. Back navigation comes from the command, from BackNavigationArgs sent
 * over the MVVM Light messenger, or from NavigateHome. Each show or hide ends by refreshing
 * command state and raising ScreenChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Mvvm.Core.Notification;
using Mvvm.Core.ViewModel;

namespace Mvvm.Core
{
	public class ViewHost : IViewHost, IViewNavigation
	{
		/// <summary>
		/// Dialogs waiting behind the visible dialog, in first-in first-out order per priority. The
		/// constructor creates all three lists, so indexing by High, Normal or Low never fails.
		/// </summary>
		private readonly Dictionary<NotificationPriority, List<ScreenRequest>> _dialogMessages;
		private readonly IViewFactory _factory;
		private readonly ILog _logger;
		/// <summary>
		/// Screens waiting behind the current screen. A displaced current screen goes to the front
		/// of its list, and a lower-ranked new request goes to the back.
		/// </summary>
		private readonly Dictionary<NotificationPriority, List<ScreenRequest>> _messages;
		private readonly UserNotificationViewModel _notifications;
		private readonly IViewPresenter _presenter;
		/// <summary>
		/// Set through the Current property only, so event handlers move with the visible screen.
		/// </summary>
		private ScreenRequest _current;
		private ScreenRequest _currentDialog;
		private RelayCommand _navigateBackCommand;
		private RelayCommand _navigateNextCommand;
		private RelayCommand _selectOkCommand;

		public ViewHost(IViewFactory factory, IViewPresenter presenter, IViewModelLocator locator, ILog logger)
		{
			_factory = factory;
			_presenter = presenter;
			_logger = logger;
			_messages = new Dictionary<NotificationPriority, List<ScreenRequest>>
			{
				{NotificationPriority.High, new List<ScreenRequest>()},
				{NotificationPriority.Normal, new List<ScreenRequest>()},
				{NotificationPriority.Low, new List<ScreenRequest>()}
			};
			_dialogMessages = new Dictionary<NotificationPriority, List<ScreenRequest>>
			{
				{NotificationPriority.High, new List<ScreenRequest>()},
				{NotificationPriority.Normal, new List<ScreenRequest>()},
				{NotificationPriority.Low, new List<ScreenRequest>()}
			};

			// The notification view model is resolved in the application context. Its visibility
			// changes swap the presenter's notification content.
			_notifications = locator.GetFromKernel<UserNotificationViewModel>(ViewContext.Application);
			_notifications.IsVisibleChanged += WhenNotificationVisibilityChanges;

			// The host registers itself as the recipient, so BackNavigationArgs sent through the
			// default messenger reach OnBackNavigationRequested.
			Messenger.Default.Register<BackNavigationArgs>(this, OnBackNavigationRequested);
		}


		/// <summary>
		/// The setter unhooks the old request's view model and message and hooks the new ones. Only
		/// the visible screen then raises InvalidateTitle and refreshes commands. Setting null only
		/// unhooks.
		/// </summary>
		private ScreenRequest Current
		{
			set
			{
				if (_current?.ViewModel != null)
					_current.ViewModel.PropertyChanged -= OnCurrentViewModelPropertyChanged;
				if (_current != null)
					_current.Message.Invalidate -= OnMessageInvalidate;
				_current = value;
				if (_current?.ViewModel != null)
					_current.ViewModel.PropertyChanged += OnCurrentViewModelPropertyChanged;
				if (_current != null)
					_current.Message.Invalidate += OnMessageInvalidate;
			}
			get => _current;
		}

		public bool HomeIsOnStack { get; set; } = true;

		/// <summary>
		/// A visible dialog's message takes precedence over the current screen's.
		/// </summary>
		public ScreenChangeMessage CurrentScreen => _currentDialog?.Message ?? Current?.Message;

		public bool HasDialog => _currentDialog != null;

		public bool HasView
		{
			get { return Current != null || _currentDialog != null || _notifications.IsVisible; }
		}

		public bool IsNotificationVisible => _notifications.IsVisible;

		public ICommand NavigateBackCommand
		{
			get
			{
				return _navigateBackCommand ?? (_navigateBackCommand = new RelayCommand(NavigateBack,
				                               CanNavigateBack));
			}
		}

		/// <summary>
		/// Each read prefers the visible view model's own SelectOkCommand, checking the dialog
		/// before the screen. Otherwise it returns a lazily built fallback whose CanSelectOk
		/// returns false.
		/// </summary>
		public ICommand SelectOkCommand
		{
			get
			{
				IScreenViewModel screenViewModel = null;
				if (_currentDialog != null)
					screenViewModel = _currentDialog.ViewModel as IScreenViewModel;
				else if (Current != null)
					screenViewModel = Current.ViewModel as IScreenViewModel;
				if (screenViewModel?.SelectOkCommand != null)
					return screenViewModel.SelectOkCommand;

				return _selectOkCommand ?? (_selectOkCommand = new RelayCommand(SelectOk,
				                               CanSelectOk));
			}
		}



		/// <summary>
		/// The order is: visible dialog, waiting dialogs by ascending priority key, current screen,
		/// then waiting screens by ascending key. Example: a dialog showing and one Normal screen
		/// waiting gives [dialog, current screen, waiting screen].
		/// </summary>
		public IReadOnlyList<ScreenChangeMessage> Stack
		{
			get
			{
				List<ScreenChangeMessage> stack = new List<ScreenChangeMessage>();

				if (_currentDialog != null)
					stack.Add(_currentDialog.Message);

				stack.AddRange(_dialogMessages
				               .OrderBy(v => v.Key)
				               .SelectMany(m => m.Value.Select(r => r.Message)));

				if (Current != null)
					stack.Add(Current.Message);

				stack.AddRange(_messages
				               .OrderBy(v => v.Key)
				               .SelectMany(m => m.Value.Select(r => r.Message)));

				return stack;
			}
		}

		public string Title
		{
			get
			{
				string title;
				// The bool result is ignored, so the title is null when there is no titled current
				// screen.
				TryGetViewTitle(out title);
				return title;
			}
		}

		/// <summary>
		/// This is the count NavigateHome drives down, all but the overlay: the current screen, the
		/// visible dialog, a visible notification overlay and every queued screen and dialog.
		/// </summary>
		public int ViewStackCount
		{
			get
			{
				// Example: a current screen, a dialog and two waiting screens, with the
				// notification hidden, give 4.
				int viewCount = Current != null ? 1 : 0;

				if (_currentDialog != null)
				{
					viewCount++;
				}

				if (_notifications.IsVisible)
				{
					viewCount++;
				}

				foreach (var dialogMessage in _dialogMessages)
				{
					viewCount += dialogMessage.Value.Count;
				}

				foreach (var viewMessage in _messages)
				{
					viewCount += viewMessage.Value.Count;
				}

				return viewCount;
			}
		}

		public event EventHandler Closing;

		public event EventHandler InvalidateTitle;
		public event EventHandler ScreenChanged;

		/// <summary>
		/// IsBackRequired on the top message wins over everything, even a visible notification or
		/// IsBackPrevented. Otherwise a visible notification blocks back navigation, and so does
		/// IsBackPrevented on either visible message.
		/// </summary>
		private bool CanNavigateBack()
		{
			if (CurrentScreen?.IsBackRequired ?? false)
				return true;

			if (IsNotificationVisible)
				return false;

			if (_currentDialog != null || Current != null)
			{
				if (_currentDialog != null && _currentDialog.Message.IsBackPrevented)
					return false;

				if (Current != null && Current.Message.IsBackPrevented)
					return false;

				return true;
			}
			return false;
		}

		private bool CanNavigateNext()
		{
			return false;
		}

		private bool CanSelectOk()
		{
			return false;
		}

		/// <summary>
		/// Takes the first element of the first non-empty list, in the order High, Normal, Low, and
		/// removes it from that list.
		/// </summary>
		private ScreenRequest GetNextDialogMessage()
		{
			return GetNextDialogMessage(NotificationPriority.High) ?? GetNextDialogMessage(NotificationPriority.Normal) ??
			       GetNextDialogMessage(NotificationPriority.Low);
		}

		private ScreenRequest GetNextDialogMessage(NotificationPriority priority)
		{
			if (_dialogMessages[priority].Count > 0)
			{
				ScreenRequest message = _dialogMessages[priority][0];
				_dialogMessages[priority].RemoveAt(0);
				return message;
			}
			return null;
		}

		private ScreenRequest GetNextMessage()
		{
			return GetNextMessage(NotificationPriority.High) ?? GetNextMessage(NotificationPriority.Normal) ??
			       GetNextMessage(NotificationPriority.Low);
		}

		private ScreenRequest GetNextMessage(NotificationPriority priority)
		{
			if (_messages[priority].Count > 0)
			{
				ScreenRequest message = _messages[priority][0];
				_messages[priority].RemoveAt(0);
				return message;
			}
			return null;
		}

		/// <summary>
		/// If the request is the visible dialog, it is hidden and the next waiting dialog is shown.
		/// If it is waiting, it is removed. Otherwise the same-priority list is searched for a
		/// different request that wraps the same message. Returns false when nothing matched.
		/// </summary>
		private bool HideDialog(ScreenRequest screenRequest)
		{
			if (_currentDialog == null || _currentDialog.Message != screenRequest.Message)
			{
				if (!_dialogMessages[screenRequest.Message.Priority].Remove(screenRequest))
				{
					if (_dialogMessages[screenRequest.Message.Priority].Count > 0)
					{
						// If no request holds that message, FirstOrDefault gives null and the
						// Remove call below returns false unless the list holds a null entry.
						ScreenRequest replacementMessage = _dialogMessages[screenRequest.Message.Priority].FirstOrDefault(s => s.Message == screenRequest.Message);
						_logger.Warn("Found matching screen request message that came via a different screen request");
						return _dialogMessages[screenRequest.Message.Priority].Remove(replacementMessage);
					}
					_logger.WarnFormatted(
					                      "Received a hide message from {0}:{1}:{2} that wasn't found and isn't currently visible. {3} exist",
					                      screenRequest.Message, screenRequest.Message.GetHashCode(),
					                      screenRequest.Message.GetViewModelType().Name,
					                      _dialogMessages[screenRequest.Message.Priority].Count);
				}
				else
				{
					_logger.Debug("Hiding dialog message " + screenRequest.Message?.GetViewModelType().Name +
					     " that was in the back stack");
					return true;
				}
			}
			else
			{
				// This is cleared before the next dialog is shown. Otherwise ShowDialog would
				// compare the next dialog against the one being hidden and might queue it again.
				_currentDialog = null;
				_presenter.HideDialog(screenRequest);

				ScreenRequest nextRequestMessage = GetNextDialogMessage();
				if (nextRequestMessage != null)
				{
					InternalShowView(nextRequestMessage, true);
				}
				return true;
			}
			return false;
		}

		public void HideView(ScreenRequest screenRequest)
		{
			HideView(screenRequest, false);
		}

		/// <summary>
		/// With navigatingHome, a request that is neither current nor waiting counts as hidden
		/// instead of a warning, and waiting screens are drained. The finally block runs on every
		/// path, including the dialog return: it refreshes commands, raises ScreenChanged and calls
		/// OnHidden even when the result is false.
		/// </summary>
		internal bool HideView(ScreenRequest screenRequest, bool navigatingHome)
		{
			try
			{
				_logger.DebugFormatted("Received hide view request for {0} of type {1}", screenRequest.Message.GetType().Name,
				                       screenRequest.Type);
				if (screenRequest.Type == ScreenRequestType.Dialog)
					return HideDialog(screenRequest);

				bool result;
				if (Current == null || Current.Message != screenRequest.Message)
				{
					if (!_messages[screenRequest.Message.Priority].Remove(screenRequest))
					{
						if (!navigatingHome)
						{
							_logger.WarnFormatted("Received a hide message from {0}:{1} that wasn't found and isn't currently visible",
							                      screenRequest.Message, screenRequest.Message.GetViewModelType());
							result = false;
						}
						else
						{
							_logger.Info($"Hiding {screenRequest.Message} in path to navigate home");
							result = true;
						}
					}
					else
					{
						result = true;
					}
				}
				else
				{
					result = true;
					// Current is cleared before the next screen is shown, so InternalShowView
					// shows it directly and does not weigh it against the screen being hidden.
					Current = null;
					_presenter.HideView(screenRequest);

					ScreenRequest nextRequestMessage = GetNextMessage();
					// While navigating home, the queued screens above home are hidden without being
					// shown, and home, the last one queued, is shown again unless HomeIsOnStack is false.
					while (navigatingHome && nextRequestMessage != null &&
					       (!HomeIsOnStack || _messages.Values.Any(m => m.Count > 0)))
					{
						// The request was already dequeued and Current is null, so this call takes
						// the navigatingHome branch, returns true and still calls OnHidden on the
						// request.
						HideView(nextRequestMessage, true);
						nextRequestMessage = GetNextMessage();
					}

					if (nextRequestMessage != null)
					{
						InternalShowView(nextRequestMessage, true);
					}
					else
					{
						_logger.Warn("No more views to display in view host");
						// The view context is cleaned only when no screen is left to show.
						ViewContextHub.CleanViewContext(this, ViewContext.CleanOnMain);
					}
				}

				return result;
			}
			finally
			{
				InvalidateCommands();
				RaiseScreenChanged();
				screenRequest.OnHidden(this);
			}
		}

		/// <summary>
		/// isReshow becomes true whenever the message already holds a view. Exceptions are logged
		/// and rethrown. The finally block calls OnShow only if the request became the current
		/// screen or the current dialog, so a request that was only queued gets no OnShow.
		/// </summary>
		private void InternalShowView(ScreenRequest request, bool isReshow)
		{
			try
			{
				_logger.DebugFormatted("Received show view request for {0} of type {1}", request.Message.GetType().Name, request.Type);

				ViewModelBase viewModel = request.ViewModel;
				if (request.Type == ScreenRequestType.Dialog)
				{
					ShowDialog(request);
					return;
				}

				if (Current != null)
				{
					// Showing the same request, or the same message with the same view model, does
					// nothing. The finally block still calls OnShow because Current equals the
					// request.
					if (Current == request ||
					    (Current.Message == request.Message && Current.ViewModel == request.ViewModel))
					{
						_logger.Debug($"Screen {request.Message} is already visible");
						return;
					}
					// If the new request's priority value is less than or equal to the current
					// screen's, the current screen goes to the front of its list and resumes first
					// when the new one is hidden. Otherwise the new request waits at the back of
					// its list and nothing is shown.
					if (request.Message.Priority <= Current.Message.Priority)
					{
						_messages[Current.Message.Priority].Insert(0, Current);
						_logger.InfoFormatted("Replacing existing screen {0} with {1}", Current.Message.GetViewModelType().Name,
						                      viewModel.GetType().Name);
					}
					else
					{
						_messages[request.Message.Priority].Add(request);
						_logger.InfoFormatted("The current view {0} has a higher priority than {1}", Current.ViewModel,
						                      viewModel);
						return;
					}
				}
				Type viewType = _factory.GetViewType(viewModel);

				if (viewType == null)
					throw new NullReferenceException(
					                                 string.Format(
					                                               "Failed to find a view type for view model '{0}'.  Make sure type is registered or follows naming convention.",
					                                               viewModel));

				if (request.Message.View != null)
				{
					isReshow = true;
				}

				request.IsReshow = isReshow;

				// The view is built once per message and cached on it, so a reshow reuses the same
				// view instance.
				IView view = request.Message.View ?? (request.Message.View = _factory.GetView(viewType));

				if (view == null)
					throw new ArgumentNullException("viewModel",
					                                string.Format("Failed to find a view of type '{0}' for view model '{1}'", viewType,
					                                              viewModel));
				// A DataContext that is already set is kept, which lets a reused view keep its
				// view model.
				if (view.DataContext == null)
					view.DataContext = viewModel;

				object viewObj = view;

				// The presenter receives the inner view of a ViewWrapper, not the wrapper itself.
				if (view is ViewWrapper wrapper)
					viewObj = wrapper.View;

				_presenter.ShowView(viewObj, request);

				// Current is set only after the presenter call returns without throwing.
				Current = request;
			}
			catch (Exception e)
			{
				_logger.Error(e.Message, e);
				throw;
			}
			finally
			{
				InvalidateCommands();
				RaiseScreenChanged();

				if (Current == request || _currentDialog == request)
				{
					request.Message.OnShow(this, request.ViewModel, isReshow);
				}
			}
		}

		private void InvalidateCommands()
		{
			_navigateBackCommand?.RaiseCanExecuteChanged();
			_navigateNextCommand?.RaiseCanExecuteChanged();
			_selectOkCommand?.RaiseCanExecuteChanged();
		}

		private void NavigateBack()
		{
			NavigateBack(null);
		}

		/// <summary>
		/// Returns null when the view model handled the request and nothing was hidden. Returns
		/// false when there is nothing to navigate or the hide failed, and true when something was
		/// hidden. With navigatingHome, the view model's back hooks are skipped.
		/// </summary>
		private bool? NavigateBack(BackNavigationArgs args, bool navigatingHome = false)
		{
			// If nothing is visible, the front of the highest-priority waiting screen list is
			// dequeued and hidden.
			ScreenRequest currentScreenRequest = _currentDialog ?? Current ?? GetNextMessage();
			if (currentScreenRequest == null)
			{
				_logger.Warn("Nothing to navigate back on. CLOSE APP?");
				return false;
			}

			if (!navigatingHome)
			{
				IScreenViewModel screenViewModel = currentScreenRequest.ViewModel as IScreenViewModel;

				if (screenViewModel != null && screenViewModel.CanNavigateBack())
				{
					if (args == null)
						args = new BackNavigationArgs();
					screenViewModel.OnNavigateBack(args);
					if (args.Handled)
					{
						_logger.DebugFormatted("Back navigation handled by {0}", screenViewModel);
						return null;
					}
				}
			}
			return HideView(currentScreenRequest, navigatingHome);
		}

		public bool NavigateHome()
		{
			BackNavigationArgs args = new BackNavigationArgs();
			int retryCount = 0;
			// This stops at one remaining view when home stays on the stack, otherwise at none; the
			// notification overlay is not hidden by back navigation, so it is not counted.
			while (ViewStackCount - (IsNotificationVisible ? 1 : 0) > (HomeIsOnStack ? 1 : 0))
			{
				// Example: home stays on the stack and there is a current screen plus two waiting
				// screens, so the count is 3. One call hides the current screen and the first
				// waiting one, then shows the last. The count becomes 1 and the loop ends.
				bool? result = NavigateBack(args, true);
				if (result == false)
				{
					_logger.Warn("Failed to navigate back when navigating home");
					return false;
				}
				if (result == null)
				{
					retryCount++;
					_logger.Warn("Back navigation was indeterminant");
					if (retryCount > 4)
					{
						_logger.Error("Failed to navigate home");
						return false;
					}
				}
				else
					retryCount = 0;
			}
			InvalidateCommands();
			return true;
		}

		private void NavigateNext()
		{
		}

		public void NotifyClosing()
		{
			RaiseClosing();
		}

		/// <summary>
		/// A back request navigates only when CanNavigateBack allows it. Any other message only
		/// refreshes command state.
		/// </summary>
		private void OnBackNavigationRequested(BackNavigationArgs args)
		{
			if (args.IsBackNavigationRequested)
			{
				_logger.Debug("Back navigation requested");
				if (CanNavigateBack())
				{
					_logger.Debug("Navigating view host back");
					NavigateBack();
				}
			}
			else
			{
				InvalidateCommands();
			}
		}

		private void OnCurrentViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only a change to Title is forwarded as InvalidateTitle.
			if (e.PropertyName == "Title")
				RaiseInvalidateTitle();
		}

		private void OnMessageInvalidate(object sender, EventArgs e)
		{
			InvalidateCommands();
		}

		protected virtual void RaiseClosing()
		{
			Closing?.Invoke(this, EventArgs.Empty);
		}

		public virtual void RaiseInvalidateTitle()
		{
			InvalidateTitle?.Invoke(this, EventArgs.Empty);
		}

		protected virtual void RaiseScreenChanged()
		{
			ScreenChanged?.Invoke(this, EventArgs.Empty);
		}

		public void Register<TViewModel, TView>()
			where TViewModel : ViewModelBase
			where TView : IView
		{
			_factory.Register<TViewModel, TView>();
		}

		protected virtual void SelectOk()
		{
			throw new InvalidOperationException();
		}

		/// <summary>
		/// Follows the screen priority rule: the visible dialog is pushed to the front of its list
		/// when the new priority value is less than or equal, and otherwise the new dialog waits. A
		/// cached view marks the request as a reshow.
		/// </summary>
		private void ShowDialog(ScreenRequest request)
		{
			ViewModelBase viewModel = request.ViewModel;

			if (_currentDialog != null)
			{
				if (request.Message.Priority <= _currentDialog.Message.Priority)
				{
					_dialogMessages[_currentDialog.Message.Priority].Insert(0, _currentDialog);
					_logger.InfoFormatted("Replacing existing overlay {0}:{1} with {2}:{3}", _currentDialog.Message.GetViewModelType(),
					                      _currentDialog.Message.GetHashCode(), viewModel.GetType(), request.Message.GetHashCode());
				}
				else
				{
					_logger.InfoFormatted("The current dialog {0} has a higher priority than {1}", _currentDialog.ViewModel, viewModel);
					_dialogMessages[request.Message.Priority].Add(request);
					return;
				}
			}

			IView view;

			if (request.Message.View == null)
			{
				Type viewType = _factory.GetViewType(viewModel);

				if (viewType == null)
					throw new NullReferenceException(
					                                 string.Format(
					                                               "Failed to find a view type for view model '{0}'.  Make sure type is registered or follows naming convention.",
					                                               viewModel));

				view = request.Message.View = _factory.GetView(viewType);
			}
			else
			{
				view = request.Message.View;
				request.IsReshow = true;
			}

			if (view.DataContext == null)
				view.DataContext = viewModel;

			object viewPresented = view;

			if (view is ViewWrapper wrapper)
				viewPresented = wrapper.View;

			_presenter.ShowDialog(viewPresented, request);

			_currentDialog = request;
		}

		public void ShowView(ScreenRequest request)
		{
			// The view model is required here because InternalShowView resolves the view type from
			// it.
			if (request.ViewModel == null)
				throw new InvalidOperationException("Viewmodel must be set on screen request before calling show view");
			InternalShowView(request, false);
		}

		/// <summary>
		/// Reads the title only from the current screen's view model, never from a dialog. So a
		/// visible dialog or notification alone gives true for HasView but false with a null title
		/// here.
		/// </summary>
		public bool TryGetViewTitle(out string title)
		{
			if (!HasView)
			{
				title = null;
				return false;
			}
			ITitledScreenViewModel screenViewModel = Current?.ViewModel as ITitledScreenViewModel;
			if (screenViewModel != null)
			{
				title = screenViewModel.Title;
				return true;
			}
			title = null;
			return false;
		}

		private void WhenNotificationVisibilityChanges(object sender, EventArgs e)
		{
			if (_notifications.IsVisible)
			{
				// A new view is built each time the notification becomes visible. Hiding clears
				// the content instead of keeping the view.
				Type viewType = _factory.GetViewType(_notifications);
				IView view = _factory.GetView(viewType);
				view.DataContext = _notifications;
				_presenter.NotificationContent = view;
			}
			else
				_presenter.NotificationContent = null;

			RaiseScreenChanged();
			InvalidateCommands();
		}
	}
}
