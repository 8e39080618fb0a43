/*
 * Exposes the observation service's REST resources as async calls that take an HTTP client
 * factory, build a relative request, send it and map the JSON reply to transfer objects. Every
 * call goes through ExecuteRequestImpl, which lets only a 200 through (or a 401 where the caller
 * asks for it) and otherwise logs and throws, so code that reads a body after it can assume
 * success. Most resource paths and both JSON settings objects are rebuilt on each use from the
 * current API version. IsAlive alone catches exceptions and turns them into a result object.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApiV3.DataTransferObjects;
using NORVEVIA.ObservationApiV3.DataTransferObjects.Converters;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using ILogger = NORVEVIA.ObservationApi.Client.Core.Logging.ILogger;
using V4 = NORVEVIA.ObservationApiV3.DataTransferObjects.V4;
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
    public class ObservationApiFacade : IObservationApiFacade
    {
        /// <summary>
        /// One logger is shared by every instance and by the static helpers below.
        /// </summary>
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// 15000 ms, that is 15 seconds, used only by IsAlive as the probe timeout.
        /// </summary>
        private const int IsAliveTimeoutInMilliseconds = 15000;

        public async Task<User> CurrentUser(ICreateHttpClient crc)
        {
            var httpClient = crc.GetHttpClient();
            var request = new HttpRequestMessage(HttpMethod.Get, ResourceNames.CurrentUser);

            // The unauthorized flag is true, so a 401 comes back as a response and the check below
            // turns it into null; any other non-200 status throws inside ExecuteRequestImpl before
            // that check runs.
            var response = await ExecuteRequestImpl(httpClient, request, () => "Unable to sign in online.", true);

            if (response.StatusCode != HttpStatusCode.OK)
                return null;

            var result = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<User>(result, DeserializeSettings);
        }

        /// <summary>
        /// The list reads that follow all go through Get&lt;T&gt;, so each issues a GET on its
        /// resource, throws on any non-200 status and deserializes a JSON array.
        /// </summary>
        public async Task<IEnumerable<Item>> Items(ICreateHttpClient crc)
        {
            return await Get<Item>(crc, ResourceNames.Items);
        }

        public async Task<byte[]> Photo(ICreateHttpClient crc, string photoId)
        {
            var httpClient = crc.GetHttpClient();
            // The id is appended as given, so an id of "p1" gives the Photos path followed by
            // "/p1".
            var resource = ResourceNames.Photos + "/" + photoId;
            var request = new HttpRequestMessage(HttpMethod.Get, resource);

            // Sent through ExecuteRequestImpl, so a failed status is logged and thrown; the body
            // is only read after a 200.
            var response = await ExecuteRequestImpl(httpClient, request, () => "Unable to download photo '" + photoId + "'.");

            return await response.Content.ReadAsByteArrayAsync();
        }

        public async Task<IEnumerable<Property>> Properties(ICreateHttpClient crc)
        {
            return await Get<Property>(crc, ResourceNames.Properties);
        }

        public async Task<IEnumerable<PropertySet>> PropertySets(ICreateHttpClient crc)
        {
            return await Get<PropertySet>(crc, ResourceNames.PropertySets);
        }

        public async Task<IEnumerable<PropertyType>> PropertyTypes(ICreateHttpClient crc)
        {
            return await Get<PropertyType>(crc, ResourceNames.PropertyTypes);
        }

        public async Task<IEnumerable<PropertyValueGroup>> PropertyValueGroups(ICreateHttpClient crc)
        {
            return await Get<PropertyValueGroup>(crc, ResourceNames.PropertyValueGroups);
        }

        public async Task<IEnumerable<Location>> Locations(ICreateHttpClient crc)
        {
            return await Get<Location>(crc, ResourceNames.Locations);
        }

        public async Task<IEnumerable<LocationOwner>> LocationOwners(ICreateHttpClient crc)
        {
            return await Get<LocationOwner>(crc, ResourceNames.LocationOwners);
        }

        public async Task<IEnumerable<V4.Header>> ContextInformationHeaders(ICreateHttpClient crc)
        {
            return await Get<V4.Header>(crc, ResourceNames.ContextInformationHeaders);
        }
        public async Task<IEnumerable<V4.ContextInformation>> ContextInformations(ICreateHttpClient crc)
        {
            return await Get<V4.ContextInformation>(crc, ResourceNames.ContextInformations);
        }

        public async Task<IEnumerable<Trial>> Trials(ICreateHttpClient crc)
        {
            return await Get<Trial>(crc, ResourceNames.Trials);
        }

        public async Task<IEnumerable<Sheet>> Sheets(ICreateHttpClient crc)
        {
            return await Get<Sheet>(crc, ResourceNames.Sheets);
        }

        public async Task<IEnumerable<CodeTable>> CodeTables(ICreateHttpClient crc)
        {
            return await Get<CodeTable>(crc, ResourceNames.CodeTables);
        }

        public async Task<IsAliveResult> IsAlive(ICreateHttpClient crc)
        {
            var httpClient = crc.GetHttpClient();
            // The default context's settings decide whether the shorter probe timeout is applied
            // below.
            var context = ObservationApiContextManager.Instance.GetDefaultContext();

            // The shorter probe timeout is set when OIDC login is available or the application
            // name is anything other than "Quaviren". The timeout is set on the client instance
            // obtained from the factory, so it may also affect later requests made with that same
            // instance.
            if (context.Settings.IsOidcLoginAvailable || context.Settings.ApplicationName != "Quaviren")
            {
                httpClient.Timeout = new TimeSpan(0, 0, 0, 0, milliseconds: IsAliveTimeoutInMilliseconds);
            }

            var request = new HttpRequestMessage(HttpMethod.Get, ResourceNames.IsAlive);
            try
            {
                // With the unauthorized flag set, a 401 returns normally and is reported with
                // Unauthorized set; a 403 or other error status throws inside ExecuteRequestImpl
                // and ends in the catch, which reports IsAlive false.
                var response = await ExecuteRequestImpl(httpClient, request, () => "Unable to reach IsAlive endpoint.", true);

                if (response.StatusCode == HttpStatusCode.OK)
                    return new IsAliveResult { IsAlive = true };
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                    return new IsAliveResult { IsAlive = false, Unauthorized = true };
                else
                    return new IsAliveResult { IsAlive = false };
            }
            catch (Exception ex)
            {
                // The context is read again here to pick the log level: an exception while the
                // settings say the device is online is logged as an error, while offline it is
                // only a warning.
                if (ObservationApiContextManager.Instance.GetDefaultContext().Settings.IsOnline)
                {
                    Log.Error(m => m("Exception during IsAlive"), ex);
                }
                else
                {
                    Log.Warn(m => m("Exception during IsAlive. Device is not online."), ex);
                }

                return new IsAliveResult { IsAlive = false };
            }
        }

        public async Task<ServiceInformation> ServiceInformation(ICreateHttpClient crc)
        {
            var httpClient = crc.GetHttpClient();
            var request = new HttpRequestMessage(HttpMethod.Get, ResourceNames.ServiceInformation);

            // Unlike most resources, this path carries no API version prefix, because
            // ResourceNames holds it as a fixed field.
            var response = await ExecuteRequestImpl(httpClient, request, () => "Unable to download service information.");

            var result = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<ServiceInformation>(result, DeserializeSettings);
        }

        public async Task<DownloadResponse> Download(ICreateHttpClient crc)
        {
            var httpClient = crc.GetHttpClient();
            var request = new HttpRequestMessage(HttpMethod.Get, ResourceNames.Download);

            // The whole download reply is deserialized into one DownloadResponse object.
            var response = await ExecuteRequestImpl(httpClient, request, () => "Unable to download observation data.");

            var result = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<DownloadResponse>(result, DeserializeSettings);
        }

        /// <summary>
        /// The upload methods from here on share one pattern: serialize the request object with
        /// SerializeSettings, POST it as a UTF-8 application/json body to the method's resource,
        /// then deserialize the 200 body into the response type. Any other status throws before the
        /// body is read.
        /// </summary>
        public async Task<PostEntitiesResponse> PropertyValueGroups(ICreateHttpClient crc, PostPropertyValueGroupsRequest requestContent)
        {
            var httpClient = crc.GetHttpClient();
            var request = new HttpRequestMessage(HttpMethod.Post, ResourceNames.PropertyValueGroups);

            var content = JsonConvert.SerializeObject(requestContent, SerializeSettings);
            request.Content = new StringContent(content, Encoding.UTF8, "application/json");

            var response = await ExecuteRequestImpl(httpClient, request, () => "Unable to upload property-value-groups.");

            var result = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<PostEntitiesResponse>(result, DeserializeSettings);
        }

        public async Task<PostEntitiesResponse> Sheets(ICreateHttpClient crc, PostSheetsRequest requestContent)
        {
            var httpClient = crc.GetHttpClient();
            var request = new HttpRequestMessage(HttpMethod.Post, ResourceNames.Sheets);

            var content = JsonConvert.SerializeObject(requestContent, SerializeSettings);
            request.Content = new StringContent(content, Encoding.UTF8, "application/json");

            var response = await ExecuteRequestImpl(httpClient, request, () => "Unable to upload sheets.");

            var result = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<PostEntitiesResponse>(result, DeserializeSettings);
        }

        public async Task<PostEntitiesResponse> Locations(ICreateHttpClient chc, PostLocationsRequest requestContent)
        {
            var httpClient = chc.GetHttpClient();
            var request = new HttpRequestMessage(HttpMethod.Post, ResourceNames.Locations);

            var content = JsonConvert.SerializeObject(requestContent, SerializeSettings);
            request.Content = new StringContent(content, Encoding.UTF8, "application/json");

            var response = await ExecuteRequestImpl(httpClient, request, () => "Unable to upload locations.");

            var result = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<PostEntitiesResponse>(result, DeserializeSettings);
        }

        public async Task<PostEntitiesResponse> LocationOwners(ICreateHttpClient chc, PostLocationOwnersRequest requestContent)
        {
            var httpClient = chc.GetHttpClient();
            var request = new HttpRequestMessage(HttpMethod.Post, ResourceNames.LocationOwners);

            var content = JsonConvert.SerializeObject(requestContent, SerializeSettings);
            request.Content = new StringContent(content, Encoding.UTF8, "application/json");

            var response = await ExecuteRequestImpl(httpClient, request, () => "Unable to upload location owners.");

            var result = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<PostEntitiesResponse>(result, DeserializeSettings);
        }

        public async Task<PostEntitiesResponse> ItemPropertyValues(ICreateHttpClient crc, PostItemPropertyValuesRequest requestContent)
        {
            var httpClient = crc.GetHttpClient();
            var request = new HttpRequestMessage(HttpMethod.Post, ResourceNames.ItemPropertyValues);

            var content = JsonConvert.SerializeObject(requestContent, SerializeSettings);
            request.Content = new StringContent(content, Encoding.UTF8, "application/json");

            var response = await ExecuteRequestImpl(httpClient, request, () => "Unable to upload property values.");

            var result = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<PostEntitiesResponse>(result, DeserializeSettings);
        }

        public async Task<PostEntitiesResponse> LocationPropertyValues(ICreateHttpClient crc, PostLocationPropertyValuesRequest requestContent)
        {
            var httpClient = crc.GetHttpClient();
            var request = new HttpRequestMessage(HttpMethod.Post, ResourceNames.LocationPropertyValues);

            var content = JsonConvert.SerializeObject(requestContent, SerializeSettings);
            request.Content = new StringContent(content, Encoding.UTF8, "application/json");

            var response = await ExecuteRequestImpl(httpClient, request, () => "Unable to upload location property values.");

            var result = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<PostEntitiesResponse>(result, DeserializeSettings);
        }

        public async Task<PostEntitiesResponse> Items(ICreateHttpClient crc, PostItemsRequest requestContent)
        {
            var httpClient = crc.GetHttpClient();
            var request = new HttpRequestMessage(HttpMethod.Post, ResourceNames.Items);

            var content = JsonConvert.SerializeObject(requestContent, SerializeSettings);
            request.Content = new StringContent(content, Encoding.UTF8, "application/json");

            var response = await ExecuteRequestImpl(httpClient, request, () => "Unable to upload items.");

            var result = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<PostEntitiesResponse>(result, DeserializeSettings);
        }

        public async Task<PostEntitiesResponse> Subitems(ICreateHttpClient crc, PostSubitemsRequest requestContent)
        {
            var httpClient = crc.GetHttpClient();
            var request = new HttpRequestMessage(HttpMethod.Post, ResourceNames.Subitems);

            var content = JsonConvert.SerializeObject(requestContent, SerializeSettings);
            request.Content = new StringContent(content, Encoding.UTF8, "application/json");

            var response = await ExecuteRequestImpl(httpClient, request, () => "Unable to upload subitems.");

            var result = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<PostEntitiesResponse>(result, DeserializeSettings);
        }

        /// <summary>
        /// This upload returns PostItemPropertyPhotosResponse rather than the PostEntitiesResponse
        /// the other uploads return.
        /// </summary>
        public async Task<PostItemPropertyPhotosResponse> ItemPropertyPhotos(ICreateHttpClient crc, PostItemPropertyPhotosRequest requestContent)
        {
            var httpClient = crc.GetHttpClient();
            var request = new HttpRequestMessage(HttpMethod.Post, ResourceNames.ItemPropertyPhotos);

            var content = JsonConvert.SerializeObject(requestContent, SerializeSettings);
            request.Content = new StringContent(content, Encoding.UTF8, "application/json");

            var response = await ExecuteRequestImpl(httpClient, request, () => "Unable to upload photo.");

            var result = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<PostItemPropertyPhotosResponse>(result, DeserializeSettings);
        }

        /// <summary>
        /// Sends an HTTP DELETE to the Sheets path followed by "/" and the id, and reads the 200
        /// body back as a Sheet.
        /// </summary>
        public async Task<Sheet> DeleteSheet(ICreateHttpClient crc, string sheetId)
        {
            var httpClient = crc.GetHttpClient();
            var request = new HttpRequestMessage(HttpMethod.Delete, ResourceNames.Sheets + "/" + sheetId);

            var response = await ExecuteRequestImpl(httpClient, request, () => "Unable to mark sheet as final.");

            var result = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<Sheet>(result, DeserializeSettings);
        }

        /// <summary>
        /// Decides the outcome by status code alone. A 200 returns the response, and a 401 returns
        /// it only when returnUnauthorizedRespone is true. Every other status, including other 2xx
        /// codes such as 201 or 204, is logged as an error and thrown: UnauthorizedException for
        /// 401, ForbiddenException for 403, ApplicationException otherwise.
        /// </summary>
        private static async Task<HttpResponseMessage> ExecuteRequestImpl(HttpClient httpClient, HttpRequestMessage restRequest, System.Func<string> errorMessageFunc, bool returnUnauthorizedRespone = false)
        {
            var restResponse = await httpClient.SendAsync(restRequest);
            // Every response is logged at debug level with method, URI and status before the
            // status is checked, so successful calls are traced as well.
            Log.Debug(m => m("{0} {1}", restRequest.Method, CreateMessage(restRequest.RequestUri.ToString(), restResponse)));

            if (restResponse.StatusCode == HttpStatusCode.OK)
                return restResponse;

            var isUnauthorized = restResponse.StatusCode == HttpStatusCode.Unauthorized;

            if (returnUnauthorizedRespone && isUnauthorized)
                return restResponse;

            // errorMessageFunc is only called on this failure path, so callers can build message
            // text that costs something without paying for it on success.
            var detailMessage = errorMessageFunc();
            var message = CreateMessage(detailMessage, restResponse);

            Log.Error(m => m(message));

            if (isUnauthorized)
                throw new UnauthorizedException(message);

            if (restResponse.StatusCode == HttpStatusCode.Forbidden)
                throw new ForbiddenException(message);

            throw new System.ApplicationException(message);
        }

        /// <summary>
        /// Enum.GetName returns null for a status code with no named member. Only when that name
        /// and the reason phrase are both empty does the message fall back to the numeric form, so
        /// an unnamed code 499 with no phrase gives "text [499]". A 404 with phrase "Not Found"
        /// gives "text [('NotFound' - 'Not Found')]".
        /// </summary>
        private static string CreateMessage(string messageText, HttpResponseMessage restResponse)
        {
            var statusCodeName = System.Enum.GetName(typeof(HttpStatusCode), restResponse.StatusCode);
            if (string.IsNullOrEmpty(statusCodeName) && string.IsNullOrEmpty(restResponse.ReasonPhrase))
                return string.Format("{0} [{1}]", messageText, restResponse.StatusCode);
            else
                return messageText + " [('" + statusCodeName + "' - '" + restResponse.ReasonPhrase + "')]";
        }

        /// <summary>
        /// The body must be a JSON array; it is deserialized to T[] and returned as that array.
        /// </summary>
        public async Task<IEnumerable<T>> Get<T>(ICreateHttpClient crc, string resource)
        {           
            var httpClient = crc.GetHttpClient();
            var request = new HttpRequestMessage(HttpMethod.Get, resource);

            var response = await ExecuteRequestImpl(httpClient, request, () => "Unable to download resource '" + resource + "'.");            

            var result = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<T[]>(result, DeserializeSettings);
        }

        /// <summary>
        /// Built anew on each read, so a change to ApiVersions.CurrentApiVersion applies from the
        /// next call. For any version other than V3 a CustomSerializationBinder is installed.
        /// </summary>
        private static JsonSerializerSettings DeserializeSettings
        {
            get
            {
                var settings = new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeHtml };
                if (ApiVersions.CurrentApiVersion != ApiVersions.V3)
                    settings.SerializationBinder = new CustomSerializationBinder();
                return settings;
            }
        }

        /// <summary>
        /// Follows the same binder rule as DeserializeSettings but without the HTML escape option,
        /// and is used only for request bodies.
        /// </summary>
        private static JsonSerializerSettings SerializeSettings
        {
            get
            {
                JsonSerializerSettings settings = new JsonSerializerSettings();
                if (ApiVersions.CurrentApiVersion != ApiVersions.V3)
                    settings.SerializationBinder = new CustomSerializationBinder();
                return settings;
            }
        }

        /// <summary>
        /// The photo list is read through Get&lt;T&gt; like the other lists, while the bytes of one
        /// photo come from Photo.
        /// </summary>
        public async Task<IEnumerable<Photo>> Photos(ICreateHttpClient crc)
        {
            return await Get<Photo>(crc, ResourceNames.Photos);
        }
    }

}
