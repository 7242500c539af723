/*
 * Signals a read or write of the Value of a property the accessor could not find; every
 * constructor just forwards to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace AppFrm.Core.PropertyHelpers
{
    [Serializable]
    public class PropertyDoesNotExistsException : Exception
    {
        public PropertyDoesNotExistsException()
        {
        }

        public PropertyDoesNotExistsException(String message)
            : base(message)
        {
        }

        public PropertyDoesNotExistsException(String message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Lets the exception be rebuilt from serialized data.
        /// </summary>
        protected PropertyDoesNotExistsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
