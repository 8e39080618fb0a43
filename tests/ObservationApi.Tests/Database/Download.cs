/*
 * Builds the canned server answers that the database tests feed through App.Synchronize. Create
 * returns a new, fully populated DownloadResponse on each call, so a test can change one copy
 * before a second sync without affecting later ones. Nothing returns a response with every
 * collection empty, as a server with no data for the user would send. Ids are exposed as constants
 * so tests can query and assert against the same values the download uses. Small private builders
 * fill in the fields each DTO needs, with defaults that most entries share.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Dto = NORVEVIA.ObservationApiV3.DataTransferObjects;

namespace ObservationApi.Tests.Database
{
    /// <summary>
    /// One download for user U1: trial T1 whose item property set has a property of each type
    /// (plus a single-value one) and whose subitem set has one more, location L1 of owner O1,
    /// sheet S1 in group G1, items Plot 1 (with subitem Plot 1.1) and Plot 2, and values.
    /// </summary>
    public static class Download
    {
        /// <summary>
        /// Ids shared by the download and the test assertions, so changing one here changes what
        /// the tests look up.
        /// </summary>
        public const string User = "U1", Trial = "T1", Location = "L1", Group = "G1", Sheet = "S1";
        public const string Plot1 = "I1", Plot1Sub = "I1-1", Plot2 = "I2";
        /// <summary>
        /// A UTC observation time used for every value and as the group's start, so tests can
        /// compare against it exactly.
        /// </summary>
        public static readonly DateTime ObservedAt = new DateTime(2024, 5, 1, 9, 30, 0, DateTimeKind.Utc);

        public static Dto.DownloadResponse Create() => new Dto.DownloadResponse
        {
            PropertyTypes = new[] { "integer", "string", "decimal", "boolean", "datetime", "gps", "codetablevalue" }
                .Select(id => new Dto.PropertyType { PropertyTypeId = id, Name = id }).ToArray(),
            Codetables = new[]
            {
                new Dto.CodeTable { CodeTableId = "CT", Name = "Colour", Values = new Collection<Dto.CodeTableValue>
                {
                    new Dto.CodeTableValue { CodeTableValueId = "red", Sequence = 1, DisplayName = "Red" },
                    new Dto.CodeTableValue { CodeTableValueId = "green", Sequence = 2, DisplayName = "Green" },
                } },
            },
            Properties = new[]
            {
                Property("P-INT", "integer", new Dto.IntegerConstraints { MinValue = 0, MaxValue = 10 }),
                Property("P-STR", "string", new Dto.StringConstraints { MaxLength = 20 }),
                Property("P-DEC", "decimal", new Dto.DecimalConstraints { MinValue = 0, MaxValue = 100, Scale = 1 }),
                Property("P-BLN", "boolean", null),
                Property("P-DTM", "datetime", new Dto.DatetimeConstraints { Precision = Dto.DatetimePrecision.Date }),
                Property("P-GPS", "gps", new Dto.GpsConstraints { Accuracy = 5 }),
                Property("P-CTV", "codetablevalue", new Dto.CodeTableValueConstraints { CodeTableId = "CT" }),
                Property("P-SVP", "string", null, singleValue: true),
                Property("P-SUB", "integer", null),
            },
            PropertySets = new[]
            {
                PropertySet("PS-ITEMS", "P-INT", "P-STR", "P-DEC", "P-BLN", "P-DTM", "P-GPS", "P-CTV", "P-SVP"),
                PropertySet("PS-SUBITEMS", "P-SUB"),
            },
            LocationOwners = new[] { new Dto.LocationOwner { LocationOwnerId = "O1", DisplayName = "Farm Y" } },
            Locations = new[] { new Dto.Location { LocationId = Location, LocationOwnerId = "O1", DisplayName = "Field A", Values = new Collection<Dto.LocationPropertyValue>() } },
            Trials = new[]
            {
                new Dto.Trial
                {
                    // Only Plot 1 and Plot 2 are trial items; Plot 1.1 belongs to the trial
                    // through its ParentItemId. PS-ITEMS supplies the item properties and
                    // PS-SUBITEMS the subitem ones.
                    TrialId = Trial, DisplayName = "Beans", PropertySetId = "PS-ITEMS", SubitemPropertySetId = "PS-SUBITEMS",
                    AllowAddSheets = false, ExpirationDateTime = new DateTime(2030, 1, 1, 0, 0, 0, DateTimeKind.Utc),
                    TrialItems = new Collection<Dto.TrialItem> { new Dto.TrialItem { ItemId = Plot1, Sequence = 1 }, new Dto.TrialItem { ItemId = Plot2, Sequence = 2 } },
                    TrialLocations = new Collection<Dto.TrialLocation> { new Dto.TrialLocation { LocationId = Location } },
                    TrialLocationOwners = new Collection<Dto.TrialLocationOwner> { new Dto.TrialLocationOwner { LocationOwnerId = "O1" } },
                },
            },
            PropertyValueGroups = new[] { new Dto.PropertyValueGroup { PropertyValueGroupId = Group, TrialId = Trial, LocationId = Location, UserId = User, StartDateTime = ObservedAt } },
            Sheets = new[] { new Dto.Sheet { SheetId = Sheet, TrialId = Trial, UserId = User, DisplayName = "R1", LocationId = Location, PropertyValueGroupId = Group } },
            Items = new[]
            {
                Item(Plot1, "Plot 1", null,
                    Value("v-int", "P-INT", new Dto.IntegerValue { Integer = 7 }),
                    Value("v-str", "P-STR", new Dto.StringValue { String = "tall" }),
                    Value("v-dec", "P-DEC", new Dto.DecimalValue { Decimal = 12.5m }),
                    Value("v-bln", "P-BLN", new Dto.BooleanValue { Boolean = true }),
                    Value("v-dtm", "P-DTM", new Dto.DatetimeValue { Datetime = ObservedAt }),
                    Value("v-gps", "P-GPS", new Dto.GpsValue { Latitude = 52.1, Longitude = 4.3 }),
                    Value("v-ctv", "P-CTV", new Dto.CodeTableValueValue { CodeTableValueId = "green" }),
                    Value("v-svp", "P-SVP", new Dto.StringValue { String = "sandy" }, group: null)),
                Item(Plot1Sub, "Plot 1.1", Plot1, Value("v-sub", "P-SUB", new Dto.IntegerValue { Integer = 3 })),
                Item(Plot2, "Plot 2", null),
            },
            Photos = new Dto.Photo[0],
        };

        /// <summary>
        /// The download once the server no longer has anything for the user.
        /// </summary>
        public static Dto.DownloadResponse Nothing() => new Dto.DownloadResponse
        {
            PropertyTypes = new Dto.PropertyType[0], PropertySets = new Dto.PropertySet[0], Properties = new Dto.Property[0],
            Codetables = new Dto.CodeTable[0], PropertyValueGroups = new Dto.PropertyValueGroup[0], LocationOwners = new Dto.LocationOwner[0],
            Locations = new Dto.Location[0], Trials = new Dto.Trial[0], Sheets = new Dto.Sheet[0], Items = new Dto.Item[0], Photos = new Dto.Photo[0],
        };

        /// <summary>
        /// Name repeats the id. The singleValue flag marks a single-value property, and only P-SVP
        /// sets it.
        /// </summary>
        private static Dto.Property Property(string id, string type, Dto.PropertyConstraints constraints, bool singleValue = false) =>
            new Dto.Property { PropertyId = id, Name = id, PropertyTypeId = type, Constraints = constraints, IsSingleValueProperty = singleValue };

        /// <summary>
        /// Sequence numbers start at 1 in argument order, so in PS-ITEMS P-INT gets 1 and P-SVP
        /// gets 8.
        /// </summary>
        private static Dto.PropertySet PropertySet(string id, params string[] propertyIds) =>
            new Dto.PropertySet
            {
                PropertySetId = id,
                PropertySetProperties = new Collection<Dto.PropertySetProperty>(propertyIds.Select((p, i) => new Dto.PropertySetProperty { PropertyId = p, Sequence = i + 1 }).ToList()),
            };

        /// <summary>
        /// Every item gets the same one-entry ExtraInfo with key Row, and no photos. Values default
        /// to none, as for Plot 2.
        /// </summary>
        private static Dto.Item Item(string id, string name, string parentId, params Dto.ItemPropertyValue[] values) =>
            new Dto.Item
            {
                ItemId = id, DisplayName = name, ParentItemId = parentId,
                Values = values, PropertyPhotos = new Dto.ItemPropertyPhoto[0],
                ExtraInfo = new Dto.ExtraInfo { Values = new[] { new Dto.ExtraInfoValue { Sequence = 1, Key = "Row", Value = "4" } } },
            };

        /// <summary>
        /// Values default to group G1 and user U1, and all are observed at ObservedAt. Passing a
        /// null group gives a value with no group, as P-SVP does.
        /// </summary>
        private static Dto.ItemPropertyValue Value(string id, string propertyId, Dto.Value value, string group = Group) =>
            new Dto.ItemPropertyValue { ItemPropertyValueId = id, PropertyId = propertyId, PropertyValueGroupId = group, UserId = User, ObservationDateTime = ObservedAt, Value = value };
    }
}
