/*
 * Hands out DbContext instances for one database file, creating and seeding that file whenever it
 * is missing. The check runs in the constructor and again on every Create, so a file deleted in
 * between is rebuilt before the next context opens it. A new database gets its schema from
 * ddl-script.sql, then one ApplicationInfo row per ApplicationInfoConstants.AutoInsertValues
 * entry, and then the file system is told that the file changed.
 */
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using System;
using System.IO;
using System.Linq;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public class DbContextFactory : IDbContextFactory
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        private readonly string _databasePath;

        private IFileSystem FileSystem { get; }

        public DbContextFactory(IFileSystem fileSystem, string databasePath)
        {
            FileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _databasePath = databasePath;
            EnsureDatabaseExists(databasePath);
        }

        public virtual DbContext Create()
        {
            EnsureDatabaseExists(_databasePath);
            return new DbContext(_databasePath, null);
        }

        public virtual DbContext Create(Action<Photo> deletePhotoFunction)
        {
            EnsureDatabaseExists(_databasePath);
            return new DbContext(_databasePath, deletePhotoFunction);
        }

        private void EnsureDatabaseExists(string databasePath)
        {
            // Path.GetDirectoryName yields null for a null or root path, which cannot hold the
            // database file.
            if (Path.GetDirectoryName(databasePath) == null)
            {
                throw new InvalidOperationException($"unable to determine database path");
            }

            if (!FileSystem.FileExists(databasePath))
            {
                InitializeNewDatabase(databasePath);
            }
        }

        private void InitializeNewDatabase(string databasePath)
        {
            // The seeding context is disposed before the modification notice, so the notice
            // follows the completed writes.
            using (var dbContext = new DbContext(databasePath, null))
            {
                dbContext.ExecuteDBScript("ddl-script.sql", false);
                foreach (var applicationInfo in ApplicationInfoConstants.AutoInsertValues
                        .Select(x => new ApplicationInfo() { Name = x.Key, Value = x.Value }))
                {
                    dbContext.Insert(applicationInfo);
                }
            }

            FileSystem.NotifyFileModification(databasePath);
        }
    }
}
