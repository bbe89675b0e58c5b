/*
 * Checks the custom date-picker control's contract with MSTest, partly by reflecting over its
 * type, dependency-property metadata and private members, and partly by building real instances.
 * Tests that construct a control run their bodies through RunOnSta, which executes them on a
 * dedicated STA thread and rethrows any failure on the runner's thread. Private handlers and
 * RaiseDateChanged are reached through reflection helpers. The template-part fields are filled by
 * hand so the handlers can run without OnApplyTemplate or a visual tree. No test shares an
 * instance with another.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using Microsoft.VisualStudio.TestTools.UnitTesting;

using TelroVo.Kleos.Outlook.View.Controls;

namespace AddIn_Test_Project.Tests.View
{
    /// <summary>
    /// Unit tests for <see cref="DatePickerCustom"/>.
    ///
    /// These tests exercise the public/internal surface of the custom date-picker
    /// control without depending on a full WPF host. Every test that allocates a
    /// real <c>DatePickerCustom</c> runs inside an STA thread (see
    /// <see cref="RunOnSta(Action)"/>) because WPF <c>FrameworkElement</c> instances
    /// must be created on a "dispatcher" thread.
    /// </summary>
    [TestClass]
    [TestCategory("Windows")]
    public class DatePickerCustomTests
    {
        // ---------------------------------------------------------------------
        // Helpers
        // ---------------------------------------------------------------------

        /// <summary>
        /// Runs <paramref name="action"/> on a freshly created STA thread and
        /// joins on it, propagating any exception back to the test runner.
        /// </summary>
        private static void RunOnSta(Action action)
        {
            // Written by the worker thread and read only after Join returns, so the worker's write
            // is visible here; null means the action finished without throwing.
            Exception captured = null;
            var thread = new Thread(() =>
            {
                // Everything is caught here because an unhandled exception on a worker thread
                // would tear down the whole test process instead of failing this one test.
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    captured = ex;
                }
            });
            // Must be set before Start; WPF elements can only be constructed on an STA thread.
            thread.SetApartmentState(ApartmentState.STA);
            // Background, so a hung thread left behind after a timeout does not keep the test
            // process alive.
            thread.IsBackground = true;
            thread.Start();
            // Join returns false if the action is still running after 15 seconds; Assert.Fail then
            // throws, so the capture check below is skipped.
            if (!thread.Join(TimeSpan.FromSeconds(15)))
            {
                Assert.Fail("STA test thread timed out.");
            }
            if (captured != null)
            {
                // Rethrowing on the runner's thread makes MSTest report an AssertFailedException
                // or other error raised inside the action as this test's failure.
                throw captured;
            }
        }

        // ---------------------------------------------------------------------
        // Type-level contract checks (no WPF instantiation needed)
        // ---------------------------------------------------------------------

        [TestMethod]
        public void DatePickerCustom_IsPublicNonSealed_DerivedFromControl()
        {
            Type t = typeof(DatePickerCustom);

            Assert.IsTrue(t.IsClass);
            Assert.IsTrue(t.IsPublic);
            Assert.IsFalse(t.IsAbstract);
            Assert.IsFalse(t.IsSealed);

            // IsAssignableFrom accepts Control itself or any subclass, so this holds whether the
            // control derives directly or through intermediate types.
            Assert.IsTrue(typeof(Control).IsAssignableFrom(t));
        }

        [TestMethod]
        public void DatePickerCustom_HasParameterlessPublicConstructor()
        {
            // GetConstructors without flags returns only public instance constructors, so the
            // count of 1 ignores private or static ones.
            var ctors = typeof(DatePickerCustom).GetConstructors();
            Assert.AreEqual(1, ctors.Length);
            Assert.AreEqual(0, ctors[0].GetParameters().Length);

            // Constructing the control needs the STA thread; the reflection checks above do not.
            RunOnSta(() =>
            {
                var instance = new DatePickerCustom();
                Assert.IsNotNull(instance);
                Assert.IsInstanceOfType(instance, typeof(Control));
            });
        }

        [TestMethod]
        public void StaticConstructor_OverridesDefaultStyleKey_ToOwnType()
        {
            // Force the runtime to execute the control's static constructor on
            // this thread (RuntimeHelpers returns immediately if already run).
            RuntimeHelpers.RunClassConstructor(typeof(DatePickerCustom).TypeHandle);

            // After OverrideMetadata(typeof(DatePickerCustom), new FrameworkPropertyMetadata(typeof(DatePickerCustom))),
            // the DefaultStyleKey default value must be the concrete type so WPF
            // can resolve the ControlTemplate via type-based lookup.
            var dpField = typeof(FrameworkElement).GetField(
                "DefaultStyleKeyProperty",
                BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
            Assert.IsNotNull(dpField);

            // The field is static, so GetValue takes null as its target.
            var dp = (DependencyProperty)dpField.GetValue(null);
            // GetMetadata with a type returns the metadata in effect for that type, including an
            // override registered for it, rather than the FrameworkElement default.
            var metadata = (FrameworkPropertyMetadata)dp.GetMetadata(typeof(DatePickerCustom));
            Assert.IsNotNull(metadata);
            Assert.AreEqual(typeof(DatePickerCustom), metadata.DefaultValue,
                "DefaultStyleKey should be overridden to typeof(DatePickerCustom).");
        }

        // ---------------------------------------------------------------------
        // Dependency property surface
        // ---------------------------------------------------------------------

        [TestMethod]
        public void SelectedDateProperty_Metadata_IsCorrect()
        {
            var dp = DatePickerCustom.SelectedDateProperty;
            Assert.IsNotNull(dp);
            Assert.AreEqual("SelectedDate", dp.Name);
            Assert.AreEqual(typeof(DateTime), dp.PropertyType);
            Assert.AreEqual(typeof(DatePickerCustom), dp.OwnerType);

            // Validate FrameworkPropertyMetadata flags exposed via the dependency property.
            var metadata = dp.GetMetadata(typeof(DatePickerCustom)) as FrameworkPropertyMetadata;
            Assert.IsNotNull(metadata, "SelectedDate metadata should be FrameworkPropertyMetadata.");
            Assert.IsTrue(metadata.BindsTwoWayByDefault,
                "SelectedDate should bind two-way by default.");
            // Only the presence of a callback is checked here; its name and signature are pinned
            // by OnFirstPropertyChanged_HasExpectedSignature.
            Assert.IsNotNull(metadata.PropertyChangedCallback,
                "SelectedDate should declare an OnFirstPropertyChanged callback.");
            Assert.IsInstanceOfType(metadata.DefaultValue, typeof(DateTime));
        }

        [TestMethod]
        public void SelectedDate_OnFreshInstance_IsApproximatelyNow()
        {
            RunOnSta(() =>
            {
                var instance = new DatePickerCustom();
                // Both bounds read DateTime.Now after construction. A default fixed earlier in the
                // same test run still passes as long as it is less than five minutes old.
                Assert.IsTrue(instance.SelectedDate <= DateTime.Now,
                    "Default SelectedDate should not be in the future.");
                Assert.IsTrue((DateTime.Now - instance.SelectedDate) < TimeSpan.FromMinutes(5),
                    "Default SelectedDate should be near 'now' (captured at type init).");
            });
        }

        [TestMethod]
        public void SelectedDate_GetSet_RoundTripsThroughDependencyProperty()
        {
            RunOnSta(() =>
            {
                var instance = new DatePickerCustom();

                // DateTime equality compares ticks and ignores Kind, so the Utc kind does not
                // affect the comparisons below.
                var assigned = new DateTime(2024, 7, 15, 10, 11, 12, DateTimeKind.Utc);
                instance.SelectedDate = assigned;

                Assert.AreEqual(assigned, instance.SelectedDate);
                Assert.AreEqual(assigned, (DateTime)instance.GetValue(DatePickerCustom.SelectedDateProperty));

                // Setting via SetValue should also be visible through the typed property.
                var viaSetValue = new DateTime(1999, 12, 31);
                // SetValue bypasses the typed setter, so the next assertion checks that the getter
                // reads from the dependency-property store.
                instance.SetValue(DatePickerCustom.SelectedDateProperty, viaSetValue);
                Assert.AreEqual(viaSetValue, instance.SelectedDate);
            });
        }

        [TestMethod]
        public void SelectedDate_Setter_DoesNotThrow_WhenTextBlockIsNull()
        {
            // OnApplyTemplate has not run on this instance, so _textBlockDateTime
            // is still null and the setter must handle that gracefully.
            RunOnSta(() =>
            {
                var instance = new DatePickerCustom();
                // The value carries a time part (03:04:05), so the assertion also shows that the
                // setter keeps the time and does not truncate to the date.
                instance.SelectedDate = new DateTime(2030, 1, 2, 3, 4, 5);

                Assert.AreEqual(new DateTime(2030, 1, 2, 3, 4, 5), instance.SelectedDate);
            });
        }

        [TestMethod]
        public void SelectedDate_AcceptsBoundaryValues()
        {
            RunOnSta(() =>
            {
                var instance = new DatePickerCustom();

                // The extremes confirm that the property keeps values at both ends of the DateTime
                // range unchanged, with no coercion.
                instance.SelectedDate = DateTime.MinValue;
                Assert.AreEqual(DateTime.MinValue, instance.SelectedDate);

                instance.SelectedDate = DateTime.MaxValue;
                Assert.AreEqual(DateTime.MaxValue, instance.SelectedDate);
            });
        }

        [TestMethod]
        public void OnFirstPropertyChanged_CopiesNewValueBackToSelectedDate()
        {
            // Assigning through SetValue must be reflected immediately through the
            // typed property.
            RunOnSta(() =>
            {
                var instance = new DatePickerCustom();
                var viaSetValue = new DateTime(2025, 3, 14);

                // The value goes in only through SetValue, so the typed property must reflect it
                // without the CLR setter ever running.
                instance.SetValue(DatePickerCustom.SelectedDateProperty, viaSetValue);

                Assert.AreEqual(viaSetValue, instance.SelectedDate);
            });
        }

        [TestMethod]
        public void OnFirstPropertyChanged_HasExpectedSignature()
        {
            // NonPublic|Static matches a private static method declared on the control type.
            var method = typeof(DatePickerCustom).GetMethod(
                "OnFirstPropertyChanged",
                BindingFlags.Static | BindingFlags.NonPublic);
            Assert.IsNotNull(method, "Expected private static OnFirstPropertyChanged callback.");
            Assert.AreEqual(typeof(void), method.ReturnType);

            // CollectionAssert.AreEqual compares element by element in order, so swapped parameter
            // types would fail.
            CollectionAssert.AreEqual(
                new[] { typeof(DependencyObject), typeof(DependencyPropertyChangedEventArgs) },
                method.GetParameters().Select(p => p.ParameterType).ToArray());
        }

        // ---------------------------------------------------------------------
        // Routed event surface
        // ---------------------------------------------------------------------

        [TestMethod]
        public void DateChanged_RoutedEvent_RegisteredWithExpectedMetadata()
        {
            // The static field is named DateChanged while the registered event name is
            // SelectedDateChanged; the test checks each name separately.
            var routedEvent = DatePickerCustom.DateChanged;
            Assert.IsNotNull(routedEvent);
            Assert.AreEqual("SelectedDateChanged", routedEvent.Name);
            // Bubble routing lets ancestors in the element tree receive the event after the
            // control's own handlers.
            Assert.AreEqual(RoutingStrategy.Bubble, routedEvent.RoutingStrategy);
            Assert.AreEqual(typeof(RoutedEventHandler), routedEvent.HandlerType);
            Assert.AreEqual(typeof(DatePickerCustom), routedEvent.OwnerType);
        }

        [TestMethod]
        public void SelectedDateChanged_CLREventAccessors_AddAndRemoveHandlers()
        {
            // The CLR event accessors wrap the routed event. Confirm that:
            //   1. A handler added via the typed event fires when RaiseDateChanged()
            //      is invoked.
            //   2. Removing the handler halts subsequent raises.
            RunOnSta(() =>
            {
                var instance = new DatePickerCustom();

                int callCount = 0;
                RoutedEventHandler handler = (sender, e) => callCount++;

                instance.SelectedDateChanged += handler;

                // Raised through reflection because RaiseDateChanged is private; the first raise
                // proves the add accessor attached the handler to the routed event.
                InvokeRaiseDateChanged(instance);

                Assert.AreEqual(1, callCount);

                instance.SelectedDateChanged -= handler;

                // The count staying at 1 after this raise proves the remove accessor detached the
                // handler.
                InvokeRaiseDateChanged(instance);

                Assert.AreEqual(1, callCount, "Remove should detach the handler.");
            });
        }

        [TestMethod]
        public void RaiseDateChanged_RaisesEventWithExpectedSourceAndKey()
        {
            RunOnSta(() =>
            {
                var instance = new DatePickerCustom();

                RoutedEventArgs received = null;
                object sender = null;
                instance.SelectedDateChanged += (s, e) =>
                {
                    sender = s;
                    received = e;
                };

                InvokeRaiseDateChanged(instance);

                Assert.IsNotNull(received);
                Assert.AreSame(DatePickerCustom.DateChanged, received.RoutedEvent);
                // Source and sender both being the instance show that the event is raised on the
                // control itself, not on one of its template parts.
                Assert.AreSame(instance, received.Source);
                Assert.AreSame(instance, sender);
            });
        }

        [TestMethod]
        public void RaiseDateChanged_FiresAllRegisteredHandlers()
        {
            RunOnSta(() =>
            {
                var instance = new DatePickerCustom();

                int firstCounter = 0;
                int secondCounter = 0;

                instance.SelectedDateChanged += (s, e) => firstCounter++;
                instance.SelectedDateChanged += (s, e) => secondCounter++;

                // Two handlers and two raises: each handler runs once per raise, so each counter
                // ends at 2.
                InvokeRaiseDateChanged(instance);
                InvokeRaiseDateChanged(instance);

                Assert.AreEqual(2, firstCounter);
                Assert.AreEqual(2, secondCounter);
            });
        }

        [TestMethod]
        public void SelectedDate_Setter_DoesNotRaiseSelectedDateChanged()
        {
            // Changing the value from outside the control must not raise the
            // SelectedDateChanged event.
            RunOnSta(() =>
            {
                var instance = new DatePickerCustom();
                int counter = 0;
                instance.SelectedDateChanged += (s, e) => counter++;

                // Both the typed setter and SetValue are tried because they are separate paths
                // into the property, and neither may raise the event.
                instance.SelectedDate = new DateTime(2026, 5, 1);
                instance.SetValue(DatePickerCustom.SelectedDateProperty, new DateTime(2026, 5, 2));

                Assert.AreEqual(0, counter,
                    "SelectedDateChanged should only be raised through the Calendar selection path.");
            });
        }

        // ---------------------------------------------------------------------
        // Private method invocation helpers
        // ---------------------------------------------------------------------

        private static void InvokeRaiseDateChanged(DatePickerCustom instance)
        {
            // The method is looked up again on each call, and its shape is asserted before
            // invoking so that a renamed or reshaped method fails with a clear message.
            var method = typeof(DatePickerCustom).GetMethod(
                "RaiseDateChanged",
                BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.IsNotNull(method, "Expected private void RaiseDateChanged().");
            Assert.AreEqual(typeof(void), method.ReturnType);
            Assert.AreEqual(0, method.GetParameters().Length);

            // A null argument array matches a parameterless method; an exception thrown inside
            // RaiseDateChanged arrives wrapped in TargetInvocationException.
            method.Invoke(instance, null);
        }

        [TestMethod]
        public void PrivateFields_DeclaredWithExpectedTypes()
        {
            // The private template-part fields are part of the *implicit* contract with
            // XAML templates: if their names or types drift, OnApplyTemplate breaks.
            var expected = new[]
            {
                ("_buttonCalendar", "Button"),
                ("_buttonActualDay", "Button"),
                ("_calendar", "Calendar"),
                ("_textBlockDateTime", "TextBlock"),
                ("_popupCalendar", "Popup"),
            };

            // Tuple deconstruction pairs each field name with the simple name of its expected
            // type.
            foreach (var (fieldName, expectedTypeName) in expected)
            {
                var field = typeof(DatePickerCustom).GetField(
                    fieldName,
                    BindingFlags.Instance | BindingFlags.NonPublic);

                Assert.IsNotNull(field, $"Expected private instance field '{fieldName}'.");
                // Only the simple type name is compared, so the namespace of the field's type is
                // not checked.
                Assert.AreEqual(expectedTypeName, field.FieldType.Name);
            }
        }

        [TestMethod]
        public void PrivateFields_DefaultToNull_OnFreshInstance()
        {
            RunOnSta(() =>
            {
                var instance = new DatePickerCustom();

                var fieldNames = new[]
                {
                    "_buttonCalendar",
                    "_buttonActualDay",
                    "_calendar",
                    "_textBlockDateTime",
                    "_popupCalendar",
                };

                foreach (var fieldName in fieldNames)
                {
                    var field = typeof(DatePickerCustom).GetField(
                        fieldName,
                        BindingFlags.Instance | BindingFlags.NonPublic);

                    // A fresh instance has had no template applied, so every part field is
                    // expected to still hold null.
                    Assert.IsNull(field.GetValue(instance),
                        $"Field '{fieldName}' should be null until OnApplyTemplate runs.");
                }
            });
        }

        [TestMethod]
        public void OnApplyTemplate_IsPublicVirtualOverride_NoArgs()
        {
            // With Public|Instance, GetMethod returns the most-derived public OnApplyTemplate, so
            // DeclaringType shows which class supplies the body.
            var method = typeof(DatePickerCustom).GetMethod(
                "OnApplyTemplate",
                BindingFlags.Public | BindingFlags.Instance);

            Assert.IsNotNull(method);
            Assert.AreEqual(typeof(void), method.ReturnType);
            Assert.AreEqual(0, method.GetParameters().Length);

            Assert.AreEqual(typeof(DatePickerCustom), method.DeclaringType,
                "OnApplyTemplate should be overridden in DatePickerCustom.");
            // IsVirtual rules out a non-virtual method that merely hides the base one under the
            // same name.
            Assert.IsTrue(method.IsVirtual);
        }

        [TestMethod]
        public void PrivateEventHandlers_HaveExpectedShapes()
        {
            // A silent rename of these handlers would go unnoticed at compile time,
            // so pin their signatures defensively.
            var expected = new[]
            {
                ("Changed_SelectedDate", typeof(void), 2),
                ("Click_ButtonActualDay", typeof(void), 2),
                ("LostFocusButton", typeof(void), 2),
                ("Click_ButtonCalendar", typeof(void), 2),
                ("RaiseDateChanged", typeof(void), 0),
            };

            // Each tuple gives a name, a return type and a parameter count. Parameter types are
            // not compared here, unlike the OnFirstPropertyChanged check.
            foreach (var (name, returnType, parameterCount) in expected)
            {
                var method = typeof(DatePickerCustom).GetMethod(
                    name,
                    BindingFlags.Instance | BindingFlags.NonPublic);

                Assert.IsNotNull(method, $"Expected private instance method '{name}'.");
                Assert.AreEqual(returnType, method.ReturnType,
                    $"Method '{name}' should return {returnType.Name}.");
                Assert.AreEqual(parameterCount, method.GetParameters().Length,
                    $"Method '{name}' should take {parameterCount} parameter(s).");
            }
        }

        [TestMethod]
        public void PrivateTemplateHandlers_UpdateCalendarPopupTextAndRaiseEvent()
        {
            RunOnSta(() =>
            {
                var instance = new DatePickerCustom();
                var calendar = new Calendar();
                var popup = new Popup();
                var textBlock = new TextBlock();

                // Filling the part fields by reflection lets the handlers run on an instance whose
                // template was never applied and that is never shown.
                SetPrivate(instance, "_calendar", calendar);
                SetPrivate(instance, "_popupCalendar", popup);
                SetPrivate(instance, "_textBlockDateTime", textBlock);
                SetPrivate(instance, "_buttonCalendar", new Button());
                SetPrivate(instance, "_buttonActualDay", new Button());

                int raised = 0;
                instance.SelectedDateChanged += (s, e) => raised++;

                // The popup starts closed so the calendar button's click can be seen opening it.
                popup.IsOpen = false;
                InvokePrivate(instance, "Click_ButtonCalendar", new Button(), new RoutedEventArgs());
                Assert.IsTrue(popup.IsOpen);

                // Losing focus is expected to close the popup opened in the previous step.
                InvokePrivate(instance, "LostFocusButton", textBlock, new RoutedEventArgs());
                Assert.IsFalse(popup.IsOpen);

                // Today's button is expected to put a value into the calendar's selection and to
                // leave the popup open.
                InvokePrivate(instance, "Click_ButtonActualDay", new Button(), new RoutedEventArgs());
                var todayFromCalendar = calendar.SelectedDate;
                Assert.IsTrue(todayFromCalendar.HasValue);
                Assert.IsTrue(popup.IsOpen);

                var pickedDate = new DateTime(2026, 5, 18);
                // The date is midnight on the picked day, so equality with SelectedDate holds as
                // long as the handler copies the value unchanged.
                calendar.SelectedDate = pickedDate;
                // The event args are null, so the handler is expected to work from the calendar's
                // SelectedDate alone.
                InvokePrivate(instance, "Changed_SelectedDate", calendar, null);

                Assert.AreEqual(pickedDate, instance.SelectedDate);
                // ToShortDateString uses the current thread's culture, and both sides are
                // formatted on this same thread, giving for example 5/18/2026 under en-US.
                Assert.AreEqual(pickedDate.ToShortDateString(), textBlock.Text);
                Assert.IsFalse(popup.IsOpen);
                // Exactly one raise across the four handler calls so far, which is the one from
                // the date-change step.
                Assert.AreEqual(1, raised);

                // Clearing the selection and reopening the popup exercises the empty-selection
                // branch: the popup still closes, but no event fires and the count stays at one.
                calendar.SelectedDate = null;
                popup.IsOpen = true;
                InvokePrivate(instance, "Changed_SelectedDate", calendar, null);
                Assert.IsFalse(popup.IsOpen);
                Assert.AreEqual(1, raised);
            });
        }

        private static void SetPrivate(object instance, string fieldName, object value)
        {
            // GetType returns the runtime type, so only fields declared on that exact type are
            // found; every instance passed here is a DatePickerCustom.
            instance.GetType()
                .GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(instance, value);
        }

        /// <summary>
        /// Locates a private instance method by name on the instance's runtime type and invokes it
        /// with the supplied arguments.
        /// </summary>
        private static object InvokePrivate(object instance, string methodName, params object[] args)
        {
            // params packs the trailing arguments into an array; a trailing null yields a
            // two-element array with a null entry, not a null array.
            var method = instance.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic);
            // Invoke returns null for void methods, which covers every handler these tests call.
            return method.Invoke(instance, args);
        }
    }
}
