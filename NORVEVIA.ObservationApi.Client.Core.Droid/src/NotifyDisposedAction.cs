/*
 * Runs a supplied delegate each time NotifyDisposed is called. Instances come from Create or from
 * subclasses, since the constructor is protected; a null action throws ArgumentNullException at
 * creation.
 */
using System;
using NORVEVIA.ObservationApi.Client.Core.Logging;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public class NotifyDisposedAction : INotifyDisposed
    {
        private readonly Action _action;

        protected NotifyDisposedAction(Action action)
        {
            _action = action ?? throw new ArgumentNullException(nameof(action));
        }

        public void NotifyDisposed()
        {
            _action();
        }

        public static INotifyDisposed Create(Action action)
        {
            return new NotifyDisposedAction(action);
        }
    }
}
