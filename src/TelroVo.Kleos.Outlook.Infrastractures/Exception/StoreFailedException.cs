/*
 * An InfrastracturesException that carries a message and, when given, the exception that caused
 * it.
 */
namespace TelroVo.Kleos.Outlook.Infrastractures.Exception
{
    public class StoreFailedException : InfrastracturesException
    {
        public StoreFailedException(string message) : base(message)
        {
        }

        public StoreFailedException(string message, System.Exception inner) : base(message, inner)
        {
        }
    }
}
