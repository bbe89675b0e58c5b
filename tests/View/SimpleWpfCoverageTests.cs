/*
 * Tests several WPF view pieces: HourPicker slot generation and selection, construction of many
 * XAML user controls, two data template selectors, and the Document attached property of
 * WebBrowserExtensions. Every test body runs on an STA thread through RunOnSta, which captures
 * exceptions on the worker thread and rethrows them to the test framework. The HourPicker tests
 * reach the inner ComboBox by its name through GetCombo, so they depend on the control still
 * naming it combo.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Kleos.Outlook.View;
using TelroVo.Kleos.Outlook.View.Controls;
using TelroVo.Kleos.Outlook.View.DataTemplateSelectors;
using TelroVo.Kleos.Outlook.View.Helpers;
using TelroVo.Kleos.Outlook.View.UserControls;
using TelroVo.Kleos.Outlook.View.UserControls.Tutorial;
using TelroVo.Kleos.Outlook.ViewModel;

namespace AddIn_Test_Project.Tests.View
{
    [TestClass]
    [TestCategory("Windows")]
    public class SimpleWpfCoverageTests
    {
        [TestMethod]
        public void HourPicker_PopulatesFullDayAndRaisesSelectionChanged()
        {
            RunOnSta(() =>
            {
                // StartHour 8:15 with 30-minute slices gives a full day of 24 * 60 / 30 = 48
                // slots. The test expects the initial selection to be the first slot not before
                // the start, which is 8:30.
                HourPicker picker = new HourPicker
                {
                    StartHour = new DateTime(2024, 4, 5, 8, 15, 0),
                    MinutesTimeSlice = 30
                };

                ComboBox combo = GetCombo(picker);

                Assert.AreEqual(48, combo.Items.Count);
                Assert.AreEqual(new DateTime(2024, 4, 5, 8, 30, 0), combo.SelectedItem);

                int raised = 0;
                picker.SelectedHourChanged += (sender, args) => raised++;

                // Index 20 is 20 * 30 = 600 minutes after midnight, which is 10:00. The picker
                // should report that as SelectedHour and raise SelectedHourChanged exactly once.
                combo.SelectedIndex = 20;

                Assert.AreEqual(new DateTime(2024, 4, 5, 10, 0, 0), picker.SelectedHour);
                Assert.AreEqual(1, raised);
            });
        }

        [TestMethod]
        public void HourPicker_HidesPreviousHoursAndSelectedHourMovesCombo()
        {
            RunOnSta(() =>
            {
                // With earlier hours hidden and one-hour slices, the slots from 8:00 up to
                // midnight number 24 - 8 = 16, and the first one is 8:00.
                HourPicker picker = new HourPicker
                {
                    HidePreviousHours = true,
                    MinutesTimeSlice = 60,
                    StartHour = new DateTime(2024, 4, 5, 8, 0, 0)
                };

                ComboBox combo = GetCombo(picker);

                Assert.AreEqual(16, combo.Items.Count);
                Assert.AreEqual(new DateTime(2024, 4, 5, 8, 0, 0), combo.Items[0]);

                // Setting 10:30 is expected to move the combo to the next whole slot, 11:00.
                picker.SelectedHour = new DateTime(2024, 4, 5, 10, 30, 0);
                Assert.AreEqual(new DateTime(2024, 4, 5, 11, 0, 0), combo.SelectedItem);

                // A time on the next day has no matching slot, so the combo is expected to keep
                // its previous selection of 11:00.
                picker.SelectedHour = new DateTime(2024, 4, 6, 1, 0, 0);
                Assert.AreEqual(new DateTime(2024, 4, 5, 11, 0, 0), combo.SelectedItem);
            });
        }

        [TestMethod]
        public void SimpleUserControls_ConstructAndPublicPropertiesAreSafe()
        {
            RunOnSta(() =>
            {
                // Checks that the setters accept values and that InnerContent returns the same
                // instance that was assigned.
                CaseChosenByTheUser chosen = new CaseChosenByTheUser();
                TextBlock inner = new TextBlock { Text = "inner" };
                chosen.InnerContent = inner;
                chosen.Visibility = Visibility.Visible;

                Assert.AreSame(inner, chosen.InnerContent);

                DescriptionBilling billing = new DescriptionBilling { Visibility = Visibility.Visible };
                Assert.AreEqual(Visibility.Visible, billing.Visibility);

                BillingItem billingItem = new BillingItem();
                Assert.IsNotNull(billingItem);

                // Invoking an empty action at Render priority from the dispatcher's own thread
                // first runs queued work at that priority or higher, so work triggered by the
                // setters runs before the thread ends.
                Dispatcher.CurrentDispatcher.Invoke(() => { }, DispatcherPriority.Render);
            });
        }

        [TestMethod]
        public void XamlUserControlsWithoutImageResources_ConstructWithDefaultConstructors()
        {
            RunOnSta(() =>
            {
                // Construction alone is the check here. An exception from any default constructor
                // fails the test through RunOnSta.
                FrameworkElement[] controls =
                {
                    new DescriptionBox(),
                    new DescriptionBilling(),
                    new BillingItem(),
                    new MailDescription(),
                    new BillingItemFlat(),
                    new BillingItemTimeBased(),
                    new BillingItemUnitBased(),
                    new BooleanRequestInfo(),
                    new ComboMultiSelectionRequestInfo(),
                    new ComboRequestInfo(),
                    new DateRequestInfo(),
                    new DoubleRequestInfo(),
                    new GridRequestInfo(),
                    new IntegerRequestInfo(),
                    new ListRequestInfo(),
                    new TextRequestInfo(),
                    new TreeMultiSelectionRequestInfo(),
                    new TreeRequestInfo(),
                    new Tutorial(),
                    new TutorialFiling(),
                    new TutorialNewMail(),
                    new TutorialWelcome()
                };

                foreach (FrameworkElement control in controls)
                {
                    Assert.IsNotNull(control);
                    // Setting DataContext to null checks that each control tolerates having no
                    // data context.
                    control.DataContext = null;
                }

                Dispatcher.CurrentDispatcher.Invoke(() => { }, DispatcherPriority.Render);
            });
        }

        [TestMethod]
        public void TemplateSelectorsAndAttachedBrowserDocument_ReturnExpectedValues()
        {
            RunOnSta(() =>
            {
                // DataContextTemplateSelector is expected to return the BillingItem resource of a
                // ContentPresenter container even for a null item. It should return null when the
                // container is a TextBlock without that resource.
                DataTemplate billingTemplate = new DataTemplate();
                ContentPresenter container = new ContentPresenter();
                container.Resources["BillingItem"] = billingTemplate;

                DataContextTemplateSelector selector = new DataContextTemplateSelector();
                Assert.AreSame(billingTemplate, selector.SelectTemplate(null, container));
                Assert.IsNull(selector.SelectTemplate(null, new TextBlock()));

                DataTemplate tutorialTemplate = new DataTemplate();
                ContentPresenter tutorialContainer = new ContentPresenter();
                tutorialContainer.Resources["TutorialWelcome"] = tutorialTemplate;
                // TutorialViewSelector is expected to map EnumTutorial.Welcome to the
                // TutorialWelcome resource on the container, and to return null for a null item.
                TutorialViewSelector tutorialSelector = new TutorialViewSelector();
                Assert.AreSame(tutorialTemplate, tutorialSelector.SelectTemplate(EnumTutorial.Welcome, tutorialContainer));
                Assert.IsNull(tutorialSelector.SelectTemplate(null, tutorialContainer));

                // The attached Document property is set on a plain DependencyObject rather than a
                // WebBrowser. The round trip checks the getter, and the direct
                // DocumentPropertyChanged call passes only if the callback copes with a target
                // that is not a browser.
                DependencyObject browser = new DependencyObject();
                WebBrowserExtensions.SetDocument(browser, "<html></html>");
                Assert.AreEqual("<html></html>", WebBrowserExtensions.GetDocument(browser));
                WebBrowserExtensions.DocumentPropertyChanged(browser, new DependencyPropertyChangedEventArgs(WebBrowserExtensions.DocumentProperty, null, "updated"));
            });
        }

        private static ComboBox GetCombo(HourPicker picker)
        {
            // FindName searches the picker's name scope. A null result means no element named
            // combo is found, and the assert reports that.
            ComboBox combo = picker.FindName("combo") as ComboBox;
            Assert.IsNotNull(combo);
            return combo;
        }

        /// <summary>
        /// Runs the action on a background STA thread and waits up to 15 seconds. Any exception
        /// captured on that thread, including a failed Assert, is rethrown on the test thread; a
        /// timeout fails through Assert.Fail instead.
        /// </summary>
        private static void RunOnSta(Action action)
        {
            Exception captured = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    captured = ex;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            if (!thread.Join(TimeSpan.FromSeconds(15)))
            {
                Assert.Fail("STA test thread timed out.");
            }
            if (captured != null)
            {
                throw captured;
            }
        }
    }
}
