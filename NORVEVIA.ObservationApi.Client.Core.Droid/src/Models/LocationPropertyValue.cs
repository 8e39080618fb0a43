/*
 * Stored observation value for one location property; the value is held in the inherited
 * ValueContainer members alongside the user and owner ids.
 */
using System;
using Newtonsoft.Json;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class LocationPropertyValue : ValueContainer, IDbTable, IHasETag
    {
        private bool _isNew;
        private bool _isDeleted;

        /// <summary>
        /// Order matters: IsNew = true runs while the deleted field is still false, and the later
        /// IsDeleted = false passes the guard.
        /// </summary>
        public LocationPropertyValue()
        {
            IsNew = true;
            IsChanged = false;
            IsDeleted = false;
        }

        public string LocationPropertyValueId { get; set; }
        public string LocationId { get; set; }
        public string PropertyId { get; set; }
        public string UserId { get; set; }
        public string OwnerUserId { get; set; }
        public DateTime ObservationDateTime { get; set; }
        public string ETag { get; set; }
        public bool IsNew
        {
            get => _isNew;
            set
            {
                // Keeps the rule that a value is never both new and deleted, so IsNew must be
                // cleared before IsDeleted can be set to true.
                if (value && IsDeleted)
                {
                    throw new ApplicationException("IsNew = true (while IsDeleted = true)");
                }
                _isNew = value;
            }
        }
        public bool IsChanged { get; set; }
        public bool IsDeleted
        {
            get => _isDeleted;
            set
            {
                if (value && IsNew)
                {
                    throw new ApplicationException("IsDeleted = true (while IsNew = true)");
                }
                _isDeleted = value;
            }
        }

        public string OriginalValueJson { get; set; }

        public override string ToString()
        {
            return $"LocationPropertyValue: '{LocationPropertyValueId}'";
        }
    }
}
