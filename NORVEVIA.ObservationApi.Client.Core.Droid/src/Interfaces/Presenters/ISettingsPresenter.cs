/*
 * Declares the settings presenter contract. The view registers on creation, reads the timeout and
 * compression choices as string-to-string maps, and sends each setting change back through its own
 * update call.
 */
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    public interface ISettingsPresenter
    {
        void OnCreate(ISettingsView view);

        Dictionary<string, string> TimeoutOptions { get; }
        Dictionary<string, string> CompressionOptions { get; }
        
       
        /// <summary>
        /// The connection timeout arrives as text in minutes, while the GPS timeout is passed as
        /// whole seconds.
        /// </summary>
        void UpdateConnectionTimeout(string timeoutInMinutesString);

        void UpdateMaxPropertyValueUploadSize(int uploadSize);
       

        string ShowItemSelectionFilterLabelText { get; }
        string ShowItemSelectionFilterDescriptionLabelText { get; }

        void UpdatePropertyViewWidth(int width);

        void UpdateShowItemFilter(bool enabled);

        void UpdateAutofocusOnFirstProperty(bool enabled);

        void UpdateGpsTimeout(int seconds);

        void UpdateCompressImage(string compressOption);

        void UpdateUseBiometrics(bool enabled);

        void UpdateDownloadContextInformation(bool on);
    }
}
