/*
 * Navigation among view models inside the IFrame given to Initialize: going forward, optionally
 * with a parameter and a NavigationMode, going back, clearing, and building side shells for a
 * culture.
 */
using System.Globalization;

namespace TelroVo.Kleos.Outlook.Infrastractures
{
    public interface INavigationService
    {
        IViewModel Current { get; }

        bool CanGoBack { get; }

        void Initialize(IFrame frame);

        void NavigateToViewModel<T>() where T : IViewModel;

        void NavigateToViewModel<T, Y>(Y parameter, NavigationMode navigationMode) where T : IViewModel where Y : class;

        T GetSideShellViewModel<T>(CultureInfo cultureInfo) where T : ISideShellViewModel;

        void Back();

        void Clear();
    }
}
