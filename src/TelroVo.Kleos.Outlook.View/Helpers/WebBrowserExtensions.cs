/*
 * Exposes the attached Document string so that the HTML a WebBrowser shows can be bound. Each
 * change of the value navigates that browser to the string.
 */
using System.Windows;
using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View.Helpers
{
    /// <summary>
    /// <c>Document</c>: the HTML a <see cref="WebBrowser"/> shows, bindable.
    /// </summary>
    public static class WebBrowserExtensions
    {
        public static readonly DependencyProperty DocumentProperty =
            DependencyProperty.RegisterAttached("Document", typeof(string), typeof(WebBrowserExtensions),
                new UIPropertyMetadata(null, DocumentPropertyChanged));

        public static string GetDocument(DependencyObject element)
        {
            return (string)element.GetValue(DocumentProperty);
        }

        public static void SetDocument(DependencyObject element, string value)
        {
            element.SetValue(DocumentProperty, value);
        }

        public static void DocumentPropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var browser = target as WebBrowser;
            if (browser != null)
            {
                // A null or non-string value shows an empty page. Setting an equal string raises
                // no change, so the page is not reloaded.
                browser.NavigateToString(e.NewValue as string ?? string.Empty);
            }
        }
    }
}
