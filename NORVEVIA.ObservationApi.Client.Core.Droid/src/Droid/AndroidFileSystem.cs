/*
 * Implements the app's file-system interface on Android, using System.IO for file work and
 * Java.IO.File for creating directories. Every write, copy or move first creates any missing
 * parent directories through EnsureDirectoryExists. Moves, copies and deletes then ask the Android
 * media scanner to rescan the affected paths, so media indexes follow the change. Photo cleanup
 * removes a photo and its thumbnail, which share one file name, from the two configured
 * directories.
 */
using System;
using System.IO;
using System.Linq;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Communication;
using Android.Content;
using Android.Media;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core.Droid
{
    public class AndroidFileSystem : NORVEVIA.ObservationApi.Client.Core.Interfaces.IFileSystem
    {
        private readonly Context _context;
        private static readonly ILogger Log = NullLogger.Instance;

        public AndroidFileSystem(Context context)
        {
            // A context is required because every media-scanner call needs it.
            if (context is null) throw new ArgumentNullException("context");

            _context = context;
        }

        public bool FileExists(string path)
        {
            return System.IO.File.Exists(path);
        }

        public bool DirectoryExists(string path)
        {
            return System.IO.Directory.Exists(path);
        }

        public void MoveDirectory(string sourcePath, string destinationPath)
        {
            // Trailing backslashes, forward slashes and spaces are trimmed so that the Replace
            // below matches the enumerated paths.
            string sourcePathWithoutTrailingBackslashOrSpaces = sourcePath.TrimEnd('\\', '/', ' ');
            string destinationPathWithoutTrailingBackslashOrSpaces = destinationPath.TrimEnd('\\', '/', ' ');
            // Only files are enumerated, grouped by their folder, so empty subfolders are not
            // recreated at the destination and disappear with the final delete.
            var folders = System.IO.Directory.EnumerateFiles(sourcePathWithoutTrailingBackslashOrSpaces, "*", SearchOption.AllDirectories)
                .GroupBy(s => Path.GetDirectoryName(s));
            foreach (var folder in folders)
            {
                // Example: source /data/a/ and destination /data/b are trimmed to /data/a and
                // /data/b, so a file in /data/a/x goes to /data/b/x.
                var targetFolder = folder.Key.Replace(sourcePathWithoutTrailingBackslashOrSpaces, destinationPathWithoutTrailingBackslashOrSpaces);
                EnsureDirectoryExists(targetFolder, true);

                foreach (var file in folder)
                {
                    var targetFile = Path.Combine(targetFolder, Path.GetFileName(file));
                    // File.Move throws when the target exists, so an existing target file is
                    // deleted first, which makes the move overwrite it.
                    if (System.IO.File.Exists(targetFile))
                        DeleteFile(targetFile);

                    MoveFile(file, targetFile);
                }
            }
            // Removes the source tree, which by now holds no files, together with its empty
            // subfolders.
            System.IO.Directory.Delete(sourcePathWithoutTrailingBackslashOrSpaces, true);
        }

        public void MoveFile(string sourcePath, string destPath)
        {
            EnsureDirectoryExists(destPath, false);
            System.IO.File.Move(sourcePath, destPath);
            // Both paths are scanned so the old entry is dropped and the new one indexed; the null
            // callbacks mean nothing waits for the scan.
            MediaScannerConnection.ScanFile(_context,
                    new[]
                    {
                        sourcePath,
                        destPath
                    },
                    null,
                    null);
        }

        public void CopyFile(string sourcePath, string destPath, bool overwrite)
        {
            EnsureDirectoryExists(destPath, false);
            // When overwrite is false, an existing destination makes File.Copy throw.
            System.IO.File.Copy(sourcePath, destPath, overwrite);
            MediaScannerConnection.ScanFile(_context,
                    new[]
                    {
                        sourcePath,
                        destPath
                    },
                    null,
                    null);
        }

        public void DeleteFile(string path)
        {
            // File.Delete does not throw for a missing file, and the scan still runs in that case.
            System.IO.File.Delete(path);
            MediaScannerConnection.ScanFile(_context,
                    new[]
                    {
                        path
                    },
                    null,
                    null);
        }

        public void NotifyFileModification(params string[] paths)
        {
            MediaScannerConnection.ScanFile(_context, paths, null, null);
        }

        public string GetAbsolutePath(string path, bool pathIsDirectory)
        {
            // As a side effect, the directory, or for a file path its parent, is created if it is
            // missing.
            var file = new Java.IO.File(path);
            EnsureDirectoryExists(file, pathIsDirectory);
            return file.AbsolutePath;
        }

        public void EnsureDirectoryExists(string path, bool pathIsDirectory)
        {
            EnsureDirectoryExists(new Java.IO.File(path), pathIsDirectory);
        }

        private void EnsureDirectoryExists(Java.IO.File file, bool pathIsDirectory)
        {
            var path = file.AbsolutePath;
            if (!pathIsDirectory)
            {
                // For a file path, only its parent directory is created.
                file = new Java.IO.File(System.IO.Path.GetDirectoryName(path));
            }

            // This check comes first because Mkdirs returns false when the directory already
            // exists, which would otherwise be reported as a failure.
            if (file.Exists())
                return;

            // Mkdirs creates all missing ancestors, so false means creation failed.
            if (!file.Mkdirs())
                throw new ApplicationException(string.Format("Unable to create directory: '{0}'", file.AbsolutePath));
        }

        public void WriteAllBytes(string path, byte[] bytes)
        {
            EnsureDirectoryExists(path, false);
            System.IO.File.WriteAllBytes(path, bytes);
        }

        public void CopyTo(string targetPath, Stream inputStream)
        {
            EnsureDirectoryExists(targetPath, false);
            // File.Create truncates any existing file; copying starts at the input stream's
            // current position, and the input stream is not disposed here.
            using (var fileStream = System.IO.File.Create(targetPath))
            {
                inputStream.CopyTo(fileStream);
            }
        }

        public byte[] ReadAllBytes(string path)
        {
            return System.IO.File.ReadAllBytes(path);
        }

        public void DeletePhotoFiles(IObservationApiSettings settings, Photo photo)
        {
            // Missing files are skipped, so this works for a photo that has no thumbnail.
            DeleteIfExists(Path.Combine(settings.PhotoDirectory, photo.FileName));
            DeleteIfExists(Path.Combine(settings.ThumbnailDirectory, photo.FileName));
        }

        private void DeleteIfExists(string photoPath)
        {
            if (FileExists(photoPath))
            {
                DeleteFile(photoPath);
            }
        }

        public void DeleteDirectoryRecursive(string path)
        {
            // Does nothing when the directory is absent.
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }
    }
}
