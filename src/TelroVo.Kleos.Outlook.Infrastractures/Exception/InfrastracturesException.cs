/*
 * Base exception of AuthException, StoreFailedException and the other exceptions shown, with the
 * usual three constructors: none, a message, or a message and inner exception.
 */
namespace TelroVo.Kleos.Outlook.Infrastractures.Exception
{
    public class InfrastracturesException : System.Exception
    {
        public InfrastracturesException()
        {
        }

        public InfrastracturesException(string message) : base(message)
        {
        }

        public InfrastracturesException(string message, System.Exception inner) : base(message, inner)
        {
        }
    }
}
