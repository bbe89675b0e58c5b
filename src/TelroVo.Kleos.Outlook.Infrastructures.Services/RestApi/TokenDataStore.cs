/*
 * Forwards each of its four members to the injected state persister unchanged, passing the key as
 * given and, for StoreToken, the token too. It adds no prefix of its own, so a token key must not
 * collide with any other value that persister holds.
 */
using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    /// <summary>
    /// Keeps the users' tokens with the rest of the persisted state.
    /// </summary>
    public class TokenDataStore : ITokenDataStore
    {
        private readonly IStatePersister _statePersister;

        public TokenDataStore(IStatePersister statePersister)
        {
            _statePersister = statePersister;
        }

        public void StoreToken<T>(T token, string key)
        {
            _statePersister.save(token, key);
        }

        public T GetToken<T>(string key)
        {
            return _statePersister.Load<T>(key);
        }

        public void Delete(string key)
        {
            _statePersister.Delete(key);
        }

        public bool ContainKey(string key)
        {
            return _statePersister.ContainKey(key);
        }
    }
}
