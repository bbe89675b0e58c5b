/*
 * Contract for signing in and out. Signing in with user name, password and law firm, or on the web
 * with an auto-login flag, yields a WkContext. It also lists the languages and says whether
 * documents may be created.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services
{
    public interface ILoginService
    {
        Task<WkContext> LoginUser(string username, string password, string lawfirm, CancellationToken cancellationToken);
        Task<WkContext> LoginWeb(bool isAutoLogin, CancellationToken cancellationToken);
        Task<object> LogOff(CancellationToken cancellationToken);
        Task<IEnumerable<LanguageInfo>> GetLanguages(CancellationToken cancellationToken);
        Task<bool> IsAutorizedToCreateDocuments(CancellationToken cancellationToken);
    }
}
