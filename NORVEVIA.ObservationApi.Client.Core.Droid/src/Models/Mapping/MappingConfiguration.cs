/*
 * Registers AutoMapper's static, process-wide maps from the API's data transfer objects, including
 * the V4 context information types, to the client model types of the same names. Each map relies
 * on AutoMapper's convention of matching members by name. Property constraints are polymorphic: a
 * base map with one Include per concrete constraint type makes a base-typed source produce the
 * matching derived model. A check after mapping throws when no derived map applied.
 * ConfigureMappings has to run before static Mapper.Map calls use these maps.
 */
using NORVEVIA.ObservationApiV3.DataTransferObjects;
using AutoMapper;
using System;
using System.Diagnostics.CodeAnalysis;
using CodeTable = NORVEVIA.ObservationApi.Client.Core.Models.CodeTable;
using CodeTableValue = NORVEVIA.ObservationApi.Client.Core.Models.CodeTableValue;
using ContextInformation = NORVEVIA.ObservationApi.Client.Core.Models.ContextInformation;
using ContextInformationHeader = NORVEVIA.ObservationApi.Client.Core.Models.ContextInformationHeader;
using ContextInformationItem = NORVEVIA.ObservationApi.Client.Core.Models.ContextInformationItem;
using ContextInformationValue = NORVEVIA.ObservationApi.Client.Core.Models.ContextInformationValue;
using DatetimeConstraints = NORVEVIA.ObservationApi.Client.Core.Models.DatetimeConstraints;
using DecimalConstraints = NORVEVIA.ObservationApi.Client.Core.Models.DecimalConstraints;
using GpsConstraints = NORVEVIA.ObservationApi.Client.Core.Models.GpsConstraints;
using Header = NORVEVIA.ObservationApi.Client.Core.Models.Header;
using IntegerConstraints = NORVEVIA.ObservationApi.Client.Core.Models.IntegerConstraints;
using Item = NORVEVIA.ObservationApi.Client.Core.Models.Item;
using Location = NORVEVIA.ObservationApi.Client.Core.Models.Location;
using LocationOwner = NORVEVIA.ObservationApi.Client.Core.Models.LocationOwner;
using Photo = NORVEVIA.ObservationApi.Client.Core.Models.Photo;
using Property = NORVEVIA.ObservationApi.Client.Core.Models.Property;
using PropertyConstraints = NORVEVIA.ObservationApi.Client.Core.Models.PropertyConstraints;
using PropertySet = NORVEVIA.ObservationApi.Client.Core.Models.PropertySet;
using PropertySetProperty = NORVEVIA.ObservationApi.Client.Core.Models.PropertySetProperty;
using PropertyType = NORVEVIA.ObservationApi.Client.Core.Models.PropertyType;
using PropertyValueGroup = NORVEVIA.ObservationApi.Client.Core.Models.PropertyValueGroup;
using Sheet = NORVEVIA.ObservationApi.Client.Core.Models.Sheet;
using StringConstraints = NORVEVIA.ObservationApi.Client.Core.Models.StringConstraints;
using Trial = NORVEVIA.ObservationApi.Client.Core.Models.Trial;
using TrialItem = NORVEVIA.ObservationApi.Client.Core.Models.TrialItem;
using TrialLocation = NORVEVIA.ObservationApi.Client.Core.Models.TrialLocation;
using TrialLocationOwner = NORVEVIA.ObservationApi.Client.Core.Models.TrialLocationOwner;
using User = NORVEVIA.ObservationApi.Client.Core.Models.User;
using NORVEVIA.ObservationApi.Client.Core.Logging;

namespace NORVEVIA.ObservationApi.Client.Core.Models.Mapping

{
    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    public class MappingConfiguration
    {
        /// <summary>
        /// The caller frame seen by GetCurrentClassLogger is this class's static initializer, so
        /// the logger is named after MappingConfiguration. It resolves its factory only on first
        /// use.
        /// </summary>
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Calling this again replaces every earlier map, because the reset clears the whole static
        /// configuration before the new one is built.
        /// </summary>
        public static void ConfigureMappings()
        {
            // Static CreateMap could be called again on a new start in the same process; Initialize
            // refuses a second call unless the static Mapper is reset first.
            Mapper.Reset();
            // The alias using directives make each unqualified destination the client model.
            // Sources are written with their full DTO namespace because both sides share type
            // names.
            Mapper.Initialize(cfg =>
            {
                cfg.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.PropertyValueGroup, PropertyValueGroup>();
                cfg.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.LocationOwner, LocationOwner>();
                cfg.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.Location, Location>();
                cfg.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.Trial, Trial>();
                cfg.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.Sheet, Sheet>();
                cfg.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.TrialItem, TrialItem>();
                cfg.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.TrialLocation, TrialLocation>();
                cfg.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.TrialLocationOwner, TrialLocationOwner>();
                cfg.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.Item, Item>();
                cfg.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.ItemPropertyPhoto, ItemPropertyPhoto>();
                cfg.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.Photo, Photo>();

                cfg.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.PropertySet, PropertySet>();
                cfg.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.PropertySetProperty, PropertySetProperty>();
                cfg.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.Property, Property>();

                cfg.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.PropertyType, PropertyType>();
                cfg.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.CodeTable, CodeTable>();
                cfg.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.CodeTableValue, CodeTableValue>();
                cfg.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.User, User>();

                // The V4 context information DTOs come from a sub-namespace but map to client
                // types imported by alias above, again by member name.
                cfg.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.V4.ContextInformation, ContextInformation>();
                cfg.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.V4.Header, Header>();
                cfg.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.V4.ContextInformationHeader, ContextInformationHeader>();
                cfg.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.V4.ContextInformationItem, ContextInformationItem>();
                cfg.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.V4.ContextInformationValue, ContextInformationValue>();

                // Constraint maps are added to the same configuration expression as the rest, so
                // they become part of the same static mapper.
                RegisterConstraintMappings(cfg);
            });
        }

        /// <summary>
        /// Registers the polymorphic constraint hierarchy: six concrete constraint types, each with
        /// an Include on the base map and its own map.
        /// </summary>
        private static void RegisterConstraintMappings(IMapperConfigurationExpression cfg)
        {
            // When a source typed as the DTO base type is mapped to PropertyConstraints,
            // AutoMapper picks the included pair that matches the source's runtime type. For
            // example, a StringConstraints DTO becomes a StringConstraints model.
            cfg.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.PropertyConstraints, PropertyConstraints>()
                  .AfterMap((src, dest) =>
                  {
                      // A destination of exactly the base type means no Include matched the
                      // source's runtime type. The exception then names that source type instead
                      // of returning a constraint with only base members.
                      if (dest.GetType() == typeof(PropertyConstraints))
                      {
                          throw new InvalidOperationException("Unable to convert '" + src.GetType().FullName + "'");
                      }
                  })
                  .Include<NORVEVIA.ObservationApiV3.DataTransferObjects.StringConstraints, StringConstraints>()
                  .Include<NORVEVIA.ObservationApiV3.DataTransferObjects.IntegerConstraints, IntegerConstraints>()
                  .Include<NORVEVIA.ObservationApiV3.DataTransferObjects.DecimalConstraints, DecimalConstraints>()
                  .Include<NORVEVIA.ObservationApiV3.DataTransferObjects.DatetimeConstraints, DatetimeConstraints>()
                  .Include<NORVEVIA.ObservationApiV3.DataTransferObjects.GpsConstraints, GpsConstraints>()
                  .Include<NORVEVIA.ObservationApiV3.DataTransferObjects.CodeTableValueConstraints, CodeTableValueConstraints>();

            // Include links each pair to the base map; the pair's own CreateMap here defines the
            // derived mapping itself.
            cfg.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.StringConstraints, StringConstraints>();
            cfg.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.IntegerConstraints, IntegerConstraints>();
            cfg.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.DecimalConstraints, DecimalConstraints>();
            cfg.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.DatetimeConstraints, DatetimeConstraints>();
            cfg.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.GpsConstraints, GpsConstraints>();
            cfg.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.CodeTableValueConstraints, CodeTableValueConstraints>();
        }
    }
}
