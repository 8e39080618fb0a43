-- Schema of a new database (DbContextFactory.InitializeNewDatabase).
-- DbContext.ExecuteDBScript splits this file on every semicolon: no semicolon may appear inside a statement or comment.
-- Types follow sqlite-net with DateTime stored as ticks: text, integer (int, bool, enum, DateTime), real (decimal, double).
-- Ids that the sync replaces with server ids (the *FromIdMapping methods) are followed by ON UPDATE CASCADE.
-- ON DELETE CASCADE is used only where the code deletes a parent and never deletes its children itself.

CREATE TABLE [ApplicationInfo] (
    [Name] text PRIMARY KEY,
    [Value] text
);

INSERT INTO [ApplicationInfo] ([Name], [Value]) VALUES ('DBVersionString', '4');

CREATE TABLE [ServiceInformation] (
    [ServiceId] text PRIMARY KEY,
    [Version] text,
    [SupportedVersionsJsonData] text,
    [MinimumComponentVersion] text,
    [ExtraInfoValuesJsonData] text,
    [AppSettingsJsonData] text,
    [ETag] text
);

CREATE TABLE [SupportedFeature] (
    [SupportedFeatureId] text PRIMARY KEY,
    [ServiceId] text,
    [Key] text
);

CREATE TABLE [User] (
    [UserId] text PRIMARY KEY,
    [Username] text,
    [ETag] text
);

CREATE TABLE [ProxyUser] (
    [ProxyUserId] text PRIMARY KEY,
    [UserId] text
);

CREATE TABLE [UserError] (
    [UserErrorId] text PRIMARY KEY,
    [EntityId] text,
    [EntityType] text,
    [ErrorCode] integer,
    [Message] text,
    [UserId] text
);

CREATE TABLE [PropertyType] (
    [PropertyTypeId] text PRIMARY KEY,
    [Name] text,
    [ETag] text
);

CREATE TABLE [Property] (
    [PropertyId] text PRIMARY KEY,
    [Name] text,
    [PropertyTypeId] text,
    [IsSingleValueProperty] integer,
    [ETag] text
);

CREATE TABLE [PropertySet] (
    [PropertySetId] text PRIMARY KEY,
    [ETag] text
);

CREATE TABLE [PropertySetProperty] (
    [PropertySetId] text REFERENCES [PropertySet] ([PropertySetId]) ON DELETE CASCADE,
    [PropertyId] text,
    [Sequence] integer,
    [IsReadOnly] integer,
    [PhotosAvailable] integer,
    [ETag] text,
    PRIMARY KEY ([PropertySetId], [PropertyId])
);

CREATE TABLE [IntegerConstraints] (
    [PropertyId] text PRIMARY KEY,
    [MinValue] integer,
    [MaxValue] integer
);

CREATE TABLE [StringConstraints] (
    [PropertyId] text PRIMARY KEY,
    [MaxLength] integer,
    [RegEx] text
);

CREATE TABLE [DecimalConstraints] (
    [PropertyId] text PRIMARY KEY,
    [MinValue] real,
    [MaxValue] real,
    [Scale] integer
);

CREATE TABLE [DatetimeConstraints] (
    [PropertyId] text PRIMARY KEY,
    [Precision] integer
);

CREATE TABLE [CodeTableValueConstraints] (
    [PropertyId] text PRIMARY KEY,
    [CodeTableId] text
);

CREATE TABLE [GpsConstraints] (
    [PropertyId] text PRIMARY KEY,
    [Accuracy] real
);

CREATE TABLE [CodeTable] (
    [CodeTableId] text PRIMARY KEY,
    [Name] text,
    [ETag] text
);

CREATE TABLE [CodeTableValue] (
    [CodeTableValueId] text PRIMARY KEY,
    [CodeTableId] text,
    [Sequence] integer,
    [DisplayName] text,
    [ETag] text
);

CREATE TABLE [Trial] (
    [TrialId] text PRIMARY KEY,
    [DisplayName] text,
    [Description] text,
    [PropertySetId] text,
    [SubitemPropertySetId] text,
    [LocationPropertySetId] text,
    [TranslationKey] text,
    [ETag] text
);

CREATE TABLE [TrialUser] (
    [TrialId] text,
    [UserId] text,
    [AllowAddSheets] integer,
    [AllowAddItems] integer,
    [AllowAddSubitems] integer,
    [AllowAddLocations] integer,
    [AllowAddLocationOwners] integer,
    [IsOutdated] integer,
    [HideItemDetails] integer,
    [ExpirationDateTime] integer,
    [ETag] text,
    PRIMARY KEY ([TrialId], [UserId])
);

CREATE TABLE [LocationOwner] (
    [LocationOwnerId] text PRIMARY KEY,
    [DisplayName] text,
    [IsNew] integer,
    [ETag] text
);

CREATE TABLE [Location] (
    [LocationId] text PRIMARY KEY,
    [DisplayName] text,
    [Description] text,
    [LocationOwnerId] text REFERENCES [LocationOwner] ([LocationOwnerId]) ON UPDATE CASCADE,
    [IsNew] integer,
    [ETag] text
);

CREATE TABLE [TrialLocationOwner] (
    [TrialId] text,
    [LocationOwnerId] text REFERENCES [LocationOwner] ([LocationOwnerId]) ON UPDATE CASCADE,
    [ETag] text,
    PRIMARY KEY ([TrialId], [LocationOwnerId])
);

CREATE TABLE [TrialLocation] (
    [TrialId] text,
    [LocationId] text REFERENCES [Location] ([LocationId]) ON UPDATE CASCADE,
    [ETag] text,
    PRIMARY KEY ([TrialId], [LocationId])
);

CREATE TABLE [LocationPropertyValue] (
    [LocationPropertyValueId] text PRIMARY KEY,
    [LocationId] text REFERENCES [Location] ([LocationId]) ON UPDATE CASCADE,
    [PropertyId] text,
    [UserId] text,
    [OwnerUserId] text,
    [ObservationDateTime] integer,
    [IsNew] integer,
    [IsChanged] integer,
    [IsDeleted] integer,
    [OriginalValueJson] text,
    [ETag] text,
    [Integer] integer,
    [String] text,
    [Decimal] real,
    [Datetime] integer,
    [Latitude] real,
    [Longitude] real,
    [CodeTableValueId] text,
    [Boolean] integer,
    [Discriminator] text,
    UNIQUE ([LocationId], [PropertyId], [OwnerUserId])
);

CREATE TABLE [LocationPropertyValueError] (
    [LocationPropertyValueErrorId] text PRIMARY KEY,
    [LocationPropertyValueId] text REFERENCES [LocationPropertyValue] ([LocationPropertyValueId]) ON UPDATE CASCADE ON DELETE CASCADE,
    [ErrorCode] integer,
    [Message] text
);

CREATE TABLE [PropertyValueGroup] (
    [PropertyValueGroupId] text PRIMARY KEY,
    [StartDateTime] integer,
    [EndDateTime] integer,
    [TrialId] text,
    [LocationId] text REFERENCES [Location] ([LocationId]) ON UPDATE CASCADE,
    [UserId] text,
    [Reference] text,
    [IsSingleValuePropertyContainer] integer,
    [IsNew] integer,
    [ETag] text
);

CREATE TABLE [Sheet] (
    [SheetId] text PRIMARY KEY,
    [TrialId] text,
    [DisplayName] text,
    [Description] text,
    [UserId] text,
    [LocationId] text REFERENCES [Location] ([LocationId]) ON UPDATE CASCADE,
    [PropertyValueGroupId] text REFERENCES [PropertyValueGroup] ([PropertyValueGroupId]) ON UPDATE CASCADE,
    [SynchronisationState] integer,
    [IsNew] integer,
    [IsOutdated] integer,
    [ExpirationDateTime] integer,
    [ETag] text
);

CREATE TABLE [TrialLocationRefinementSettings] (
    [TrialId] text,
    [LocationId] text,
    [RefinementSettingsJson] text,
    PRIMARY KEY ([TrialId], [LocationId])
);

CREATE TABLE [Item] (
    [ItemId] text PRIMARY KEY,
    [DisplayName] text,
    [Description] text,
    [Barcode] text,
    [ParentItemId] text REFERENCES [Item] ([ItemId]) ON UPDATE CASCADE,
    [IsNew] integer,
    [ETag] text
);

CREATE TABLE [ItemError] (
    [ItemErrorId] text PRIMARY KEY,
    [ItemId] text REFERENCES [Item] ([ItemId]) ON UPDATE CASCADE ON DELETE CASCADE,
    [ErrorCode] integer,
    [Message] text
);

CREATE TABLE [ItemExtraInfo] (
    [ItemId] text PRIMARY KEY,
    [ExtraInfoValuesJsonData] text,
    [ETag] text
);

-- Column order is used by the INSERT INTO [TrialItem] SELECT statements.
CREATE TABLE [TrialItem] (
    [TrialId] text,
    [ItemId] text REFERENCES [Item] ([ItemId]) ON UPDATE CASCADE,
    [Sequence] integer,
    [IsSubitem] integer,
    [ETag] text,
    [ContextInformationId] text,
    PRIMARY KEY ([TrialId], [ItemId])
);

CREATE TABLE [SelectedLocationTrialItem] (
    [ItemId] text REFERENCES [Item] ([ItemId]) ON UPDATE CASCADE ON DELETE CASCADE,
    [TrialId] text,
    [LocationId] text REFERENCES [Location] ([LocationId]) ON UPDATE CASCADE ON DELETE CASCADE,
    [UserId] text,
    PRIMARY KEY ([ItemId], [TrialId], [LocationId], [UserId])
);

CREATE TABLE [ItemPropertyValue] (
    [ItemPropertyValueId] text PRIMARY KEY,
    [ItemId] text REFERENCES [Item] ([ItemId]) ON UPDATE CASCADE,
    [PropertyId] text,
    [UserId] text,
    [PropertyValueGroupId] text REFERENCES [PropertyValueGroup] ([PropertyValueGroupId]) ON UPDATE CASCADE,
    [ObservationDateTime] integer,
    [IsNew] integer,
    [IsChanged] integer,
    [IsDeleted] integer,
    [OriginalValueJson] text,
    [ETag] text,
    [Integer] integer,
    [String] text,
    [Decimal] real,
    [Datetime] integer,
    [Latitude] real,
    [Longitude] real,
    [CodeTableValueId] text,
    [Boolean] integer,
    [Discriminator] text,
    UNIQUE ([ItemId], [PropertyId], [PropertyValueGroupId])
);

CREATE TABLE [ItemPropertyValueError] (
    [PropertyValueErrorId] text PRIMARY KEY,
    [ItemPropertyValueId] text REFERENCES [ItemPropertyValue] ([ItemPropertyValueId]) ON UPDATE CASCADE ON DELETE CASCADE,
    [ErrorCode] integer,
    [Message] text
);

CREATE TABLE [Photo] (
    [PhotoId] text PRIMARY KEY,
    [DateTimeCreated] integer,
    [UserId] text,
    [FileName] text,
    [ETag] text
);

CREATE TABLE [ItemPropertyPhoto] (
    [ItemId] text REFERENCES [Item] ([ItemId]) ON UPDATE CASCADE,
    [PropertyId] text,
    [PropertyValueGroupId] text REFERENCES [PropertyValueGroup] ([PropertyValueGroupId]) ON UPDATE CASCADE,
    [PhotoId] text,
    [ETag] text,
    [PhotoNeedsToBeUploaded] integer,
    PRIMARY KEY ([ItemId], [PropertyId], [PropertyValueGroupId], [PhotoId])
);

CREATE TABLE [ContextInformation] (
    [ContextInformationId] text PRIMARY KEY,
    [Name] text
);

CREATE TABLE [Header] (
    [HeaderId] text PRIMARY KEY,
    [Name] text
);

CREATE TABLE [ContextInformationHeader] (
    [ContextInformationId] text REFERENCES [ContextInformation] ([ContextInformationId]) ON DELETE CASCADE,
    [HeaderId] text,
    PRIMARY KEY ([ContextInformationId], [HeaderId])
);

CREATE TABLE [ContextInformationItem] (
    [ContextInformationItemId] text PRIMARY KEY,
    [ContextInformationId] text REFERENCES [ContextInformation] ([ContextInformationId]) ON DELETE CASCADE,
    [Name] text,
    [Sequence] integer
);

CREATE TABLE [ContextInformationValue] (
    [Id] text PRIMARY KEY,
    [ContextInformationItemId] text REFERENCES [ContextInformationItem] ([ContextInformationItemId]) ON DELETE CASCADE,
    [HeaderId] text,
    [StringValue] text,
    [DecimalValue] real,
    [DateValue] integer
);

-- Filled by DbContext.UpdateHasLocalChangesFlags, read by v_SheetItem and IsSheetWithLocalChanges.
CREATE TABLE [SheetItemWithLocalChanges] (
    [TrialId] text,
    [PropertyValueGroupId] text,
    [ItemId] text,
    PRIMARY KEY ([TrialId], [PropertyValueGroupId], [ItemId])
);

-- Work tables of the download: the rows a user had before it, minus those the server sent again.
CREATE TABLE [ProcessItemPropertyValueTempTable] (
    [UserId] text,
    [ItemPropertyValueId] text
);

CREATE TABLE [ProcessLocationPropertyValueTempTable] (
    [UserId] text,
    [LocationPropertyValueId] text
);

CREATE TABLE [ProcessItemPropertyPhotoTempTable] (
    [UserId] text,
    [ItemId] text,
    [PropertyId] text,
    [PropertyValueGroupId] text,
    [PhotoId] text
);

-- A sheet with the property sets of its trial and the rights and expiry of its user in that trial.
CREATE VIEW [v_Sheet] AS
SELECT
    s.SheetId,
    s.TrialId,
    s.DisplayName,
    s.Description,
    t.PropertySetId,
    t.SubitemPropertySetId,
    s.UserId,
    s.PropertyValueGroupId,
    s.SynchronisationState,
    tu.AllowAddItems,
    tu.AllowAddSubitems,
    s.ExpirationDateTime AS SheetExpirationDateTime,
    tu.ExpirationDateTime AS TrialExpirationDateTime,
    COALESCE(MIN(s.ExpirationDateTime, tu.ExpirationDateTime), s.ExpirationDateTime, tu.ExpirationDateTime) AS ActualExpirationDateTime,
    s.IsOutdated,
    s.ETag
FROM [Sheet] s
INNER JOIN [Trial] t ON t.TrialId = s.TrialId
LEFT JOIN [TrialUser] tu ON tu.TrialId = s.TrialId AND tu.UserId = s.UserId;

-- Every item (and subitem) of a sheet's trial, flagged when it has unsynced values or photos in the sheet's group.
CREATE VIEW [v_SheetItem] AS
SELECT
    s.SheetId,
    ti.ItemId,
    ti.Sequence,
    ti.IsSubitem,
    ti.ContextInformationId,
    EXISTS (
        SELECT 1
        FROM [SheetItemWithLocalChanges] l
        WHERE l.TrialId = s.TrialId
          AND l.PropertyValueGroupId = s.PropertyValueGroupId
          AND l.ItemId = ti.ItemId
    ) AS HasLocalChanges,
    ti.ETag
FROM [Sheet] s
INNER JOIN [TrialItem] ti ON ti.TrialId = s.TrialId;
