using NORVEVIA.ObservationApiV3.DataTransferObjects;
using AutoMapper;
using System;
using System.Diagnostics.CodeAnalysis;
using AppMode = NORVEVIA.ObservationApi.Client.Core.Models.AppMode;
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
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Registers every DTO-to-model map on the static Mapper, so it must run once before any
        /// mapping call. Each map pairs a service DTO type with the local model of the same name,
        /// which the aliases above select.
        /// </summary>
        public static void ConfigureMappings()
        {
            Mapper.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.PropertyValueGroup, PropertyValueGroup>();
            Mapper.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.LocationOwner, LocationOwner>();
            Mapper.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.Location, Location>();
            Mapper.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.Trial, Trial>();
            Mapper.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.Sheet, Sheet>();
            Mapper.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.TrialItem, TrialItem>();
            Mapper.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.TrialLocation, TrialLocation>();
            Mapper.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.TrialLocationOwner, TrialLocationOwner>();
            Mapper.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.Item, Item>();
            Mapper.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.ItemPropertyPhoto, ItemPropertyPhoto>();
            Mapper.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.Photo, Photo>();

            Mapper.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.PropertySet, PropertySet>();
            Mapper.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.PropertySetProperty, PropertySetProperty>();
            Mapper.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.Property, Property>();

            Mapper.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.PropertyType, PropertyType>();
            Mapper.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.CodeTable, CodeTable>();
            Mapper.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.CodeTableValue, CodeTableValue>();
            Mapper.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.User, User>();

            // The context information types come from the V4 DTO namespace, not from the base DTO
            // namespace.
            Mapper.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.V4.ContextInformation, ContextInformation>();
            Mapper.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.V4.Header, Header>();
            Mapper.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.V4.ContextInformationHeader, ContextInformationHeader>();
            Mapper.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.V4.ContextInformationItem, ContextInformationItem>();
            Mapper.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.V4.ContextInformationValue, ContextInformationValue>();

            // Constraint maps need their own setup for polymorphism, so they are registered
            // separately.
            RegisterConstraintMappings();
        }

        /// <summary>
        /// Maps the abstract constraints DTO to the concrete model subtype that matches the runtime
        /// source type.
        /// </summary>
        private static void RegisterConstraintMappings()
        {
            // Include sends each DTO subtype to its model subtype. A source with no Include falls
            // back to the base map and yields a plain PropertyConstraints.
            Mapper.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.PropertyConstraints, PropertyConstraints>()
                  .AfterMap((src, dest) =>
                  {
                      // An exact base-type destination means no subtype matched, so mapping fails
                      // loudly rather than returning a constraint without its type-specific
                      // values.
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

            // Each included pair needs its own map too, or the Include has nothing to resolve to.
            Mapper.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.StringConstraints, StringConstraints>();
            Mapper.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.IntegerConstraints, IntegerConstraints>();
            Mapper.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.DecimalConstraints, DecimalConstraints>();
            Mapper.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.DatetimeConstraints, DatetimeConstraints>();
            Mapper.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.GpsConstraints, GpsConstraints>();
            Mapper.CreateMap<NORVEVIA.ObservationApiV3.DataTransferObjects.CodeTableValueConstraints, CodeTableValueConstraints>();
        }
    }
}
