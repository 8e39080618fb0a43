namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
    public class GetServiceInformationResult
    {
        private string _errorMessage;

        /// <summary>
        /// Result returned from calling Ping service
        /// </summary>
        public bool Ok { get; set; }

        /// <summary>
        /// Error description. NULL if Result is ok
        /// </summary>
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                // Setting ErrorMessage overwrites Ok: null or empty gives true, and any text gives
                // false. Setting Ok afterwards overrides this again.
                Ok = string.IsNullOrEmpty(_errorMessage);
            }
        }
    }
}
