using System;

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
	/// <summary>
	/// Helper class for keeping track of the current part of a multi-part request and setting metadata in the underlying <see cref="ICreateHttpClient"/> accordingly.
	/// </summary>
	public class MultiPartSessionManager : IDisposable
	{
		private readonly ICreateHttpClient _createHttpClient;
		private readonly string _sessionId;
		private readonly int _totalPartCount;
		public int PartIndex
		{
			get
			{
				return _partIndex;
			}
		}
		public int TotalPartCount
		{
			get
			{
				return this._totalPartCount;
			}
		}

		/// <summary>
		/// Stays -1 until SetPartIndex is called.
		/// </summary>
		private int _partIndex = -1;
		private readonly IHttpClientInitalizer _originalInitializer;


		public MultiPartSessionManager(ICreateHttpClient createHttpClient, string sessionId, int totalPartCount)
		{
			if (createHttpClient == null)
				throw new ArgumentNullException("createHttpClient");

			_createHttpClient = createHttpClient;
			_sessionId = sessionId;
			_totalPartCount = totalPartCount;

			// preserve current initializer so we can restore it when we are done (after Dispose called)
			_originalInitializer = createHttpClient.Initializer;
		}

		/// <summary>
		/// Headers only change on the next GetHttpClient call, which applies the new initializer to
		/// the shared client.
		/// </summary>
		public void SetPartIndex(int partIndex)
		{
			_partIndex = partIndex;
			_createHttpClient.Initializer = new HttpClientInitalizer(_sessionId, _partIndex, _totalPartCount);
		}

		/// <summary>
		/// Restoring the previous initializer means later requests drop the session headers once
		/// GetHttpClient runs it again.
		/// </summary>
		public void Dispose()
		{
			// restore old initializer
			_createHttpClient.Initializer = _originalInitializer;
		}

		public string ProgressStatusText
		{
			get
			{
				// A single-part or empty upload shows no progress suffix; otherwise the suffix
				// looks like " [2/5]".
				if (this.TotalPartCount <= 1)
					return string.Empty;

				return string.Format(" [{0}/{1}]", this.PartIndex, this.TotalPartCount);
			}
		}
	}
}
