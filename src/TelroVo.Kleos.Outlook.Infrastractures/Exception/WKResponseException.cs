/*
 * Carries a message and a settable integer ErrorCode, not the ErrorCode enum.
 */
namespace TelroVo.Kleos.Outlook.Infrastractures.Exception
{
    public class WKResponseException : InfrastracturesException
    {
        public WKResponseException(string message) : base(message)
        {
        }

        public int ErrorCode { get; set; }
    }
}
