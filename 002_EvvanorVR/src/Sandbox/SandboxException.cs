/*
 * Defines the exception types that sandbox code throws, each tied to one EvvanorExceptionType, so
 * a caller can catch SandboxException or EvvanorException and branch on the type. All but one of
 * the subclasses take no arguments and pass a fixed enum value to the base.
 * FunctionNotAvailableInSandboxModeException instead passes a fixed string to the base.
 */
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.Business.Sandbox
{
    public class InvalidIdSandboxException : SandboxException
    {
        public InvalidIdSandboxException() : base(EvvanorExceptionType.InvalidId)
        {
        }
    }

    public class LoginInUseSandboxException : SandboxException
    {
        public LoginInUseSandboxException() : base(EvvanorExceptionType.LoginInUse)
        {
        }
    }

    public class IdInUseSandboxException : SandboxException
    {
        public IdInUseSandboxException() : base(EvvanorExceptionType.IdInUse)
        {
        }
    }

    public class NewPasswordMatchesOldPasswordSandboxException : SandboxException
    {
        public NewPasswordMatchesOldPasswordSandboxException() : base(EvvanorExceptionType
            .NewPasswordMatchesOldPassword)
        {
        }
    }

    public class InvalidDatesSandboxException : SandboxException
    {
        public InvalidDatesSandboxException() : base(EvvanorExceptionType.InvalidDates)
        {
        }
    }

    public class EntityDoesntExistSandboxException : SandboxException
    {
        public EntityDoesntExistSandboxException() : base(EvvanorExceptionType.EntityDoesntExist)
        {
        }
    }

    public class DatabaseErrorSandboxException : SandboxException
    {
        public DatabaseErrorSandboxException() : base(EvvanorExceptionType.DatabaseError)
        {
        }
    }

    public class ConnectionExistsSandboxException : SandboxException
    {
        public ConnectionExistsSandboxException() : base(EvvanorExceptionType.ConnectionExists)
        {
        }
    }

    /// <summary>
    /// Goes through the string overload of SandboxException, so this exception carries a fixed
    /// message text and sets no EvvanorExceptionType of its own.
    /// </summary>
    public class FunctionNotAvailableInSandboxModeException : SandboxException
    {
        public FunctionNotAvailableInSandboxModeException() : base("functionIsNotAvailableInSandboxMode")
        {
        }
    }

    /// <summary>
    /// Common base for every sandbox exception above; its two constructors forward to the matching
    /// enum and string overloads of EvvanorException.
    /// </summary>
    public class SandboxException : EvvanorException
    {
        public SandboxException(EvvanorExceptionType type) : base(type)
        {
        }

        public SandboxException(string message) : base(message)
        {
        }
    }
}
