/*
 * Contract for saving to the server: storing a mail message, which returns an int, storing a
 * document, and checking by unique id whether a mail is already saved.
 */
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services
{
    public interface IMailService
    {
        Task<int> StoreMailMessage(MailItemInfo mailItem, CancellationToken cancellationToken);
        Task<bool> StoreDocument(AttachmentsInfo dto, CancellationToken cancellationToken);
        Task<bool> CheckMailAlreadySaved(string emailUniqueID, CancellationToken cancellationToken);
    }
}
