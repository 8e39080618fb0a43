/*
 * Creates DbContext instances, with an overload that also takes an Action<Photo> for deleting
 * photos.
 */
using System;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public interface IDbContextFactory
    {
        DbContext Create();
        DbContext Create(Action<Photo> deletePhotosFunction);
    }
}
