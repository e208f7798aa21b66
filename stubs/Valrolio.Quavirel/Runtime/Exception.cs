// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): the host's runtime exception and its error status codes.
namespace Valrolio.Quavirel.Runtime
{
    /// <summary>Error status carried by <see cref="Exception"/>.</summary>
    public enum ErrorStatus
    {
        OK = 0,
        NotImplementedYet,
        InvalidInput,
        NullObjectId,
        InvalidObjectId,
        NotOpenForWrite,
        WasErased,
        KeyNotFound,
        DuplicateKey,
        DuplicateRecordName,
        InvalidKey,
        WrongDatabase,
        AlreadyInDb,
        NotInDatabase,
        FileNotFound,
        FilerError,
        NoActiveTransactions,
        InvalidOwnerObject,
        WrongObjectType,
        BadDxfSequence,
        NullExtents,
        NotApplicable,
        OnLockedLayer,
        InvalidIndex,
        OutOfRange,
        DegenerateGeometry,
        NotThatKindOfClass,
        CannotBeErasedByCaller,
    }

    /// <summary>Exception thrown by the host API.</summary>
    public class Exception : System.Exception
    {
        public Exception() : this(ErrorStatus.OK) { }

        public Exception(ErrorStatus errorStatus) : base(errorStatus.ToString())
        {
            ErrorStatus = errorStatus;
        }

        public Exception(ErrorStatus errorStatus, string message) : base(errorStatus + ": " + message)
        {
            ErrorStatus = errorStatus;
        }

        public ErrorStatus ErrorStatus { get; }
    }
}
