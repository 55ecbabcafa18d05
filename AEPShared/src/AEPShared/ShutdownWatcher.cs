/*
 * Signals the end of the Windows session. Each instance subscribes to SystemEvents.SessionEnded on
 * construction; when the event fires, it sets IsShuttingDown and passes the event on to
 * OnShuttingDown.
 */
using Microsoft.Win32;
using System;

namespace AEPShared
{
    public class ShutdownWatcher
    {
        public static readonly ShutdownWatcher Instance = new ShutdownWatcher();

        public bool IsShuttingDown { get; private set; } = false;

        public EventHandler OnShuttingDown { get; set; }


        public ShutdownWatcher()
        {
            SystemEvents.SessionEnded += OnSessionEnded;
        }

        ~ShutdownWatcher()
        {
            SystemEvents.SessionEnded -= OnSessionEnded;
        }

        private void OnSessionEnded(object sender, SessionEndedEventArgs e)
        {
            // The flag is set before the handler runs, so code that the handler calls already sees
            // true.
            IsShuttingDown = true;

            OnShuttingDown?.Invoke(sender, e);
        }
    }
}
