/*
 * Read-only key fields for a property value group: optional start and end times, plus trial,
 * location, user and reference strings.
 */
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public interface IPropertyValueGroupBusinessKey
    {
        DateTime? StartDateTime { get; }

        DateTime? EndDateTime { get; }

        string TrialId { get; }

        string LocationId { get; }

        string UserId { get; }

        string Reference { get; }
    }
}
