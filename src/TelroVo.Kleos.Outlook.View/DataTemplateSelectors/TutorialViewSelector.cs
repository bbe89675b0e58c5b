using System;
using System.Windows;
using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View.DataTemplateSelectors
{
    /// <summary>
    /// The template of a tutorial step: the resource "Tutorial" + the step (TutorialWelcome, ...).
    /// </summary>
    public class TutorialViewSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var element = container as FrameworkElement;
            if (!(item is Enum) || element == null)
            {
                return null;
            }
            return element.TryFindResource("Tutorial" + item) as DataTemplate;
        }
    }
}
