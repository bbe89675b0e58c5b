namespace TelroVo.Kleos.Outlook.Infrastractures.Exception
{
    /// <summary>
    /// The user could not be authenticated or has no right to what was asked.
    /// </summary>
    public class AuthException : InfrastracturesException
    {
        public AuthException(string message) : base(message)
        {
        }

        public AuthException(string message, ErrorCode errorCode) : base(message)
        {
            ErrorCode = errorCode;
        }

        public AuthException(string message, ErrorCode errorCode, System.Exception inner) : base(message, inner)
        {
            ErrorCode = errorCode;
        }

        public ErrorCode ErrorCode { get; }
    }
}
