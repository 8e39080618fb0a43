/*
 * Wraps file and directory operations behind an interface: existence checks, move, copy, delete,
 * byte reads and writes, copying from a Stream, and recursive directory deletion.
 * EnsureDirectoryExists and GetAbsolutePath take a flag that says whether the path names a
 * directory rather than a file. DeletePhotoFiles receives the settings along with the Photo.
 */
using System.IO;
using NORVEVIA.ObservationApi.Client.Core.Communication;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces
{
    public interface IFileSystem
    {
        bool FileExists(string path);
        bool DirectoryExists(string path);
        void MoveDirectory(string sourcePath, string destinationPath);
        void MoveFile(string sourcePath, string destPath);
        /// <summary>
        /// The overwrite flag decides whether an existing file at the destination may be replaced.
        /// </summary>
        void CopyFile(string sourcePath, string destPath, bool overwrite);
        void DeleteFile(string path);
        /// <summary>
        /// Declared with params, so one call can pass any number of paths, including none.
        /// </summary>
        void NotifyFileModification(params string[] paths);
        void EnsureDirectoryExists(string path, bool pathIsDirectory);
        string GetAbsolutePath(string path, bool pathIsDirectory);
        byte[] ReadAllBytes(string path);
        void WriteAllBytes(string path, byte[] bytes);
        void CopyTo(string path, Stream inputStream);
        void DeletePhotoFiles(IObservationApiSettings settings, Photo photo);
        void DeleteDirectoryRecursive(string path);
    }
}
