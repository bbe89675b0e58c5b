using System.Windows;
using System.Windows.Controls;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;

namespace TelroVo.Kleos.Outlook.View
{
    /// <summary>
    /// The template of a template question, by its kind: the resource "BooleanRequest",
    /// "DoubleMultiSelectionRequest", ...; anything else is a billing item ("BillingItem"). Before the
    /// template is picked, the question and the help are made readable ("&lt;br&gt;" a new line,
    /// "&lt;tab&gt;" a space) and an empty answer to a yes/no or a number question gets its default.
    /// </summary>
    public class DataContextTemplateSelector : DataTemplateSelector
    {
        private const string BillingItemKey = "BillingItem";

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var element = container as FrameworkElement;
            if (element == null)
            {
                return null;
            }

            var request = item as IRequestInfoViewModel;
            if (request == null)
            {
                return element.TryFindResource(BillingItemKey) as DataTemplate;
            }

            request.Question = Normalize(request.Question);
            request.Help = Normalize(request.Help);
            if (string.IsNullOrEmpty(request.Answer))
            {
                if (request.InputType == InputType.Boolean)
                {
                    request.Answer = "N";
                }
                else if (request.InputType == InputType.Double)
                {
                    request.Answer = "0.0";
                }
            }

            string key = request.InputType + (request.MultiSelection ? "MultiSelection" : string.Empty) + "Request";
            return element.TryFindResource(key) as DataTemplate;
        }

        private static string Normalize(string text)
        {
            return text?.Replace("<br>", "\n").Replace("<tab>", " ");
        }
    }
}
