/*
 * Shows an exception in a modal WPF message box with a stop icon. The text lists the title, the
 * message, the first inner exception's message and the stack trace.
 */
using System;
using System.Windows;

namespace Telvatec.Syretia.Infrastructure.DiMappings
{
    internal static class SharedServices
    {
        internal static void DisplayException(Exception e, string title)
        {
            if (e == null)
                return;

            if (title == null)
                title = string.Empty;

            // For example, title "Fatal exception" with message "boom" starts the text as "Fatal
            // exception:\r\n---\r\nboom\r\n". Inner exceptions deeper than the first are not
            // shown.
            string formattedMessage = title + ":\r\n---\r\n" +
                                        e.Message + "\r\n";

            if (e.InnerException != null)
            {
                formattedMessage += "\r\nInner Exception:\r\n---\r\n" +
                                        e.InnerException.Message + "\r\n";
            }

            if (e.StackTrace != null)
            {
                formattedMessage += "\r\nStack Trace:\r\n---\r\n" +
                                        e.StackTrace + "\r\n";
            }

            MessageBox.Show(formattedMessage, title, MessageBoxButton.OK, MessageBoxImage.Hand);
        }
    }
}
