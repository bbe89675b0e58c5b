using System.Collections.Generic;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services
{
    /// <summary>
    /// A service that keeps answers of the server in a cache, in groups it can drop.
    /// </summary>
    public interface ICacheAbleService
    {
        IEnumerable<CacheAccessoKeyStorage> Keys { get; }
        void RemoveEntryFromChache(string groupName);
        void Invalidate();
    }
}
