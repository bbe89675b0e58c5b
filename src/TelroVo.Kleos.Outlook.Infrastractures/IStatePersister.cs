namespace TelroVo.Kleos.Outlook.Infrastractures
{
    /// <summary>
    /// Keeps objects between sessions under a key.
    /// </summary>
    public interface IStatePersister
    {
        void save<T>(T objectTopersist, string key);
        T Load<T>(string key);
        void Delete();
        void Delete(string key);
        bool ContainKey(string key);
    }
}
