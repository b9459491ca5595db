using System;
using System.ServiceModel;

namespace Evvanor.VR.Entities
{
    /// <summary>
    /// An error of a known kind. The server sends it as a fault whose code is the name of the kind.
    /// </summary>
    public class EvvanorException : Exception
    {
        public EvvanorExceptionType Type { get; private set; }

        public string AdditionalMessage { get; private set; }

        public EvvanorException(EvvanorExceptionType type)
            : base(type.ToString())
        {
            Type = type;
            AdditionalMessage = type.ToString();
        }

        public EvvanorException(EvvanorExceptionType type, Exception innerException)
            : base(type.ToString(), innerException)
        {
            Type = type;
            AdditionalMessage = innerException?.Message;
        }

        public EvvanorException(string message)
            : base(message)
        {
            Type = EvvanorExceptionType.UnknownError;
            AdditionalMessage = message;
        }

        /// <summary>
        /// Reads the kind of error from a fault sent by the server (its code, or its reason where the WCF stack
        /// hands on no code, as Mono's does), or from an EvvanorException.
        /// </summary>
        public static EvvanorExceptionType GetEvvanorExceptionTypeFromFaultException(Exception exception, EvvanorExceptionType defaultType = EvvanorExceptionType.UnknownError)
        {
            if (exception is EvvanorException evvanorException)
            {
                return evvanorException.Type;
            }

            EvvanorExceptionType type;
            var faultException = exception as FaultException;
            if (faultException != null && ((faultException.Code != null && Enum.TryParse(faultException.Code.Name, out type))
                || Enum.TryParse(faultException.Message, out type)))
            {
                return type;
            }

            return defaultType;
        }
    }
}
