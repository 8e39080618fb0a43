/*
 * Works out which backend API version string the client should use from the service information
 * stored in the default context's database. CurrentApiVersion reads that information once and
 * keeps the result in a static cache. CheckServiceInformationVersion only reports whether the
 * backend and client share a version. ResetApiVersion empties the cache so that the next read
 * queries the database again.
 */
using System.Collections.Generic;
using System.Linq;

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
	public static class ApiVersions
    {
		public static readonly string V3 = "v3";
		public static readonly string V4 = "v4";

		/// <summary>
		/// A lower Sequence means the version is preferred. Both lookups order by it, so V4 is
		/// picked over V3 when the backend lists both.
		/// </summary>
		public static readonly List<ApiVersion> SupportedApiVersions = new List<ApiVersion>()
		{
			new ApiVersion() { Version = V4, Sequence = 1 },
			new ApiVersion() { Version = V3, Sequence = 2 },
		};
		public class ApiVersion
		{
			public string Version { get; set; }
			public int Sequence { get; set; }
		}

		private static string _apiVersion;

		public static string CurrentApiVersion
		{
			get
			{
				if (string.IsNullOrEmpty(_apiVersion))
				{
					using (var db = ObservationApiContextManager.Instance.GetDefaultContext().DbContextFactory?.Create())
					{
						var serviceInformation = db?.GetServiceInformation();

						if (serviceInformation == null)
						{
							// Nothing is cached on this path, so the next read tries the database
							// again.
							return null;
						}

						if ((serviceInformation.SupportedVersions?.Length ?? 0) == 0)
						{
							// When the backend gives no version list, its single Version is used
							// as it stands, even if SupportedApiVersions does not contain it.
							_apiVersion = serviceInformation.Version;

							return _apiVersion;
						}

						// Example: the backend lists {"v3","v4"}. Ordering puts V4 first, and
						// "v4".Contains("v4") holds, so "v4" is chosen. If nothing matches, null
						// is stored and the next read retries.
						_apiVersion = SupportedApiVersions.OrderBy(a => a.Sequence)
							.Where(version => serviceInformation.SupportedVersions.Any(version.Version.Contains))
							.Select(v => v.Version).FirstOrDefault();

						return _apiVersion;
					}
				}

				return _apiVersion;
			}
		}

		public static bool CheckServiceInformationVersion()
		{
			using (var db = ObservationApiContextManager.Instance.GetDefaultContext().DbContextFactory?.Create())
			{
				if (db == null)
				{
					return false;
				}

				var serviceInformation = db.GetServiceInformation();

				if (serviceInformation == null)
				{
					return false;
				}

				if ((serviceInformation.SupportedVersions?.Length ?? 0) == 0)
				{
					// Unlike the getter, this single-version case needs an exact match against a
					// known version.
					return SupportedApiVersions.Any(v => v.Version == serviceInformation.Version);
				}

				return SupportedApiVersions.OrderBy(a => a.Sequence)
					.Any(version => serviceInformation.SupportedVersions.Any(version.Version.Contains));
			}
		}

		public static void ResetApiVersion()
		{
			_apiVersion = null;
		}
	}
}
