/*
 * Contract for reading option values as strings, one key at a time or several keys at once into a
 * string dictionary.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services
{
    public interface IOptionService
    {
        Task<string> GetOptionValueByKey(string optionKey, CancellationToken cancellationToken);
        Task<IDictionary<string, string>> GetOptionsValueByKeys(IList<string> optionKeys, CancellationToken cancellationToken);
    }
}
