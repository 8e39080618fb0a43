using System.IO;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public static class ZipUtility
    {
		/// <summary>
		/// Writes the given files, with no folder paths, into one password-protected archive at
		/// outPathname.
		/// </summary>
		public static void CreateZipFile(string outPathname, string password, params string[] sourceFilePaths)
		{
			FileStream fsOut = File.Create(outPathname);
			var zipStream = new ZipOutputStream(fsOut);

			// Level 3 is a lighter compression setting than the library default.
			zipStream.SetLevel(3); //0-9, 9 being the highest level of compression
			zipStream.Password = password;

			foreach (var sourceFilePath in sourceFilePaths)
			{
				AddFileToZip(sourceFilePath, zipStream);
			}

			// make ZipOutputStream close the underlying stream when it is Closed.
			zipStream.IsStreamOwner = true;
			zipStream.Close();
		}

		private static void AddFileToZip(string filePath, ZipOutputStream zipStream)
		{
			var fi = new FileInfo(filePath);

			// Only the file name is stored, without its directory.
			var entry = new ZipEntry(ZipEntry.CleanName(Path.GetFileName(filePath)));
			entry.DateTime = fi.LastWriteTime;
			// An AES key size of 0 leaves entries under the zip stream's standard password
			// encryption.
			entry.AESKeySize = 0; 
			// The size is set in advance from the file on disk.
			entry.Size = fi.Length;
			zipStream.PutNextEntry(entry);

			var buffer = new byte[4096];
			using (var streamReader = File.OpenRead(filePath))
			{
				StreamUtils.Copy(streamReader, zipStream, buffer);
			}
			zipStream.CloseEntry();
		}
    }
}
