/*
 * Applies access rights from IUiAccessLogic to an element named by AffectedElementName. The rights
 * can hide it, collapse it, disable it or strip its command. While no access definition is
 * available, the default status for that name is applied. Once a definition is available, the
 * status is applied when the element is initialized. Each later DefinitionLoaded applies it again
 * and re-enables the element first. While the element is inaccessible, any change to IsEnabled is
 * forced back to false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.Infrastructure;
using Telvatec.Syretia.Logic;


namespace Telvatec.Syretia.Ui.InfraConvertWpf.Behavior
{
	public class UiAccessBehavior : Behavior<FrameworkElement>
	{
		/// <summary>
		/// Resolved once from IocKernel on first use and shared by every instance.
		/// </summary>
		private static IUiAccessLogic _accessLogic;
		/// <summary>
		/// Starts true, so SetIsDisabled has no effect until SetUiAccess denies access.
		/// </summary>
		private bool _isAccessible;

		private static IUiAccessLogic AccessLogic => _accessLogic ?? (_accessLogic = IocKernel.Get<IUiAccessLogic>());

		/// <summary>
		/// Set on the first availability of the definition. Later calls to RegisterLoadedEvent then
		/// take the re-apply branch.
		/// </summary>
		private bool _isInitializedEventRegistered;

		public UiAccessBehavior()
		{
			_isAccessible = true;
		}

		public string AffectedElementName { get; set; }
		/// <summary>
		/// Replaces a status only when the logic returned something other than AccessGranted.
		/// </summary>
		public AccessStatus? AlwaysSetStatus { get; set; }

		protected override void OnAttached()
		{
			base.OnAttached();

			AssociatedObject.IsEnabledChanged += AssociatedObjectOnIsEnabledChanged;
			RegisterLoadedEvent();
			// This subscription comes after RegisterLoadedEvent. If the definition is already
			// available at attach, the unsubscribe inside that call has nothing to remove and this
			// subscription stays. A later DefinitionLoaded then reaches the re-apply branch.
			AccessLogic.DefinitionLoaded += AccessLogicOnDefinitionLoaded;
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();

			AssociatedObject.IsEnabledChanged -= AssociatedObjectOnIsEnabledChanged;
			AssociatedObject.Initialized -= AssociatedObjectOnInitialized;
			AccessLogic.DefinitionLoaded -= AccessLogicOnDefinitionLoaded;
			_isInitializedEventRegistered = false;
		}

		private void AssociatedObjectOnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			SetIsDisabled();
		}

		private void AssociatedObjectOnInitialized(object sender, EventArgs e)
		{
			SetUiAccess(sender as FrameworkElement);
		}

		private void AccessLogicOnDefinitionLoaded()
		{
			RegisterLoadedEvent();
		}

		private void SetIsDisabled()
		{
			if (!_isAccessible)
			{
				AssociatedObject.IsEnabled = false;
			}
		}

		private void RegisterLoadedEvent()
		{
			if (AccessLogic.IsDefinitionAvailable)
			{
				if (_isInitializedEventRegistered)
				{
					SetUiAccess(AssociatedObject);
          // Re-enables the element, undoing a Denied default. If the element is still
          // inaccessible, the change raises IsEnabledChanged and SetIsDisabled turns it off again.
          AssociatedObject.IsEnabled = true;
					return;
				}

				AccessLogic.DefinitionLoaded -= AccessLogicOnDefinitionLoaded;
				_isInitializedEventRegistered = true;
				// On the first availability the status is applied when the element raises
				// Initialized, or at once when the element is already initialized.
				AssociatedObject.Initialized += AssociatedObjectOnInitialized;
				if (AssociatedObject.IsInitialized)
				{
					SetUiAccess(AssociatedObject);
					AssociatedObject.IsEnabled = true;
				}
			}
			else
			{
				// Statuses other than Collapsed, Hidden and Denied leave the element as it is.
				var defaultAccessStatus = AccessLogic.DefaultAccessStatus(AffectedElementName);

				switch (defaultAccessStatus)
				{
          default:
						return;
					case AccessStatus.Collapsed:
						AssociatedObject.Visibility = Visibility.Collapsed;
						return;
					case AccessStatus.Hidden:
						AssociatedObject.Visibility = Visibility.Hidden;
						return;
					case AccessStatus.Denied:
						AssociatedObject.IsEnabled = false;
						return;
				}
			}
		}

		private void SetUiAccess(FrameworkElement frameworkElement)
		{
			if (frameworkElement == null)
			{
				throw new ArgumentNullException("frameworkElement");
			}

			if (string.IsNullOrEmpty(AffectedElementName))
			{
				// Thrown whenever the name is null or empty at the moment the status is applied.
				throw new ArgumentException("Developer error: must provide an AffectedElementName");
			}

			var accessStatus = AccessLogic.GetVisualStatusFor(AffectedElementName);

			_isAccessible = accessStatus == AccessStatus.AccessGranted;

			if (!_isAccessible)
			{
				if (AlwaysSetStatus.HasValue)
				{
					accessStatus = AlwaysSetStatus.Value;
					_isAccessible = accessStatus == AccessStatus.AccessGranted;
				}
			}

			SetIsDisabled();

			// Any status other than Collapsed or Hidden, including Denied, makes the element
			// visible.
			switch (accessStatus)
			{
				case AccessStatus.Collapsed:
					frameworkElement.Visibility = Visibility.Collapsed;
					break;
				case AccessStatus.Hidden:
					frameworkElement.Visibility = Visibility.Hidden;
					break;
				default:
					frameworkElement.Visibility = Visibility.Visible;
					break;
			}

			// For inaccessible buttons and menu items, the Command is cleared so they cannot
			// execute it.
			if (!_isAccessible)
			{
				var buttonBase = frameworkElement as ButtonBase;
				if (buttonBase != null)
				{
					buttonBase.Command = null;
				}

				var menuItem = frameworkElement as MenuItem;
				if (menuItem != null)
				{
					menuItem.Command = null;
				}
			}
		}
	}
}
