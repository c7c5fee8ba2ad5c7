using System;

namespace Caffeine.Core
{
    /// <summary>
    /// Represents a validation error
    /// </summary>
    [Serializable()]
    public class ValidationError
    {
        #region Properties

        /// <summary>
        /// Error code
        /// </summary>
        public int ErrorCode { get; set; }

        /// <summary>
        /// Brief description of the error
        /// </summary>
        public string ErrorDescription { get; set; }

        /// <summary>
        /// Gets a custom string representation of the validation error
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Returns ErrorDescription unchanged, which may be null. ErrorCode is not part of the
            // text.
            return this.ErrorDescription;
        }

        #endregion
    }
}
