using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services
{
    /// <summary>
    /// A configuration server named in the program's configuration.
    /// </summary>
    public class Environment : IKleosEnvironment
    {
        public string Name { get; set; }
        public string Uri { get; set; }
        public bool IsDefault { get; set; }
    }
}
