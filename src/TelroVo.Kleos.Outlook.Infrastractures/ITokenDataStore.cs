/*
 * Stores, reads, deletes and checks for tokens of any type, each under a string key.
 */
namespace TelroVo.Kleos.Outlook.Infrastractures
{
    public interface ITokenDataStore
    {
        void StoreToken<T>(T token, string key);
        T GetToken<T>(string key);
        void Delete(string key);
        bool ContainKey(string key);
    }
}
