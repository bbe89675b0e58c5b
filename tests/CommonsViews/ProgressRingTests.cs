using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using TelroVo.Kleos.Outlook.Commons.Views.Controls;

namespace AddIn_Test_Project.Tests.CommonsViews
{
    /// <summary>
    /// Unit tests for the <see cref="ProgressRing"/> control.
    /// These tests only exercise pure control logic without spinning up
    /// any parent control or service.
    /// </summary>
    [TestClass]
    [TestCategory("Windows")]
    public class ProgressRingTests
    {
        /// <summary>
        /// Runs the action on a new STA thread and rethrows its exception on the caller, so
        /// assertion failures raised inside still fail the test.
        /// </summary>
        private static void RunOnSta(Action action)
        {
            // WPF controls must be created on an STA thread.
            Exception captured = null;
            // The exception is captured rather than left to escape, because an unhandled exception
            // on a worker thread would end the process instead of failing this test.
            var thread = new Thread(() =>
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
            // The apartment state has to be set before Start; a WPF control created on an MTA
            // thread throws in its constructor.
            thread.SetApartmentState(ApartmentState.STA);
            // As a background thread, a hung action cannot keep the test host alive once the run
            // ends.
            thread.IsBackground = true;
            thread.Start();

            // A bounded join turns a deadlock into a test failure instead of a stalled run. On
            // timeout, Assert.Fail throws here, so the captured check below is never reached.
            if (!thread.Join(TimeSpan.FromSeconds(20)))
            {
                Assert.Fail("STA test thread timed out.");
            }

            if (captured != null)
            {
                // Rethrowing from here resets the stack trace to this method, so the original
                // frames are only in the message of the assertion.
                throw captured;
            }
        }

        [TestMethod]
        public void ProgressRing_DerivesFromControl()
        {
            Assert.IsTrue(typeof(System.Windows.Controls.Control).IsAssignableFrom(typeof(ProgressRing)));
        }

        [TestMethod]
        public void ProgressRing_HasExpectedDependencyProperties()
        {
            // All 6 DPs must be exposed as public static fields.
            string[] expectedDpNames =
            {
                "BindableWidthProperty",
                "IsActiveProperty",
                "IsLargeProperty",
                "MaxSideLengthProperty",
                "EllipseDiameterProperty",
                "EllipseOffsetProperty",
            };

            Type controlType = typeof(ProgressRing);
            foreach (string dpName in expectedDpNames)
            {
                // Only public static fields are matched, so a DP kept private, or exposed only as
                // a property, fails this test.
                FieldInfo field = controlType.GetField(dpName, BindingFlags.Public | BindingFlags.Static);
                Assert.IsNotNull(field, $"Expected static DependencyProperty field '{dpName}'.");
                Assert.AreEqual(typeof(DependencyProperty), field.FieldType);

                var value = field.GetValue(null);
                Assert.IsNotNull(value, $"DP '{dpName}' should be initialized.");
            }
        }

        [TestMethod]
        public void ProgressRing_DeclaresExpectedTemplateVisualStates()
        {
            // The template's visual states must be declared on the class.
            TemplateVisualStateAttribute[] attributes = Attribute
                .GetCustomAttributes(typeof(ProgressRing), typeof(TemplateVisualStateAttribute), inherit: false)
                .Cast<TemplateVisualStateAttribute>()
                .ToArray();

            // An exact count, so a fifth declared state also fails, even when the four expected
            // pairs are all present.
            Assert.AreEqual(4, attributes.Length, "Expected exactly 4 TemplateVisualState attributes.");

            (string StateName, string GroupName)[] expected =
            {
                ("Large",    "SizeStates"),
                ("Small",    "SizeStates"),
                ("Inactive", "ActiveStates"),
                ("Active",   "ActiveStates"),
            };

            foreach (var expected_item in expected)
            {
                // Name and group must match on the same attribute; a state declared under the
                // wrong group fails here.
                Assert.IsTrue(
                    attributes.Any(a => a.Name == expected_item.StateName && a.GroupName == expected_item.GroupName),
                    $"Expected TemplateVisualState(Name=\"{expected_item.StateName}\", GroupName=\"{expected_item.GroupName}\").");
            }
        }

        [TestMethod]
        public void ProgressRing_HasParameterlessPublicConstructor()
        {
            // Must be safe to instantiate without a parent / resource context.
            RunOnSta(() =>
            {
                var ring = new ProgressRing();
                Assert.IsNotNull(ring);
            });
        }

        [TestMethod]
        public void IsActiveProperty_HasTwoWayBindingDefault()
        {
            // IsActive is bindable so consumers can drive it from a view-model.
            var metadata = ProgressRing.IsActiveProperty.GetMetadata(typeof(ProgressRing)) as FrameworkPropertyMetadata;
            Assert.IsNotNull(metadata);
            // Without two-way default binding, a view-model bound to IsActive would not see
            // changes made by the control unless the binding set Mode=TwoWay.
            Assert.IsTrue(metadata.BindsTwoWayByDefault, "IsActive should bind two-way by default.");
        }

        [TestMethod]
        public void IsLargeProperty_HasDefaultValueTrue()
        {
            PropertyMetadata metadata = ProgressRing.IsLargeProperty.GetMetadata(typeof(ProgressRing));
            Assert.AreEqual(true, metadata.DefaultValue);
        }

        [TestMethod]
        public void IsActiveProperty_HasDefaultValueFalse()
        {
            PropertyMetadata metadata = ProgressRing.IsActiveProperty.GetMetadata(typeof(ProgressRing));
            Assert.AreEqual(false, metadata.DefaultValue);
        }

        [TestMethod]
        public void NumericProperties_DefaultToZero()
        {
            Assert.AreEqual(0.0, ProgressRing.BindableWidthProperty.GetMetadata(typeof(ProgressRing)).DefaultValue);
            Assert.AreEqual(0.0, ProgressRing.MaxSideLengthProperty.GetMetadata(typeof(ProgressRing)).DefaultValue);
            Assert.AreEqual(0.0, ProgressRing.EllipseDiameterProperty.GetMetadata(typeof(ProgressRing)).DefaultValue);
            // The offset DP holds a Thickness, so its default is compared with an all-zero
            // Thickness rather than 0.0.
            Assert.AreEqual(default(Thickness), ProgressRing.EllipseOffsetProperty.GetMetadata(typeof(ProgressRing)).DefaultValue);
        }

        [TestMethod]
        public void Defaults_OnFreshInstance_MatchDpDefaults()
        {
            RunOnSta(() =>
            {
                var ring = new ProgressRing();
                Assert.IsTrue(ring.IsLarge, "IsLarge default should be true.");
                Assert.IsFalse(ring.IsActive, "IsActive default should be false.");
                Assert.AreEqual(0.0, ring.BindableWidth);
                Assert.AreEqual(0.0, ring.MaxSideLength);
                Assert.AreEqual(0.0, ring.EllipseDiameter);
                Assert.AreEqual(default(Thickness), ring.EllipseOffset);
            });
        }

        [TestMethod]
        public void IsActive_GetSet_RoundTripsValue()
        {
            RunOnSta(() =>
            {
                var ring = new ProgressRing { IsActive = true };
                Assert.IsTrue(ring.IsActive);
                ring.IsActive = false;
                Assert.IsFalse(ring.IsActive);
            });
        }

        [TestMethod]
        public void IsLarge_GetSet_RoundTripsValue()
        {
            RunOnSta(() =>
            {
                var ring = new ProgressRing();
                Assert.IsTrue(ring.IsLarge);
                ring.IsLarge = false;
                Assert.IsFalse(ring.IsLarge);
                ring.IsLarge = true;
                Assert.IsTrue(ring.IsLarge);
            });
        }

        /// <summary>
        /// Runs whatever the control has queued in its private _deferredActions, in queue order,
        /// then sets the field to null. This ties the tests to that field name.
        /// </summary>
        private static void FlushDeferredActions(ProgressRing ring)
        {
            // Reflect into _deferredActions so DP writes that were queued by the
            // bindable-property callbacks get applied now (without requiring a real
            // template + visual-tree pass).
            FieldInfo deferredField = typeof(ProgressRing)
                .GetField("_deferredActions", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.IsNotNull(deferredField);

            var actions = deferredField.GetValue(ring) as System.Collections.IEnumerable;
            if (actions != null)
            {
                // The cast on each element assumes the queue holds only Action delegates; any
                // other element type throws InvalidCastException here.
                foreach (Action action in actions)
                {
                    action();
                }
            }
            // Clear so a subsequent OnApplyTemplate flush (if any) doesn't re-apply
            // stale queued actions.
            deferredField.SetValue(ring, null);
        }

        [TestMethod]
        public void BindableWidthCallback_SmallWidth_ClampsAtSixtyAndUsesSmallEllipse()
        {
            RunOnSta(() =>
            {
                var ring = new ProgressRing();
                ring.SetValue(ProgressRing.BindableWidthProperty, 40.0);
                FlushDeferredActions(ring);

                // Width <= 60 -> MaxSideLength clamped to 60 (regardless of width),
                // small-mode ellipse dimensions applied.
                Assert.AreEqual(60.0, ring.MaxSideLength, "MaxSideLength should clamp to 60 for widths <= 60.");
                // Below the threshold the ellipse size stays fixed and does not scale with width,
                // so 40 and 60 give the same geometry.
                Assert.AreEqual(4.0, ring.EllipseDiameter, "EllipseDiameter should be 4 for widths <= 60.");
                Assert.AreEqual(new Thickness(0, 24, 0, 0), ring.EllipseOffset,
                    "EllipseOffset should be (0,24,0,0) for widths <= 60.");
            });
        }

        [TestMethod]
        public void BindableWidthCallback_AtBoundary60_StillUsesSmallBranch()
        {
            RunOnSta(() =>
            {
                var ring = new ProgressRing();
                // 60 is the inclusive edge; the large-width scaling starts only above it.
                ring.SetValue(ProgressRing.BindableWidthProperty, 60.0);
                FlushDeferredActions(ring);

                Assert.AreEqual(60.0, ring.MaxSideLength);
                Assert.AreEqual(4.0, ring.EllipseDiameter);
                Assert.AreEqual(new Thickness(0, 24, 0, 0), ring.EllipseOffset);
            });
        }

        [TestMethod]
        public void BindableWidthCallback_LargeWidth_ScalesGeometry()
        {
            RunOnSta(() =>
            {
                var ring = new ProgressRing();
                ring.SetValue(ProgressRing.BindableWidthProperty, 100.0);
                FlushDeferredActions(ring);

                // Width > 60 -> MaxSideLength = width, EllipseDiameter = 16,
                // EllipseOffset = (0, 64, 0, 0).
                Assert.AreEqual(100.0, ring.MaxSideLength);
                Assert.AreEqual(16.0, ring.EllipseDiameter);
                Assert.AreEqual(new Thickness(0, 64, 0, 0), ring.EllipseOffset);
            });
        }

        [TestMethod]
        public void BindableWidthCallback_DeferredActionsAreQueuedBeforeTemplateApply()
        {
            RunOnSta(() =>
            {
                var ring = new ProgressRing();
                ring.SetValue(ProgressRing.BindableWidthProperty, 80.0);

                // Before flush, the DPs should still be at their default of 0
                // (callback queued but not applied).
                Assert.AreEqual(0.0, ring.MaxSideLength, "MaxSideLength should remain at default until deferred actions run.");
                Assert.AreEqual(0.0, ring.EllipseDiameter);

                // Now apply: no template has been applied, but the DP values still update.
                FlushDeferredActions(ring);

                Assert.AreEqual(80.0, ring.MaxSideLength);
                // The tolerance allows for floating-point error, because the diameter is computed
                // rather than one of the fixed small-branch values.
                Assert.AreEqual(14.0, ring.EllipseDiameter, 1e-9);
                Assert.AreEqual(new Thickness(0, 56, 0, 0), ring.EllipseOffset);
            });
        }

        [TestMethod]
        public void IsActiveAndIsLarge_DoNotThrow_BeforeTemplateApply()
        {
            // IsActive and IsLarge may be written before the control's template
            // is applied; the writes must not throw and must be queued until
            // the template is wired.
            RunOnSta(() =>
            {
                var ring = new ProgressRing();

                // None of these should throw, even though no template has
                // ever been applied to this control instance.
                ring.IsActive = true;
                ring.IsLarge = false;
                ring.IsActive = false;
                ring.IsLarge = true;

                // The callbacks should be queued, not applied, at this point.
                FieldInfo deferredField = typeof(ProgressRing)
                    .GetField("_deferredActions", BindingFlags.Instance | BindingFlags.NonPublic);
                var list = deferredField.GetValue(ring) as System.Collections.IList;
                Assert.IsNotNull(list);
                // At least four, not exactly four: each of the four writes queues at least one
                // action, and a callback may queue more.
                Assert.IsTrue(list.Count >= 4);
            });
        }

        [TestMethod]
        public void OnApplyTemplate_FlushesDeferredActions_AndClearsList()
        {
            RunOnSta(() =>
            {
                var ring = new ProgressRing();
                // Queue up several writes before template is "applied".
                ring.SetValue(ProgressRing.BindableWidthProperty, 100.0);
                ring.IsActive = true;

                // Force the template-application hook to run, which flushes the
                // queued deferred actions (which set MaxSideLength /
                // EllipseDiameter / EllipseOffset).
                ring.OnApplyTemplate();

                Assert.AreEqual(100.0, ring.MaxSideLength);
                Assert.AreEqual(16.0, ring.EllipseDiameter);
                Assert.AreEqual(new Thickness(0, 64, 0, 0), ring.EllipseOffset);

                FieldInfo deferredField = typeof(ProgressRing)
                    .GetField("_deferredActions", BindingFlags.Instance | BindingFlags.NonPublic);
                // Null, not empty, is the sign that the control has been templated; writes after
                // that run inline instead of being queued.
                Assert.IsNull(deferredField.GetValue(ring), "_deferredActions should be null after OnApplyTemplate.");
            });
        }

        [TestMethod]
        public void AfterOnApplyTemplate_BindableWidthCallbackRunsInline()
        {
            RunOnSta(() =>
            {
                var ring = new ProgressRing();
                // Calling OnApplyTemplate first switches the control to inline mode, so the width
                // write below takes effect at once.
                ring.OnApplyTemplate();

                // Sanity: the deferred list should be null now (OnApplyTemplate cleared it).
                FieldInfo deferredField = typeof(ProgressRing)
                    .GetField("_deferredActions", BindingFlags.Instance | BindingFlags.NonPublic);
                Assert.IsNull(deferredField.GetValue(ring));

                // A DP write that mimics a binding update should now apply
                // the callback behavior without queueing.
                ring.SetValue(ProgressRing.BindableWidthProperty, 200.0);

                Assert.AreEqual(200.0, ring.MaxSideLength);
                // 200 is well above the threshold, so this checks the scaled branch at a second
                // point, beyond the 80 and 100 cases.
                Assert.AreEqual(26.0, ring.EllipseDiameter, 1e-9);
                Assert.AreEqual(new Thickness(0, 104, 0, 0), ring.EllipseOffset);
            });
        }
    }
}
