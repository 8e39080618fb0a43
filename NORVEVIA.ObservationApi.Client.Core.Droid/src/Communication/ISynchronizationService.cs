/*
 * Declares the backend synchronisation contract: sign-in, fetching service information for a user,
 * full synchronisation, refreshing local data and a liveness check. Synchronize and
 * UpdateLocalData take a progress dialog, user and session ids and a CancellationToken, so a long
 * run can report progress and can be cancelled.
 */
using System.Threading;
using System.Threading.Tasks;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Translations;

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
    public interface ISynchronizationService
    {
        Task<SignInServiceResult> Signin (string username, string password);
        Task<GetServiceInformationResult> UpdateServiceInformation (string userId);
        Task<SynchronizeResult> Synchronize(ISynchronisationDialog synchronisationDialog, string userId, string sessionId, CancellationToken cancellationToken);
        Task UpdateLocalData(ISynchronisationDialog synchronisationDialog, string userId, string sessionId, CancellationToken cancellationToken);
        Task<IsAliveResult> CheckIfBackendIsAlive();
        void CheckServiceInformationVersion();
    }
}
