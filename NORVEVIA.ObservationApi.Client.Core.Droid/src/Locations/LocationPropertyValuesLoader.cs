/*
 * Loads the location properties defined for one trial, and this location's stored values for them,
 * into one mutable container per property, then writes changed containers back to the database.
 * Initialize must run first: it reads the user-owned setting, then the properties and code-table
 * display names, and finally the values map. The lookup, error, unsaved-change and persist methods
 * all read the state built there. Persisting validates each changed value and dispatches on the
 * container state to add, modify or delete. All three go through
 * InsertOrUpdateLocationPropertyValue, which inserts when no row has the value's id and otherwise
 * updates only when the stored value differs.
 */
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Models.View;
using NORVEVIA.ObservationApi.Client.Core.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Validators;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace NORVEVIA.ObservationApi.Client.Core.Locations
{
  public class LocationPropertyValuesLoader
  {
    private readonly ObservationApiContextHolder _contextHolder;
    private string _trialId;
    private string _locationId;
    private string _userId;
    /// <summary>
    /// Null until LoadPropertiesForTrial runs; LoadLocationPropertyValues refuses to run while it
    /// is null.
    /// </summary>
    private LocationPropertyViewModel[] _properties;
    /// <summary>
    /// Keyed by property id, with exactly one entry for every loaded property, whether or not a
    /// value was stored for it.
    /// </summary>
    private Dictionary<string, MutableValueContainer> _locationPropertyValuesMap;
    /// <summary>
    /// Maps a code table value id to its display name, built from every code table referenced by a
    /// codetablevalue property.
    /// </summary>
    private Dictionary<string, string> _codeTableValueIdDisplayNameMap;
    /// <summary>
    /// Read once in Initialize; when true, values are loaded only for the current user and new
    /// values are stamped with that user as owner.
    /// </summary>
    private bool _locationPropertyValuesAreUserOwned;

    private ObservationApiContext Context => _contextHolder.Context;

    public LocationPropertyViewModel[] Properties => _properties;

    /// <summary>
    /// Null user, trial or location ids throw at once; contextId is passed to the holder unchecked.
    /// </summary>
    public LocationPropertyValuesLoader(string contextId, string userId, string trialId, string locationId)
    {
      _userId = userId ?? throw new ArgumentNullException(nameof(userId));
      _trialId = trialId ?? throw new ArgumentNullException(nameof(trialId));
      _locationId = locationId ?? throw new ArgumentNullException(nameof(locationId));

      _contextHolder = new ObservationApiContextHolder(contextId);
    }

    /// <summary>
    /// Callers wrap each context in a using block, so every load or persist step opens and disposes
    /// its own context; a subclass can override this to supply another context.
    /// </summary>
    protected virtual DbContext CreateDbContext()
    {
      return _contextHolder.Context.DbContextFactory.Create();
    }

    /// <summary>
    /// Before Initialize the map is null, so this call throws NullReferenceException rather than
    /// returning false.
    /// </summary>
    public bool TryGetLocationPropertyValue(string propertyId, out MutableValueContainer mutableValueContainer)
    {
      if (_locationPropertyValuesMap.TryGetValue(propertyId, out mutableValueContainer))
      {
        var valueContainer = mutableValueContainer.ValueContainer;

        Log.Debug(m => m("TryGetLocationPropertyValue['{0}', '{1}'] - found property value: '{2}'", _locationId, propertyId, valueContainer.ToValueString()));

        return true;
      }

      Log.Debug(m => m("TryGetLocationPropertyValue['{0}', '{1}'] - no property value found", _locationId, propertyId));

      mutableValueContainer = null;

      return false;
    }

    /// <summary>
    /// The order matters: the owner setting must be known before values are filtered by it, and
    /// properties must be loaded before values, or LoadLocationPropertyValues throws.
    /// </summary>
    public void Initialize()
    {
      using (DbContext ctx = CreateDbContext())
      {
        _locationPropertyValuesAreUserOwned = ctx.GetLocationPropertyValuesAreUserOwnedAppSetting();
      }

      LoadPropertiesForTrial();
      LoadLocationPropertyValues();
    }

    /// <summary>
    /// One context serves every write in the batch. A thrown exception stops the remaining writes,
    /// while a validation failure only flags that container and moves on.
    /// </summary>
    public void PersistLocationPropertyValues()
    {
      using (DbContext ctx = CreateDbContext())
      {
        foreach (MutableValueContainer mutableValueContainer in GetChangedMutableValueContainers())
        {
          PersistLocationPropertyValue(ctx, mutableValueContainer);
        }
      }
    }

    /// <summary>
    /// Materialized to an array so the caller iterates a snapshot of the containers whose state is
    /// Added, Modified or Deleted.
    /// </summary>
    private MutableValueContainer[] GetChangedMutableValueContainers()
    {
      return _locationPropertyValuesMap.Values.Where(x => x.State != MutableValueContainerState.Unchanged).ToArray();
    }

    /// <summary>
    /// HasErrors is set only during persisting, so this reports the outcome of the last
    /// PersistLocationPropertyValues call, not a fresh validation.
    /// </summary>
    public bool LocationHasValueErrors(out string message)
    {
      if (_locationPropertyValuesMap.Values.Any(x => x.HasErrors))
      {
        Log.Debug(d => d("LocationHasValueErrors- Some location property values have validation errors"));

        IEnumerable<MutableValueContainer> mutableValueContainers = _locationPropertyValuesMap.Values.Where(x => x.HasErrors);

        var textBuilder = new StringBuilder("Properties with value errors:");

        foreach (var mutableValueContainer in mutableValueContainers)
        {
          // Every key in the map comes from _properties, so the lookup finds a property for each
          // container.
          var propertyName = GetProperty(mutableValueContainer.PropertyId).Name;

          textBuilder.AppendLine("\t ● " + propertyName);
        }

        message = textBuilder.ToString();

        return true;
      }

      message = null;

      return false;
    }

    internal bool HasUnsavedValues()
    {
      return GetChangedMutableValueContainers().Any();
    }

    /// <summary>
    /// Linear search that returns null for an unknown id.
    /// </summary>
    public LocationPropertyViewModel GetProperty(string propertyId)
    {
      return _properties.FirstOrDefault(p => p.PropertyId == propertyId);
    }

    /// <summary>
    /// Read-only properties are skipped without touching HasErrors. An empty value bypasses
    /// validation, so clearing a value always reaches the switch.
    /// </summary>
    private void PersistLocationPropertyValue(DbContext ctx, MutableValueContainer mutableValueContainer)
    {
      string message;

      LocationPropertyValue locationProprtyValue = mutableValueContainer.ValueContainerAsLocationropertyValue();

      Log.Debug(m => m("PersistLocationPropertyValue [{0}, {1}]: {2}, '{3}' => '{4}'",
        locationProprtyValue.LocationId,
        locationProprtyValue.PropertyId,
        mutableValueContainer.State,
        mutableValueContainer.OriginalValue,
        mutableValueContainer.ValueContainer.ToValueString()));

      LocationPropertyViewModel locationPropertyViewModel = GetProperty(mutableValueContainer.PropertyId);

      if (locationPropertyViewModel.IsReadOnly)
      {
        Log.Warn(m => m("PersistPropertyValue - Tried to save locationpropertyValue for location {0} for readonly property {1} -- ignored",
          locationProprtyValue.LocationId,
          locationProprtyValue.PropertyId));

        return;
      }

      // The validator is chosen by property type and checks the value against that property's
      // constraints.
      IValidatorStrategy valueValidatorStrategy = Context.GetValidatorStrategy(locationPropertyViewModel.PropertyTypeId);

      // Before adding or editing,  we need to validate the value

      if (!mutableValueContainer.ValueContainer.IsEmpty && !valueValidatorStrategy.IsValid(
        mutableValueContainer.ValueContainer,
        locationPropertyViewModel.Constraints,
        out message))
      {
        // The container keeps its changed state and is not written, so LocationHasValueErrors will
        // list it and HasUnsavedValues stays true.
        mutableValueContainer.HasErrors = true;

        Log.Warn(m => m("Tried to save locationpropertyValue {0}, but it doesn't pass validation with message '{1}'", locationProprtyValue.LocationId, message));
        return;
      }

      // We save it as valid..
      mutableValueContainer.HasErrors = false;

      switch (mutableValueContainer.State)
      {
        case MutableValueContainerState.Added:
          AddMutableValueContainerAsLocationPropertyValue(mutableValueContainer, ctx);
          break;

        case MutableValueContainerState.Modified:
          ModifyMutableValueContainerAsLocationPropertyValue(mutableValueContainer, ctx);
          break;

        case MutableValueContainerState.Deleted:
          DeleteMutableValueContainerAsLocationPropertyValue(mutableValueContainer, ctx);
          break;

        case MutableValueContainerState.Unchanged:
          break;

        default:
          // Reached only for a state value outside the four handled ones.
          throw new ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// Stamps the current user and UTC time, and sets OwnerUserId only when values are user-owned.
    /// </summary>
    private void AddMutableValueContainerAsLocationPropertyValue(MutableValueContainer mutableValueContainer, DbContext ctx)
    {
      LocationPropertyValue locationProprtyValue = mutableValueContainer.ValueContainerAsLocationropertyValue();
      DateTime now = DateTime.UtcNow;

      locationProprtyValue.UserId = _userId;
      locationProprtyValue.ObservationDateTime = now;
      locationProprtyValue.OwnerUserId = _locationPropertyValuesAreUserOwned ? _userId : null;

      // so if originalvaluejson is empty, it's new and if it's filled it was already existing, in seed or through the endpoint rest api
      if (!string.IsNullOrEmpty(locationProprtyValue.OriginalValueJson))
      {
        locationProprtyValue.IsNew = false;
        locationProprtyValue.IsDeleted = false;
        locationProprtyValue.IsChanged = true;
      }
      else
      {
        locationProprtyValue.IsDeleted = false;
        locationProprtyValue.IsChanged = false;
        locationProprtyValue.IsNew = true;
      }

      InsertOrUpdateLocationPropertyValue(ctx, locationProprtyValue);
      // Writes the stamped record back into the container.
      mutableValueContainer.SetPropertyValue(locationProprtyValue);
    }

    /// <summary>
    /// A modified value is always flagged as changed and never as new or deleted, whatever its
    /// previous flags.
    /// </summary>
    private void ModifyMutableValueContainerAsLocationPropertyValue(MutableValueContainer mutableValueContainer, DbContext ctx)
    {
      LocationPropertyValue locationPropertyValue = mutableValueContainer.ValueContainerAsLocationropertyValue();
      DateTime now = DateTime.UtcNow;

      locationPropertyValue.IsNew = false;
      locationPropertyValue.IsDeleted = false;
      locationPropertyValue.IsChanged = true;
      locationPropertyValue.UserId = _userId;
      locationPropertyValue.ObservationDateTime = now;

      InsertOrUpdateLocationPropertyValue(ctx, locationPropertyValue);
      mutableValueContainer.SetPropertyValue(locationPropertyValue);
    }

    /// <summary>
    /// A value still marked IsNew is removed outright, and the container gets a fresh empty value
    /// with a new id. Any other value becomes a deleted record with a cleared value, written
    /// through InsertOrUpdate so the deletion is stored.
    /// </summary>
    private void DeleteMutableValueContainerAsLocationPropertyValue(MutableValueContainer mutableValueContainer, DbContext ctx)
    {
      LocationPropertyValue locationPropertyValue = mutableValueContainer.ValueContainerAsLocationropertyValue();

      if (locationPropertyValue.IsNew)
      {
        // Created before the removal so the container can be reset to an empty value for the same
        // property.
        LocationPropertyValue emptyNewLocationProperty = CreateNewLocationPropertyValue(locationPropertyValue.PropertyId);

        // Because it is new we remove it
        ctx.DeleteLocationPropertyValue(locationPropertyValue);

        // create new one
        mutableValueContainer.SetPropertyValue(emptyNewLocationProperty);
      }
      else
      {
        DateTime now = DateTime.UtcNow;

        locationPropertyValue.IsNew = false;
        locationPropertyValue.IsChanged = false;
        locationPropertyValue.IsDeleted = true;
        locationPropertyValue.UserId = _userId;
        locationPropertyValue.ObservationDateTime = now;

        mutableValueContainer.ValueContainer.Clear();

        InsertOrUpdateLocationPropertyValue(ctx, locationPropertyValue);

        mutableValueContainer.SetPropertyValue(locationPropertyValue);
      }
    }

    /// <summary>
    /// Rejects a record flagged both new and deleted, then looks up the stored row by
    /// LocationPropertyValueId. When no row exists it inserts and demands exactly one affected row.
    /// Otherwise it updates only when the stored value is empty or differs: for example, stored "5"
    /// and new "5" cause no write, while stored "5" and new "6" cause one update that must affect
    /// exactly one row.
    /// </summary>
    private void InsertOrUpdateLocationPropertyValue(DbContext ctx, LocationPropertyValue locationPropertyValue)
    {
      if (locationPropertyValue.IsNew && locationPropertyValue.IsDeleted)
      {
        throw new ApplicationException("invalid location property value (new and deleted)");
      }

      LocationPropertyValue existingValue = ctx.GetLocationPropertyValue(locationPropertyValue.LocationPropertyValueId);

      // Used only for log messages; an unknown property is logged as "[unknown]".
      LocationPropertyViewModel property = _properties.FirstOrDefault(x => x.PropertyId == locationPropertyValue.PropertyId);

      if (existingValue == null)
      {
        // no existing value -> Create
        Log.Debug(m => m("Inserting location property value with id '{0}' and value '{1}'",
           locationPropertyValue.LocationPropertyValueId,
           locationPropertyValue.ToValueString()));

        var rowsinserted = ctx.InsertLocationPropertyValue(locationPropertyValue);

        if (rowsinserted != 1)
        {
          throw new InvalidOperationException("Unable to insert location property value");
        }

        Log.Info(m => m("Inserted location value for property '{0}'.", property?.Name ?? "[unknown]"));
      }
      else
      {
        // an existing value, but we should only update when there is a difference
        IValueContainer existingValueContainer = existingValue;
        IValueContainer newValueContainer = locationPropertyValue;

        if (existingValueContainer.IsEmpty || !existingValueContainer.IsEqualTo(newValueContainer))
        {
          Log.Debug(m => m("Updating location property value with id '{0}'", locationPropertyValue.LocationPropertyValueId));

          var rowsUpdated = ctx.UpdateLocationPropertyValue(locationPropertyValue);

          if (rowsUpdated != 1)
          {
            throw new InvalidOperationException("Unable to update property value");
          }

          Log.Info(m => m("Updated value for property '{0}'.", property?.Name ?? "[unknown]"));
        }
        // else -  the existing value is equal to the new value, we do not need an update
      }
    }

    /// <summary>
    /// Passes the user id as owner filter only when values are user-owned, and null otherwise.
    /// </summary>
    private void LoadLocationPropertyValues()
    {
      LocationPropertyValue[] locationPropertyValues;

      if (_properties == null)
      {
        throw new ApplicationException("Cannot load location property values without properties, call LoadPropertiesForTrial first");
      }

      var propertyIds = _properties.Select(p => p.PropertyId).ToArray();

      using (DbContext ctx = CreateDbContext())
      {
        locationPropertyValues = ctx.GetLocationPropertyValues(_locationId, _locationPropertyValuesAreUserOwned ? _userId : null, propertyIds).ToArray();
      }

      Log.Debug(m => m("LoadLocationPropertyValues[{0}] - found {1} location property values", _locationId, locationPropertyValues.Length));

      // Every property gets a container, and ToDictionary throws if two loaded properties share an
      // id.
      var locationPropertyValuesMap = _properties.ToDictionary(p => p.PropertyId, p => GetMutableValueContainer(p.PropertyId, locationPropertyValues));

      foreach (var tempKeyValuePair in locationPropertyValuesMap)
      {
        var propertyValue = tempKeyValuePair.Value.ValueContainerAsLocationropertyValue();

        Log.Debug(m => m("- property: '{0}', location: '{1}', value: '{2}'", tempKeyValuePair.Key, propertyValue.LocationId, propertyValue.ToValueString()));
      }

      _locationPropertyValuesMap = locationPropertyValuesMap;
    }

    /// <summary>
    /// When several stored values match the property, the first one wins. When none match, a new
    /// unsaved value with a fresh id is wrapped instead.
    /// </summary>
    private MutableValueContainer GetMutableValueContainer(string propertyId, IEnumerable<LocationPropertyValue> locationPropertyValues)
    {
      LocationPropertyValue existingValue = locationPropertyValues.FirstOrDefault(pv => pv.PropertyId == propertyId);

      if (existingValue != null)
      {
        return new MutableValueContainer(existingValue, existingValue.PropertyId);
      }

      var newLocationPropertyValue = CreateNewLocationPropertyValue(propertyId);

      return new MutableValueContainer(newLocationPropertyValue, newLocationPropertyValue.PropertyId);
    }

    /// <summary>
    /// A new GUID string gives the value a unique id; nothing is stored until it is persisted.
    /// </summary>
    private LocationPropertyValue CreateNewLocationPropertyValue(string propertyId)
    {
      return new LocationPropertyValue
      {
        LocationPropertyValueId = Guid.NewGuid().ToString(),
        LocationId = _locationId,
        PropertyId = propertyId,
        UserId = _userId
      };
    }

    private void LoadPropertiesForTrial()
    {
      using (DbContext ctx = CreateDbContext())
      {
        _properties = ctx.GetLocationPropertiesForTrial(_trialId).ToArray();
      }

      // Runs after _properties is set, because the display-name loader reads the properties.
      LoadCodeTableValueDisplayNames();
    }

    /// <summary>
    /// A null or empty id counts as found, with an empty display value. An unknown id returns false
    /// and hands back the id itself as the display value.
    /// </summary>
    public bool TryGetDisplayValueForCodeTableValueId(string codeTableValueId, out string displayValue)
    {
      if (string.IsNullOrEmpty(codeTableValueId))
      {
        displayValue = "";

        return true;
      }

      if (_codeTableValueIdDisplayNameMap.TryGetValue(codeTableValueId, out var dictionaryDisplayValue))
      {
        displayValue = dictionaryDisplayValue;

        return true;
      }

      displayValue = codeTableValueId; // return the id itself -- does not look very nice in the UI

      return false;
    }

    /// <summary>
    /// Each distinct code table id is queried once through GetCodeTableValues. A codetablevalue
    /// property whose constraints are not CodeTableValueConstraints throws, and Add throws if the
    /// same value id appears in two tables.
    /// </summary>
    private void LoadCodeTableValueDisplayNames()
    {
      _codeTableValueIdDisplayNameMap = new Dictionary<string, string>();

      foreach (var codeTableValue in Properties
        .Where(p => p.PropertyTypeId == "codetablevalue")
        .Select(p =>
        {
          var constraints = p.Constraints as CodeTableValueConstraints;

          if (constraints == null)
          {
            throw new ApplicationException("Codetablevalue property without constaint");
          }

          return constraints.CodeTableId;
        })
        .Distinct()
        .ToArray()
        .Select(GetCodeTableValues)
        .SelectMany(codeTablevalues => codeTablevalues))
      {
        _codeTableValueIdDisplayNameMap.Add(codeTableValue.CodeTableValueId, codeTableValue.DisplayName);
      }
    }

    /// <summary>
    /// Opens its own context for each code table and returns its values ordered by Sequence, then
    /// by DisplayName.
    /// </summary>
    private CodeTableValue[] GetCodeTableValues(string codeTableId)
    {
      using (DbContext ctx = CreateDbContext())
      {
        return ctx
          .GetItems<CodeTableValue>(x => x.CodeTableId == codeTableId)
          .OrderBy(x => x.Sequence)
          .ThenBy(x => x.DisplayName)
          .ToArray();
      }
    }

    /// <summary>
    /// One static logger shared by all instances of the class.
    /// </summary>
    private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
  }
}
