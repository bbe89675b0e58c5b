namespace TelroVo.Kleos.Outlook.Infrastractures.Exception
{
    /// <summary>
    /// The server could not be reached.
    /// </summary>
    public class InternetConnectionException : InfrastracturesException
    {
        public InternetConnectionException(string message, System.Exception inner) : base(message, inner)
        {
        }
    }
}
