using System;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    /// <summary>
    /// The constructor is private, so results come only from the shared Success instance or from
    /// Invalid.
    /// </summary>
    public class ValidateItemResult
    {
        /// <summary>
        /// A single shared instance is used for every valid result. It is safe to share because its
        /// properties are get-only.
        /// </summary>
        public static readonly ValidateItemResult Success = new ValidateItemResult(true, null);

        private ValidateItemResult(bool isValid, string validationMessage)
        {
            IsValid = isValid;
            ValidationMessage = validationMessage;
        }

        public static ValidateItemResult Invalid(string validationMessage)
        {
            // An invalid result must always carry a reason. Null is rejected here.
            if (validationMessage == null) throw new ArgumentNullException("validationMessage");

            return new ValidateItemResult(false, validationMessage);
        }

        /// <summary>
        /// True if the item passed validation
        /// </summary>
        public bool IsValid { get; }

        /// <summary>
        /// Message describing why validation failed. Null if valid
        /// </summary>
        public string ValidationMessage { get; }
    }
}
