/*
 * Runs the application's startup sequence. It first decides whether to delete the log database,
 * then logs the start. Next it prepares directories, restores and upgrades the database, and
 * relocates pictures. Finally it blocks on the account store migration and logs its result.
 */
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Oidc;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    public class BootstrapperPresenter : PresenterBase, IBootstrapperPresenter
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        public BootstrapperPresenter(string contextId) : base(contextId)
        {

        }

        public virtual void OnCreate()
        {
            // The log database is deleted when the main database file is missing or
            // IsDatabaseVersionSmallerThen(0) returns true.
            var migrateLogDb = false;

            if (ObservationApiContext.FileSystem.FileExists(ObservationApiContext.DatabasePath))
            {
                if (ObservationApiContext.IsDatabaseVersionSmallerThen(0))
                {
                    migrateLogDb = true;
                }
            }
            else
            {
                migrateLogDb = true;
            }

            if (migrateLogDb)
            {
                DeleteLogDb();
            }


            Log.Info(m => m("Starting application..."));

            // Directories are ensured before the database is restored and upgraded, and the
            // picture moves run only after that.
            ObservationApiContext.EnsureAllAppDirectoriesExist();
            ObservationApiContext.RestoreDatabase();
            ObservationApiContext.UpgradeDatabase();
            ObservationApiContext.MoveOldPictureDirectoryToPicturesFolder();
            ObservationApiContext.MovePicturesToPrivateFolderIfNeeded();
            // Result blocks startup until the account migration completes; its boolean outcome is
            // only logged.
            var migrateResult = UserPasswordKeychain.MigrateAllAccountsAsync(ObservationApiContext.Settings).Result;
            Log.Info(m => m("Account store migrated with success: {0}", migrateResult));
        }

        private void DeleteLogDb()
        {
            var path = ObservationApiContext.LogDatabasePath;
            // A missing log database file is skipped, so the deletion is a no-op on a fresh
            // install.
            if (ObservationApiContext.FileSystem.FileExists(path))
            {
                ObservationApiContext.FileSystem.DeleteFile(path);
            }
        }
    }
}
