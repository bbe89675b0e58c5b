/*
 * Lets a view model react asynchronously when its view loads, unloads or finishes loading data;
 * the dispatcher is kept untyped.
 */
using System.Threading.Tasks;

namespace TelroVo.Kleos.Outlook.Infrastractures
{
    public interface IUserInterfaceObserver
    {
        object Dispatcher { get; set; }

        Task OnLoaded();

        Task OnUnloaded();

        Task OnDataLoaded();
    }
}
