// Stand-in for the Observation API server's data store: the whole state in memory, in the DTO
// shapes of 003, seeded from a JSON file. Every change made through the API shows up in the next
// download for the user who may see it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using NORVEVIA.ObservationApiV3.DataTransferObjects;
using NORVEVIA.ObservationApiV3.DataTransferObjects.Converters;
using V4 = NORVEVIA.ObservationApiV3.DataTransferObjects.V4;

namespace ObservationApiServer
{
    public class ServerUser
    {
        public string UserId { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        /// <summary>Trial ids this user may see; null means all trials.</summary>
        public List<string> Trials { get; set; }
        /// <summary>A blocked user is known but refused (403).</summary>
        public bool Blocked { get; set; }
    }

    /// <summary>The seed file and the live state have the same shape.</summary>
    public class ServerState
    {
        public string ApiKey { get; set; }
        public ServiceInformation ServiceInformation { get; set; }
        public List<ServerUser> Users { get; set; } = new List<ServerUser>();
        public List<PropertyType> PropertyTypes { get; set; } = new List<PropertyType>();
        public List<PropertySet> PropertySets { get; set; } = new List<PropertySet>();
        public List<Property> Properties { get; set; } = new List<Property>();
        public List<CodeTable> Codetables { get; set; } = new List<CodeTable>();
        public List<PropertyValueGroup> PropertyValueGroups { get; set; } = new List<PropertyValueGroup>();
        public List<LocationOwner> LocationOwners { get; set; } = new List<LocationOwner>();
        public List<Location> Locations { get; set; } = new List<Location>();
        public List<V4.Header> ContextInformationHeaders { get; set; } = new List<V4.Header>();
        public List<V4.ContextInformation> ContextInformations { get; set; } = new List<V4.ContextInformation>();
        public List<Trial> Trials { get; set; } = new List<Trial>();
        public List<Sheet> Sheets { get; set; } = new List<Sheet>();
        /// <summary>Sheets the client marked as final (DELETE sheets/{id}); no longer downloaded.</summary>
        public List<Sheet> FinalSheets { get; set; } = new List<Sheet>();
        public List<Item> Items { get; set; } = new List<Item>();
        public List<Photo> Photos { get; set; } = new List<Photo>();
        /// <summary>Photo bytes (base64) by photo id.</summary>
        public Dictionary<string, string> PhotoFiles { get; set; } = new Dictionary<string, string>();
        /// <summary>The client registered with the identity server stand-in (IdentityServer.cs).</summary>
        public OidcClientSeed Oidc { get; set; }

        [JsonIgnore]
        public readonly object Lock = new object();

        private int _etag;

        public static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            SerializationBinder = new CustomSerializationBinder(),
            MetadataPropertyHandling = MetadataPropertyHandling.ReadAhead,
        };

        public static ServerState Load(string seedPath)
        {
            var state = JsonConvert.DeserializeObject<ServerState>(File.ReadAllText(seedPath), JsonSettings);
            foreach (var item in state.Items)
            {
                item.Values = item.Values ?? new List<ItemPropertyValue>();
                item.PropertyPhotos = item.PropertyPhotos ?? new List<ItemPropertyPhoto>();
            }
            foreach (var location in state.Locations)
            {
                location.Values = location.Values ?? new List<LocationPropertyValue>();
            }
            return state;
        }

        public string NewETag() => "e" + (++_etag);

        public static string NewId() => Guid.NewGuid().ToString();

        public ServerUser FindUser(string username, string password) =>
            Users.FirstOrDefault(u => string.Equals(u.Username, username, StringComparison.OrdinalIgnoreCase) && u.Password == password);

        // ---------------------------------------------------------------- what a user sees

        public bool MaySee(ServerUser user, string trialId) =>
            trialId != null && Trials.Any(t => t.TrialId == trialId) && (user.Trials == null || user.Trials.Contains(trialId));

        public DownloadResponse Download(ServerUser user)
        {
            var trials = Trials.Where(t => MaySee(user, t.TrialId)).ToList();
            var trialIds = new HashSet<string>(trials.Select(t => t.TrialId));
            var sheets = Sheets.Where(s => trialIds.Contains(s.TrialId) && s.UserId == user.UserId).ToList();

            var locationIds = new HashSet<string>(trials.SelectMany(t => t.TrialLocations).Select(l => l.LocationId));
            var locations = Locations.Where(l => locationIds.Contains(l.LocationId)).ToList();
            var ownerIds = new HashSet<string>(trials.SelectMany(t => t.TrialLocationOwners).Select(o => o.LocationOwnerId)
                .Concat(locations.Where(l => l.LocationOwnerId != null).Select(l => l.LocationOwnerId)));

            var pvgIds = new HashSet<string>(sheets.Select(s => s.PropertyValueGroupId));
            var pvgs = PropertyValueGroups.Where(p => pvgIds.Contains(p.PropertyValueGroupId) || (trialIds.Contains(p.TrialId) && (p.UserId == null || p.UserId == user.UserId))).ToList();
            pvgIds.UnionWith(pvgs.Select(p => p.PropertyValueGroupId));

            var itemIds = new HashSet<string>(trials.SelectMany(t => t.TrialItems).Select(i => i.ItemId));
            // subitems (and their subitems) follow their parents
            int count;
            do
            {
                count = itemIds.Count;
                itemIds.UnionWith(Items.Where(i => i.ParentItemId != null && itemIds.Contains(i.ParentItemId)).Select(i => i.ItemId));
            } while (itemIds.Count != count);

            var items = Items.Where(i => itemIds.Contains(i.ItemId)).Select(i => new Item
            {
                ItemId = i.ItemId,
                DisplayName = i.DisplayName,
                Description = i.Description,
                Barcode = i.Barcode,
                ParentItemId = i.ParentItemId,
                ExtraInfo = i.ExtraInfo,
                ETag = i.ETag,
                Values = i.Values.Where(v => v.PropertyValueGroupId == null || pvgIds.Contains(v.PropertyValueGroupId)).ToList(),
                PropertyPhotos = i.PropertyPhotos.Where(p => p.PropertyValueGroupId == null || pvgIds.Contains(p.PropertyValueGroupId)).ToList(),
            }).ToList();
            var photoIds = new HashSet<string>(items.SelectMany(i => i.PropertyPhotos).Select(p => p.PhotoId));

            return new DownloadResponse
            {
                PropertyTypes = PropertyTypes.ToArray(),
                PropertySets = PropertySets.ToArray(),
                Properties = Properties.ToArray(),
                Codetables = Codetables.ToArray(),
                PropertyValueGroups = pvgs.ToArray(),
                Locations = locations.ToArray(),
                LocationOwners = LocationOwners.Where(o => ownerIds.Contains(o.LocationOwnerId)).ToArray(),
                ContextInformationHeaders = ContextInformationHeaders.ToArray(),
                ContextInformations = ContextInformations.ToArray(),
                Trials = trials.ToArray(),
                Sheets = sheets.ToArray(),
                Items = items.ToArray(),
                Photos = Photos.Where(p => photoIds.Contains(p.PhotoId)).ToArray(),
            };
        }

        // ---------------------------------------------------------------- uploads

        private static PostEntityErrorDto Error(string entityId, int code, string message) =>
            new PostEntityErrorDto { EntityId = entityId, ErrorCode = code, Message = message, ShowMessageToUser = true };

        private Trial TrialFor(ServerUser user, string trialId) =>
            MaySee(user, trialId) ? Trials.First(t => t.TrialId == trialId) : null;

        public PostEntitiesResponse AddLocationOwners(ServerUser user, PostLocationOwnersRequestLocationOwner[] owners)
        {
            var ids = new List<IdMappingDto>();
            var errors = new List<PostEntityErrorDto>();
            foreach (var o in owners ?? new PostLocationOwnersRequestLocationOwner[0])
            {
                var trial = TrialFor(user, o.TrialId);
                if (trial == null) { errors.Add(Error(o.LocationOwnerId, ErrorCodes.NotFound, $"Unknown trial '{o.TrialId}'")); continue; }
                if (!trial.AllowAddLocationOwners) { errors.Add(Error(o.LocationOwnerId, ErrorCodes.ValidationError, $"Location owners may not be added to trial '{trial.DisplayName}'")); continue; }
                if (string.IsNullOrWhiteSpace(o.DisplayName)) { errors.Add(Error(o.LocationOwnerId, ErrorCodes.ValidationError, "A location owner needs a name")); continue; }
                var id = NewId();
                LocationOwners.Add(new LocationOwner { LocationOwnerId = id, DisplayName = o.DisplayName });
                trial.TrialLocationOwners.Add(new TrialLocationOwner { LocationOwnerId = id, ETag = NewETag() });
                trial.ETag = NewETag();
                ids.Add(new IdMappingDto { TempId = o.LocationOwnerId, RealId = id });
            }
            return new PostEntitiesResponse { IdMappings = ids.ToArray(), Errors = errors.ToArray() };
        }

        public PostEntitiesResponse AddLocations(ServerUser user, PostLocationsRequestLocation[] locations)
        {
            var ids = new List<IdMappingDto>();
            var errors = new List<PostEntityErrorDto>();
            foreach (var l in locations ?? new PostLocationsRequestLocation[0])
            {
                var trial = TrialFor(user, l.TrialId);
                if (trial == null) { errors.Add(Error(l.LocationId, ErrorCodes.NotFound, $"Unknown trial '{l.TrialId}'")); continue; }
                if (!trial.AllowAddLocations) { errors.Add(Error(l.LocationId, ErrorCodes.ValidationError, $"Locations may not be added to trial '{trial.DisplayName}'")); continue; }
                if (string.IsNullOrWhiteSpace(l.DisplayName)) { errors.Add(Error(l.LocationId, ErrorCodes.ValidationError, "A location needs a name")); continue; }
                if (!string.IsNullOrEmpty(l.LocationOwnerId) && !LocationOwners.Any(o => o.LocationOwnerId == l.LocationOwnerId))
                { errors.Add(Error(l.LocationId, ErrorCodes.NotFound, $"Unknown location owner '{l.LocationOwnerId}'")); continue; }
                var id = NewId();
                var etag = NewETag();
                Locations.Add(new Location
                {
                    LocationId = id,
                    DisplayName = l.DisplayName,
                    Description = l.Description,
                    LocationOwnerId = string.IsNullOrEmpty(l.LocationOwnerId) ? null : l.LocationOwnerId,
                    Values = new List<LocationPropertyValue>(),
                    ETag = etag,
                });
                trial.TrialLocations.Add(new TrialLocation { LocationId = id, ETag = NewETag() });
                trial.ETag = NewETag();
                ids.Add(new IdMappingDto { TempId = l.LocationId, RealId = id, ETag = etag });
            }
            return new PostEntitiesResponse { IdMappings = ids.ToArray(), Errors = errors.ToArray() };
        }

        public PostEntitiesResponse AddPropertyValueGroups(ServerUser user, PostPropertyValueGroupsRequestPropertyValueGroup[] pvgs)
        {
            var ids = new List<IdMappingDto>();
            var errors = new List<PostEntityErrorDto>();
            foreach (var p in pvgs ?? new PostPropertyValueGroupsRequestPropertyValueGroup[0])
            {
                var known = PropertyValueGroups.FirstOrDefault(x => x.PropertyValueGroupId == p.PropertyValueGroupId);
                if (known != null) { ids.Add(new IdMappingDto { TempId = p.PropertyValueGroupId, RealId = known.PropertyValueGroupId, ETag = known.ETag }); continue; }
                if (p.TrialId != null && !MaySee(user, p.TrialId)) { errors.Add(Error(p.PropertyValueGroupId, ErrorCodes.NotFound, $"Unknown trial '{p.TrialId}'")); continue; }
                if (p.LocationId != null && !Locations.Any(l => l.LocationId == p.LocationId)) { errors.Add(Error(p.PropertyValueGroupId, ErrorCodes.NotFound, $"Unknown location '{p.LocationId}'")); continue; }
                // same business key as a group the server has: the client merges into that one
                var same = PropertyValueGroups.FirstOrDefault(x => x.TrialId == p.TrialId && x.LocationId == p.LocationId && x.UserId == p.UserId
                    && x.Reference == p.Reference && x.StartDateTime == p.StartDateTime && x.EndDateTime == p.EndDateTime);
                if (same != null) { ids.Add(new IdMappingDto { TempId = p.PropertyValueGroupId, RealId = same.PropertyValueGroupId, ETag = same.ETag }); continue; }
                var pvg = new PropertyValueGroup
                {
                    PropertyValueGroupId = NewId(),
                    StartDateTime = p.StartDateTime,
                    EndDateTime = p.EndDateTime,
                    TrialId = p.TrialId,
                    LocationId = p.LocationId,
                    UserId = p.UserId,
                    Reference = p.Reference,
                    ETag = NewETag(),
                };
                PropertyValueGroups.Add(pvg);
                ids.Add(new IdMappingDto { TempId = p.PropertyValueGroupId, RealId = pvg.PropertyValueGroupId, ETag = pvg.ETag });
            }
            return new PostEntitiesResponse { IdMappings = ids.ToArray(), Errors = errors.ToArray() };
        }

        public PostEntitiesResponse AddSheets(ServerUser user, PostSheetsRequestSheet[] sheets)
        {
            var ids = new List<IdMappingDto>();
            var errors = new List<PostEntityErrorDto>();
            foreach (var s in sheets ?? new PostSheetsRequestSheet[0])
            {
                var trial = TrialFor(user, s.TrialId);
                if (trial == null) { errors.Add(Error(s.SheetId, ErrorCodes.NotFound, $"Unknown trial '{s.TrialId}'")); continue; }
                if (!trial.AllowAddSheets) { errors.Add(Error(s.SheetId, ErrorCodes.ValidationError, $"Sheets may not be added to trial '{trial.DisplayName}'")); continue; }
                if (s.UserId != user.UserId) { errors.Add(Error(s.SheetId, ErrorCodes.ValidationError, "A sheet can only be added for the signed-in user")); continue; }
                if (!Locations.Any(l => l.LocationId == s.LocationId)) { errors.Add(Error(s.SheetId, ErrorCodes.NotFound, $"Unknown location '{s.LocationId}'")); continue; }
                if (!PropertyValueGroups.Any(p => p.PropertyValueGroupId == s.PropertyValueGroupId)) { errors.Add(Error(s.SheetId, ErrorCodes.NotFound, $"Unknown property-value-group '{s.PropertyValueGroupId}'")); continue; }
                var sheet = new Sheet
                {
                    SheetId = NewId(),
                    TrialId = s.TrialId,
                    UserId = s.UserId,
                    DisplayName = s.DisplayName,
                    Description = s.Description,
                    LocationId = s.LocationId,
                    PropertyValueGroupId = s.PropertyValueGroupId,
                    ExpirationDateTime = trial.ExpirationDateTime,
                    ETag = NewETag(),
                };
                Sheets.Add(sheet);
                ids.Add(new IdMappingDto { TempId = s.SheetId, RealId = sheet.SheetId, ETag = sheet.ETag });
            }
            return new PostEntitiesResponse { IdMappings = ids.ToArray(), Errors = errors.ToArray() };
        }

        public PostEntitiesResponse AddItems(ServerUser user, PostItemsRequestItem[] items)
        {
            var ids = new List<IdMappingDto>();
            var errors = new List<PostEntityErrorDto>();
            foreach (var i in items ?? new PostItemsRequestItem[0])
            {
                var trial = TrialFor(user, i.TrialId);
                if (trial == null) { errors.Add(Error(i.ItemId, ErrorCodes.NotFound, $"Unknown trial '{i.TrialId}'")); continue; }
                if (!trial.AllowAddItems) { errors.Add(Error(i.ItemId, ErrorCodes.ValidationError, $"Items may not be added to trial '{trial.DisplayName}'")); continue; }
                if (string.IsNullOrWhiteSpace(i.DisplayName)) { errors.Add(Error(i.ItemId, ErrorCodes.ValidationError, "An item needs a name")); continue; }
                var item = NewItem(i.DisplayName, i.Description, i.Barcode, null);
                trial.TrialItems.Add(new TrialItem { ItemId = item.ItemId, Sequence = trial.TrialItems.Select(t => t.Sequence).DefaultIfEmpty(0).Max() + 1, ETag = NewETag() });
                trial.ETag = NewETag();
                ids.Add(new IdMappingDto { TempId = i.ItemId, RealId = item.ItemId, ETag = item.ETag });
            }
            return new PostEntitiesResponse { IdMappings = ids.ToArray(), Errors = errors.ToArray() };
        }

        public PostEntitiesResponse AddSubitems(ServerUser user, PostSubitemsRequestItem[] items)
        {
            var ids = new List<IdMappingDto>();
            var errors = new List<PostEntityErrorDto>();
            foreach (var i in items ?? new PostSubitemsRequestItem[0])
            {
                var parent = Items.FirstOrDefault(x => x.ItemId == i.ParentItemId);
                var trial = parent == null ? null : TrialOfItem(parent);
                if (parent == null || trial == null || !MaySee(user, trial.TrialId)) { errors.Add(Error(i.ItemId, ErrorCodes.NotFound, $"Unknown parent item '{i.ParentItemId}'")); continue; }
                if (!trial.AllowAddSubitems) { errors.Add(Error(i.ItemId, ErrorCodes.ValidationError, $"Subitems may not be added to trial '{trial.DisplayName}'")); continue; }
                if (string.IsNullOrWhiteSpace(i.DisplayName)) { errors.Add(Error(i.ItemId, ErrorCodes.ValidationError, "A subitem needs a name")); continue; }
                var item = NewItem(i.DisplayName, i.Description, i.Barcode, parent.ItemId);
                ids.Add(new IdMappingDto { TempId = i.ItemId, RealId = item.ItemId, ETag = item.ETag });
            }
            return new PostEntitiesResponse { IdMappings = ids.ToArray(), Errors = errors.ToArray() };
        }

        private Item NewItem(string name, string description, string barcode, string parentItemId)
        {
            var item = new Item
            {
                ItemId = NewId(),
                DisplayName = name,
                Description = description,
                Barcode = barcode,
                ParentItemId = parentItemId,
                Values = new List<ItemPropertyValue>(),
                PropertyPhotos = new List<ItemPropertyPhoto>(),
                ETag = NewETag(),
            };
            Items.Add(item);
            return item;
        }

        private Trial TrialOfItem(Item item)
        {
            while (item.ParentItemId != null)
            {
                item = Items.FirstOrDefault(x => x.ItemId == item.ParentItemId);
                if (item == null) return null;
            }
            return Trials.FirstOrDefault(t => t.TrialItems.Any(ti => ti.ItemId == item.ItemId));
        }

        public PostEntitiesResponse SetItemPropertyValues(ServerUser user, PostItemPropertyValuesRequestItem[] values)
        {
            var ids = new List<IdMappingDto>();
            var errors = new List<PostEntityErrorDto>();
            foreach (var v in values ?? new PostItemPropertyValuesRequestItem[0])
            {
                var item = Items.FirstOrDefault(x => x.ItemId == v.ItemId);
                var trial = item == null ? null : TrialOfItem(item);
                if (item == null || trial == null || !MaySee(user, trial.TrialId)) { errors.Add(Error(v.ItemPropertyValueId, ErrorCodes.NotFound, $"Unknown item '{v.ItemId}'")); continue; }
                var property = Properties.FirstOrDefault(p => p.PropertyId == v.PropertyId);
                if (property == null) { errors.Add(Error(v.ItemPropertyValueId, ErrorCodes.NotFound, $"Unknown property '{v.PropertyId}'")); continue; }
                if (v.PropertyValueGroupId == null && !property.IsSingleValueProperty) { errors.Add(Error(v.ItemPropertyValueId, ErrorCodes.ValidationError, $"Property '{property.Name}' needs a property-value-group")); continue; }
                if (v.PropertyValueGroupId != null && !PropertyValueGroups.Any(p => p.PropertyValueGroupId == v.PropertyValueGroupId)) { errors.Add(Error(v.ItemPropertyValueId, ErrorCodes.NotFound, $"Unknown property-value-group '{v.PropertyValueGroupId}'")); continue; }

                var existing = item.Values.FirstOrDefault(x => x.ItemPropertyValueId == v.ItemPropertyValueId);
                if (v.IsDeleted || v.Value == null)
                {
                    if (existing != null) item.Values.Remove(existing);
                    ids.Add(new IdMappingDto { TempId = v.ItemPropertyValueId, RealId = null });
                    continue;
                }
                var invalid = Validate(property, v.Value);
                if (invalid != null) { errors.Add(Error(v.ItemPropertyValueId, ErrorCodes.ValidationError, $"{item.DisplayName}, {property.Name}: {invalid}")); continue; }

                if (existing == null)
                {
                    // one value per item, property and group: a new one replaces what was there
                    item.Values = item.Values.Where(x => !(x.PropertyId == v.PropertyId && x.PropertyValueGroupId == v.PropertyValueGroupId)).ToList();
                    existing = new ItemPropertyValue { ItemPropertyValueId = NewId(), PropertyId = v.PropertyId, PropertyValueGroupId = v.PropertyValueGroupId };
                    item.Values.Add(existing);
                }
                existing.UserId = v.UserId;
                existing.ObservationDateTime = v.ObservationDateTime;
                existing.Value = v.Value;
                existing.ETag = NewETag();
                ids.Add(new IdMappingDto { TempId = v.ItemPropertyValueId, RealId = existing.ItemPropertyValueId, ETag = existing.ETag });
            }
            return new PostEntitiesResponse { IdMappings = ids.ToArray(), Errors = errors.ToArray() };
        }

        public PostEntitiesResponse SetLocationPropertyValues(ServerUser user, PostLocationPropertyValuesRequestItem[] values)
        {
            var ids = new List<IdMappingDto>();
            var errors = new List<PostEntityErrorDto>();
            foreach (var v in values ?? new PostLocationPropertyValuesRequestItem[0])
            {
                var location = Locations.FirstOrDefault(x => x.LocationId == v.LocationId);
                if (location == null) { errors.Add(Error(v.LocationPropertyValueId, ErrorCodes.NotFound, $"Unknown location '{v.LocationId}'")); continue; }
                var property = Properties.FirstOrDefault(p => p.PropertyId == v.PropertyId);
                if (property == null) { errors.Add(Error(v.LocationPropertyValueId, ErrorCodes.NotFound, $"Unknown property '{v.PropertyId}'")); continue; }

                var existing = location.Values.FirstOrDefault(x => x.LocationPropertyValueId == v.LocationPropertyValueId);
                if (v.IsDeleted || v.Value == null)
                {
                    if (existing != null) location.Values.Remove(existing);
                    ids.Add(new IdMappingDto { TempId = v.LocationPropertyValueId, RealId = null });
                    continue;
                }
                var invalid = Validate(property, v.Value);
                if (invalid != null) { errors.Add(Error(v.LocationPropertyValueId, ErrorCodes.ValidationError, $"{location.DisplayName}, {property.Name}: {invalid}")); continue; }

                if (existing == null)
                {
                    location.Values = location.Values.Where(x => !(x.PropertyId == v.PropertyId && x.OwnerUserId == v.OwnerUserId)).ToList();
                    existing = new LocationPropertyValue { LocationPropertyValueId = NewId(), PropertyId = v.PropertyId };
                    location.Values.Add(existing);
                }
                existing.UserId = v.UserId;
                existing.OwnerUserId = v.OwnerUserId;
                existing.ObservationDateTime = v.ObservationDateTime;
                existing.Value = v.Value;
                existing.ETag = NewETag();
                ids.Add(new IdMappingDto { TempId = v.LocationPropertyValueId, RealId = existing.LocationPropertyValueId, ETag = existing.ETag });
            }
            return new PostEntitiesResponse { IdMappings = ids.ToArray(), Errors = errors.ToArray() };
        }

        public PostItemPropertyPhotosResponse AddPhoto(ServerUser user, PostItemPropertyPhotosRequest p)
        {
            var response = new PostItemPropertyPhotosResponse { FileName = p.FileName };
            var item = Items.FirstOrDefault(x => x.ItemId == p.ItemId);
            var trial = item == null ? null : TrialOfItem(item);
            byte[] bytes = null;
            string problem = null;
            if (item == null || trial == null || !MaySee(user, trial.TrialId)) problem = $"Unknown item '{p.ItemId}'";
            else if (!Properties.Any(x => x.PropertyId == p.PropertyId)) problem = $"Unknown property '{p.PropertyId}'";
            else if (p.PropertyValueGroupId != null && !PropertyValueGroups.Any(x => x.PropertyValueGroupId == p.PropertyValueGroupId)) problem = $"Unknown property-value-group '{p.PropertyValueGroupId}'";
            else
            {
                try { bytes = Convert.FromBase64String(p.EncodedBytes ?? ""); } catch (FormatException) { }
                if (bytes == null || bytes.Length == 0) problem = "The photo has no content";
            }
            if (problem != null)
            {
                response.Errors = new[] { Error(p.ItemId, problem.StartsWith("Unknown") ? ErrorCodes.NotFound : ErrorCodes.ValidationError, problem) };
                return response;
            }
            var photo = new Photo { PhotoId = NewId(), DateTimeCreated = p.DateTimeCreated, UserId = p.UserId, ETag = NewETag() };
            Photos.Add(photo);
            PhotoFiles[photo.PhotoId] = p.EncodedBytes;
            item.PropertyPhotos.Add(new ItemPropertyPhoto { PropertyId = p.PropertyId, PropertyValueGroupId = p.PropertyValueGroupId, PhotoId = photo.PhotoId, ETag = NewETag() });
            response.PhotoId = photo.PhotoId;
            return response;
        }

        /// <summary>Marks the user's sheet as final: it leaves the downloads. Null if the user has no such sheet.</summary>
        public Sheet FinishSheet(ServerUser user, string sheetId)
        {
            var sheet = Sheets.FirstOrDefault(s => s.SheetId == sheetId && s.UserId == user.UserId && MaySee(user, s.TrialId));
            if (sheet == null) return null;
            Sheets.Remove(sheet);
            FinalSheets.Add(sheet);
            return sheet;
        }

        // ---------------------------------------------------------------- value checks

        /// <summary>Null when the value fits the property's type and constraints, else the reason.</summary>
        public string Validate(Property property, Value value)
        {
            var c = property.Constraints;
            switch (property.PropertyTypeId)
            {
                case "integer":
                    if (!(value is IntegerValue iv)) return "an integer is expected";
                    if (c is IntegerConstraints ic && (iv.Integer < ic.MinValue || iv.Integer > ic.MaxValue)) return $"{iv.Integer} is outside {ic.MinValue}..{ic.MaxValue}";
                    return null;
                case "decimal":
                    if (!(value is DecimalValue dv)) return "a decimal is expected";
                    if (c is DecimalConstraints dc)
                    {
                        if (dv.Decimal < dc.MinValue || dv.Decimal > dc.MaxValue) return $"{dv.Decimal} is outside {dc.MinValue}..{dc.MaxValue}";
                        if (dc.Scale.HasValue && decimal.Round(dv.Decimal, dc.Scale.Value) != dv.Decimal) return $"at most {dc.Scale} decimals are allowed";
                    }
                    return null;
                case "string":
                    if (!(value is StringValue sv) || sv.String == null) return "a text is expected";
                    if (c is StringConstraints sc)
                    {
                        if (sc.MaxLength.HasValue && sv.String.Length > sc.MaxLength) return $"at most {sc.MaxLength} characters are allowed";
                        if (!string.IsNullOrEmpty(sc.RegEx) && !Regex.IsMatch(sv.String, sc.RegEx)) return $"'{sv.String}' does not match {sc.RegEx}";
                    }
                    return null;
                case "boolean":
                    return value is BooleanValue ? null : "yes or no is expected";
                case "datetime":
                    return value is DatetimeValue ? null : "a date is expected";
                case "gps":
                    if (!(value is GpsValue gv)) return "a GPS position is expected";
                    if (gv.Latitude < -90 || gv.Latitude > 90 || gv.Longitude < -180 || gv.Longitude > 180) return "the GPS position is out of range";
                    return null;
                case "codetablevalue":
                    if (!(value is CodeTableValueValue cv)) return "a code table value is expected";
                    var table = c is CodeTableValueConstraints cc ? Codetables.FirstOrDefault(t => t.CodeTableId == cc.CodeTableId) : null;
                    if (table != null && !table.Values.Any(x => x.CodeTableValueId == cv.CodeTableValueId)) return $"'{cv.CodeTableValueId}' is not in code table '{table.Name}'";
                    return null;
                default:
                    return $"unknown property type '{property.PropertyTypeId}'";
            }
        }
    }
}
