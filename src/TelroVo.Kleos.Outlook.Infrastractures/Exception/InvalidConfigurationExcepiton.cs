namespace TelroVo.Kleos.Outlook.Infrastractures.Exception
{
    /// <summary>
    /// The configuration of the firm's servers could not be read.
    /// </summary>
    public class InvalidConfigurationExcepiton : InfrastracturesException
    {
        public InvalidConfigurationExcepiton(string message, System.Exception inner) : base(message, inner)
        {
        }
    }
}
