/*
 * Converts data-transfer objects from the observation API into the client's model objects, and
 * converts a single client value back into a typed API value. Each FromDto overload takes one kind
 * of payload and returns either a model or a mapping-result object that bundles the flattened
 * child rows, usually keyed by the parent's id. Most per-object copying goes through the static
 * AutoMapper.Mapper. Locations and items are built by hand so their property values can be typed
 * and given a serialized original snapshot. MapValueContainer and ToDto are the two directions of
 * the typed-value conversion: one fills container fields from a DTO subtype, the other builds a
 * DTO subtype from a discriminator string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORVEVIA.ObservationApi.Client.Core.Logging;

namespace NORVEVIA.ObservationApi.Client.Core.Models.Mapping
{
    using Dto = ObservationApiV3.DataTransferObjects;

    /// <summary>
    /// Holds no instance state, so overloads can be called in any order and the same instance can
    /// be reused.
    /// </summary>
    public class DtoMapper
    {
        /// <summary>
        /// Static, so it is shared by all instances; used only for the timed debug messages around
        /// the bulk mapping steps.
        /// </summary>
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        public User FromDto(Dto.User userDto)
        {
            // Delegates entirely to the static AutoMapper configuration; a null DTO is passed
            // through to AutoMapper unchanged.
            return AutoMapper.Mapper.Map<Dto.User, User>(userDto);
        }

        public ServiceInformation FromDto(Dto.ServiceInformation serviceInformationDto)
        {
            // Built by hand so both JSON data fields start explicitly null. A null
            // serviceInformationDto throws NullReferenceException at this point.
            var serviceInformation = new ServiceInformation
            {
                ServiceId = serviceInformationDto.ServiceId,
                Version = serviceInformationDto.Version,
                SupportedVersions = serviceInformationDto.SupportedVersions,
                MinimumComponentVersion = serviceInformationDto.MinimumComponentVersion,
                ExtraInfoValuesJsonData = null,
                AppSettingsJsonData = null,
                ETag = serviceInformationDto.ETag
            };
            
            // When AppSettings or its Values is missing, the model's AppSettings is not assigned
            // and keeps its default.
            if (serviceInformationDto.AppSettings?.Values != null)
            {
                serviceInformation.AppSettings = serviceInformationDto.AppSettings.Values.Select(x => new AppSetting
                {
                    Name = x.Name,
                    Value = x.Value
                }).ToArray();
            }

            // Same rule as the app settings: with no ExtraInfo values, ExtraInfoValues is left
            // unassigned rather than set to an empty array.
            if (serviceInformationDto.ExtraInfo?.Values != null)
            {
                serviceInformation.ExtraInfoValues = serviceInformationDto.ExtraInfo.Values.Select(x => new ServiceExtraInfoValue
                {
                    Sequence = x.Sequence,
                    Key = x.Key,
                    Value = x.Value
                }).ToArray();
            }
            
            return serviceInformation;
        }

        public IEnumerable<PropertyType> FromDto(IEnumerable<Dto.PropertyType> propertyTypes)
        {
            // Select is deferred, so nothing is mapped until the caller enumerates the result, and
            // each new enumeration maps all DTOs again.
            return propertyTypes.Select(AutoMapper.Mapper.Map<Dto.PropertyType, PropertyType>);
        }

        public PropertySetsMappingResult FromDto(IEnumerable<Dto.PropertySet> propertySetDtos)
        {
            // Materialized once because the input is enumerated twice below; a lazy source would
            // otherwise be evaluated twice.
            var propertySetDtoList = propertySetDtos.ToList();

            var propertySets = propertySetDtoList.Select(AutoMapper.Mapper.Map<Dto.PropertySet, PropertySet>).ToArray();
            // Child rows are keyed by PropertySetId; ToDictionary throws ArgumentException on a
            // duplicate id and ArgumentNullException on a null id or a null PropertySetProperties
            // collection.
            var propertySetProperties = propertySetDtoList.ToDictionary(propertySet => propertySet.PropertySetId,
                propertySet => propertySet.PropertySetProperties.Select(AutoMapper.Mapper.Map<Dto.PropertySetProperty, PropertySetProperty>).ToArray());

            return new PropertySetsMappingResult
            {
                PropertySets = propertySets,
                PropertySetProperties = propertySetProperties
            };
        }

        public PropertiesMappingResult FromDto(IEnumerable<Dto.Property> propertyDtos)
        {
            // Copied to a list because the properties and their constraints are produced in two
            // separate passes.
            var propertyDtoList = propertyDtos.ToList();

            var properties = propertyDtoList.Select(AutoMapper.Mapper.Map<Dto.Property, Property>).ToArray();
            // Produces an array parallel to properties: index n holds the constraints of property
            // n, or null when that DTO has none. For three properties where only the second has
            // constraints, the result is [null, c, null].
            var propertyConstraints = propertyDtoList.Select(x =>
            {
                if (x.Constraints == null)
                {
                    return null;
                }
                
                var propertyConstraint = AutoMapper.Mapper.Map<Dto.PropertyConstraints, PropertyConstraints>(x.Constraints);
                // Set after mapping so each constraint carries the id of the property it came from
                // and can be linked back to it.
                propertyConstraint.PropertyId = x.PropertyId;

                return propertyConstraint;
            }).ToArray();

            return new PropertiesMappingResult
            {
                Properties = properties,
                PropertyConstraints = propertyConstraints
            };
        }

        public PropertyValueGroupsMappingResult FromDto(IEnumerable<Dto.PropertyValueGroup> propertyValueGroups)
        {
            // The list is stored, but the Select below is deferred, so the groups are mapped again
            // on every enumeration of PropertyValueGroups.
            var localTrialDesignOptions = propertyValueGroups.ToList();

            return new PropertyValueGroupsMappingResult
            {
                PropertyValueGroups = localTrialDesignOptions.Select(AutoMapper.Mapper.Map<Dto.PropertyValueGroup, PropertyValueGroup>)
            };
        }

        public TrialsMappingResult FromDto(string userId, IEnumerable<Dto.Trial> trialDtos)
        {
            var trialDtoList = trialDtos.ToList();

            // Trials and every per-trial collection below are built from the same materialized
            // list, so they share its order.
            var trials = trialDtoList.Select(AutoMapper.Mapper.Map<Dto.Trial, Trial>).ToArray();
            // One TrialUser per trial, holding the calling user's permissions for that trial.
            // Every row gets the same userId argument and starts with IsOutdated false.
            var trialUsers = trialDtoList.Select(x => new TrialUser
            {
                TrialId = x.TrialId,
                UserId = userId,
                AllowAddSheets = x.AllowAddSheets,
                AllowAddItems = x.AllowAddItems,
                AllowAddSubitems = x.AllowAddSubitems,
                AllowAddLocations = x.AllowAddLocations,
                AllowAddLocationOwners = x.AllowAddLocationOwners,
                IsOutdated = false,
                ExpirationDateTime = x.ExpirationDateTime,
                HideItemDetails = x.HideItemDetails,
                ETag = x.ETag
            }).ToArray();
            // The three child collections are keyed by TrialId; a duplicate TrialId throws
            // ArgumentException, and a null child collection on any trial throws
            // ArgumentNullException.
            var trialItems = trialDtoList.ToDictionary(trial => trial.TrialId, trial => trial.TrialItems.Select(AutoMapper.Mapper.Map<Dto.TrialItem, TrialItem>).ToArray());
            var trialLocations = trialDtoList.ToDictionary(trial => trial.TrialId, trial => trial.TrialLocations.Select(AutoMapper.Mapper.Map<Dto.TrialLocation, TrialLocation>).ToArray());
            var trialLocationOwners = trialDtoList.ToDictionary(trial => trial.TrialId, trial => trial.TrialLocationOwners.Select(AutoMapper.Mapper.Map<Dto.TrialLocationOwner, TrialLocationOwner>).ToArray());

            return new TrialsMappingResult
            {
                Trials = trials,
                TrialUsers = trialUsers,
                TrialItems = trialItems,
                TrialLocations = trialLocations,
                TrialLocationOwners = trialLocationOwners
            };
        }

        public SheetsMappingResult FromDto(IEnumerable<Dto.Sheet> sheets)
        {
            // The list copy is only enumerated once here; the sheets are mapped eagerly with
            // ToArray.
            var sheetsList = sheets.ToList();

            return new SheetsMappingResult
            {
                Sheets = sheetsList.Select(AutoMapper.Mapper.Map<Dto.Sheet, Sheet>).ToArray()
            };
        }

        public LocationOwnerMappingResult FromDto(Dto.LocationOwner[] locationOwners)
        {
            // A null array throws ArgumentNullException from ToList before any mapping starts.
            var locationOwnerList = locationOwners.ToList();

            return new LocationOwnerMappingResult
            {
                LocationOwners = locationOwnerList.Select(AutoMapper.Mapper.Map<Dto.LocationOwner, LocationOwner>).ToArray()
            };
        }
        
        public LocationsMappingResult FromDto(Dto.Location[] locations)
        {
            var locationList = locations.ToList();

            // Starts at -1 so a log line written before the count is assigned is recognizable; the
            // lambda captures the variable itself, not its value at this point.
            int pvCount = -1;
            
            LocationPropertyValue[] locationPropertyValues;
            using (LogUtils.TimedDebugLog(Log, ms => $"initialized location property value array in {ms} ms (size: {pvCount})"))
            {
                // The array is sized up front to the total number of values across all locations;
                // a null Values on any location throws here.
                pvCount = locationList.SelectMany(x => x.Values).Count();
                locationPropertyValues = new LocationPropertyValue[pvCount];
            }

            using (LogUtils.TimedDebugLog(Log, ms => $"created location property values in {ms} ms"))
            {
                // j is pre-incremented before each write, so slots are filled 0 to pvCount-1 in
                // order. For two locations with 3 and 2 values, pvCount is 5 and j runs 0 through
                // 4.
                var j = -1;
                // Iterates the original array, which has the same order and length as
                // locationList, so the count above matches the number of writes.
                for (var i = 0; i < locations.Length; i++)
                {
                    foreach (var value in locations[i].Values)
                    {
                        var pv = new LocationPropertyValue()
                        {
                            LocationPropertyValueId = value.LocationPropertyValueId,
                            LocationId = locations[i].LocationId,
                            PropertyId = value.PropertyId,
                            UserId = value.UserId,
                            OwnerUserId = value.OwnerUserId,
                            ObservationDateTime = value.ObservationDateTime,
                            ETag = value.ETag
                        };

                        // Fills exactly one typed field of the row from the DTO's value subtype; a
                        // null value leaves every typed field unset.
                        MapValueContainer(pv, value.Value);

                        locationPropertyValues[++j] = pv;
                    }
                }
            }
            
            // Runs only after every row is fully built, so each snapshot includes the mapped typed
            // value.
            using (LogUtils.TimedDebugLog(Log, ms => $"assigned original JSON values in {ms} ms"))
            {
                for (var i = 0; i < locationPropertyValues.Length; i++)
                {
                    // The copy returned by Copy() is serialized inside a JsonPropertyValue
                    // together with the user and observation time. Because it is turned into a
                    // string right away, later edits to the row do not change OriginalValueJson.
                    var pvCopy = locationPropertyValues[i].Copy();
                    var entryJson = new JsonPropertyValue
                    {
                        UserId = locationPropertyValues[i].UserId,
                        ObservationDateTime = locationPropertyValues[i].ObservationDateTime,
                        Value = pvCopy
                    };
        
                    // Rows loaded from the server are marked as not new.
                    locationPropertyValues[i].IsNew = false;
                    locationPropertyValues[i].OriginalValueJson = Newtonsoft.Json.JsonConvert.SerializeObject(entryJson);
                }
            }

            ProxyUser[] users;
            using (LogUtils.TimedDebugLog(Log, ms => $"created proxy users in {ms} ms"))
            {
                // One ProxyUser per distinct value UserId, with ProxyUserId equal to UserId;
                // Distinct uses the default equality of the id type.
                users = locations.SelectMany(x => x.Values).Select(x => x.UserId).Distinct().Select(userId => new ProxyUser
                {
                    ProxyUserId = userId,
                    UserId = userId
                }).ToArray();
            }
            
            return new LocationsMappingResult
            {
                Locations = locationList.Select(AutoMapper.Mapper.Map<Dto.Location, Location>).ToArray(),
                LocationPropertyValues = locationPropertyValues,
                Users = users
            };
        }

        public ItemsMappingResult FromDto(Dto.Item[] items)
        {
            // Replaced with a correctly sized array below; it starts empty so the log lambda that
            // reads extraInfos.Length always has an array to read.
            var extraInfos = new ItemExtraInfo[0];
            
            Item[] mappedItems;
            using (LogUtils.TimedDebugLog(Log, ms => $"created items in {ms} ms"))
            {
                mappedItems = items.Select(AutoMapper.Mapper.Map<Dto.Item, Item>).ToArray();
            }

            IDictionary<string, ItemPropertyPhoto[]> itemPropertyPhotos;
            using (LogUtils.TimedDebugLog(Log, ms => $"created property photos in {ms} ms"))
            {
                // Photos are keyed by ItemId; a duplicate ItemId throws ArgumentException.
                itemPropertyPhotos = items.ToDictionary(item => item.ItemId,
                    item => item.PropertyPhotos.Select(AutoMapper.Mapper.Map<Dto.ItemPropertyPhoto, ItemPropertyPhoto>).ToArray());
            }

            int pvCount = -1;
            
            ItemPropertyValue[] itemPropertyValues;
            using (LogUtils.TimedDebugLog(Log, ms => $"initialized property value array in {ms} ms (size: {pvCount})"))
            {
                // Same sizing approach as for locations: the total value count across all items
                // fixes the array length before it is filled.
                pvCount = items.SelectMany(x => x.Values).Count();
                itemPropertyValues = new ItemPropertyValue[pvCount];
            }
            
            using (LogUtils.TimedDebugLog(Log, ms => $"created property values in {ms} ms"))
            {
                // Pre-incremented index over a flat array; with items holding 2, 0 and 4 values,
                // the writes go to slots 0-1 and 2-5, and the empty item adds nothing.
                var j = -1;
                for (var i = 0; i < items.Length; i++)
                {
                    foreach (var value in items[i].Values)
                    {
                        var pv = new ItemPropertyValue()
                        {
                            ItemPropertyValueId = value.ItemPropertyValueId,
                            ItemId = items[i].ItemId,
                            PropertyId = value.PropertyId,
                            PropertyValueGroupId = value.PropertyValueGroupId,
                            UserId = value.UserId,
                            ObservationDateTime = value.ObservationDateTime,
                            ETag = value.ETag
                        };

                        MapValueContainer(pv, value.Value);

                        itemPropertyValues[++j] = pv;
                    }
                }
            }

            using (LogUtils.TimedDebugLog(Log, ms => $"assigned original JSON values in {ms} ms"))
            {
                for (var i = 0; i < itemPropertyValues.Length; i++)
                {
                    // Same snapshot step as for locations: a copy is wrapped with user and time
                    // and serialized into OriginalValueJson, and the row is marked as not new.
                    var pvCopy = itemPropertyValues[i].Copy();
                    var entryJson = new JsonPropertyValue
                    {
                        UserId = itemPropertyValues[i].UserId,
                        ObservationDateTime = itemPropertyValues[i].ObservationDateTime,
                        Value = pvCopy
                    };
                    
                    itemPropertyValues[i].IsNew = false;
                    itemPropertyValues[i].OriginalValueJson = Newtonsoft.Json.JsonConvert.SerializeObject(entryJson);
                }
            }

            using (LogUtils.TimedDebugLog(Log, ms => $"initialized extra info values array in {ms} ms (size: {extraInfos.Length})"))
            {
                // Counts only items that carry ExtraInfo, so the array has no empty slots when the
                // filter below uses the same predicate.
                int itemCount = items.Count(x => x.ExtraInfo != null);
                extraInfos = new ItemExtraInfo[itemCount];
            }

            using (LogUtils.TimedDebugLog(Log, ms => $"created extra info values in {ms} ms"))
            {
                // Starts at -1 and is pre-incremented, so the k-th item with ExtraInfo lands in
                // slot k-1.
                int extraInfoCount = -1;
                foreach (var item in items.Where(x => x.ExtraInfo != null))
                {
                    // The item's extra-info entries are stored as one serialized JSON array
                    // string, not as separate rows.
                    var extraInfoValues = Newtonsoft.Json.JsonConvert.SerializeObject(item.ExtraInfo.Values.Select(x => new ItemExtraInfoValue
                    {
                        Sequence = x.Sequence,
                        Key = x.Key,
                        Value = x.Value
                    }).ToArray());

                    extraInfos[++extraInfoCount] = new ItemExtraInfo
                    {
                        ItemId = item.ItemId,
                        ExtraInfoValuesJsonData = extraInfoValues, 
                        ETag = item.ExtraInfo.ETag
                    };
                }
            }

            ProxyUser[] users;
            using (LogUtils.TimedDebugLog(Log, ms => $"created proxy users in {ms} ms"))
            {
                // Proxy users are collected only from the UserId of property values, not from
                // photos or extra info.
                users = items.SelectMany(x => x.Values).Select(x => x.UserId).Distinct().Select(userId => new ProxyUser
                {
                    ProxyUserId = userId,
                    UserId = userId
                }).ToArray();
            }

            return new ItemsMappingResult
            {
                Items = mappedItems,
                ItemPropertyPhotos = itemPropertyPhotos,
                ItemPropertyValues = itemPropertyValues,
                ExtraInfos = extraInfos,
                Users = users
            };
        }

        public ContextInformationHeadersMappingResult FromDto(Dto.V4.Header[] headers)
        {
            Header[] mappedHeaders;
            using (LogUtils.TimedDebugLog(Log, ms => $"created context information headers in {ms} ms"))
            {
                // Plain one-to-one AutoMapper conversion, forced eagerly with ToArray so the timed
                // block measures the real work.
                mappedHeaders = headers.Select(AutoMapper.Mapper.Map<Dto.V4.Header, Header>).ToArray();
            }

            return new ContextInformationHeadersMappingResult
            {
                Headers = mappedHeaders
            };
        }

        public ContextInformationMappingResult FromDto(Dto.V4.ContextInformation[] contextInformations)
        {
            ContextInformation[] mappedContextInformations;
            using (LogUtils.TimedDebugLog(Log, ms => $"created context informations in {ms} ms"))
            {
                mappedContextInformations = contextInformations.Select(AutoMapper.Mapper.Map<Dto.V4.ContextInformation, ContextInformation>).ToArray();
            }

            ContextInformationHeader[] contextInformationHeaders;
            using (LogUtils.TimedDebugLog(Log, ms => $"created context information headers in {ms} ms"))
            {
                // Headers from all contexts are flattened into one array in context order; a null
                // Headers collection on any context throws ArgumentNullException.
                contextInformationHeaders = contextInformations.SelectMany(c => c.Headers).Select(AutoMapper.Mapper.Map<Dto.V4.ContextInformationHeader, ContextInformationHeader>).ToArray();
            }
            
            ContextInformationItem[] contextInformationItems;
            using (LogUtils.TimedDebugLog(Log, ms => $"created context information items in {ms} ms"))
            {
                contextInformationItems = contextInformations.SelectMany(c => c.Items).Select(AutoMapper.Mapper.Map<Dto.V4.ContextInformationItem, ContextInformationItem>).ToArray();
            }
            
            ContextInformationValue[] contextInformationValues;
            using (LogUtils.TimedDebugLog(Log, ms => $"created context information values in {ms} ms"))
            {
                // Values are flattened two levels deep, first across contexts and then across
                // their items, keeping that nesting order.
                contextInformationValues = contextInformations.SelectMany(c => c.Items).SelectMany(i => i.Values).Select(AutoMapper.Mapper.Map<Dto.V4.ContextInformationValue, ContextInformationValue>).ToArray();
            }

            return new ContextInformationMappingResult
            {
                ContextInformations = mappedContextInformations,
                ContextInformationHeaders = contextInformationHeaders,
                ContextInformationItems = contextInformationItems,
                ContextInformationValues = contextInformationValues
            };
        }

        /// <summary>
        /// Dispatches on the runtime type of dtoValue and writes only the matching field or fields
        /// of the container; GPS is the one case that sets two fields.
        /// </summary>
        private static void MapValueContainer(ValueContainer e, ObservationApiV3.DataTransferObjects.Value dtoValue)
        {
            switch (dtoValue)
            {
                case Dto.IntegerValue integerValue:
                    e.Integer = integerValue.Integer;
                    break;
                case Dto.StringValue stringValue:
                    e.String = stringValue.String;
                    break;
                case Dto.DecimalValue decimalValue:
                    e.Decimal = decimalValue.Decimal;
                    break;
                case Dto.DatetimeValue datetimeValue:
                    e.Datetime = datetimeValue.Datetime;
                    break;
                case Dto.BooleanValue booleanValue:
                    e.Boolean = booleanValue.Boolean;
                    break;
                case Dto.GpsValue gpsValue:
                    e.Latitude = gpsValue.Latitude;
                    e.Longitude = gpsValue.Longitude;
                    break;
                case Dto.CodeTableValueValue codeTableValueValue:
                    e.CodeTableValueId = codeTableValueValue.CodeTableValueId;
                    break;
                // A missing value is accepted and leaves the container untouched.
                case null:
                    break;
                default:
                    // Any Value subtype not listed above is rejected instead of being silently
                    // dropped.
                    throw new ApplicationException($"unknown value: '{dtoValue}'");
            }
        }

        /// <summary>
        /// Does the reverse of MapValueContainer: it reads the container's discriminator and builds
        /// the matching DTO subtype from the same typed fields.
        /// </summary>
        public Dto.Value ToDto(IValueContainer value)
        {
            // Null or empty containers produce a null DTO value rather than an exception.
            if (value == null || value.IsEmpty)
            {
                return null;
            }

            var discriminator = value.Discriminator;
            switch (discriminator)
            {
                case "int":
                    var iValue = new Dto.IntegerValue();
                    // The discriminator says which field must be set; a matching field that is
                    // null is treated as an inconsistent container and throws.
                    if (!value.Integer.HasValue)
                    {
                        throw new ApplicationException("integer value not set");
                    }

                    iValue.Integer = value.Integer.GetValueOrDefault();
                    return iValue;
                case "str":
                    // Strings have no HasValue, so the null check is done inline with a throw
                    // expression.
                    return new Dto.StringValue
                    {
                        String = value.String ?? throw new ApplicationException("string value not set")
                    };
                case "dec":
                    var dValue = new Dto.DecimalValue();
                    if (!value.Decimal.HasValue)
                    {
                        throw new ApplicationException("decimal value not set");
                    }

                    dValue.Decimal = value.Decimal.GetValueOrDefault();
                    return dValue;
                case "bln":
                    var blnValue = new Dto.BooleanValue();
                    if (!value.Boolean.HasValue)
                    {
                        throw new ApplicationException("boolean value not set");
                    }

                    blnValue.Boolean = value.Boolean.GetValueOrDefault();
                    return blnValue;
                case "dtm":
                    var dtmValue = new Dto.DatetimeValue();

                    if (!value.Datetime.HasValue)
                    {
                        throw new ApplicationException("datetime value not set");
                    }

                    dtmValue.Datetime = value.Datetime.GetValueOrDefault();
                    return dtmValue;
                case "gps":
                    var gpsValue = new Dto.GpsValue();

                    // Both coordinates are required. With Latitude set and Longitude null,
                    // latitude is assigned first and then the check below throws, so no partial
                    // GPS value is returned.
                    if (!value.Latitude.HasValue)
                    {
                        throw new ApplicationException("latitude value not set");
                    }

                    gpsValue.Latitude = value.Latitude.GetValueOrDefault();

                    if (!value.Longitude.HasValue)
                    {
                        throw new ApplicationException("longitude value not set");
                    }

                    gpsValue.Longitude = value.Longitude.GetValueOrDefault();

                    return gpsValue;
                case "ctv":
                    return new Dto.CodeTableValueValue
                    {
                        CodeTableValueId = value.CodeTableValueId ?? throw new ApplicationException("codetable value not set")
                    };
                default:
                    // An unrecognized discriminator throws ArgumentException, unlike the
                    // missing-field cases above, which throw ApplicationException.
                    throw new ArgumentException("unknown value (discriminator: '" + value.Discriminator + "')");
            }
        }

        public CodeTableMappingResult FromDto(IEnumerable<Dto.CodeTable> codeTableDtos)
        {
            var codeTableDtosList = codeTableDtos.ToList();

            var codeTables = codeTableDtosList.Select(AutoMapper.Mapper.Map<Dto.CodeTable, CodeTable>).ToArray();
            // Values are keyed by CodeTableId; a duplicate id throws ArgumentException and a null
            // Values collection throws ArgumentNullException.
            var codeTableValues = codeTableDtosList.ToDictionary(codeTable => codeTable.CodeTableId,
                codeTable => codeTable.Values.Select(AutoMapper.Mapper.Map<Dto.CodeTableValue, CodeTableValue>).ToArray());

            return new CodeTableMappingResult
            {
                CodeTables = codeTables,
                CodeTableValues = codeTableValues
            };
        }

        public PhotosMappingsResult FromDto(IEnumerable<Dto.Photo> photos)
        {
            // This overload checks its argument explicitly; most other overloads only fail when
            // the null is first used.
            if (photos == null)
            {
                throw new ArgumentNullException(nameof(photos));
            }

            var photosList = photos.ToList();

            PhotosMappingsResult result = new PhotosMappingsResult
            {
                Photos = photosList.Select(AutoMapper.Mapper.Map<Dto.Photo, Photo>).ToArray(),
                Users = photosList.Select(x => x.UserId).Distinct().Select(userId => new ProxyUser
                {
                    ProxyUserId = userId,
                    UserId = userId
                }).ToArray()
            };

            foreach (Photo photo in result.Photos)
            {
                // The file name is derived from the id rather than taken from the DTO; for PhotoId
                // "abc" the result is "abc.jpg".
                photo.FileName = photo.PhotoId + ".jpg";
            }

            return result;
        }
    }
}
