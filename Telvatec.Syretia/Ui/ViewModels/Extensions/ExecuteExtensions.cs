using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Telvatec.Syretia.Ui.ViewModels.Extensions
{
    /// <summary>
    /// Stellt Erweiterungsmethoden für die Ausführung bestimmter Aktionen
    /// im UI-Thread bereit.
    /// </summary>
    public static class ExecuteExtensions
    {
        /// <summary>
        /// Führt die an den Aufruf übergebene Aktion im UI-Thread aus.
        /// </summary>
        /// <remarks>
        /// Sollte die Ausführung bereits im UI-Thread erfolgen, wird die Ausführung synchron aufgerufen.
        /// In allen anderen Fällen wird die Ausführung im UI-Thread synchronisiert.
        /// </remarks>
        public static void ExecuteDispatched(Action action, DispatcherPriority dispatcherPriority = DispatcherPriority.Normal)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // Application.Current must exist; on the UI thread the action runs inline, otherwise
            // Invoke blocks until the UI thread has run it.
            if (Application.Current.CheckAccess())
            {
                action();
            }
            else
            {
                Application.Current.Dispatcher.Invoke(action, dispatcherPriority);
            }
        }

        /// <summary>
        /// Führt die an den Aufruf übergebene Aktion im UI-Thread aus.
        /// </summary>
        /// <remarks>
        /// Sollte die Ausführung bereits im UI-Thread erfolgen, wird die Ausführung synchron abgearbeitet.
        /// In allen anderen Fällen wird die Ausführung asynchron im UI-Thread ausgeführt.
        /// </remarks>
        public static async Task ExecuteAsyncDispatched(Action action, DispatcherPriority dispatcherPriority = DispatcherPriority.Normal)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // On the UI thread the action has completed before the returned task; from another
            // thread the task completes once the dispatcher has run it.
            if (Application.Current.CheckAccess())
            {
                action();
            }
            else
            {
                await Application.Current.Dispatcher.InvokeAsync(action, dispatcherPriority);
            }
        }
    }
}
