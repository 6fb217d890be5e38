/*
 * Defines an empty serializable exception type: the protected constructor rebuilds it from
 * serialized data, and the public one creates it with no message.
 */
using System;

namespace CrtImplementationDetails
{
    [Serializable]
    internal class OpenMPWithMultipleAppdomainsException : Exception
    {
        protected OpenMPWithMultipleAppdomainsException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
          : base(info, context)
        {
        }

        public OpenMPWithMultipleAppdomainsException() : base()
        {
        }

    }
}
