/*
 * Declares a disposable progress dialog for synchronisation. UpdateMessage takes a composite
 * format string with arguments, and a separate call shows the cancellation text.
 */
using System;
using NORVEVIA.ObservationApi.Client.Core.Translations;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces
{
    public interface ISynchronisationDialog : IDisposable
    {
        void UpdateMessage(string format, params object[] args);
        void SetCancelRequestedMessage(string cancellingText);
    }
}
