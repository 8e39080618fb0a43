using System;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
	/// <summary>
	/// Provides a contract for the view that is used to manage settings. (e.g. the visibility of empty system properties).
	/// </summary>
	public interface ISettingsView
	{
		/// <summary>
		/// Sets the connection settings.
		/// </summary>
		/// <param name="backendUrl">The backend URL.</param>
		/// <param name="apiKey">The API key.</param>
		/// <param name="authorityUrl">The OIDC authority URL.</param>
		void SetConnectionInfo(string backendUrl, string apiKey, string authorityUrl);

		/// <summary>
		/// Sets the connection settings.
		/// </summary>
		/// <param name="timeout">The timeout.</param>
		void SetConnectionSettings(TimeSpan timeout, int maxPropertyValueUploadSize, bool useBiometrics);

		/// <summary>
		/// Sets the version info
		/// </summary>
		/// <param name="appVersion">The app version</param>
		void SetVersionInfo(string appVersion);

		/// <summary>
		/// Sets the observation settings 
		/// </summary>
		/// <param name="propertyColumnWidth">Width of the property view</param>
		/// <param name="openFilterWhenStartObserving">if filter should be opened when starting observing</param>
		/// <param name="autofocusFirstPropertyView">If first property value view should be focused and keyboard opened</param>
		/// <param name="gpsTimeOut">GPS Timeout in seconds</param>
		void SetObservationSettings(int propertyColumnWidth, bool openFilterWhenStartObserving, bool autofocusFirstPropertyView, double gpsTimeOut, bool imageCompressionEnabled,
			bool NoCompressionUntilNextSession, bool downloadContextInformationEnabled, bool useCameraX);

		/// <summary>
		/// Disables the context information setting view.
		/// Disabling means that
		/// - The setting visibility should be forced to false
		/// - The view should not listen anymore for value changes of the settings view
		/// </summary>
		/// <param name="message">Message explaining why the setting is disabled</param>
		void DisableContextInformationSetting(string message);
	}
}
