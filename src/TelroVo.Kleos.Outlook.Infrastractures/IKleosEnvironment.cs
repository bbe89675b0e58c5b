namespace TelroVo.Kleos.Outlook.Infrastractures
{
    /// <summary>
    /// A configuration server the user can sign in against.
    /// </summary>
    public interface IKleosEnvironment
    {
        string Name { get; }
        string Uri { get; }
        bool IsDefault { get; }
    }
}
