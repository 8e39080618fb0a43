/*
 * Declares the client's calls to the observation API. Every call takes an ICreateHttpClient to
 * send through. Calls without a request read data, mostly as entity lists. Calls with a request
 * object post data, and most of them return a PostEntitiesResponse.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NORVEVIA.ObservationApiV3.DataTransferObjects;
using V4 = NORVEVIA.ObservationApiV3.DataTransferObjects.V4;

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
    public interface IObservationApiFacade
    {
        Task<User> CurrentUser(ICreateHttpClient crc);
        Task<IEnumerable<Item>> Items(ICreateHttpClient crc);

        /// <summary>
        /// Returns the raw bytes of one photo chosen by ID, unlike Photos, which returns photo
        /// records.
        /// </summary>
        Task<byte[]> Photo(ICreateHttpClient crc, string photoId);
        Task<IEnumerable<Property>> Properties(ICreateHttpClient crc);
        Task<IEnumerable<PropertySet>> PropertySets(ICreateHttpClient crc);
        Task<IEnumerable<PropertyType>> PropertyTypes(ICreateHttpClient crc);
        Task<IEnumerable<PropertyValueGroup>> PropertyValueGroups(ICreateHttpClient crc);
        /// <summary>
        /// Overloads share a name: the version without a request reads, and the version with a
        /// request posts.
        /// </summary>
        Task<PostEntitiesResponse> PropertyValueGroups(ICreateHttpClient crc, PostPropertyValueGroupsRequest request);
        Task<PostEntitiesResponse> Sheets(ICreateHttpClient crc, PostSheetsRequest request);
        Task<PostEntitiesResponse> Locations(ICreateHttpClient chc, PostLocationsRequest request);
        Task<IEnumerable<Location>> Locations(ICreateHttpClient crc);
        Task<PostEntitiesResponse> LocationOwners(ICreateHttpClient chc, PostLocationOwnersRequest request);
        Task<IEnumerable<LocationOwner>> LocationOwners(ICreateHttpClient crc);
        Task<IEnumerable<V4.Header>> ContextInformationHeaders(ICreateHttpClient crc);
        Task<IEnumerable<V4.ContextInformation>> ContextInformations(ICreateHttpClient crc);
        Task<IEnumerable<Trial>> Trials(ICreateHttpClient crc);
        Task<IEnumerable<Sheet>> Sheets(ICreateHttpClient crc);
        Task<IEnumerable<CodeTable>> CodeTables(ICreateHttpClient crc);
        Task<PostEntitiesResponse> ItemPropertyValues(ICreateHttpClient crc, PostItemPropertyValuesRequest request);
        Task<PostEntitiesResponse> LocationPropertyValues(ICreateHttpClient crc, PostLocationPropertyValuesRequest request);
        Task<PostEntitiesResponse> Items(ICreateHttpClient crc, PostItemsRequest request);
        Task<PostEntitiesResponse> Subitems(ICreateHttpClient crc, PostSubitemsRequest request);
        Task<IEnumerable<Photo>> Photos(ICreateHttpClient crc);
        /// <summary>
        /// Photo posts get their own response type instead of PostEntitiesResponse.
        /// </summary>
        Task<PostItemPropertyPhotosResponse> ItemPropertyPhotos(ICreateHttpClient crc, PostItemPropertyPhotosRequest request);
        /// <summary>
        /// Deletes one sheet by ID and returns it as a Sheet.
        /// </summary>
        Task<Sheet> DeleteSheet(ICreateHttpClient crc, string sheetId);

        /// <summary>
        /// IsAlive, ServiceInformation and Download are service-level calls that take only the
        /// client.
        /// </summary>
        Task<IsAliveResult> IsAlive(ICreateHttpClient crc);
        Task<ServiceInformation> ServiceInformation(ICreateHttpClient crc);
        Task<DownloadResponse> Download(ICreateHttpClient crc);
    }
}
