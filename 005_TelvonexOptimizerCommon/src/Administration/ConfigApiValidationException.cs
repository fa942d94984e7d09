/*
 * Turns a failed Configuration API ValidateResult into an exception with a readable message. It
 * also records whether any of the errors was an out-of-range error, so callers can handle that
 * case apart from the rest. The message and the flag are carried through binary serialization,
 * using the same two keys in GetObjectData and in the serialization constructor.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text;
using VideoOS.ConfigurationAPI;

namespace Telvonex.OptimizerCommon.Administration
{
    [Serializable]
    [System.ComponentModel.Localizable(false)]
    public class ConfigApiValidationException : ConfigApiException
    {
        private const string ValidationErrorIdOutOfRange = "ErrorOutOfRange";
        private readonly string message;
        private readonly bool hasOutOfRangeError;

        /// <summary>
        /// This constructor sets neither field, so Message returns null and HasOutOfRangeError
        /// returns false.
        /// </summary>
        public ConfigApiValidationException() : base()
        {
        }

        public ConfigApiValidationException(ValidateResult validateResult)
            : base()
        {
            // True when at least one error has the ErrorTextId "ErrorOutOfRange".
            this.hasOutOfRangeError = validateResult.ErrorResults.Any(e => e.ErrorTextId == ValidationErrorIdOutOfRange);

            StringBuilder errorMessages = new StringBuilder();
            foreach (var error in validateResult.ErrorResults)
            {
                // Looks up the failing property's display name on the validated item. If no
                // property key matches ErrorProperty, the name is empty and the line begins with "
                // could not be validated".
                var displayName = validateResult.ResultItem.Properties.FirstOrDefault(p => p.Key == error.ErrorProperty)?.DisplayName;

                errorMessages.AppendLine(displayName + " could not be validated: " + error.ErrorText);
            }

            // Trim removes the final line break that AppendLine adds.
            this.message = errorMessages.ToString().Trim();
        }

        protected ConfigApiValidationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            // These keys must match the ones written in GetObjectData, or deserialization fails.
            this.hasOutOfRangeError = info.GetBoolean("HasOutOfRangeError");
            this.message = info.GetString("message");
        }

        /// <summary>
        /// Overrides the base message with the joined validation errors, one line per error.
        /// </summary>
        public override string Message
        {
            get { return this.message; }
        }

        public bool HasOutOfRangeError
        {
            get { return this.hasOutOfRangeError; }
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            info.AddValue("HasOutOfRangeError", this.HasOutOfRangeError);
            info.AddValue("message", this.message);

            base.GetObjectData(info, context);
        }
    }
}
