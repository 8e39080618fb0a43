/*
 * Keeps a device's local SQLite database in step with the observation API backend: online sign-in
 * with offline fallback against a saved password, refresh and check of service information, upload
 * of local changes, photos and finished sheets, and download of the backend's data. Every step
 * opens its own short-lived DbContext, while static helpers such as ApiVersions and
 * UserPasswordKeychain keep state across calls. Service information must be refreshed before the
 * version check and before downloading, because both read what the refresh stored. Uploads replace
 * temporary ids with server ids, and UpdateLocalData writes all downloaded data in one
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


using NORVEVIA.ObservationApi.Client.Core.Analytics;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Models.Mapping;
using NORVEVIA.ObservationApi.Client.Core.Translations;

using AutoMapper;

using DbContextException = NORVEVIA.ObservationApi.Client.Core.Database.DbContextException;

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
    /// <summary>
    /// Holds three dependencies from the constructor and no mutable state of its own besides the
    /// mapper. Every database access opens a new context from DbContextFactory and disposes it at
    /// the end of a using block. The virtual members (CheckETagOnUpdate, ExecuteSignin, the client
    /// factories, CreateObservationApiFacade and CreatePostItemPropertyPhotoRequest) are the points
    /// where a subclass can change behaviour without touching the synchronization flow.
    /// </summary>
    public class SynchronizationService : ISynchronizationService
    {
        #region fields

        /// <summary>
        /// One logger for the whole class, shared by every instance and by the static Process*
        /// helpers. Messages are passed as callbacks that receive the formatting function.
        /// </summary>
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();


        /// <summary>
        /// Converts in both directions: FromDto turns the signed-in user and every downloaded
        /// resource into local models, and ToDto turns local property values into request values.
        /// One instance is created per service and reused for every call.
        /// </summary>
        public DtoMapper DtoMapper { get; } = new DtoMapper();


        /// <summary>
        /// Check eTag on updates
        /// </summary>
        protected virtual bool CheckETagOnUpdate
        {
            get
            {
                // Passed as the second argument of every dbContext.Update call in the
                // insert-or-update helpers below. With false here, only a subclass that overrides
                // this property makes those updates compare ETags.
                return false;
            }
        }

        #endregion

        #region constructor

        /// <summary>
        /// All three dependencies are required. A null argument throws ArgumentNullException at
        /// once, so the other members use these properties without null checks.
        /// </summary>
        public SynchronizationService(IObservationApiSettings settings, IDbContextFactory dbContextFactory, IFileSystem fileSystem)
        {
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
            DbContextFactory = dbContextFactory ?? throw new ArgumentNullException(nameof(dbContextFactory));
            FileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        #endregion

        #region properties

        /// <summary>
        /// Source of every DbContext in this class. Each use is wrapped in a using block, so no
        /// context outlives the step that opened it.
        /// </summary>
        protected IDbContextFactory DbContextFactory { get; }

        /// <summary>
        /// Used to read photo files for upload and, through DeletePhotoFileFunction, to delete
        /// photo files when the context removes photos or sheets.
        /// </summary>
        protected IFileSystem FileSystem { get; }

        /// <summary>
        /// Supplies backend address, timeout, API key, online state, upload section sizes, photo
        /// directory and feature switches. It is public, so callers can read the same settings the
        /// service uses.
        /// </summary>
        public IObservationApiSettings Settings { get; }

        #endregion

        #region public methods

        /// <summary>
        /// When the device is offline this returns not-alive without a request. Exceptions also
        /// return not-alive; they are logged as errors only while the device is online.
        /// </summary>
        public async Task<IsAliveResult> CheckIfBackendIsAlive()
        {

            // Checked before any client is built, so an offline device makes no request at all and
            // gets a result whose IsAlive is false.
            if (!Settings.IsOnline)
            {
                return new IsAliveResult { IsAlive = false };
            }

            try
            {
                // A new facade is created for each call through the overridable factory method.
                var facade = CreateObservationApiFacade();

                // The unauthenticated client is used because this check can run before anyone is
                // signed in. Creating it validates the backend URI first, so if validation throws,
                // the catch below turns that into a not-alive result.
                var crc = CreateUnauthenticatedHttpClientFactory(Settings.BackendUri, Settings.ConnectionTimeout, Settings.ApiKey);

                // The facade's result is returned as it is, so its Unauthorized flag reaches the
                // callers, which test it before IsAlive.
                var isAliveResult = await facade.IsAlive(crc);

                return isAliveResult;
            }
            catch (Exception ex)
            {
                // IsOnline is read again here because connectivity can change during the request;
                // a failure after the device went offline is logged only as a warning.
                if (Settings.IsOnline)
                {
                    Log.Error((m) => m("Exception occured during IsAlive"), ex);
                }
                else
                {
                    Log.Warn((m) => m("Exception occured during IsAlive. Device is not online"), ex);
                }

                return new IsAliveResult { IsAlive = false };
            }
        }

        /// <summary>
        /// The userId parameter is not used. Its result is Ok only when the backend is alive, the
        /// service information was saved and the API version passed the check.
        /// </summary>
        public virtual async Task<GetServiceInformationResult> UpdateServiceInformation(string userId)
        {
            // Holds the error text of the step that failed; it stays empty on the success path.
            var signInText = "";

            // On an offline device this returns not-alive without a request, and the method falls
            // through to the unreachable message at the end.
            var isAliveResult = await CheckIfBackendIsAlive();

            // Unauthorized is checked before IsAlive, because it means the app link or API key was
            // rejected.
            if (isAliveResult.Unauthorized)
            {
                return new GetServiceInformationResult
                {
                    ErrorMessage = "Invalid app link.\nPlease request a new app link",
                };
            }

            // Only a reachable backend gets the refresh and version check; any other result skips
            // to the generic unreachable message below.
            if (isAliveResult.IsAlive)
            {

                try
                {
                    // Calls the private parameterless overload, which stores the response and
                    // resets the cached API version; any failure there arrives already wrapped in
                    // SynchronisationServiceException.
                    await UpdateServiceInformation();
                }
                catch (Exception ex)
                {
                    Log.Error((m) => m("Unable to update service information during login"), ex);

                    signInText = "Unable to update service information. Please try again.";

                    return new GetServiceInformationResult
                    {
                        ErrorMessage = signInText,
                    };

                }

                /////////////////////////////////        
                // Check service information
                /////////////////////////////////        
                try
                {
                    // The version check must follow the refresh, because it reads the service
                    // information that the refresh has just stored.
                    CheckServiceInformationVersion();
                }
                catch (Exception ex)
                {

                    Log.Error((m) => m("API version doesn't match"), ex);

                    // The exception text becomes the user message, for example "Backend API
                    // version is not supported" from CheckServiceInformationVersion.
                    signInText = ex.Message;

                    return new GetServiceInformationResult
                    {
                        ErrorMessage = signInText,
                    };

                }

                // Ok is set only here, after both the refresh and the version check have
                // succeeded.
                return new GetServiceInformationResult
                {
                    Ok = true
                };
            }

            /////////////////////////////////        
            // Backend unreachable
            /////////////////////////////////        

            return new GetServiceInformationResult
            {
                ErrorMessage = "Backend is unreachable, or device has no network connection",
            };

        }

        /// <summary>
        /// Online sign-in is tried first. Only a network or server failure falls through to the
        /// offline check; a wrong password reported online returns at once.
        /// </summary>
        public virtual async Task<SignInServiceResult> Signin(string username, string password)
        {
            //Setting a result text
            var error = "";

            /////////////////////////////////
            // Check if we can connect to the backend
            /////////////////////////////////
            var isAliveResult = await CheckIfBackendIsAlive();

            // An unauthorized result stops sign-in before the credentials are used at all, neither
            // online nor against the local copy.
            if (isAliveResult.Unauthorized)
            {
                return new SignInServiceResult
                {
                    User = null,
                    ErrorMessage = "Invalid app link.\nPlease request a new app link",
                };
            }


            /////////////////////////////////
            // Prepare data
            /////////////////////////////////
            username = username.Trim();
            // Both values are trimmed before either attempt, so the online request, the password
            // saved to the keychain and the offline lookup all use the same trimmed strings. A
            // null username or password throws a NullReferenceException here.
            password = password.Trim();


            // When the backend is not alive the whole online block is skipped and error stays
            // empty, so the offline block alone decides the result.
            if (isAliveResult.IsAlive)
            {
                /////////////////////////////////
                // Check (update) service information
                /////////////////////////////////
                try
                {
                    // The same refresh as in the public UpdateServiceInformation; a failure ends
                    // sign-in here without falling back to offline sign-in.
                    await UpdateServiceInformation();
                }
                catch (Exception ex)
                {
                    Log.Error((m) => m("Unable to update service information during login"), ex);

                    error = "Unable to update service information. Please try again.";

                    return new SignInServiceResult
                    {
                        User = null,
                        ErrorMessage = error,
                    };
                }


                /////////////////////////////////        
                // Check service information
                /////////////////////////////////        
                try
                {
                    // A version mismatch also ends sign-in at once, without trying the locally
                    // stored credentials.
                    CheckServiceInformationVersion();
                }
                catch (Exception ex)
                {

                    Log.Error((m) => m("API version doesn't match"), ex);

                    error = ex.Message;

                    return new SignInServiceResult
                    {
                        User = null,
                        ErrorMessage = error,
                    };

                }

                try
                {
                    // Try to sign in online
                    var user = await SigninOnline(username, password);
                    // A null user from the server means the credentials were rejected.
                    if (user != null)
                    {
                        // Login analytics go to the default context of the context manager
                        // singleton; the login type tells online and offline sign-ins apart.
                        ObservationApiContextManager.Instance.GetDefaultContext().AnalyticsHelper.TrackEvent
                        (
                            AnalyticsConstants.Events.Login.Name,
                            new Dictionary<string, string>
                            {
                                { AnalyticsConstants.Events.Login.Type, AnalyticsConstants.Events.Login.TypeOnline }
                            }
                        );

                        // SigninOnline has already saved the password and stored the user, so a
                        // later offline sign-in can accept these credentials.
                        return new SignInServiceResult
                        {
                            User = user
                        };

                    }
                    else
                    {
                        // Invalid username/password combination
                        var message = "Invalid username/password";


                        // Logged at debug level, while the connection failures below are logged as
                        // errors.
                        Log.Debug((m) => m("(Server) {0}", message));

                        // The server's rejection is returned directly; the locally stored password
                        // is not consulted, so an old local password cannot override it.
                        return new SignInServiceResult
                        {
                            User = null,
                            FailedOnline = true,
                            ErrorMessage = message
                        };
                    }
                }
                catch (AggregateException ex)
                {
                    // Flatten yields an AggregateException, so its message is the combined
                    // message, not that of the innermost cause.
                    var innerException = ex.Flatten();

                    Log.Error((m) => m("Unable to sign-in online."), innerException);

                    // The message is kept in error, which both marks that the online attempt
                    // failed and later becomes part of the returned message; control then
                    // continues to the offline block.
                    error = innerException.Message + "\nPlease check your connection settings.";
                    // => online sign-in failed, try offline sign-in
                }
                catch (Exception ex)
                {
                    Log.Error((m) => m("Unable to sign-in online."), ex);

                    // Any other exception is handled in the same way as the aggregate case, and
                    // sign-in continues with the offline check.
                    error = ex.Message + "\nPlease check your connection settings.";
                    // => online sign-in failed, try offline sign-in
                }
            }


            /////////////////////////////////
            // Try to sign in offline
            /////////////////////////////////
            using (var ctx = DbContextFactory.Create())
            {
                // Try to find user
                var user = ctx.Find<User>(x => x.Username == username);
                // A local user row is what SigninOnline stores after a successful online sign-in;
                // without one there is no saved password to compare.
                if (user != null)
                {
                    // Compares against the password saved under this user id by SigninOnline.
                    var isPasswordValid = await UserPasswordKeychain.ComparePassword(user.UserId, password);

                    if (isPasswordValid)
                    {
                        var signInServiceResult = new SignInServiceResult
                        {
                            User = user
                        };

                        // When the online attempt failed, offline success still returns the user
                        // but also carries the online error.
                        if (!String.IsNullOrEmpty(error))
                        {
                            signInServiceResult.FailedOnline = true;
                            // Example: an online failure with message "X" gives "Error signing in
                            // online: X\nPlease check your connection settings.", while User is
                            // still set.
                            signInServiceResult.ErrorMessage = "Error signing in online: " + error;
                        }

                        // Tracked as an offline login even when an online attempt ran first and
                        // failed.
                        ObservationApiContextManager.Instance.GetDefaultContext().AnalyticsHelper.TrackEvent
                        (
                            AnalyticsConstants.Events.Login.Name,
                            new Dictionary<string, string>
                            {
                                { AnalyticsConstants.Events.Login.Type, AnalyticsConstants.Events.Login.TypeOffline }
                            }
                        );

                        return signInServiceResult;
                    }
                    else
                    {
                        Log.Debug((m) => m("(Local) Invalid username/password."));
                        // A wrong local password returns at once with a hint to sign in online;
                        // any online error recorded before is dropped from this message.
                        return new SignInServiceResult
                        {
                            User = null,
                            ErrorMessage = "Unknown username/password combination.\nPlease try to sign in online",
                        };
                    }
                }
                else
                {
                    // The offline hint is given only when no online error exists and the device is
                    // offline.
                    if (!Settings.IsOnline && String.IsNullOrEmpty(error))
                    {
                        error = "Unknown username/password combination.\nPlease try to sign in online";
                    }
                }
            }

            // When no specific error was recorded, a generic message is used, with a note added
            // when the backend is not reachable.
            if (String.IsNullOrEmpty(error))
            {
                error = "Unable to validate username/password.";
                // Example: the device reports online, the backend does not answer and the user is
                // unknown locally; error is still empty, so the result reads "Unable to validate
                // username/password." followed by the no-internet note.
                if (!isAliveResult.IsAlive)
                {
                    error += "\n\nNo internet connection available.";
                }
            }

            // Return null, because the username or password is incorrect
            return new SignInServiceResult
            {
                User = null,
                ErrorMessage = error,
            };

        }

        /// <summary>
        /// Turns the boolean from the static ApiVersions check into an ApplicationException whose
        /// message the sign-in and refresh methods show to the user unchanged.
        /// </summary>
        public void CheckServiceInformationVersion()
        {
            // The check runs against the service information stored most recently; it throws on
            // mismatch and does not return false.
            if (!ApiVersions.CheckServiceInformationVersion())
            {
                throw new System.ApplicationException("Backend API version is not supported");
            }
        }

        /// <summary>
        /// Log-in online or returns null
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        private async Task<User> SigninOnline(string username, string password)
        {
            // ExecuteSignin is virtual, so a subclass can replace the HTTP request; a null DTO
            // from it is treated as rejected credentials.
            var user = await ExecuteSignin(username, password);

            if (user == null)
            {
                return null;
            }

            // The password is saved and the user stored only after a successful online sign-in, so
            // offline sign-in later accepts these credentials.
            var mappedUser = DtoMapper.FromDto(user);

            // The password is saved before the user row is written; if saving throws, the
            // exception reaches the catch blocks in Signin, which then try offline sign-in.
            await UserPasswordKeychain.SavePassword(mappedUser.UserId, password);

            using (var ctx = DbContextFactory.Create())
            {
                // InsertOrReplace lets a repeated sign-in of the same user overwrite the stored
                // row with the same key instead of failing.
                ctx.InsertOrReplace(mappedUser);
                ctx.Commit();
            }

            // The mapped model, not the DTO, is returned, so Signin hands out the same object that
            // was stored.
            return mappedUser;
        }

        /// <summary>
        /// Fetches service information with the unauthenticated client and stores it. Sign-in, the
        /// public refresh and UpdateLocalData all rely on it throwing on failure rather than
        /// returning a flag.
        /// </summary>
        private async Task UpdateServiceInformation()
        {
            try
            {
                var facade = CreateObservationApiFacade();

                // The client is disposed when this block ends, after the response has been stored.
                using (var crc = CreateUnauthenticatedHttpClientFactory(Settings.BackendUri, Settings.ConnectionTimeout, Settings.ApiKey))
                {
                    var serviceInformation = await facade.ServiceInformation(crc);

                    if (serviceInformation == null)
                    {
                        throw new ApplicationException("service information not recieved");
                    }

                    using (var ctx = DbContextFactory.Create())
                    {
                        // The cached API version is reset before the new service information is
                        // stored, so later version checks read the fresh data.
                        ApiVersions.ResetApiVersion();

                        // Commit makes the stored information visible to later contexts, such as
                        // the one that reads the bulk download feature flag.
                        ctx.UpdateServiceInformation(serviceInformation);
                        ctx.Commit();

                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Example: a failure with message "T" gives "unable to update service information:
                // 'T'." as log text and as the wrapped exception's message.
                var errorMessage = $"unable to update service information: '{ex.Message}'.";

                Log.Error((m) => m(errorMessage), ex);

                // Every failure, including a null response, is rethrown wrapped and carries the
                // original message.
                throw new SynchronisationServiceException(errorMessage, ex);
            }
        }

        #endregion

        #region protected virtual methods
        /// <summary>
        /// Asks the server for the current user with basic authentication built from the typed
        /// credentials, not from stored ones. The facade's result, which may be null, is returned
        /// unchanged; the method is virtual, so a subclass can replace the request.
        /// </summary>
        protected virtual async Task<NORVEVIA.ObservationApiV3.DataTransferObjects.User> ExecuteSignin(string username, string password)
        {
            var facade = CreateObservationApiFacade();

            // The client is disposed once the request has completed.
            using (var crc = new BasicHttpAuthenticationHttpClientFactory(Settings.BackendUri, Settings.ConnectionTimeout, username, password, Settings.ApiKey))
            {
                var user = await facade.CurrentUser(crc);

                return user;
            }
        }

        /// <summary>
        /// Sends every pending property-value group in one request. After the response, server
        /// errors are recorded first and the id mappings are applied second, both in one context.
        /// </summary>
        private async Task UploadPropertyValueGroups(UploadArgs args)
        {
            var propertyValueGroups = GetPropertyValueGroupsToUpload(args.UserId);
            // An empty list returns before any dialog message or request.
            if (!propertyValueGroups.Any()) { return; }

            var postPropertyValueGroupsRequest = CreatePostPropertyValueGroupsRequest(propertyValueGroups);

            args.SynchronisationDialog.UpdateMessage("Uploading property-value-groups...");

            // One request for all groups: there is no sectioning and no cancellation check inside
            // this method.
            var postPropertyValueGroupsResponse = await args.Facade.PropertyValueGroups(args.CreateRestClient, postPropertyValueGroupsRequest);

            using (var ctx = DbContextFactory.Create())
            {
                args.SynchronisationDialog.UpdateMessage("Processing server response...");

                // Errors flagged for the user are stored with entity type PropertyValueGroup for
                // the message built at the end of Synchronize.
                ProcessPropertyValueGroupErrors(ctx, postPropertyValueGroupsResponse.Errors, args.UserId);

                // Each mapping re-keys a group from its temporary id to the id the server
                // assigned.
                ProcessPropertyValueGroupIdMappings(ctx, postPropertyValueGroupsResponse.IdMappings);
            }

        }
        /// <summary>
        /// Follows the same pattern as the group upload, but each location also needs its trial id,
        /// which GetLocationsToUpload reads from the TrialLocation rows and returns as a map.
        /// </summary>
        private async Task UploadLocations(UploadArgs args)
        {
            var locations = GetLocationsToUpload(args.UserId, out var locationTrialIdMap);
            if (!locations.Any()) { return; }

            var locationIds = locations.Select(l => l.LocationId).ToArray();

            // The map is keyed by location id, and the request builder looks every location up in
            // it, so each location is sent with exactly one trial id.
            var postLocationsRequest = CreatePostLocationsRequest(locations, locationTrialIdMap);

            args.SynchronisationDialog.UpdateMessage("Uploading locations...");

            // A failing request throws out of this method and out of Synchronize; nothing of this
            // step is recorded locally then.
            var postLocationsResponse = await args.Facade.Locations(args.CreateRestClient, postLocationsRequest);

            using (var ctx = DbContextFactory.Create())
            {
                args.SynchronisationDialog.UpdateMessage("Processing server response...");

                // Errors are stored with entity type Location.
                ProcessLocationErrors(ctx, postLocationsResponse.Errors, args.UserId);

                ProcessLocationIdMappings(ctx, postLocationsResponse.IdMappings);
            }

        }

        /// <summary>
        /// Runs first in Synchronize. Owners are sent in one request, each with its trial id taken
        /// from the TrialLocationOwner rows.
        /// </summary>
        private async Task UploadLocationOwners(UploadArgs args)
        {
            var locationOwners = GetLocationOwnersToUpload(args.UserId, out var locationOwnerTrialIdMap);
            if (!locationOwners.Any()) { return; }

            var locationOwnerIds = locationOwners.Select(l => l.LocationOwnerId).ToArray();

            var postLocationOwnersRequest = CreatePostLocationOwnersRequest(locationOwners, locationOwnerTrialIdMap);

            args.SynchronisationDialog.UpdateMessage("Uploading location owners...");

            // A single request for all owners, followed by error and id-mapping processing in one
            // context.
            var postLocationOwnersResponse = await args.Facade.LocationOwners(args.CreateRestClient, postLocationOwnersRequest);

            using (var ctx = DbContextFactory.Create())
            {
                args.SynchronisationDialog.UpdateMessage("Processing server response...");

                ProcessLocationOwnerErrors(ctx, postLocationOwnersResponse.Errors, args.UserId);

                ProcessLocationOwnerIdMappings(ctx, postLocationOwnersResponse.IdMappings);
            }

        }

        /// <summary>
        /// Sheets go in one request; errors are stored with entity type Sheet and the mappings
        /// re-key sheets to server ids.
        /// </summary>
        private async Task UploadSheets(UploadArgs args)
        {
            var sheets = GetSheetsToUpload(args.UserId);
            if (!sheets.Any()) { return; }

            var postSheetsRequest = CreatePostSheetsRequest(sheets);

            args.SynchronisationDialog.UpdateMessage("Uploading sheets...");

            // Any exception from the facade propagates and aborts the rest of Synchronize.
            var postSheetsResponse = await args.Facade.Sheets(args.CreateRestClient, postSheetsRequest);

            using (var ctx = DbContextFactory.Create())
            {
                args.SynchronisationDialog.UpdateMessage("Processing server response...");

                ProcessSheetErrors(ctx, postSheetsResponse.Errors, args.UserId);

                ProcessSheetIdMappings(ctx, postSheetsResponse.IdMappings);
            }

        }

        /// <summary>
        /// Sends items in sections of at most Settings.MaxNumberOfItemsToUpload, each section as
        /// one part of a multi-part session. Errors and mappings are processed after each section
        /// in their own context, and the local change flags are recomputed once at the end.
        /// </summary>
        private async Task UploadItems(UploadArgs args)
        {
            // The trial id map covers all items, not just one section, so each section's request
            // finds its items in it.
            var items = GetItemsToUpload(args.UserId, out var itemTrialIdMap);
            if (!items.Any()) { return; }

            //  Initialize text for Items and Subitems
            string itemstext = Translator.Translate
            (
                Settings.ApplicationName,
                TranslatorConstants.Items,
                TranslationOutputStyle.Default,
                "default"
            );

            // Split list of items into sections to upload
            List<List<Models.Item>> sections = items.Split(Settings.MaxNumberOfItemsToUpload);


            // sections.Count is the total part count given to the session manager, for example 3
            // when the items were split into three sections. The manager is disposed after the
            // last section has been handled.
            using (var ssm = new MultiPartSessionManager(args.CreateRestClient, args.SessionId, sections.Count))
            {
                int idx = 0;
                // Cancellation is checked only between sections. The section already sent is
                // always processed, so its id mappings are never lost.
                while (!args.CancellationToken.IsCancellationRequested && idx < sections.Count)
                {
                    // The part index is 1-based, so the progress text reads "1 of n" and not "0 of
                    // n".
                    ssm.SetPartIndex(idx + 1);

                    var section = sections[idx];
                    // Each section's request is built from the shared trial id map.
                    var postItemsRequest = CreatePostItemsRequest(section, itemTrialIdMap);

                    // itemstext is the translated name for items, so the message follows the
                    // application's wording; ProgressStatusText adds the part counter.
                    args.SynchronisationDialog.UpdateMessage("Uploading {0}{1}...", itemstext, ssm.ProgressStatusText);

                    // A failing request throws out of the loop: sections already processed keep
                    // their mappings, later sections are not sent and the flag update below is
                    // skipped.
                    var postItemsResponse = await args.Facade.Items(args.CreateRestClient, postItemsRequest);

                    using (var ctx = DbContextFactory.Create())
                    {
                        args.SynchronisationDialog.UpdateMessage("Processing server response{0}...", ssm.ProgressStatusText);

                        // Item errors go both to the user-error list and to per-item error rows.
                        ProcessItemErrors(ctx, postItemsResponse.Errors, args.UserId);

                        // Mappings re-key items and clear their stored errors.
                        ProcessItemIdMappings(ctx, postItemsResponse.IdMappings);
                    }

                    // The index advances only after the response was processed, so a cancellation
                    // seen at the loop check never skips a response.
                    idx++;
                }
            }


            // Local change flags are recomputed only after all sections, including when
            // cancellation stopped the loop early.
            args.SynchronisationDialog.UpdateMessage("Updating local state...");

            using (var ctx = DbContextFactory.Create())
            {
                ctx.UpdateHasLocalChangesFlags();
            }


        }

        /// <summary>
        /// Uses the same sectioning and session handling as UploadItems. Subitems are Item models
        /// as well and share the item section size, but they carry their parent id instead of a
        /// trial id, so no trial map is built.
        /// </summary>
        private async Task UploadSubitems(UploadArgs args)
        {
            var items = GetSubitemsToUpload(args.UserId);
            if (!items.Any()) { return; }

            //  Initialize text for Items and Subitems
            string subitemstext = Translator.Translate
            (
                Settings.ApplicationName,
                TranslatorConstants.Subitems,
                TranslationOutputStyle.Default,
                "default"
            );


            // Split list of items into sections to upload
            List<List<Models.Item>> sections = items.Split(Settings.MaxNumberOfItemsToUpload);

            using (var ssm = new MultiPartSessionManager(args.CreateRestClient, args.SessionId, sections.Count))
            {
                int idx = 0;
                while (!args.CancellationToken.IsCancellationRequested && idx < sections.Count)
                {
                    // The same 1-based part index as for items.
                    ssm.SetPartIndex(idx + 1);

                    var section = sections[idx];
                    // Subitem requests send the parent item id, not a trial id.
                    var postItemsRequest = CreatePostSubitemsRequest(section);

                    args.SynchronisationDialog.UpdateMessage("Uploading {0}{1}...", subitemstext, ssm.ProgressStatusText);

                    // Posted to the separate subitems endpoint of the facade.
                    var postItemsResponse = await args.Facade.Subitems(args.CreateRestClient, postItemsRequest);

                    using (var ctx = DbContextFactory.Create())
                    {
                        args.SynchronisationDialog.UpdateMessage("Processing server response{0}...", ssm.ProgressStatusText);


                        ProcessSubitemErrors(ctx, postItemsResponse.Errors, args.UserId);

                        // Subitem mappings also clear the stored item errors under the real id.
                        ProcessSubitemIdMappings(ctx, postItemsResponse.IdMappings);
                    }

                    idx++;
                }
            }

            // As for items, the flags are recomputed once after all sections, unless a request
            // threw.
            args.SynchronisationDialog.UpdateMessage("Updating local state...");

            using (var ctx = DbContextFactory.Create())
            {
                ctx.UpdateHasLocalChangesFlags();
            }


        }

        /// <summary>
        /// Sends location property values in sections of
        /// Settings.MaxNumberOfPropertyValuesToUpload. Unlike the item and item-property-value
        /// uploads, it ends without recomputing the local change flags.
        /// </summary>
        private async Task UploadLocationPropertyValues(UploadArgs args)
        {
            var locationPropertyValuesToSynchronize = GetLocationPropertyValuesToSynchronize(args.UserId);
            if (!locationPropertyValuesToSynchronize.Any()) { return; }

            // Split list of propertyvalues into sections to upload
            List<List<Models.LocationPropertyValue>> sections = locationPropertyValuesToSynchronize.Split(Settings.MaxNumberOfPropertyValuesToUpload);

            using (var ssm = new MultiPartSessionManager(args.CreateRestClient, args.SessionId, sections.Count))
            {
                int idx = 0;
                // Cancellation is checked only between sections, as in the item upload.
                while (!args.CancellationToken.IsCancellationRequested && idx < sections.Count)
                {
                    ssm.SetPartIndex(idx + 1);

                    var section = sections[idx];
                    // Location values have no group id to translate, unlike item property values.
                    var request = CreatePostLocationPropertyValuesRequest(section);

                    args.SynchronisationDialog.UpdateMessage("Uploading local changes (location property values) {0}...", ssm.ProgressStatusText);

                    var response = await args.Facade.LocationPropertyValues(args.CreateRestClient, request);

                    using (var ctx = DbContextFactory.Create())
                    {
                        args.SynchronisationDialog.UpdateMessage("Processing server response (location property values) {0}...", ssm.ProgressStatusText);

                        ProcessLocationPropertyValueErrors(ctx, response.Errors, args.UserId);

                        // A mapping that does not affect exactly one row throws
                        // SynchronisationServiceException, which aborts this loop and the rest of
                        // Synchronize.
                        ProcessLocationPropertyValueIdMappings(ctx, response.IdMappings);
                    }

                    idx++;
                }
            }
        }

        /// <summary>
        /// Runs last of the value uploads, after the location property values, with the same
        /// section pattern; it ends with a recompute of the local change flags.
        /// </summary>
        private async Task UploadPropertyValues(UploadArgs args)
        {
            var propertyValuesToSynchronize = GetPropertyValuesToSynchronize(args.UserId);
            if (!propertyValuesToSynchronize.Any()) { return; }

            // Split list of propertyvalues into sections to upload
            List<List<Models.ItemPropertyValue>> sections = propertyValuesToSynchronize.Split(Settings.MaxNumberOfPropertyValuesToUpload);

            using (var ssm = new MultiPartSessionManager(args.CreateRestClient, args.SessionId, sections.Count))
            {
                int idx = 0;
                while (!args.CancellationToken.IsCancellationRequested && idx < sections.Count)
                {
                    ssm.SetPartIndex(idx + 1);

                    var section = sections[idx];
                    // Group ids equal to the single-value container are sent as null by the
                    // request builder.
                    var request = CreatePostItemPropertyValuesRequest(section);

                    args.SynchronisationDialog.UpdateMessage("Uploading local changes (item property values){0}...", ssm.ProgressStatusText);

                    var response = await args.Facade.ItemPropertyValues(args.CreateRestClient, request);

                    using (var ctx = DbContextFactory.Create())
                    {
                        args.SynchronisationDialog.UpdateMessage("Processing server response{0}...", ssm.ProgressStatusText);

                        // Property value errors are stored both as user errors and as rows of
                        // ItemPropertyValueError.
                        ProcessPropertyValueErrors(ctx, response.Errors, args.UserId);

                        // A mapping with a null real id deletes the local value; any affected-row
                        // count other than one throws.
                        ProcessPropertyValueIdMappings(ctx, response.IdMappings);
                    }

                    idx++;
                }
            }

            // The flag recompute runs in its own context after all sections.
            args.SynchronisationDialog.UpdateMessage("Updating local state...");

            using (var ctx = DbContextFactory.Create())
            {
                ctx.UpdateHasLocalChangesFlags();
            }

        }

        /// <summary>
        /// Upload half of synchronization: pushes local changes in dependency order, then photos,
        /// collects the user-facing errors and finally marks changed sheets as final. Returns null
        /// if cancelled before the photo step; from the photo step on, a cancelled run still
        /// returns an Ok result. Throws if any sheet could not be marked final. Downloading is done
        /// separately by UpdateLocalData.
        /// </summary>
        public async Task<SynchronizeResult> Synchronize(ISynchronisationDialog synchronisationDialog, string userId, string sessionId, CancellationToken cancellationToken)
        {
            /////////////////////////////////
            // Analytics
            /////////////////////////////////
            ObservationApiContextManager.Instance.GetDefaultContext().AnalyticsHelper.TrackEvent
            (
                AnalyticsConstants.Events.Synchronize.Name
            );


            synchronisationDialog.UpdateMessage("Checking application data...");
            // Log entries that are not marked are cleared before any network activity.
            DbLoggerBuffer.Instance.DeleteUnmarkedLogEntries();


            /////////////////////////////////
            // check cancellation request
            /////////////////////////////////
            if (cancellationToken.IsCancellationRequested)
            {
                // Cancellation at this point returns null, not a result object; callers must
                // handle a null SynchronizeResult, as for the later checks before the photo step.
                return null;
            }


            // One authenticated client factory serves every upload, photo and sheet request of
            // this run. Creating it needs the user stored locally and, without OIDC, the saved
            // password; it is disposed when the method returns or throws.
            using (var crc = CreateAuthenticatedHttpClientFactory(userId))
            {

                /////////////////////////////////
                // refresh token
                /////////////////////////////////

                synchronisationDialog.UpdateMessage("Refreshing token...");

                // The token is refreshed up front so that a long upload does not fail part-way
                // because the token expired.
                await crc.ForceRefreshTokenAsync(cancellationToken);

                /////////////////////////////////
                // check cancellation request
                /////////////////////////////////
                if (cancellationToken.IsCancellationRequested)
                {
                    return null;
                }

                // The facade is created after the token refresh and shared by all steps through
                // UploadArgs.
                var facade = CreateObservationApiFacade();

                /////////////////////////////////
                // upload local changes (created) 
                /////////////////////////////////

                synchronisationDialog.UpdateMessage("Fetching local changes...");

                // UploadArgs bundles the values of this run, so each upload method takes a single
                // argument.
                var args = new UploadArgs(
                    synchronisationDialog,
                    userId, 
                    facade, 
                    crc, 
                    sessionId, 
                    cancellationToken
                );
            
                // Upload order matters: owners before locations, then groups, sheets, items and
                // subitems, and values last. Each step rewrites temporary ids to real ids that
                // later requests refer to.
                await UploadLocationOwners(args);
                // Locations follow owners, so the owners they refer to have already been re-keyed.
                await UploadLocations(args);
                await UploadPropertyValueGroups(args);
                // Sheets follow the groups they refer to.
                await UploadSheets(args);
                // Items and subitems are not followed by a cancellation check. A cancelled token
                // only stops their section loops; it does not return early.
                await UploadItems(args);
                await UploadSubitems(args);

                /////////////////////////////////
                // check cancellation request
                /////////////////////////////////
                if (cancellationToken.IsCancellationRequested)
                {
                    return null;
                }

                // Location property values follow items and subitems; cancellation checks surround
                // this call.
                await UploadLocationPropertyValues(args);

                /////////////////////////////////
                // check cancellation request
                /////////////////////////////////
                if (cancellationToken.IsCancellationRequested)
                {
                    return null;
                }


                // Item property values are the last data upload before photos.
                await UploadPropertyValues(args);

                /////////////////////////////////
                // check cancellation request
                /////////////////////////////////
                if (cancellationToken.IsCancellationRequested)
                {
                    return null;
                }


                /////////////////////////////////
                // PHOTOS                      
                /////////////////////////////////

                synchronisationDialog.UpdateMessage("Checking for photos...");

                // The photo links are read once in their own context and then uploaded one by one,
                // each with fresh contexts.
                List<ItemPropertyPhoto> itemPropertyPhotosToSynchronize;

                using (var ctx = DbContextFactory.Create())
                {
                    // The links pending for this user are read as a list, so their count fixes the
                    // part count of the session below.
                    itemPropertyPhotosToSynchronize = ctx.GetItemPropertyPhotosToSynchronize(userId);

                    Log.Debug((m) => m("PhotosToSync - Found {0}", itemPropertyPhotosToSynchronize.Count));
                }

                /////////////////////////////////
                // There are some Photos which have to be synchronized 
                /////////////////////////////////
                var photosWithErrorCount = 0;

                // Each photo is uploaded separately. A failure is counted and logged, and the loop
                // moves on instead of aborting the sync.
                using (var ssm = new MultiPartSessionManager(crc, sessionId, itemPropertyPhotosToSynchronize.Count))
                {
                    int i = 0;
                    while (!cancellationToken.IsCancellationRequested && i < itemPropertyPhotosToSynchronize.Count)
                    {
                        // The part index is 1-based, so the dialog shows "photo 1 of n" for the
                        // first photo.
                        ssm.SetPartIndex(i + 1);

                        var itemPropertyPhoto = itemPropertyPhotosToSynchronize[i];
                        try
                        {
                            /////////////////////////////////
                            // Upload ItemPropertyPhoto
                            /////////////////////////////////
                            synchronisationDialog.UpdateMessage("Uploading photo {0} of {1}", ssm.PartIndex, ssm.TotalPartCount);

                            Photo photo;

                            using (var ctx = DbContextFactory.Create())
                            {
                                // A missing photo row leaves photo null, so the request builder
                                // throws at photo.FileName, which the catch below counts as a
                                // photo error.
                                photo = ctx.Find<Photo>(p => p.PhotoId == itemPropertyPhoto.PhotoId);
                            }


                            // The builder reads the file and Base64-encodes it; a missing or
                            // unreadable file gives a null request.
                            var postItemPropertyPhotosRequest = CreatePostItemPropertyPhotoRequest(itemPropertyPhoto, photo);

                            // A null request means the photo file could not be read. That photo is
                            // skipped silently and not counted as an error.
                            if (postItemPropertyPhotosRequest != null)
                            {
                                // Uoload Photo
                                var response = await facade.ItemPropertyPhotos(crc, postItemPropertyPhotosRequest);

                                // Update Photo PHOTO-ID
                                using (var ctx = DbContextFactory.Create())
                                {
                                    // Errors in the response throw from
                                    // ProcessItemPropertyPhotosResponse into the catch below,
                                    // which counts the photo as failed.
                                    ProcessItemPropertyPhotosResponse(ctx, itemPropertyPhoto, photo, response);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error((m) => m("Exception occured during photo upload: {0}", itemPropertyPhoto.PhotoId), ex);

                            // The count feeds the photo message below; the failed link remains for
                            // a later sync.
                            photosWithErrorCount++;
                        }

                        i++;
                    }
                }

                // Stays null when every photo either succeeded or was skipped.
                string photoErrorMessage = null;

                if (photosWithErrorCount > 0)
                {
                    // Example: a count of 1 gives "1 photo has not been synced…", and 3 gives "3
                    // photos have not been synced…".
                    photoErrorMessage = photosWithErrorCount == 1 ?
                        $"{photosWithErrorCount} photo has not been synced. Please try again later" :
                        $"{photosWithErrorCount} photos have not been synced. Please try again later";
                }

                /////////////////////////////////
                // get show-to-user errors
                /////////////////////////////////
                string userErrorMessage = null;
                // The whole read-and-clear of user errors is timed and logged at debug level.
                using (LogUtils.TimedDebugLog(Log, (ms) => $"Queried user error messages in {ms} ms"))
                {
                    // This context is created with the photo delete callback.
                    using (var ctx = DbContextFactory.Create(DeletePhotoFileFunction))
                    {
                        var userErrors = ctx.GetShowToUserErrors(userId);
                        // Errors are deleted as soon as they are read, so each one is shown to the
                        // user only once.
                        ctx.DeleteShowToUserErrors(userId);

                        // Null when no user errors were stored, so the combination check below
                        // leaves the photo message on its own.
                        userErrorMessage = GetUserErrorsMessage(userErrors);
                    }
                }

                /////////////////////////////////
                // return result if cancelled
                /////////////////////////////////
                if (!String.IsNullOrEmpty(userErrorMessage) && !String.IsNullOrEmpty(photoErrorMessage))
                {
                    // Example: the user message "Errors during synchronization:\n ● A" and the
                    // photo message "2 photos have not been synced..." become one text ending in
                    // "\n ● 2 photos have not been synced...", and PhotoErrorMessage is cleared so
                    // it is not shown twice.
                    userErrorMessage = userErrorMessage + $"\n ● " + photoErrorMessage;
                    photoErrorMessage = null;
                }

                // After cancellation the result is still Ok, because everything uploaded so far
                // has been committed and the error messages are still reported.
                if (cancellationToken.IsCancellationRequested)
                {
                    // The messages gathered so far are returned, and marking sheets as final is
                    // skipped entirely.
                    return new SynchronizeResult
                    {
                        Ok = true,
                        PhotoErrorMessage = photoErrorMessage,
                        ShowToUserErrorMessage = userErrorMessage,
                    };
                }

                /////////////////////////////////
                // mark changed sheets as final                     
                /////////////////////////////////

                List<Models.Sheet> sheetsToMarkAsFinal;

                using (var ctx = DbContextFactory.Create())
                {
                    // The list is read before the cancellation and emptiness check below.
                    sheetsToMarkAsFinal = ctx.GetSheetsToMarkAsFinal(userId);
                }

                // If no sheets need to be marked final, the method returns here and skips the
                // sheet loop.
                if (cancellationToken.IsCancellationRequested || !sheetsToMarkAsFinal.Any())
                {
                    // Returns the same shape of result as a completed run, with both messages as
                    // they stand.
                    return new SynchronizeResult
                    {
                        Ok = true,
                        PhotoErrorMessage = photoErrorMessage,
                        ShowToUserErrorMessage = userErrorMessage,
                    };
                }

                // sheetIds collects the sheets the server accepted; failedSheetIds those whose
                // delete returned null.
                var sheetIds = new List<string>();
                var failedSheetIds = new List<string>();

                using (var ssm = new MultiPartSessionManager(crc, sessionId, sheetsToMarkAsFinal.Count))
                {
                    int i = 0;
                    // Cancellation stops this loop; sheets already confirmed are still deleted
                    // locally below, and sheets not yet tried are not reported as failures.
                    while (!cancellationToken.IsCancellationRequested && i < sheetsToMarkAsFinal.Count)
                    {
                        ssm.SetPartIndex(i + 1);

                        // The message is built with interpolation here, while the photo loop
                        // passes format arguments to UpdateMessage.
                        synchronisationDialog.UpdateMessage($"Marking sheet {ssm.PartIndex} of {ssm.TotalPartCount} as final");

                        var sheet = sheetsToMarkAsFinal[i];

                        // A sheet is marked as final by deleting it on the server. A null result
                        // means it failed; the sheet then stays in the local database.
                        var discardResult = await facade.DeleteSheet(crc, sheet.SheetId);
                        // Any non-null result counts as success; an exception from the request is
                        // not caught here and leaves the method before any local deletion.
                        if (discardResult != null)
                        {
                            sheetIds.Add(sheet.SheetId);
                        }
                        else
                        {
                            failedSheetIds.Add(sheet.SheetId);
                        }

                        i++;
                    }
                }

                using (LogUtils.TimedDebugLog(Log, (ms) => $"Deleted sheets in {ms} ms"))
                {
                    // This context is created with DeletePhotoFileFunction, so removing the sheets
                    // can also remove their photo files.
                    using (var ctx = DbContextFactory.Create(DeletePhotoFileFunction))
                    {
                        // Only sheets the server confirmed are deleted locally. The context
                        // deletes their photo files through DeletePhotoFileFunction.
                        ctx.DeleteSheets(sheetIds.ToArray());
                    }
                }

                // This throws after the successful sheets have already been deleted locally, so
                // those deletions are kept.
                if (failedSheetIds.Any())
                {
                    // Example: failures for sheets a and b give "unable to mark sheet(s) as final
                    // (sheets: 'a', 'b')"; the photo and user error messages of this run are lost
                    // when this throws.
                    throw new ApplicationException("unable to mark sheet(s) as final (sheets: " + String.Join(", ", failedSheetIds.Select(x => "'" + x + "'")) + ")");
                }

                // Reached only when every sheet in the list was accepted and cancellation was not
                // requested before the loop.
                return new SynchronizeResult
                {
                    Ok = true,
                    PhotoErrorMessage = photoErrorMessage,
                    ShowToUserErrorMessage = userErrorMessage,
                };
            }


        }

        #endregion

        #region private methods
        /// <summary>
        /// Builds the text shown to the user from the stored user errors, in the order
        /// GetShowToUserErrors returned them, without sorting or removing duplicates.
        /// </summary>
        private string GetUserErrorsMessage(IEnumerable<UserError> userErrors)
        {

            // Returns null when there are no errors, so callers can test with
            // String.IsNullOrEmpty.
            if (!userErrors.Any())
            {
                return null;
            }

            // Each message gets a bullet prefix; the sequence is evaluated lazily by String.Join
            // below.
            var errors = userErrors.Select(e => "● " + e.Message);

            // Example: two errors give "Errors during synchronization:\n ● A\n● B".
            var errorsList = "Errors during synchronization:\n " + String.Join("\n", errors);

            return errorsList;

        }

        /// <summary>
        /// Callback passed to DbContextFactory.Create; the context calls it with a photo whose
        /// files are to be removed, and it passes the settings along, which hold the photo
        /// directory.
        /// </summary>
        private void DeletePhotoFileFunction(Photo photo)
        {
            FileSystem.DeletePhotoFiles(Settings, photo);
        }

        /// <summary>
        /// Converts a locally buffered log entry into the log manager's DTO, adding application
        /// name, backend address, API key and device id from the settings and copying the entry's
        /// own fields.
        /// </summary>
        private Norvevia.LogManager.DataTransferObjects.LogEntry CreateLogEntry(NORVEVIA.ObservationApi.Client.Core.Database.LogEntry logEntry)
        {
            // The local level id is cast directly, so both enums must use the same numbering.
            var logLevel = (Norvevia.LogManager.DataTransferObjects.LogLevel)logEntry.LevelId;

            // Details are copied one by one into DTO detail objects and materialized with ToArray.
            var dtoLogEntry = new Norvevia.LogManager.DataTransferObjects.LogEntry
            {
                LogEntryId = logEntry.LogEntryGuid,
                ParentLogEntryId = logEntry.ParentLogEntryGuid,
                DateTimeCreated = logEntry.DateTimeCreated,

                LogLevel = logLevel,
                ApplicationName = this.Settings.ApplicationName,
                ApplicationVersion = logEntry.AppVersion,

                BackendUri = Settings.BackendUri,
                ApiKey = Settings.ApiKey,
                DeviceId = Settings.DeviceId,

                Username = logEntry.Username,
                Logger = logEntry.Name,
                Message = logEntry.Message,
                Exception = logEntry.Exception,

                Details = logEntry.Details.Select(x => new Norvevia.LogManager.DataTransferObjects.LogEntryDetail
                {
                    LogEntryDetailId = x.LogEntryDetailGuid,
                    Key = x.Key,
                    Value = x.Value,
                }).ToArray(),

            };

            return dtoLogEntry;
        }

        /// <summary>
        /// Reads the pending groups for the user in a short-lived context; a failure is logged and
        /// rethrown unchanged, which aborts Synchronize.
        /// </summary>
        private List<PropertyValueGroup> GetPropertyValueGroupsToUpload(string userId)
        {
            try
            {
                using (var ctx = DbContextFactory.Create())
                {
                    var propertyValueGroups = ctx.GetPropertyValueGroupsToUpload(userId);

                    return propertyValueGroups;
                }

            }
            catch (Exception ex)
            {
                Log.Error((m) => m("unable to get property-value-groups to upload"), ex);

                // throw; rethrows the original exception with its stack trace.
                throw;
            }
        }

        /// <summary>
        /// Returns the locations and, through the out parameter, a map from location id to trial
        /// id. Example: locations L1 and L2, both linked to trial T, give {L1: T, L2: T}.
        /// </summary>
        private List<Location> GetLocationsToUpload(string userId, out Dictionary<string, string> locationTrialIdMap)
        {
            try
            {
                using (var ctx = DbContextFactory.Create())
                {
                    var locations = ctx.GetLocationsToUpload(userId);
                    // Every uploaded location must have a TrialLocation row. If one is missing,
                    // Find returns null and reading TrialId fails, which aborts the upload.
                    locationTrialIdMap = locations.ToDictionary(x => x.LocationId, x => ctx.Find<TrialLocation>(tl => tl.LocationId == x.LocationId).TrialId);


                    // The map is fully built before the context is disposed, because ToDictionary
                    // runs the lookups eagerly; a lazy query here would use a closed context.
                    return locations;
                }

            }
            catch (Exception ex)
            {
                Log.Error((m) => m("unable to get locations to upload"), ex);

                throw;
            }
        }

        /// <summary>
        /// Same shape as GetLocationsToUpload, but keyed by location owner id and reading the
        /// TrialLocationOwner rows.
        /// </summary>
        private List<LocationOwner> GetLocationOwnersToUpload(string userId, out Dictionary<string, string> locationOwnerTrialIdMap)
        {
            try
            {
                using (var ctx = DbContextFactory.Create())
                {
                    var locationOwners = ctx.GetLocationOwnersToUpload(userId);
                    // As with locations, each owner needs a TrialLocationOwner row to supply its
                    // trial id.
                    locationOwnerTrialIdMap 
                        = locationOwners.ToDictionary(
                            x => x.LocationOwnerId, 
                            x => ctx.Find<TrialLocationOwner>
                            (
                                tl => tl.LocationOwnerId == x.LocationOwnerId
                            ).TrialId
                        );


                    return locationOwners;
                }

            }
            catch (Exception ex)
            {
                Log.Error((m) => m("unable to get locations to upload"), ex);

                throw;
            }
        }

        /// <summary>
        /// Pending sheets for the user; a failure is logged and rethrown.
        /// </summary>
        private List<Models.Sheet> GetSheetsToUpload(string userId)
        {

            try
            {
                using (var ctx = DbContextFactory.Create())
                {
                    var sheets = ctx.GetSheetsToUpload(userId);

                    return sheets;
                }

            }
            catch (Exception ex)
            {
                Log.Error((m) => m("unable to get sheets to upload"), ex);

                throw;
            }
        }

        /// <summary>
        /// The out parameter is an IDictionary here, unlike the Dictionary of the location
        /// variants; UploadItems hands it to the request of every section.
        /// </summary>
        private List<Item> GetItemsToUpload(string userId, out IDictionary<string, string> itemTrialIdMap)
        {
            try
            {
                using (var ctx = DbContextFactory.Create())
                {
                    var items = ctx.GetItemsToUpload(userId);
                    // Each item needs a TrialItem row. Items with duplicate ids would make
                    // ToDictionary throw.
                    itemTrialIdMap = items.ToDictionary(x => x.ItemId, x => ctx.Find<TrialItem>(ti => ti.ItemId == x.ItemId).TrialId);

                    return items;
                }

            }
            catch (Exception ex)
            {
                Log.Error((m) => m("unable to get items to upload"), ex);

                throw;
            }
        }

        /// <summary>
        /// Subitems come from their own query; no trial map is built, because their request sends
        /// the parent item id.
        /// </summary>
        private List<Item> GetSubitemsToUpload(string userId)
        {
            try
            {
                using (var ctx = DbContextFactory.Create())
                {
                    var items = ctx.GetSubitemsToUpload(userId);

                    return items;
                }

            }
            catch (Exception ex)
            {
                Log.Error((m) => m("unable to get subitems to upload"), ex);

                throw;
            }
        }

        /// <summary>
        /// Item property values pending for the user, read in one context and returned as a list
        /// that UploadPropertyValues splits into sections.
        /// </summary>
        private List<ItemPropertyValue> GetPropertyValuesToSynchronize(string userId)
        {
            try
            {
                using (var ctx = DbContextFactory.Create())
                {
                    var propertyValues = ctx.GetItemPropertyValuesToSynchronize(userId);

                    return propertyValues;
                }

            }
            catch (Exception ex)
            {
                Log.Error((m) => m("unable to get property values to synchronize"), ex);

                throw;
            }
        }

        /// <summary>
        /// Location property values pending for the user, read the same way as the item values.
        /// </summary>
        private List<LocationPropertyValue> GetLocationPropertyValuesToSynchronize(string userId)
        {
            try
            {
                using (var ctx = DbContextFactory.Create())
                {
                    var propertyValues = ctx.GetLocationPropertyValuesToSynchronize(userId);

                    return propertyValues;
                }

            }
            catch (Exception ex)
            {
                Log.Error((m) => m("unable to get property values to synchronize"), ex);

                throw;
            }
        }

        /// <summary>
        /// Applies the server's answer for one uploaded photo in the context given by the caller,
        /// after the upload request has returned.
        /// </summary>
        private void ProcessItemPropertyPhotosResponse(DbContext ctx, ItemPropertyPhoto ipp, Photo photo,
            NORVEVIA.ObservationApiV3.DataTransferObjects.PostItemPropertyPhotosResponse response)
        {
            // The first server error is thrown. The caller counts the photo as failed and leaves
            // it for the next sync.
            if (response.Errors.Any())
            {
                foreach (var error in response.Errors)
                {
                    string msg = $"{error.Message} ({error.ErrorCode})";

                    // Example: an error with message "M" and code "E1" gives "Error while syncing
                    // ItemPropertyPhoto: 'M (E1)'" followed by the link's item, property and group
                    // ids.
                    throw new ApplicationException($"Error while syncing ItemPropertyPhoto: '{msg}' (Item: '{ipp.ItemId}' Property: '{ipp.PropertyId}' PropertyValueGroup: '{ipp.PropertyValueGroupId}')");
                }
            }
            else
            {
                // Without a returned photo id the local photo is left as it is.
                if (!String.IsNullOrEmpty(response.PhotoId))
                {
                    // The local link and photo are moved to the server's photo id; the current
                    // file name is passed along with it.
                    ctx.UpdatePhotoIdAfterSync(ipp, photo, response.PhotoId, photo.FileName);
                }
            }
        }

        /// <summary>
        /// Virtual, so a subclass can build the request differently. The path is built before the
        /// try, so a null photo throws to the caller instead of returning null.
        /// </summary>
        protected virtual NORVEVIA.ObservationApiV3.DataTransferObjects.PostItemPropertyPhotosRequest CreatePostItemPropertyPhotoRequest(Models.ItemPropertyPhoto ipp, Models.Photo photo)
        {
            // Example: directory /data/photos and file name a.jpg give /data/photos/a.jpg.
            var photoFile = System.IO.Path.Combine(Settings.PhotoDirectory, photo.FileName);

            try
            {
                // Photos are sent inline as Base64. A missing or unreadable file ends up in the
                // catch below and returns null.
                var base64Image = Convert.ToBase64String(FileSystem.ReadAllBytes(photoFile));

                // The group id comes from the link, not from the photo row.
                var pvg = ipp.PropertyValueGroupId;
                // The fixed group id is sent as null. The download path stores that same id
                // wherever the server sent no group, so this keeps the two directions symmetric.
                if (pvg == DbContext.SingleValuePropertyContainerId)
                {
                    pvg = null;
                }

                // UserId and DateTimeCreated come from the photo row, while item, property and
                // group come from the link.
                return new NORVEVIA.ObservationApiV3.DataTransferObjects.PostItemPropertyPhotosRequest
                {
                    ItemId = ipp.ItemId,
                    PropertyId = ipp.PropertyId,
                    PropertyValueGroupId = pvg,
                    UserId = photo.UserId,
                    DateTimeCreated = photo.DateTimeCreated,
                    EncodedBytes = base64Image,
                    FileName = photo.FileName
                };
            }
            catch (Exception ex)
            {
                Log.Error((m) => m("Unable to create PostItemPropertyPhotoRequest for Photo {0}", photo.PhotoId), ex);

                // The caller treats null as "skip this photo" and does not count it as an error.
                return null;
            }
        }

        /// <summary>
        /// Copies each pending group field by field into a DTO, including its ETag; the response's
        /// id mappings then tell which server id each sent id received.
        /// </summary>
        private NORVEVIA.ObservationApiV3.DataTransferObjects.PostPropertyValueGroupsRequest CreatePostPropertyValueGroupsRequest(IEnumerable<Models.PropertyValueGroup> propertyValueGroups)
        {
            var postPropertyValueGroupsRequest = new NORVEVIA.ObservationApiV3.DataTransferObjects.PostPropertyValueGroupsRequest
            {
                PropertyValueGroups = propertyValueGroups.Select(x => new NORVEVIA.ObservationApiV3.DataTransferObjects.PostPropertyValueGroupsRequestPropertyValueGroup
                {
                    PropertyValueGroupId = x.PropertyValueGroupId,
                    StartDateTime = x.StartDateTime,
                    EndDateTime = x.EndDateTime,
                    TrialId = x.TrialId,
                    LocationId = x.LocationId,
                    UserId = x.UserId,
                    Reference = x.Reference,
                    ETag = x.ETag,
                }).ToArray()
            };

            return postPropertyValueGroupsRequest;
        }

        /// <summary>
        /// The group id of a sheet is sent as stored, without the container-id-to-null change used
        /// for values and photos.
        /// </summary>
        private NORVEVIA.ObservationApiV3.DataTransferObjects.PostSheetsRequest CreatePostSheetsRequest(IEnumerable<Models.Sheet> sheets)
        {
            var postSheetsRequest = new NORVEVIA.ObservationApiV3.DataTransferObjects.PostSheetsRequest
            {
                Sheets = sheets.Select(x => new NORVEVIA.ObservationApiV3.DataTransferObjects.PostSheetsRequestSheet
                {
                    SheetId = x.SheetId,
                    DisplayName = x.DisplayName,
                    Description = x.Description,
                    TrialId = x.TrialId,
                    LocationId = x.LocationId,
                    UserId = x.UserId,
                    PropertyValueGroupId = x.PropertyValueGroupId,
                    ETag = x.ETag,
                }).ToArray()
            };

            return postSheetsRequest;
        }

        /// <summary>
        /// The lookup throws KeyNotFoundException for a location missing from the map;
        /// GetLocationsToUpload builds the map from the same list, so every key is present.
        /// </summary>
        private NORVEVIA.ObservationApiV3.DataTransferObjects.PostLocationsRequest CreatePostLocationsRequest(IEnumerable<Models.Location> locations, IDictionary<string, string> locationTrialIdMap)
        {
            var postLocationsRequest = new NORVEVIA.ObservationApiV3.DataTransferObjects.PostLocationsRequest
            {
                Locations = locations.Select(l => new NORVEVIA.ObservationApiV3.DataTransferObjects.PostLocationsRequestLocation
                {
                    LocationId = l.LocationId,
                    LocationOwnerId = l.LocationOwnerId,
                    DisplayName = l.DisplayName,
                    Description = l.Description,
                    TrialId = locationTrialIdMap[l.LocationId]
                }).ToArray()
            };

            return postLocationsRequest;
        }

        /// <summary>
        /// Owners are looked up in their map by owner id, in the same way as locations.
        /// </summary>
        private NORVEVIA.ObservationApiV3.DataTransferObjects.PostLocationOwnersRequest CreatePostLocationOwnersRequest(IEnumerable<Models.LocationOwner> locationOwners, IDictionary<string, string> locationOwnerTrialIdMap)
        {
            var postLocationOwnersRequest = new NORVEVIA.ObservationApiV3.DataTransferObjects.PostLocationOwnersRequest
            {
                LocationOwners = locationOwners.Select(l => new NORVEVIA.ObservationApiV3.DataTransferObjects.PostLocationOwnersRequestLocationOwner
                {
                    LocationOwnerId = l.LocationOwnerId,
                    DisplayName = l.DisplayName,
                    TrialId = locationOwnerTrialIdMap[l.LocationOwnerId]
                }).ToArray()
            };

            return postLocationOwnersRequest;
        }
        /// <summary>
        /// Each section looks its items up in the map built for all items; an item not in the map
        /// throws KeyNotFoundException.
        /// </summary>
        private NORVEVIA.ObservationApiV3.DataTransferObjects.PostItemsRequest CreatePostItemsRequest(IEnumerable<Item> items, IDictionary<string, string> itemTrialIdMap)
        {
            var postItemsRequest = new NORVEVIA.ObservationApiV3.DataTransferObjects.PostItemsRequest
            {
                Values = items.Select(x => new NORVEVIA.ObservationApiV3.DataTransferObjects.PostItemsRequestItem
                {
                    ItemId = x.ItemId,
                    TrialId = itemTrialIdMap[x.ItemId],
                    DisplayName = x.DisplayName,
                    Description = x.Description,
                    Barcode = x.Barcode,
                    ETag = x.ETag,
                }).ToArray()
            };

            return postItemsRequest;
        }

        /// <summary>
        /// Subitems are sent with ParentItemId and no trial id.
        /// </summary>
        private NORVEVIA.ObservationApiV3.DataTransferObjects.PostSubitemsRequest CreatePostSubitemsRequest(IEnumerable<Item> items)
        {
            var postItemsRequest = new NORVEVIA.ObservationApiV3.DataTransferObjects.PostSubitemsRequest
            {
                Values = items.Select(x => new NORVEVIA.ObservationApiV3.DataTransferObjects.PostSubitemsRequestItem
                {
                    ParentItemId = x.ParentItemId,
                    ItemId = x.ItemId,
                    DisplayName = x.DisplayName,
                    Description = x.Description,
                    Barcode = x.Barcode,
                    ETag = x.ETag,
                }).ToArray()
            };

            return postItemsRequest;
        }

        /// <summary>
        /// The value itself is converted by DtoMapper.ToDto; values marked deleted stay in the
        /// request and are sent with IsDeleted.
        /// </summary>
        private NORVEVIA.ObservationApiV3.DataTransferObjects.PostItemPropertyValuesRequest CreatePostItemPropertyValuesRequest(IEnumerable<ItemPropertyValue> propertyValuesToSynchronize)
        {
            var postPropertyValuesRequest = new NORVEVIA.ObservationApiV3.DataTransferObjects.PostItemPropertyValuesRequest
            {
                Values = propertyValuesToSynchronize.Select(propertyValue =>
                {
                    // A local copy of the group id is changed, not the model, so the stored value
                    // keeps the container id.
                    var propertyValueGroupId = propertyValue.PropertyValueGroupId;
                    // The same fixed group id as in the photo request is sent as null, so the
                    // server sees "no group" for values stored under it locally.
                    if (propertyValueGroupId == DbContext.SingleValuePropertyContainerId)
                    {
                        propertyValueGroupId = null;
                    }

                    return new NORVEVIA.ObservationApiV3.DataTransferObjects.PostItemPropertyValuesRequestItem
                    {
                        ItemPropertyValueId = propertyValue.ItemPropertyValueId,
                        ItemId = propertyValue.ItemId,
                        PropertyId = propertyValue.PropertyId,
                        PropertyValueGroupId = propertyValueGroupId,
                        UserId = propertyValue.UserId,
                        ObservationDateTime = propertyValue.ObservationDateTime,
                        Value = DtoMapper.ToDto(propertyValue),
                        ETag = propertyValue.ETag,
                        IsDeleted = propertyValue.IsDeleted,
                    };
                }).ToArray()
            };

            return postPropertyValuesRequest;
        }

        /// <summary>
        /// Location values are sent with both UserId and OwnerUserId and have no group id to
        /// translate.
        /// </summary>
        private NORVEVIA.ObservationApiV3.DataTransferObjects.PostLocationPropertyValuesRequest CreatePostLocationPropertyValuesRequest(IEnumerable<LocationPropertyValue> locationPropertyValuesToSynchronize)
        {
            var postLocationPropertyValuesRequest = new NORVEVIA.ObservationApiV3.DataTransferObjects.PostLocationPropertyValuesRequest
            {
                Values = locationPropertyValuesToSynchronize.Select(propertyValue =>
                {
                    return new NORVEVIA.ObservationApiV3.DataTransferObjects.PostLocationPropertyValuesRequestItem()
                    {
                        LocationPropertyValueId = propertyValue.LocationPropertyValueId,
                        LocationId = propertyValue.LocationId,
                        PropertyId = propertyValue.PropertyId,
                        UserId = propertyValue.UserId,
                        OwnerUserId = propertyValue.OwnerUserId,
                        ObservationDateTime = propertyValue.ObservationDateTime,
                        Value = DtoMapper.ToDto(propertyValue),
                        ETag = propertyValue.ETag,
                        IsDeleted = propertyValue.IsDeleted,
                    };
                }).ToArray()
            };

            return postLocationPropertyValuesRequest;
        }

        /// <summary>
        /// Each Process*Errors helper logs the count, records the user-facing errors under its
        /// entity type and, for items, subitems and values, also stores per-entity error rows.
        /// </summary>
        private static void ProcessPropertyValueGroupErrors(DbContext ctx, IEnumerable<NORVEVIA.ObservationApiV3.DataTransferObjects.PostEntityErrorDto> errors, string userId)
        {
            Log.Debug((m) => m("Processing {0} property-value-group errors...", errors.Count()));

            ProcessShowToUserErrors(ctx, errors, userId, "PropertyValueGroup");

            Log.Debug((m) => m("... finished processing property-value-group errors."));
        }

        /// <summary>
        /// Sheet errors are recorded only as user errors, with no per-sheet rows.
        /// </summary>
        private static void ProcessSheetErrors(DbContext ctx, IEnumerable<NORVEVIA.ObservationApiV3.DataTransferObjects.PostEntityErrorDto> errors, string userId)
        {
            Log.Debug((m) => m("Processing {0} sheet errors...", errors.Count()));

            ProcessShowToUserErrors(ctx, errors, userId, "Sheet");

            Log.Debug((m) => m("... finished processing sheet errors."));
        }

        /// <summary>
        /// Location errors are recorded only as user errors.
        /// </summary>
        private static void ProcessLocationErrors(DbContext ctx, IEnumerable<NORVEVIA.ObservationApiV3.DataTransferObjects.PostEntityErrorDto> errors, string userId)
        {
            Log.Debug((m) => m("Processing {0} location errors...", errors.Count()));

            ProcessShowToUserErrors(ctx, errors, userId, "Location");

            Log.Debug((m) => m("... finished processing location errors."));
        }

        /// <summary>
        /// Location owner errors are recorded only as user errors, under entity type LocationOwner.
        /// </summary>
        private static void ProcessLocationOwnerErrors(DbContext ctx, IEnumerable<NORVEVIA.ObservationApiV3.DataTransferObjects.PostEntityErrorDto> errors, string userId)
        {
            Log.Debug((m) => m("Processing {0} location ownererrors...", errors.Count()));

            ProcessShowToUserErrors(ctx, errors, userId, "LocationOwner");

            Log.Debug((m) => m("... finished processing location owner errors."));
        }

        private static void ProcessItemErrors(DbContext ctx, IEnumerable<NORVEVIA.ObservationApiV3.DataTransferObjects.PostEntityErrorDto> errors, string userId)
        {
            Log.Debug((m) => m("Processing {0} item errors...", errors.Count()));

            ProcessShowToUserErrors(ctx, errors, userId, "Item");

            // Besides the optional user-facing entry, every item error is also stored against the
            // item itself.
            foreach (var error in errors)
            {
                // A new GUID per row means that a repeated upload of the same failing item adds
                // another error row; ProcessItemIdMappings clears them once the item is accepted.
                ctx.Insert(new Models.ItemError
                {
                    ItemErrorId = Guid.NewGuid().ToString(),
                    ItemId = error.EntityId,
                    ErrorCode = error.ErrorCode,
                    Message = error.Message
                });
            }

            Log.Debug((m) => m("... finished processing item errors."));
        }

        /// <summary>
        /// Records subitem errors in the same two ways as item errors.
        /// </summary>
        private static void ProcessSubitemErrors(DbContext ctx, IEnumerable<NORVEVIA.ObservationApiV3.DataTransferObjects.PostEntityErrorDto> errors, string userId)
        {
            Log.Debug((m) => m("Processing {0} subitem errors...", errors.Count()));

            // Subitems are recorded with the entity type "Item", the same as items.
            ProcessShowToUserErrors(ctx, errors, userId, "Item");


            foreach (var error in errors)
            {
                // Subitem errors are stored in the same ItemError table as item errors.
                ctx.Insert(new Models.ItemError
                {
                    ItemErrorId = Guid.NewGuid().ToString(),
                    ItemId = error.EntityId,
                    ErrorCode = error.ErrorCode,
                    Message = error.Message
                });
            }

            Log.Debug((m) => m("... finished processing subitem errors."));
        }

        /// <summary>
        /// Records property value errors as user errors and as ItemPropertyValueError rows.
        /// </summary>
        private static void ProcessPropertyValueErrors(DbContext ctx, IEnumerable<NORVEVIA.ObservationApiV3.DataTransferObjects.PostEntityErrorDto> errors, string userId)
        {
            Log.Debug((m) => m("Processing {0} proeprty value errors...", errors.Count()));

            ProcessShowToUserErrors(ctx, errors, userId, "ItemPropertyValue");


            foreach (var error in errors)
            {
                // Each error gets its own row with a new GUID, keyed to the value by the server's
                // EntityId.
                ctx.Insert(new Models.ItemPropertyValueError
                {
                    PropertyValueErrorId = Guid.NewGuid().ToString(),
                    ItemPropertyValueId = error.EntityId,
                    ErrorCode = error.ErrorCode,
                    Message = error.Message
                });
            }

            Log.Debug((m) => m("... finished processing property value errors."));
        }

        /// <summary>
        /// Records location property value errors as user errors and as LocationPropertyValueError
        /// rows.
        /// </summary>
        private static void ProcessLocationPropertyValueErrors(DbContext ctx, IEnumerable<NORVEVIA.ObservationApiV3.DataTransferObjects.PostEntityErrorDto> errors, string userId)
        {
            Log.Debug((m) => m("Processing {0} location property value errors...", errors.Count()));

            ProcessShowToUserErrors(ctx, errors, userId, "LocationPropertyValue");


            foreach (var error in errors)
            {
                // Each error gets its own row keyed to the value by the server's EntityId.
                ctx.Insert(new Models.LocationPropertyValueError
                {
                    LocationPropertyValueErrorId = Guid.NewGuid().ToString(),
                    LocationPropertyValueId = error.EntityId,
                    ErrorCode = error.ErrorCode,
                    Message = error.Message
                });
            }

            Log.Debug((m) => m("... finished processing location property value errors."));
        }

        private static void ProcessShowToUserErrors(DbContext ctx, IEnumerable<NORVEVIA.ObservationApiV3.DataTransferObjects.PostEntityErrorDto> errors, string userId, string entityType)
        {
            // Only errors flagged for the user are queued here. GetShowToUserErrors later collects
            // them into the result message.
            var showToUserErrors = errors.Where(e => e.ShowMessageToUser);

            Log.Debug((m) => m("Processing {0} (show to) user errors...", showToUserErrors.Count()));

            foreach (var error in showToUserErrors)
            {
                // Rows carry the user id, so GetShowToUserErrors and DeleteShowToUserErrors in
                // Synchronize only read and clear this user's entries.
                ctx.Insert(new Models.UserError
                {
                    UserErrorId = Guid.NewGuid().ToString(),
                    EntityId = error.EntityId,
                    EntityType = entityType,
                    ErrorCode = error.ErrorCode,
                    Message = error.Message,
                    UserId = userId
                });
            }

            Log.Debug((m) => m("... finished processing (show to) user errors."));
        }

        /// <summary>
        /// Re-keys each group from its temporary id to the real id; unlike the property value
        /// mappings, the affected row count is not checked.
        /// </summary>
        private static void ProcessPropertyValueGroupIdMappings(DbContext ctx, IEnumerable<NORVEVIA.ObservationApiV3.DataTransferObjects.IdMappingDto> idMappings)
        {
            Log.Debug((m) => m("Processing {0} property-value-group id-mappings...", idMappings.Count()));

            foreach (var idMapping in idMappings)
            {
                ctx.UpdatePropertyValueGroupFromIdMapping(idMapping.TempId, idMapping.RealId);
            }

            Log.Debug((m) => m("... finished processing property-value-group id-mappings."));
        }

        /// <summary>
        /// Re-keys each sheet from its temporary id to the server id, without checking the row
        /// count.
        /// </summary>
        private static void ProcessSheetIdMappings(DbContext ctx, IEnumerable<NORVEVIA.ObservationApiV3.DataTransferObjects.IdMappingDto> idMappings)
        {
            Log.Debug((m) => m("Processing {0} sheet id-mappings...", idMappings.Count()));

            foreach (var idMapping in idMappings)
            {
                ctx.UpdateSheetFromIdMapping(idMapping.TempId, idMapping.RealId);
            }

            Log.Debug((m) => m("... finished processing sheet id-mappings."));
        }

        /// <summary>
        /// Re-keys each location from its temporary id to the server id, without checking the row
        /// count.
        /// </summary>
        private static void ProcessLocationIdMappings(DbContext ctx, IEnumerable<NORVEVIA.ObservationApiV3.DataTransferObjects.IdMappingDto> idMappings)
        {
            Log.Debug((m) => m("Processing {0} location id-mappings...", idMappings.Count()));

            foreach (var idMapping in idMappings)
            {
                ctx.UpdateLocationFromIdMapping(idMapping.TempId, idMapping.RealId);
            }

            Log.Debug((m) => m("... finished processing location id-mappings."));
        }

        /// <summary>
        /// Re-keys each location owner from its temporary id to the server id, without checking the
        /// row count.
        /// </summary>
        private static void ProcessLocationOwnerIdMappings(DbContext ctx, IEnumerable<NORVEVIA.ObservationApiV3.DataTransferObjects.IdMappingDto> idMappings)
        {
            Log.Debug((m) => m("Processing {0} location owner id-mappings...", idMappings.Count()));

            foreach (var idMapping in idMappings)
            {
                ctx.UpdateLocationOwnerFromIdMapping(idMapping.TempId, idMapping.RealId);
            }

            Log.Debug((m) => m("... finished processing location owner id-mappings."));
        }

        /// <summary>
        /// Re-keys items and clears their stored errors.
        /// </summary>
        private static void ProcessItemIdMappings(DbContext ctx, IEnumerable<NORVEVIA.ObservationApiV3.DataTransferObjects.IdMappingDto> idMappings)
        {
            Log.Debug((m) => m("Processing {0} item id-mappings...", idMappings.Count()));

            foreach (var idMapping in idMappings)
            {
                ctx.UpdateItemFromIdMapping(idMapping.TempId, idMapping.RealId);

                // Stored errors for an item are cleared once the server has accepted it under its
                // real id.
                ctx.ClearItemErrors(idMapping.RealId);
            }

            Log.Debug((m) => m("... finished processing item id-mappings."));
        }

        /// <summary>
        /// Re-keys subitems through their own context method and clears their stored errors under
        /// the real id.
        /// </summary>
        private static void ProcessSubitemIdMappings(DbContext ctx, IEnumerable<NORVEVIA.ObservationApiV3.DataTransferObjects.IdMappingDto> idMappings)
        {
            Log.Debug((m) => m("Processing {0} subitem id-mappings...", idMappings.Count()));

            foreach (var idMapping in idMappings)
            {
                ctx.UpdateSubitemFromIdMapping(idMapping.TempId, idMapping.RealId);

                ctx.ClearItemErrors(idMapping.RealId);
            }

            Log.Debug((m) => m("... finished processing subitem id-mappings."));
        }

        private static void ProcessPropertyValueIdMappings(DbContext ctx, IEnumerable<NORVEVIA.ObservationApiV3.DataTransferObjects.IdMappingDto> idMappings)
        {
            Log.Debug((m) => m("Processing {0} item property value id-mappings...", idMappings.Count()));

            foreach (var idMapping in idMappings)
            {
                // Both branches return the number of affected rows, which the check below tests.
                int updateResult;
                // A mapping without a real id means the server deleted the value, so the local row
                // is removed instead of re-keyed.
                if (idMapping.RealId == null)
                {
                    // delete item property value
                    updateResult = ctx.DeletePropertyValueById(idMapping.TempId);
                }
                else
                {
                    // update item property value id
                    updateResult = ctx.UpdatePropertyValueFromIdMapping(idMapping.TempId, idMapping.RealId, idMapping.ETag, true);
                }


                // Exactly one row must be affected. Zero rows (unknown temp id) or several rows
                // abort the whole upload with an exception.
                if (updateResult != 1)
                {
                    // Example: TempId t1, RealId r1 and ETag e1 give "unable to update item
                    // property value from id mapping ('t1', 'r1', 'e1')".
                    throw new SynchronisationServiceException($"unable to update item property value from id mapping ('{idMapping.TempId}', '{idMapping.RealId}', '{idMapping.ETag}')");
                }
            }

            Log.Debug((m) => m("... finished processing item property value id-mappings."));
        }

        private static void ProcessLocationPropertyValueIdMappings(DbContext ctx, IEnumerable<NORVEVIA.ObservationApiV3.DataTransferObjects.IdMappingDto> idMappings)
        {
            Log.Debug((m) => m("Processing {0} location property value id-mappings...", idMappings.Count()));

            foreach (var idMapping in idMappings)
            {
                int updateResult;
                // A null RealId means deletion here too.
                if (idMapping.RealId == null)
                {
                    // delete location property value
                    updateResult = ctx.DeleteLocationPropertyValueById(idMapping.TempId);
                }
                else
                {
                    // update location property value id
                    updateResult = ctx.UpdateLocationPropertyValueFromIdMapping(idMapping.TempId, idMapping.RealId, idMapping.ETag, true);
                }


                // Exactly one row must be affected, as for item property values. Any other count
                // aborts the upload.
                if (updateResult != 1)
                {
                    // The message lists temporary id, real id and ETag, as for item property
                    // values.
                    throw new SynchronisationServiceException($"unable to update location property value from id mapping ('{idMapping.TempId}', '{idMapping.RealId}', '{idMapping.ETag}')");
                }
            }

            Log.Debug((m) => m("... finished processing location property value id-mappings."));
        }
        #endregion

        #region download
        /// <summary>
        /// Uses the single bulk endpoint when the stored service information lists "bulk.download";
        /// otherwise it fetches each resource in turn.
        /// </summary>
        private Task<NORVEVIA.ObservationApiV3.DataTransferObjects.DownloadResponse> Download(ISynchronisationDialog synchronisationDialog, string userId, string sessionId, CancellationToken cancellationToken)
        {
            var supportsBulkDownloadRest = false;
            // The feature flag is read from the service information stored by
            // UpdateServiceInformation, which UpdateLocalData calls just before.
            using (var ctx = DbContextFactory.Create())
            {
                supportsBulkDownloadRest = ctx.IsFeatureSupported("bulk.download");
            }

            if (!supportsBulkDownloadRest)
            {
                // Both branches return the task without awaiting it, so the method itself needs no
                // async.
                return DownloadImpl(synchronisationDialog, userId, sessionId, cancellationToken);
            }

            return BulkDownload(synchronisationDialog, userId, sessionId, cancellationToken);
        }

        /// <summary>
        /// Fetches every resource in one call within a session. The cancellation token is not
        /// passed to the facade, so only an OperationCanceledException thrown during the request
        /// returns null; other exceptions propagate.
        /// </summary>
        private async Task<NORVEVIA.ObservationApiV3.DataTransferObjects.DownloadResponse> BulkDownload(ISynchronisationDialog synchronisationDialog, string userId, string sessionId, CancellationToken cancellationToken)
        {
            // create client
            var observationApi = CreateObservationApiFacade();

            using (var crc = CreateAuthenticatedHttpClientFactory(userId))
            {
                // The session manager is built from the same client and session id and is disposed
                // after the download.
                using (new SessionManager(crc, sessionId))
                {
                    synchronisationDialog.UpdateMessage("Downloading latest data from server...");

                    try
                    {
                        // The server response is returned unchanged; conversion and writing happen
                        // later in UpdateLocalData.
                        var serverResponse = await observationApi.Download(crc);

                        return serverResponse;
                    }
                    catch (OperationCanceledException)
                    {
                        Log.Debug((m) => m("Download tasks cancelled."));

                        // Cancellation returns null, which UpdateLocalData treats as "stop without
                        // changes".
                        return null;
                    }

                }
            }

        }

        /// <summary>
        /// Fetches the resources one by one in a fixed order and assembles them into the same
        /// DownloadResponse shape the bulk endpoint returns, so UpdateLocalData handles both paths
        /// alike.
        /// </summary>
        private async Task<NORVEVIA.ObservationApiV3.DataTransferObjects.DownloadResponse> DownloadImpl(ISynchronisationDialog synchronisationDialog, string userId, string sessionId, CancellationToken cancellationToken)
        {
            // create client
            var facade = CreateObservationApiFacade();

            using (var crc = CreateAuthenticatedHttpClientFactory(userId))
            {
                using (new SessionManager(crc, sessionId))
                {


                    synchronisationDialog.UpdateMessage("Downloading latest data from server...");

                    // The requests run one after another with a cancellation check between them.
                    // Any cancellation returns null and none of the results are kept.
                    var propertyTypesTaskResult = await LogDownloadCompleted(facade.PropertyTypes(crc), "propertytypes");

                    /////////////////////////////////
                    // check cancellation request
                    /////////////////////////////////
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return null;
                    }


                    var propertySetsTaskResult = await LogDownloadCompleted(facade.PropertySets(crc), "propertysets");

                    /////////////////////////////////
                    // check cancellation request
                    /////////////////////////////////
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return null;
                    }


                    // Properties are fetched after types and sets.
                    var propertiesTaskResult = await LogDownloadCompleted(facade.Properties(crc), "properties");

                    /////////////////////////////////
                    // check cancellation request
                    /////////////////////////////////
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return null;
                    }


                    var codetablesTaskResult = await LogDownloadCompleted(facade.CodeTables(crc), "codetables");

                    /////////////////////////////////
                    // check cancellation request
                    /////////////////////////////////
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return null;
                    }


                    var propertyValueGroupsResult = await LogDownloadCompleted(facade.PropertyValueGroups(crc), "propertyvaluegroups");

                    /////////////////////////////////
                    // check cancellation request
                    /////////////////////////////////
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return null;
                    }


                    // The order only fixes the sequence of requests; nothing is written until
                    // UpdateLocalData has converted the whole response.
                    var locationOwnersTaskResult = await LogDownloadCompleted(facade.LocationOwners(crc), "locationowners");

                    /////////////////////////////////
                    // check cancellation request
                    /////////////////////////////////
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return null;
                    }

                    var locationsTaskResult = await LogDownloadCompleted(facade.Locations(crc), "locations");

                    /////////////////////////////////
                    // check cancellation request
                    /////////////////////////////////
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return null;
                    }

                    // Declared without a value, so both branches below must assign them.
                    IEnumerable<NORVEVIA.ObservationApiV3.DataTransferObjects.V4.Header> contextInformationHeadersTaskResult;
                    IEnumerable<NORVEVIA.ObservationApiV3.DataTransferObjects.V4.ContextInformation> contextInformationsTaskResult;
                    // Context information is fetched only for API V4 with the setting enabled.
                    // Otherwise both fields stay null and are left out of the response.
                    if (ApiVersions.CurrentApiVersion == ApiVersions.V4 && Settings.DownloadContextInformation)
                    {
                        contextInformationHeadersTaskResult = await LogDownloadCompleted(facade.ContextInformationHeaders(crc), "contextinformationheaders");

                        /////////////////////////////////
                        // check cancellation request
                        /////////////////////////////////
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return null;
                        }


                        contextInformationsTaskResult = await LogDownloadCompleted(facade.ContextInformations(crc), "contextinformations");
                          
                        /////////////////////////////////
                        // check cancellation request
                        /////////////////////////////////
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return null;
                        }
                    
                    }
                    else
                    {
                        contextInformationHeadersTaskResult = null;
                        contextInformationsTaskResult = null;
                    }
                    
                    // Trials are fetched after the optional context information.
                    var trialsTaskResult = await LogDownloadCompleted(facade.Trials(crc), "trials");

                    /////////////////////////////////
                    // check cancellation request
                    /////////////////////////////////
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return null;
                    }


                    var sheetsTaskResult = await LogDownloadCompleted(facade.Sheets(crc), "sheets");

                    /////////////////////////////////
                    // check cancellation request
                    /////////////////////////////////
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return null;
                    }


                    var itemsTaskResult = await LogDownloadCompleted(facade.Items(crc), "items");

                    /////////////////////////////////
                    // check cancellation request
                    /////////////////////////////////
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return null;
                    }


                    // Photos are the last resource; a cancellation seen after them still discards
                    // everything downloaded.
                    var photosTaskResult = await LogDownloadCompleted(facade.Photos(crc), "photos");

                    /////////////////////////////////
                    // check cancellation request
                    /////////////////////////////////
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return null;
                    }

                    // ToArray turns each result into an array; a null result from the facade would
                    // throw here, while the two context fields use ?. and may stay null.
                    var result = new NORVEVIA.ObservationApiV3.DataTransferObjects.DownloadResponse
                    {
                        PropertyTypes = propertyTypesTaskResult.ToArray(),
                        PropertySets = propertySetsTaskResult.ToArray(),
                        Properties = propertiesTaskResult.ToArray(),
                        Codetables = codetablesTaskResult.ToArray(),
                        PropertyValueGroups = propertyValueGroupsResult.ToArray(),
                        Locations = locationsTaskResult.ToArray(),
                        LocationOwners = locationOwnersTaskResult.ToArray(),
                        ContextInformationHeaders = contextInformationHeadersTaskResult?.ToArray(),
                        ContextInformations = contextInformationsTaskResult?.ToArray(),
                        Trials = trialsTaskResult.ToArray(),
                        Sheets = sheetsTaskResult.ToArray(),
                        Items = itemsTaskResult.ToArray(),
                        Photos = photosTaskResult.ToArray(),
                    };

                    return result;
                }


            }

        }

        /// <summary>
        /// Awaits the given task and logs how long it took. Timing starts only on the await, so it
        /// does not include time before the call.
        /// </summary>
        private async Task<T> LogDownloadCompleted<T>(Task<T> task, string resourceName)
        {
            // DateTime.Now gives wall-clock time; for example a start of 10:00:00.000 and an end
            // of 10:00:01.250 log 1250 ms.
            var startTime = System.DateTime.Now;
            var result = await task;
            var endTime = System.DateTime.Now;

            // The resource name identifies which request the duration belongs to.
            Log.Info((m) => m("Download '{0}' completed in '{1}' ms.", resourceName, (endTime - startTime).TotalMilliseconds));

            return result;
        }

        /// <summary>
        /// Download half of synchronization: refreshes service information, downloads, converts
        /// every DTO array into local models, then writes everything in one transaction, deletes
        /// unused trials and vacuums. A cancellation seen before the transaction returns without
        /// changes; once the transaction has begun, the token is not checked again.
        /// </summary>
        public async Task UpdateLocalData(ISynchronisationDialog synchronisationDialog, string userId, string sessionId, CancellationToken cancellationToken)
        {
            // A null user id is rejected before the service information update or any network
            // call.
            if (userId == null)
            {
                throw new ArgumentNullException(nameof(userId));
            }

            ////////////////////////////////
            // Stop execution on cancellation request
            ////////////////////////////////
            if (cancellationToken.IsCancellationRequested)
            {
                // Returns before any request when cancellation was already requested.
                return;
            }


            // Service information is refreshed first, so the feature flags and API version read
            // below come from the current backend.
            await UpdateServiceInformation();

            /////////////////////////////////
            // Download
            /////////////////////////////////
            var response = await Download(synchronisationDialog, userId, sessionId, cancellationToken);

            ////////////////////////////////
            // Stop execution on cancellation request
            ////////////////////////////////
            if (cancellationToken.IsCancellationRequested || response == null)
            {
                // A null response means the download was cancelled; returning here leaves the
                // database untouched.
                return;
            }

            /////////////////////////////////
            // Process
            /////////////////////////////////

            IEnumerable<PropertyType> propertyTypes;
            // These hold the converted results; they are filled in the conversion block and read
            // in the transaction below, which is reached only if no cancellation return happened
            // in between.
            PropertySetsMappingResult propertySetsMappingResult;
            PropertiesMappingResult propertiesMappingResult;
            CodeTableMappingResult codeTablesMappingResult;
            PropertyValueGroupsMappingResult propertyValueGroupsMappingResult;
            LocationOwnerMappingResult locationOwnerMappingResult;
            LocationsMappingResult locationsMappingResult;
            ContextInformationHeadersMappingResult contextInformationHeadersMappingResult;
            ContextInformationMappingResult contextInformationMappingResult;
            TrialsMappingResult trialMappingResult;
            SheetsMappingResult sheetMappingResult;
            ItemsMappingResult itemsMappingResult;
            PhotosMappingsResult photosMappingResult;

            // The whole conversion phase is timed as a block, and each resource is timed on its
            // own inside it.
            using (LogUtils.TimedDebugLog(Log, (ms) => $"** Converting completed in {ms} ms. **"))
            {

                ////////////////////////////////
                // PropertyTypes
                ////////////////////////////////

                synchronisationDialog.UpdateMessage("Converting received data (property types) ...");

                using (LogUtils.TimedDebugLog(Log, (ms) => $"Converted property types in {ms} ms"))
                {
                    // Property types convert to a plain sequence, while the other resources
                    // convert to mapping results that hold several related collections.
                    propertyTypes = DtoMapper.FromDto(response.PropertyTypes);
                }

                Log.Debug((m) => m("Received #{0} property types", propertyTypes.Count()));
                // Each DTO array is released right after conversion to keep peak memory low on
                // large downloads.
                response.PropertyTypes = null;

                ////////////////////////////////
                // Stop execution on cancellation request
                ////////////////////////////////
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }


                ////////////////////////////////
                // PropertySets
                ////////////////////////////////

                synchronisationDialog.UpdateMessage("Converting received data (property sets) ...");

                using (LogUtils.TimedDebugLog(Log, (ms) => $"Converted property sets in {ms} ms"))
                {
                    // The property set result also carries PropertySetProperties, keyed by
                    // property set id for the keyed insert later.
                    propertySetsMappingResult = DtoMapper.FromDto(response.PropertySets);
                }

                Log.Debug((m) => m("Received #{0} property sets", propertySetsMappingResult.PropertySets.Count()));
                response.PropertySets = null;

                ////////////////////////////////
                // Stop execution on cancellation request
                ////////////////////////////////                    
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }


                ////////////////////////////////
                // Properties
                ////////////////////////////////
                synchronisationDialog.UpdateMessage("Converting received data (properties) ...");

                using (LogUtils.TimedDebugLog(Log, (ms) => $"Converted properties in {ms} ms"))
                {
                    // Properties also bring their constraints, which are written later with
                    // InsertOrReplace.
                    propertiesMappingResult = DtoMapper.FromDto(response.Properties);
                }

                Log.Debug((m) => m("Received #{0} properties", propertiesMappingResult.Properties.Count()));
                response.Properties = null;

                ////////////////////////////////
                // Stop execution on cancellation request
                ////////////////////////////////                    
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }


                ////////////////////////////////
                // CodeTables
                ////////////////////////////////
                synchronisationDialog.UpdateMessage("Converting received data (code tables) ...");

                using (LogUtils.TimedDebugLog(Log, (ms) => $"Converted code tables in {ms} ms"))
                {
                    // Code tables come with their values keyed by code table id.
                    codeTablesMappingResult = DtoMapper.FromDto(response.Codetables);
                }

                Log.Debug((m) => m("Received #{0} code tables", codeTablesMappingResult.CodeTables.Count()));
                response.Codetables = null;

                ////////////////////////////////
                // Stop execution on cancellation request
                ////////////////////////////////                    
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }


                ////////////////////////////////
                // PropertyValueGroups
                ////////////////////////////////
                synchronisationDialog.UpdateMessage("Converting received data (property-value-groups) ...");

                using (LogUtils.TimedDebugLog(Log, (ms) => $"Converted property-value-groups in {ms} ms"))
                {
                    // Groups are converted here but written with their own matching helper in the
                    // transaction.
                    propertyValueGroupsMappingResult = DtoMapper.FromDto(response.PropertyValueGroups);
                }

                Log.Debug((m) => m("Received #{0} property-value-groups", propertyValueGroupsMappingResult.PropertyValueGroups.Count()));
                response.PropertyValueGroups = null;

                ////////////////////////////////
                // Stop execution on cancellation request
                ////////////////////////////////                    
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }


                synchronisationDialog.UpdateMessage("Converting received data (locationowners) ...");

                using (LogUtils.TimedDebugLog(Log, (ms) => $"Converted locationowners in {ms} ms"))
                {
                    // Owners are converted before locations, matching the write order later.
                    locationOwnerMappingResult = DtoMapper.FromDto(response.LocationOwners);
                }

                Log.Debug((m) => m("Received #{0} locationowners", locationOwnerMappingResult.LocationOwners.Count()));
                response.LocationOwners = null;

                ////////////////////////////////
                // Stop execution on cancellation request
                ////////////////////////////////                    
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }


                synchronisationDialog.UpdateMessage("Converting received data (locations) ...");

                using (LogUtils.TimedDebugLog(Log, (ms) => $"Converted locations in {ms} ms"))
                {
                    // The location result also holds proxy users and location property values.
                    locationsMappingResult = DtoMapper.FromDto(response.Locations);
                }

                Log.Debug((m) => m("Received #{0} locations", locationsMappingResult.Locations.Count()));
                response.Locations = null;

                ////////////////////////////////
                // Stop execution on cancellation request
                ////////////////////////////////                    
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                // This must use the same condition as the download. Otherwise the context DTOs
                // would be null here and the mapping would receive nulls.
                if (ApiVersions.CurrentApiVersion == ApiVersions.V4
                    && Settings.DownloadContextInformation)
                {
                    
                    synchronisationDialog.UpdateMessage("Converting received data (context information headers) ...");

                    using (LogUtils.TimedDebugLog(Log, (ms) => $"Converted context information headers in {ms} ms"))
                    {
                        // Runs only under the same condition as the download, so the header DTOs
                        // are set here.
                        contextInformationHeadersMappingResult = DtoMapper.FromDto(response.ContextInformationHeaders);
                    }

                    response.ContextInformationHeaders = null;

                    Log.Debug((m) => m("Received #{0} context information headers", contextInformationHeadersMappingResult.Headers.Count()));

                    ////////////////////////////////
                    // Stop execution on cancellation request
                    ////////////////////////////////                    
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }


                    synchronisationDialog.UpdateMessage("Converting received data (context informations) ...");

                    using (LogUtils.TimedDebugLog(Log, (ms) => $"Converted context informations in {ms} ms"))
                    {
                        // The context information result holds informations, headers, items and
                        // values, each written in the transaction.
                        contextInformationMappingResult = DtoMapper.FromDto(response.ContextInformations);
                    }

                    response.ContextInformations = null;

                    Log.Debug((m) => m("Received #{0} context informations", contextInformationMappingResult.ContextInformations.Count()));

                    ////////////////////////////////
                    // Stop execution on cancellation request
                    ////////////////////////////////                    
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }
                    
                }
                else
                {
                    // Assigned null so both variables are definitely assigned; the processing step
                    // tests the same condition and does not read them otherwise.
                    contextInformationHeadersMappingResult = null;
                    contextInformationMappingResult = null;
                }
                

                synchronisationDialog.UpdateMessage("Converting received data (trials) ...");

                using (LogUtils.TimedDebugLog(Log, (ms) => $"Converted trials in {ms} ms"))
                {
                    // Trials are converted with the user id, unlike the other resources.
                    trialMappingResult = DtoMapper.FromDto(userId, response.Trials);
                }

                Log.Debug((m) => m("Received #{0} trials", trialMappingResult.Trials.Count()));
                response.Trials = null;

                ////////////////////////////////
                // Stop execution on cancellation request
                ////////////////////////////////                    
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }


                synchronisationDialog.UpdateMessage("Converting received data (sheets) ...");

                using (LogUtils.TimedDebugLog(Log, (ms) => $"Converted sheets in {ms} ms"))
                {
                    // Sheets are written later with the id-or-content matching helper.
                    sheetMappingResult = DtoMapper.FromDto(response.Sheets);
                }

                Log.Debug((m) => m("Received #{0} sheets", sheetMappingResult.Sheets.Count()));
                response.Sheets = null;

                ////////////////////////////////
                // Stop execution on cancellation request
                ////////////////////////////////                    
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }


                synchronisationDialog.UpdateMessage("Converting received data (items) ...");

                using (LogUtils.TimedDebugLog(Log, (ms) => $"Converted items in {ms} ms"))
                {
                    // The item result holds items, proxy users, item property photos keyed by item
                    // id, item property values and extra infos.
                    itemsMappingResult = DtoMapper.FromDto(response.Items);
                }

                Log.Debug((m) => m("Received #{0} items", itemsMappingResult.Items.Length));
                response.Items = null;

                ////////////////////////////////
                // Stop execution on cancellation request
                ////////////////////////////////                    
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                synchronisationDialog.UpdateMessage("Converting received data (photos) ...");

                using (LogUtils.TimedDebugLog(Log, (ms) => $"Converted photos in {ms} ms"))
                {
                    // The photo result also carries proxy users, written with the other proxy
                    // users.
                    photosMappingResult = DtoMapper.FromDto(response.Photos);
                }

                Log.Debug((m) => m("Received #{0} photos", photosMappingResult.Photos.Count()));
                response.Photos = null;

                ////////////////////////////////
                // Stop execution on cancellation request
                ////////////////////////////////                    
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

            }

            // The whole write phase, including the unused trial cleanup, is timed as one block.
            using (LogUtils.TimedDebugLog(Log, (ms) => $"** Processing completed in {ms} ms. **"))
            {
                // One context created with the photo delete callback serves the whole transaction
                // and the cleanup after it.
                using (var ctx = DbContextFactory.Create(DeletePhotoFileFunction))
                {
                    // A Translator for the application name supplies the display names used in the
                    // progress messages.
                    var translator = new Translator(Settings.ApplicationName, null);
                    
                    // All downloaded data is written in one transaction. Any exception rolls back
                    // every table, so the local database never mixes old and new data.
                    ctx.BeginTransaction();
                    try
                    {
                        ////////////////////////////////
                        // PropertyTypes
                        ////////////////////////////////
                        synchronisationDialog.UpdateMessage("Processing " + translator.Translate
                        (
                            TranslatorConstants.PropertyTypes,
                            TranslationOutputStyle.Default
                        ) + "...");

                        // Write order follows dependencies: property types, code tables, sets,
                        // properties, users, locations, trials, groups, sheets, items, then the
                        // trial links, values and photos that refer to them.
                        this.InsertOrUpdateMasterData(ctx, propertyTypes, (itemInDb) =>
                            (itemToUpdateOrInsert) => itemInDb.PropertyTypeId == itemToUpdateOrInsert.PropertyTypeId);

                        ////////////////////////////////
                        // CodeTables
                        ////////////////////////////////
                        synchronisationDialog.UpdateMessage("Processing " + translator.Translate
                        (
                            TranslatorConstants.CodeTables,
                            TranslationOutputStyle.Default
                        ) + "...");

                        // Each InsertOrUpdateMasterData call with a predicate looks the row up by
                        // that key and then updates or inserts it through InsertOrUpdateEntity.
                        this.InsertOrUpdateMasterData(ctx, codeTablesMappingResult.CodeTables, (itemInDb) =>
                            (itemToUpdateOrInsert) => itemInDb.CodeTableId == itemToUpdateOrInsert.CodeTableId);

                        synchronisationDialog.UpdateMessage("Processing " + translator.Translate
                        (
                            TranslatorConstants.CodeTable,
                            TranslationOutputStyle.Default
                        ) + " values...");

                        // Code table values arrive keyed by code table id; the prepare callback
                        // copies that key onto each value.
                        this.InsertOrUpdateMasterData(ctx, codeTablesMappingResult.CodeTableValues, (codeTableId, codeTableValue) =>
                        {
                            codeTableValue.CodeTableId = codeTableId;

                        }, (itemInDb) => (itemToUpdateOrInsert) =>
                            itemInDb.CodeTableValueId == itemToUpdateOrInsert.CodeTableValueId);

                        ////////////////////////////////
                        // PropertySets
                        ////////////////////////////////
                        synchronisationDialog.UpdateMessage("Processing " + translator.Translate
                        (
                            TranslatorConstants.PropertySets,
                            TranslationOutputStyle.Default
                        ) + "...");

                        // Property sets are written after property types and code tables.
                        this.InsertOrUpdateMasterData(ctx, propertySetsMappingResult.PropertySets, (itemInDb) =>
                            (itemToUpdateOrInsert) => itemInDb.PropertySetId == itemToUpdateOrInsert.PropertySetId);

                        ////////////////////////////////
                        // Properties
                        ////////////////////////////////
                        synchronisationDialog.UpdateMessage("Processing " + translator.Translate
                        (
                            TranslatorConstants.Properties,
                            TranslationOutputStyle.Default
                        ) + "...");

                        // Properties are written after the property sets.
                        this.InsertOrUpdateMasterData(ctx, propertiesMappingResult.Properties, (itemInDb) =>
                            (itemToUpdateOrInsert) => itemInDb.PropertyId == itemToUpdateOrInsert.PropertyId);

                        ////////////////////////////////
                        // Property sets property
                        ////////////////////////////////
                        synchronisationDialog.UpdateMessage("Processing " + translator.Translate
                        (
                            TranslatorConstants.PropertySets,
                            TranslationOutputStyle.Default
                        ) + " " + translator.Translate
                        (
                            TranslatorConstants.Properties,
                            TranslationOutputStyle.Default
                        ) + "...");

                        // The predicate matches on set id and property id together, so one
                        // property in two sets gives two rows.
                        this.InsertOrUpdateMasterData(ctx, propertySetsMappingResult.PropertySetProperties, (propertySetId, propertySetProperty) =>
                        {
                            propertySetProperty.PropertySetId = propertySetId;
                        }, (itemInDb) => (itemToUpdateOrInsert) =>
                            itemInDb.PropertySetId == itemToUpdateOrInsert.PropertySetId && itemInDb.PropertyId == itemToUpdateOrInsert.PropertyId);

                        ////////////////////////////////
                        // Property constraints
                        ////////////////////////////////
                        synchronisationDialog.UpdateMessage("Processing " + translator.Translate
                        (
                            TranslatorConstants.Property,
                            TranslationOutputStyle.Default
                        ) + " constraints...");

                        // Constraints bypass the ETag helper and are written with InsertOrReplace.
                        foreach (var propertyConstraint in propertiesMappingResult.PropertyConstraints)
                        {
                            ctx.InsertOrReplace(propertyConstraint);
                        }

                        ////////////////////////////////
                        // Proxy users
                        ////////////////////////////////
                        synchronisationDialog.UpdateMessage("Processing " + translator.Translate
                        (
                            TranslatorConstants.Users,
                            TranslationOutputStyle.Default
                        )
                        + "...");

                        // Proxy users from items, locations and photos are written before the
                        // entities that refer to them.
                        this.InsertProxyUsers(ctx, itemsMappingResult.Users);
                        // Proxy users from locations are written next; the same user in two lists
                        // is simply written twice.
                        this.InsertProxyUsers(ctx, locationsMappingResult.Users);
                        // Proxy users from photos come last.
                        this.InsertProxyUsers(ctx, photosMappingResult.Users);

                        ////////////////////////////////
                        // Locations
                        ////////////////////////////////
                        synchronisationDialog.UpdateMessage("Processing " + translator.Translate
                        (
                            TranslatorConstants.LocationOwners,
                            TranslationOutputStyle.Default
                        ) + "...");
                        // Owners are written before the locations.
                        this.InsertOrUpdateMasterData(ctx, locationOwnerMappingResult.LocationOwners, (itemInDb) =>
                            (itemToUpdateOrInsert) => itemInDb.LocationOwnerId == itemToUpdateOrInsert.LocationOwnerId);

                        synchronisationDialog.UpdateMessage("Processing " + translator.Translate
                        (
                            TranslatorConstants.Locations,
                            TranslationOutputStyle.Default
                        ) + "...");
                        // Locations are matched by LocationId.
                        this.InsertOrUpdateMasterData(ctx, locationsMappingResult.Locations, (itemInDb) =>
                            (itemToUpdateOrInsert) => itemInDb.LocationId == itemToUpdateOrInsert.LocationId);


                        ////////////////////////////////
                        // Context Information
                        ////////////////////////////////
                        if (ApiVersions.CurrentApiVersion == ApiVersions.V4
                            && Settings.DownloadContextInformation)
                        {

                            synchronisationDialog.UpdateMessage("Processing " + translator.Translate
                            (
                                TranslatorConstants.ContextInformations,
                                TranslationOutputStyle.Default
                            ) + "...");
                            // The null-conditional calls assume the converted results are set.
                            // That holds whenever this branch's condition matches the conversion
                            // branch above.
                            InsertOrUpdate(ctx, contextInformationHeadersMappingResult?.Headers);

                            
                            synchronisationDialog.UpdateMessage("Processing " + translator.Translate
                            (
                                TranslatorConstants.ContextInformations,
                                TranslationOutputStyle.Default
                            ) + "...");
                            // Each context information collection is written with InsertOrReplace,
                            // without a lookup.
                            InsertOrUpdate(ctx, contextInformationMappingResult?.ContextInformations);
                            InsertOrUpdate(ctx, contextInformationMappingResult?.ContextInformationHeaders);
                            InsertOrUpdate(ctx, contextInformationMappingResult?.ContextInformationItems);
                            InsertOrUpdate(ctx, contextInformationMappingResult?.ContextInformationValues);
                            
                        }
                        
                        ////////////////////////////////
                        // Trials
                        ////////////////////////////////
                        synchronisationDialog.UpdateMessage("Processing " + translator.Translate
                        (
                            TranslatorConstants.Trials,
                            TranslationOutputStyle.Default
                        ) + "...");
                        // Trials are written before groups, sheets and the trial link tables that
                        // name them.
                        this.InsertOrUpdateMasterData(ctx, trialMappingResult.Trials, (itemInDb) =>
                            (itemToUpdateOrInsert) => itemInDb.TrialId == itemToUpdateOrInsert.TrialId);


                        ////////////////////////////////
                        // PropertyValueGroup
                        ////////////////////////////////
                        synchronisationDialog.UpdateMessage("Processing " + translator.Translate
                        (
                            TranslatorConstants.PropertyValueGroups,
                            TranslationOutputStyle.Default
                        ) + "...");

                        // This must run before the groups are inserted; the download only fills
                        // groups, it does not create this container.
                        ctx.EnsureSingleValuePropertyContainerExists();

                        // Groups use their own helper, which can re-key a matching local group to
                        // the server's id.
                        InsertOrUpdatePropertyValueGroups(ctx, propertyValueGroupsMappingResult.PropertyValueGroups);

                        ////////////////////////////////
                        // Sheet
                        ////////////////////////////////
                        synchronisationDialog.UpdateMessage("Processing " + translator.Translate
                        (
                            TranslatorConstants.Sheets,
                            TranslationOutputStyle.Default
                        ) + "...");

                        // Sheets are flagged as outdated before the downloaded ones are written.
                        // This is presumably so that rows the server no longer returns can be told
                        // apart from the ones just refreshed.
                        ctx.MarkSheetsAsOutdatedForUser(userId);
                        // Sheets use their own helper with the same id-or-content match as groups.
                        InsertOrUpdateSheets(ctx, sheetMappingResult.Sheets);


                        ////////////////////////////////
                        // Items
                        ////////////////////////////////
                        synchronisationDialog.UpdateMessage("Processing " + translator.Translate
                        (
                            TranslatorConstants.Items,
                            TranslationOutputStyle.Default
                        ) + "...");
                        // The Item[] overload is chosen here, which writes top-level items before
                        // subitems.
                        this.InsertOrUpdateMasterData(ctx, itemsMappingResult.Items, (itemInDb) =>
                            (itemToUpdateOrInsert) => itemInDb.ItemId == itemToUpdateOrInsert.ItemId);

                        ////////////////////////////////
                        // Trial inherited data
                        ////////////////////////////////
                        synchronisationDialog.UpdateMessage("Processing " + translator.Translate
                        (
                                TranslatorConstants.Trial,
                                TranslationOutputStyle.Default
                        ) + " " + translator.Translate
                        (
                                TranslatorConstants.Users,
                                TranslationOutputStyle.Default
                        ) + "...");
                        // Trials are flagged as outdated before the trial users are rewritten, in
                        // the same way as sheets above.
                        ctx.MarkTrialsAsOutdatedForUser(userId);
                        // Trial users are matched by trial id and user id together.
                        this.InsertOrUpdateMasterData(ctx, trialMappingResult.TrialUsers, (itemInDb) =>
                            (itemToUpdateOrInsert) => itemInDb.TrialId == itemToUpdateOrInsert.TrialId && itemInDb.UserId == itemToUpdateOrInsert.UserId);
                        
                        synchronisationDialog.UpdateMessage("Processing " + translator.Translate
                        (
                                TranslatorConstants.Trial,
                                TranslationOutputStyle.Default
                        ) + " " + translator.Translate
                        (
                                TranslatorConstants.Items,
                                TranslationOutputStyle.Default
                        ) + " ...");
                        // This overload has no find predicate, so trial items go through
                        // InsertOrReplace instead of the ETag-aware update.
                        this.InsertOrUpdateMasterData(ctx, trialMappingResult.TrialItems, (trialId, trialItem) =>
                        {
                            trialItem.TrialId = trialId;

                            // When context information is not downloaded, the link is cleared so
                            // that trial items do not point at context rows that were never
                            // stored.
                            if (!Settings.DownloadContextInformation)
                                trialItem.ContextInformationId = null;
                        });
                        
                        synchronisationDialog.UpdateMessage("Processing " + translator.Translate
                        (
                                TranslatorConstants.Trial,
                                TranslationOutputStyle.Default
                        ) + " " + translator.Translate
                        (
                                TranslatorConstants.Locations,
                                TranslationOutputStyle.Default
                        ) + "...");
                        // Trial locations also use InsertOrReplace, after the trial id from the
                        // key is copied onto each row.
                        this.InsertOrUpdateMasterData(ctx, trialMappingResult.TrialLocations, (trialId, trialLocation) =>
                        {
                            trialLocation.TrialId = trialId;

                        });

                        synchronisationDialog.UpdateMessage("Processing " + translator.Translate
                        (
                                TranslatorConstants.Trial,
                                TranslationOutputStyle.Default
                        ) + " " + translator.Translate
                        (
                                TranslatorConstants.LocationOwners,
                                TranslationOutputStyle.Default
                        ) + "...");
                        // Trial location owners use the same keyed InsertOrReplace.
                        this.InsertOrUpdateMasterData(ctx, trialMappingResult.TrialLocationOwners, (trialId, trialLocationOwner) =>
                        {
                            trialLocationOwner.TrialId = trialId;

                        });

                        ////////////////////////////////
                        // Locationpropertyvalues
                        ////////////////////////////////
                        using (LogUtils.TimedDebugLog(Log, (ms) => $"processed #{locationsMappingResult.LocationPropertyValues.Length} location property values in {ms} ms."))
                        {
                            // Location property values are handed to the context in one call
                            // together with the user id.
                            ctx.ProcessLocationPropertyValues(userId, locationsMappingResult.LocationPropertyValues);
                        }


                        ////////////////////////////////
                        // TrialTest subitems
                        ////////////////////////////////
                        synchronisationDialog.UpdateMessage("Processing " + translator.Translate
                        (
                                TranslatorConstants.Subitems,
                                TranslationOutputStyle.Default
                        ) + "...");
                        // This runs after items and trial items are in place, because it derives
                        // subitem links from both.
                        ctx.UpdateTrialItemSubitems();


                        ////////////////////////////////
                        // Photos
                        ////////////////////////////////
                        synchronisationDialog.UpdateMessage("Processing photos...");
                        
                        // Photos are written before the item property photo links that reference
                        // them.
                        InsertOrUpdateMasterDataPhotos(ctx, photosMappingResult.Photos);

                        synchronisationDialog.UpdateMessage("Processing " + translator.Translate
                        (
                                TranslatorConstants.Item,
                                TranslationOutputStyle.Default
                        ) + " " + translator.Translate
                        (
                                TranslatorConstants.Property,
                                TranslationOutputStyle.Default
                        ) + " photos...");

                        foreach (var key in itemsMappingResult.ItemPropertyPhotos)
                        {
                            foreach (var x in key.Value)
                            {
                                // Downloaded photo links without a property-value-group get the
                                // same fixed group id that the upload path maps back to null.
                                // Local rows then always carry a group id, and the upload requests
                                // turn it back into null.
                                x.PropertyValueGroupId = x.PropertyValueGroupId ?? DbContext.SingleValuePropertyContainerId;
                            }
                        }

                        // The begin and end calls bracket the per-photo processing for this user.
                        // The links are then written by insert-or-replace keyed by item.
                        ProcessItemPropertyPhotos(ctx, userId, itemsMappingResult.ItemPropertyPhotos);

                        ////////////////////////////////
                        // ItemPropertyValues
                        ////////////////////////////////
                        using (LogUtils.TimedDebugLog(Log, (ms) => $"processed #{itemsMappingResult.ItemPropertyValues.Length} property values in {ms} ms."))
                        {
                            // Item property values are handed to the context in one call together
                            // with the user id.
                            ctx.ProcessItemPropertyValues(userId, itemsMappingResult.ItemPropertyValues);
                        }

                        ////////////////////////////////
                        // ExtraInfo 
                        ////////////////////////////////
                        synchronisationDialog.UpdateMessage("Processing extra info values ({0})...", itemsMappingResult.ExtraInfos.Length);
                        // Example: with 12 extra infos the dialog shows "Processing extra info
                        // values (12)...".
                        ctx.UpdateItemExtraInfoValues(userId, itemsMappingResult.ExtraInfos);


                        synchronisationDialog.UpdateMessage("Checking local changes...");
                        using (LogUtils.TimedDebugLog(Log, (ms) => $"updated local changes in {ms} ms."))
                        {
                            // Flags are recomputed after all downloaded values are in, so they
                            // reflect the merged state.
                            ctx.UpdateHasLocalChangesFlags();
                        }

                        // Only this commit makes the downloaded data permanent.
                        ctx.Commit();
                    }
                    catch
                    {
                        // Rollback undoes every write since BeginTransaction; throw; then passes
                        // the original exception to the caller.
                        ctx.Rollback();
                        throw;
                    }

                    using (LogUtils.TimedDebugLog(Log, (ms) => $"Deleted unused trials in {ms} ms"))
                    {
                        // Unused trials are deleted only after the commit, outside the
                        // transaction, so a failure here cannot undo the downloaded data.
                        ctx.DeleteUnusedTrials();
                    }
                }
            }

            /////////////////////////////////
            // Housekeeping
            /////////////////////////////////
            synchronisationDialog.UpdateMessage("Almost finished...");

            /////////////////////////////////
            // Vacuum SQLite to decrease file size
            /////////////////////////////////
            using (var ctx = DbContextFactory.Create())
            {
                // The vacuum is timed and logged at debug level.
                using (LogUtils.TimedDebugLog(Log, (ms) => $"vacuumed the SQLite database in {ms} ms."))
                {
                    // VACUUM runs on its own context after the transaction has closed; SQLite
                    // cannot vacuum inside an open transaction.
                    ctx.Execute("VACUUM");
                }
            }
        }

        /// <summary>
        /// Writes each item with InsertOrReplace, without a lookup or ETag check; a null sequence
        /// throws when enumerated.
        /// </summary>
        private void InsertOrUpdate<T>(DbContext ctx, IEnumerable<T> itemsToInsertOrUpdate)
        {
            foreach (var itemToInsertOrUpdate in itemsToInsertOrUpdate)
            {
                ctx.InsertOrReplace(itemToInsertOrUpdate);
            }
        }

        /// <summary>
        /// Top-level items are written before subitems, so every parent row exists when a subitem
        /// referring to it is inserted.
        /// </summary>
        private void InsertOrUpdateMasterData(DbContext dbContext, Item[] itemsToInsertOrUpdate, Func<Item, System.Linq.Expressions.Expression<Func<Item, bool>>> findPredicate)
        {

            // first : top-level items, to ensure parent items are available for subitems
            foreach (var itemToInsertOrUpdate in itemsToInsertOrUpdate.Where(x => x.ParentItemId == null))
            {
                // Top-level items are matched with the caller's predicate like any other entity.
                InsertOrUpdateEntity<Item>(dbContext, itemToInsertOrUpdate, findPredicate);
            }

            foreach (var itemToInsertOrUpdate in itemsToInsertOrUpdate.Where(x => x.ParentItemId != null))
            {
                // Subitems follow in a second pass over the same array.
                InsertOrUpdateEntity<Item>(dbContext, itemToInsertOrUpdate, findPredicate);
            }
        }

        /// <summary>
        /// The prepare callback runs before the lookup, so the key (for example a trial id) is
        /// already set when the find predicate reads the entity.
        /// </summary>
        public void InsertOrUpdateMasterData<T>(DbContext dbContext, System.Collections.Generic.IDictionary<string, T[]> map, Action<string, T> prepareFunc, System.Func<T, System.Linq.Expressions.Expression<Func<T, bool>>> findPredicate) where T : class, IHasETag, new()
        {
            // Keys are parent ids, such as a code table id or a trial id, and each value array
            // holds that parent's child rows.
            foreach (var kvp in map)
            {
                var key = kvp.Key;

                foreach (var itemToInsertOrUpdate in kvp.Value)
                {
                    prepareFunc(key, itemToInsertOrUpdate);
                    InsertOrUpdateEntity<T>(dbContext, itemToInsertOrUpdate, findPredicate);
                }
            }
        }

        /// <summary>
        /// Plain sequence overload: each item goes through InsertOrUpdateEntity with the given
        /// predicate.
        /// </summary>
        public void InsertOrUpdateMasterData<T>(DbContext dbContext, IEnumerable<T> itemsToInsertOrUpdate, Func<T, System.Linq.Expressions.Expression<Func<T, bool>>> findPredicate) where T : class, IHasETag, new()
        {
            foreach (var itemToInsertOrUpdate in itemsToInsertOrUpdate)
            {
                InsertOrUpdateEntity<T>(dbContext, itemToInsertOrUpdate, findPredicate);
            }
        }

        /// <param name="findPredicate">Expression to check if item exists</param>
        public void InsertOrUpdateEntity<T>(DbContext dbContext, T itemToInsertOrUpdate,
            Func<T, System.Linq.Expressions.Expression<Func<T, bool>>> findPredicate)
            where T : class, IHasETag, new()
        {
            // findPredicate is a factory: it takes the incoming item and returns an expression
            // comparing stored rows to it, for example row => row.TrialId == incoming.TrialId.
            var itemToInsertOrUpdateLocal = itemToInsertOrUpdate;

            T itemInDb;
            try
            {
                // Lookup failures are wrapped with the type name and the item's ToString text.
                itemInDb = dbContext.Find<T>(findPredicate(itemToInsertOrUpdateLocal));
            }
            catch (Exception ex)
            {
                throw new SynchronisationServiceException(
                    $"Unable to insert or update '{typeof(T).FullName}': {itemToInsertOrUpdate}", ex);
            }

            //////////////////////////////
            // Exists => update
            //////////////////////////////
            if (itemInDb != null)
            {
                // Only SQLiteException is wrapped here; any other exception from Update reaches
                // the caller unchanged and still triggers the rollback in UpdateLocalData.
                try
                {
                    // The ETag is checked only if a subclass overrides CheckETagOnUpdate; here it
                    // is always false.
                    dbContext.Update(itemToInsertOrUpdate, CheckETagOnUpdate);
                }
                catch (SQLite.SQLiteException ex)
                {
                    var errorMessage =
                        $"unable to update '{itemToInsertOrUpdate.GetType()}': '{dbContext.SafeGetErrorMessage()}'";

                    Log.Error((m) => m(errorMessage), ex);


                    throw new SynchronisationServiceException(errorMessage, ex);
                }
            }

            //////////////////////////////
            // Does not exist => insert
            //////////////////////////////
            else
            {
                try
                {
                    dbContext.Insert(itemToInsertOrUpdate);
                }
                catch (DbContextException ex)
                {
                    // The DbContextException message is kept and only the item's text is appended.
                    var errorMessage = $"{ex.Message}: {itemToInsertOrUpdate}";

                    Log.Error((m) => m(errorMessage), ex);

                    throw new SynchronisationServiceException(errorMessage, ex);
                }
                catch (Exception ex)
                {
                    // Any other insert failure is wrapped with the type, the item and the original
                    // message.
                    var errorMessage = 
                        $"unable to insert '{typeof(T)}' ('{itemToInsertOrUpdate}'): '{ex.Message}'";

                    Log.Error((m) => m(errorMessage), ex);

                    throw new SynchronisationServiceException(errorMessage, ex);
                }
            }
        }

        /// <summary>
        /// Applies InsertOrUpdatePropertyValueGroup to each group in order, so one group's
        /// re-keying is done before the next lookup.
        /// </summary>
        public void InsertOrUpdatePropertyValueGroups(DbContext dbContext, IEnumerable<PropertyValueGroup> itemsToInsertOrUpdate)
        {
            foreach (var itemToInsertOrUpdate in itemsToInsertOrUpdate)
            {
                InsertOrUpdatePropertyValueGroup(dbContext, itemToInsertOrUpdate);
            }
        }

        /// <summary>
        /// Works like InsertOrUpdateEntity, but with a fixed two-way match rule and re-keying of
        /// the matched row.
        /// </summary>
        public void InsertOrUpdatePropertyValueGroup(DbContext dbContext, PropertyValueGroup propertyValueGroupToInsertOrUpdate)
        {
            var pvgToInsertOrUpdateLocal = propertyValueGroupToInsertOrUpdate;

            PropertyValueGroup pvgInDb;
            try
            {
                // A group counts as existing either by id or by an identical set of start, end,
                // trial, location, user and reference. This lets a locally created group be
                // recognised after the server assigned it a different id.
                pvgInDb = dbContext.Find<PropertyValueGroup>(pvgInDb =>
                    pvgInDb.PropertyValueGroupId == pvgToInsertOrUpdateLocal.PropertyValueGroupId
                     || (
                            pvgInDb.StartDateTime == pvgToInsertOrUpdateLocal.StartDateTime
                         && pvgInDb.EndDateTime == pvgToInsertOrUpdateLocal.EndDateTime
                         && pvgInDb.TrialId == pvgToInsertOrUpdateLocal.TrialId
                         && pvgInDb.LocationId == pvgToInsertOrUpdateLocal.LocationId
                         && pvgInDb.UserId == pvgToInsertOrUpdateLocal.UserId
                         && pvgInDb.Reference == pvgToInsertOrUpdateLocal.Reference
                        )
                    );
            }
            catch (Exception ex)
            {
                throw new SynchronisationServiceException(
                    $"Unable to insert or update '{typeof(PropertyValueGroup).FullName}': {propertyValueGroupToInsertOrUpdate}", ex);
            }

            //////////////////////////////
            // Exists => update
            //////////////////////////////
            if (pvgInDb != null)
            {
                try
                {
                    // A group matched by its content fields but holding another id is first
                    // re-keyed to the incoming id. The update that follows then addresses the row
                    // by the server's id.
                    if (pvgInDb.PropertyValueGroupId != propertyValueGroupToInsertOrUpdate.PropertyValueGroupId)
                    {
                        // Example: a local group tmp-1 with the same start, end, trial, location,
                        // user and reference as server group g-9 is re-keyed to g-9 and then
                        // updated with the server's fields.
                        dbContext.UpdatePropertyValueGroupFromIdMapping(pvgInDb.PropertyValueGroupId, propertyValueGroupToInsertOrUpdate.PropertyValueGroupId);
                    }

                    // The update uses the same ETag switch as the generic helper.
                    dbContext.Update(propertyValueGroupToInsertOrUpdate, CheckETagOnUpdate);
                }
                catch (SQLite.SQLiteException ex)
                {
                    var errorMessage =
                        $"unable to update '{propertyValueGroupToInsertOrUpdate.GetType()}': '{dbContext.SafeGetErrorMessage()}'";

                    Log.Error((m) => m(errorMessage), ex);


                    throw new SynchronisationServiceException(errorMessage, ex);
                }
            }

            //////////////////////////////
            // Does not exist => insert
            //////////////////////////////
            else
            {
                try
                {
                    // No match by id or content, so the group is new to this device.
                    dbContext.Insert(propertyValueGroupToInsertOrUpdate);
                }
                catch (DbContextException ex)
                {
                    var errorMessage = $"{ex.Message}: {propertyValueGroupToInsertOrUpdate}";

                    Log.Error((m) => m(errorMessage), ex);

                    throw new SynchronisationServiceException(errorMessage, ex);
                }
                catch (Exception ex)
                {
                    var errorMessage = $"unable to insert 'PropertyValueGroup' ('{propertyValueGroupToInsertOrUpdate}'): '{ex.Message}'";

                    Log.Error((m) => m(errorMessage), ex);

                    throw new SynchronisationServiceException(errorMessage, ex);
                }
            }
        }

        /// <summary>
        /// Applies InsertOrUpdateSheet to each sheet in order.
        /// </summary>
        public void InsertOrUpdateSheets(DbContext dbContext, IEnumerable<Sheet> itemsToInsertOrUpdate)
        {
            foreach (var itemToInsertOrUpdate in itemsToInsertOrUpdate)
            {
                InsertOrUpdateSheet(dbContext, itemToInsertOrUpdate);
            }
        }

        /// <summary>
        /// Works like the group helper: a sheet is matched by id or by content, re-keyed if needed,
        /// then updated or inserted.
        /// </summary>
        public void InsertOrUpdateSheet(DbContext dbContext, Sheet sheetToInsertOrUpdate)
        {
            var sheetToInsertOrUpdateLocal = sheetToInsertOrUpdate;

            Models.Sheet sheetInDb;
            try
            {
                // A sheet counts as existing either by id or by the same group, trial, location
                // and user. This is the same re-keying rule as for property-value groups.
                sheetInDb = dbContext.Find<Sheet>(pvgInDb => 
                    pvgInDb.SheetId == sheetToInsertOrUpdate.SheetId
                    || (
                        pvgInDb.PropertyValueGroupId == sheetToInsertOrUpdate.PropertyValueGroupId
                     && pvgInDb.TrialId == sheetToInsertOrUpdate.TrialId
                     && pvgInDb.LocationId == sheetToInsertOrUpdate.LocationId
                     && pvgInDb.UserId == sheetToInsertOrUpdate.UserId
                    ));
            }
            catch (Exception ex)
            {
                throw new SynchronisationServiceException(
                    $"Unable to insert or update '{typeof(Models.PropertyValueGroup).FullName}': {sheetToInsertOrUpdate}", ex);
            }

            //////////////////////////////
            // Exists => update
            //////////////////////////////
            if (sheetInDb != null)
            {
                try
                {
                    // The existing sheet is re-keyed before the update so that the update finds
                    // the row under the incoming id.
                    if (sheetInDb.SheetId != sheetToInsertOrUpdate.SheetId)
                    {
                        // Example: a local sheet s-tmp with the same group, trial, location and
                        // user as server sheet s-5 is re-keyed to s-5 before the update.
                        dbContext.UpdateSheetFromIdMapping(sheetInDb.SheetId, sheetToInsertOrUpdate.SheetId);
                    }

                    // Sheets marked outdated earlier in the transaction are rewritten here by this
                    // update.
                    dbContext.Update(sheetToInsertOrUpdate, CheckETagOnUpdate);
                }
                catch (SQLite.SQLiteException ex)
                {
                    var errorMessage =
                        $"unable to update '{sheetToInsertOrUpdate.GetType()}': '{dbContext.SafeGetErrorMessage()}'";

                    Log.Error((m) => m(errorMessage), ex);


                    throw new SynchronisationServiceException(errorMessage, ex);
                }
            }

            //////////////////////////////
            // Does not exist => insert
            //////////////////////////////
            else
            {
                try
                {
                    // No match by id or content, so the sheet is inserted as new.
                    dbContext.Insert(sheetToInsertOrUpdate);
                }
                catch (DbContextException ex)
                {
                    var errorMessage = $"{ex.Message}: {sheetToInsertOrUpdate}";

                    Log.Error((m) => m(errorMessage), ex);

                    throw new SynchronisationServiceException(errorMessage, ex);
                }
                catch (Exception ex)
                {
                    var errorMessage = $"unable to insert 'PropertyValueGroup' ('{sheetToInsertOrUpdate}'): '{ex.Message}'";

                    Log.Error((m) => m(errorMessage), ex);

                    throw new SynchronisationServiceException(errorMessage, ex);
                }
            }



        }

        /// <summary>
        /// Reports each downloaded photo link to the context between the begin and end calls, then
        /// writes the links keyed by item id.
        /// </summary>
        private void ProcessItemPropertyPhotos(DbContext ctx, string userId, IDictionary<string, ItemPropertyPhoto[]> itemPropertyPhotos)
        {
            // The begin call must come before any ProcessItemPropertyPhoto call, and the end call
            // after the links are written.
            ctx.BeginProcessItemPropertyPhotos(userId);

            foreach (var kvp in itemPropertyPhotos)
            {
                var itemId = kvp.Key;
                foreach (var ipp in kvp.Value)
                {
                    // The group id here is never null, because UpdateLocalData has already
                    // replaced a missing one with the container id.
                    ctx.ProcessItemPropertyPhoto(userId, itemId, ipp.PropertyId, ipp.PropertyValueGroupId, ipp.PhotoId);
                }
            }

            // The dictionary key is the item id; it is copied onto each link before the
            // insert-or-replace.
            this.InsertOrUpdateMasterData(ctx, itemPropertyPhotos, (itemId, itemPropertyPhoto) => { itemPropertyPhoto.ItemId = itemId; });

            ctx.EndProcessItemPropertyPhotos(userId);
        }




        /// <summary>
        /// Writes each proxy user through the context's own insert-or-replace.
        /// </summary>
        private void InsertProxyUsers(DbContext ctx, IEnumerable<ProxyUser> proxyUsers)
        {

            foreach (var proxyUser in proxyUsers)
            {
                ctx.InsertOrReplaceProxyUser(proxyUser);
            }

        }

        /// <summary>
        /// Unlike the ETag-aware overload, this one has no existence check. It always uses
        /// insert-or-replace, so a row with the same key is overwritten.
        /// </summary>
        private void InsertOrUpdateMasterData<T>(DbContext dbContext, System.Collections.Generic.IDictionary<string, T[]> items, Action<string, T> prepareFunc)
        {
            foreach (var kvp in items)
            {
                var key = kvp.Key;

                foreach (var itemToInsertOrUpdate in kvp.Value)
                {
                    // The prepare callback sets the parent key on the row before it is written.
                    prepareFunc(key, itemToInsertOrUpdate);

                    try
                    {
                        dbContext.InsertOrReplace(itemToInsertOrUpdate);
                    }
                    catch (Exception ex)
                    {
                        // Any failure is wrapped with the row's type and text; in UpdateLocalData
                        // this leads to the rollback.
                        throw new SynchronisationServiceException(
                            $"Unable to insert or update '{itemToInsertOrUpdate.GetType()}': {itemToInsertOrUpdate}", ex);
                    }
                }
            }

        }



        /// <summary>
        /// Writes the downloaded photo rows, keeping the local file name of photos already on the
        /// device.
        /// </summary>
        private void InsertOrUpdateMasterDataPhotos(DbContext dbContext, IEnumerable<Photo> photos)
        {
            foreach (var itemToInsertOrUpdate in photos)
            {
                // The id is copied into a local, so the lookup expression captures a plain string.
                var photoId = itemToInsertOrUpdate.PhotoId;
                var photoInDb = dbContext.Find<Photo>(p => p.PhotoId == photoId);

                // A photo that already exists keeps its local file name, because the file on the
                // device is stored under that name.
                if (photoInDb != null)
                {
                    // Always update the filename, to take the one that is stored locally
                    itemToInsertOrUpdate.FileName = photoInDb.FileName;
                }

                try
                {
                    // Always insert or replace, because the user photo's of other users could have been changed
                    // Compare will not work as we are comparing different objects
                    dbContext.InsertOrReplace(itemToInsertOrUpdate);
                }
                catch (Exception ex)
                {
                    throw new SynchronisationServiceException(
                        $"Unable to insert or update '{itemToInsertOrUpdate.GetType()}': {itemToInsertOrUpdate}", ex);
                }
            }

        }
        #endregion
        #region backend

        /// <summary>
        /// Virtual, so a subclass can change the check; the base version validates
        /// Settings.BackendUri through UriValidator.
        /// </summary>
        protected virtual void ValidateBackendUri()
        {
            UriValidator.Validate(Settings.BackendUri);
        }

        /// <summary>
        /// The backend URI is validated before every client is created, so an invalid setting fails
        /// before any network call.
        /// </summary>
        protected virtual ICreateHttpClient CreateUnauthenticatedHttpClientFactory(string backendUri, TimeSpan connectionTimeout, string apiKey)
        {
            // Validation reads Settings.BackendUri while the client is built from the backendUri
            // argument; every caller in this class passes the same setting.
            ValidateBackendUri();

            // The API key is attached, but no user credentials are.
            return new UnauthenticatedHttpClientFactory(backendUri, connectionTimeout, apiKey);
        }

        /// <summary>
        /// Requires the user to be stored locally, which happens at online sign-in. An unknown user
        /// id throws before any request.
        /// </summary>
        protected virtual ICreateHttpClient CreateAuthenticatedHttpClientFactory(string userId)
        {
            // The URI is validated before the user lookup, so an invalid setting fails first.
            ValidateBackendUri();

            Models.User user;
            try
            {
                // get user
                using (var ctx = DbContextFactory.Create())
                {
                    // GetUser reads the row stored by SigninOnline.
                    user = ctx.GetUser(userId);
                }
            }
            catch (Exception ex)
            {
                var errorMessage = $"Unable to query user '{userId}'.";

                Log.Error((m) => m(errorMessage), ex);

                // Query failures are logged and wrapped with the user id.
                throw new SynchronisationServiceException(errorMessage, ex);
            }

            if (user == null)
            {
                // Thrown without an inner exception, because the query itself succeeded.
                throw new SynchronisationServiceException($"User '{userId}' not found.");
            }

            /////////////////////////////////
            // Create HTTP-Client
            /////////////////////////////////
            if (Settings.IsOidcLoginAvailable)
            {
                // oidc
                return new BearerAuthenticationHttpClientFactory(Settings.BackendUri, Settings.ConnectionTimeout, Settings.ApiKey, user.UserId);
            }
            else
            {
                // basic
                var password = UserPasswordKeychain.GetPassword(user.UserId).Result;

                // Basic authentication uses the stored username and the password from the
                // keychain; .Result waits for the keychain read to finish.
                return new BasicHttpAuthenticationHttpClientFactory(Settings.BackendUri, Settings.ConnectionTimeout, user.Username, password, Settings.ApiKey);
            }
        }

        /// <summary>
        /// The single place where the facade is created; virtual, so a subclass can supply another
        /// IObservationApiFacade.
        /// </summary>
        protected virtual IObservationApiFacade CreateObservationApiFacade()
        {
            return new ObservationApiFacade();
        }
        #endregion

        #region private helper classes

        /// <summary>
        /// Helper class for parameters used in API upload
        /// </summary>
        private class UploadArgs
        {

            public ISynchronisationDialog SynchronisationDialog { get; }

            public string UserId { get; }

            public IObservationApiFacade Facade { get; }

            /// <summary>
            /// The client factory shared by all upload requests; Synchronize owns it and disposes
            /// it.
            /// </summary>
            public ICreateHttpClient CreateRestClient { get; }

            /// <summary>
            /// Passed to every MultiPartSessionManager, so all parts belong to the caller's
            /// session.
            /// </summary>
            public string SessionId { get; }

            /// <summary>
            /// Checked only between sections in the upload loops.
            /// </summary>
            public CancellationToken CancellationToken { get; }

            /// <summary>
            /// Stores the values as passed, without null checks.
            /// </summary>
            public UploadArgs(ISynchronisationDialog synchronisationDialog, string userId, IObservationApiFacade facade, ICreateHttpClient createRestClient, string sessionId, CancellationToken cancellationToken)
            {
                SynchronisationDialog = synchronisationDialog;
                UserId = userId;
                Facade = facade;
                CreateRestClient = createRestClient;
                SessionId = sessionId;
                CancellationToken = cancellationToken;
            }
        }
        #endregion
    }
}
