/*
 * Checks the ChipFolder control's public surface and behaviour with MSTest. Type,
 * dependency-property and routed-event metadata are read by reflection on the test thread, while
 * anything that constructs a ChipFolder runs inside RunOnSta. Private members (RaiseClickEvent,
 * OnClickExit, _buttonExit, _folderName) are found by name through reflection, so renaming them or
 * changing their signatures fails these tests even when public behaviour stays the same. The
 * ClickExit tests raise the event by invoking RaiseClickEvent directly, because no template is
 * applied to the instances built here.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Kleos.Outlook.View.Controls;
using WpfControl              = System.Windows.Controls.Control;
using WpfDependencyObject     = System.Windows.DependencyObject;
using WpfFrameworkElement     = System.Windows.FrameworkElement;
using WpfRoutingStrategy      = System.Windows.RoutingStrategy;
using WpfRoutedEvent          = System.Windows.RoutedEvent;
using WpfRoutedEventArgs      = System.Windows.RoutedEventArgs;
using WpfRoutedEventHandler   = System.Windows.RoutedEventHandler;
using WpfPropertyMetadata     = System.Windows.PropertyMetadata;
using WpfFrameworkPropertyMetadata = System.Windows.FrameworkPropertyMetadata;
using WpfDependencyProperty   = System.Windows.DependencyProperty;

namespace AddIn_Test_Project.Tests.View
{
    /// <summary>
    /// Unit Tests for the TelroVo.Kleos.Outlook.View.Controls.ChipFolder
    /// control. ChipFolder is a public, non-sealed WPF control that exposes a
    /// NameFolder string dependency property and a ClickExit routed event,
    /// with private OnClickExit / RaiseClickEvent helpers and a static
    /// constructor that overrides DefaultStyleKeyProperty.
    /// </summary>
    [TestClass]
    [TestCategory("Windows")]
    public class ChipFolderTests
    {
        /// <summary>
        /// WPF controls must be created on an STA thread (WPF's dispatcher is STA).
        /// Runs the given action on a dedicated STA thread and rethrows any captured exception.
        /// </summary>
        private static void RunOnSta(Action action)
        {
            // Written only by the worker thread and read after Join returns; Join orders the two,
            // so the read sees any exception stored by the worker.
            Exception captured = null;
            var t = new Thread(() =>
            {
                try { action(); }
                catch (Exception ex) { captured = ex; }
            });
            // The apartment state has to be set before Start; setting it on a running thread
            // throws.
            t.SetApartmentState(ApartmentState.STA);
            // A background thread left running after a timeout does not keep the test process
            // alive.
            t.IsBackground = true;
            t.Start();
            // On timeout, Assert.Fail throws here on the test thread while the worker keeps
            // running; captured is then never checked.
            if (!t.Join(System.TimeSpan.FromSeconds(15)))
                Assert.Fail("STA test thread timed out.");
            // Rethrowing on the calling thread makes failed assertions inside the action fail the
            // test, but the stack trace now starts at this line.
            if (captured != null) throw captured;
        }

        #region Class declaration

        [TestMethod]
        public void ChipFolder_IsPublicNonSealed_DerivedFromControl()
        {
            // IsAssignableFrom also accepts indirect derivation, so a ChipFolder built on a
            // Control subclass still passes.
            Type t = typeof(ChipFolder);

            Assert.IsTrue(t.IsClass);
            Assert.IsTrue(t.IsPublic);
            Assert.IsFalse(t.IsAbstract);
            Assert.IsFalse(t.IsSealed);
            Assert.IsTrue(typeof(WpfControl).IsAssignableFrom(t));
        }

        #endregion

        #region Constructor

        [TestMethod]
        public void ChipFolder_HasParameterlessPublicConstructor()
        {
            ConstructorInfo[] ctors = typeof(ChipFolder).GetConstructors();
            // With no binding flags, GetConstructors returns only public instance constructors, so
            // the static constructor is not part of this count of one.
            Assert.AreEqual(1, ctors.Length);
            Assert.AreEqual(0, ctors[0].GetParameters().Length);

            RunOnSta(() =>
            {
                var c = new ChipFolder();
                Assert.IsNotNull(c);
                Assert.IsInstanceOfType(c, typeof(WpfControl));
            });
        }

        #endregion

        #region Static constructor (DefaultStyleKey override)

        /// <summary>
        /// The class constructor runs at most once per process, so this call does nothing if an
        /// earlier test already triggered it.
        /// </summary>
        [TestMethod]
        public void StaticConstructor_OverridesDefaultStyleKey_ToOwnType()
        {
            // Run the static constructor explicitly.
            RuntimeHelpers.RunClassConstructor(typeof(ChipFolder).TypeHandle);

            // Reflect FrameworkElement.DefaultStyleKeyProperty (protected
            // static readonly DependencyProperty on FrameworkElement).
            FieldInfo fi = typeof(WpfFrameworkElement).GetField(
                "DefaultStyleKeyProperty",
                BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            // DefaultStyleKeyProperty is protected, so the lookup needs NonPublic as well as
            // Public.
            Assert.IsNotNull(fi);

            var dp = (WpfDependencyProperty)fi.GetValue(null);
            // GetMetadata(Type forType) returns the type-specific override
            // metadata if one is registered for that type, else the owner's.
            var fpm = (WpfFrameworkPropertyMetadata)dp.GetMetadata(typeof(ChipFolder));
            Assert.IsNotNull(fpm);
            // Passes only if ChipFolder registered its own override; otherwise GetMetadata returns
            // the base class's metadata, whose default is a different type.
            Assert.AreEqual(
                typeof(ChipFolder),
                fpm.DefaultValue,
                "DefaultStyleKey should be overridden to typeof(ChipFolder).");
        }

        #endregion

        #region NameFolder dependency property + CLR wrapper

        [TestMethod]
        public void NameFolderProperty_Metadata_IsCorrect()
        {
            WpfDependencyProperty dp = ChipFolder.NameFolderProperty;

            Assert.IsNotNull(dp);
            Assert.AreEqual("NameFolder",         dp.Name);
            Assert.AreEqual(typeof(string),       dp.PropertyType);
            Assert.AreEqual(typeof(ChipFolder),   dp.OwnerType);

            WpfPropertyMetadata meta = dp.DefaultMetadata;
            Assert.IsNotNull(meta);
            // DefaultMetadata is the metadata given at registration, so this checks the declared
            // default rather than a per-type override.
            Assert.AreEqual(string.Empty, meta.DefaultValue,
                "NameFolder should default to string.Empty.");
            // A null callback means changing NameFolder triggers no property-changed code inside
            // the control.
            Assert.IsNull(meta.PropertyChangedCallback,
                "NameFolder is registered without a PropertyChangedCallback.");
        }

        [TestMethod]
        public void NameFolder_OnFreshInstance_IsEmptyString()
        {
            RunOnSta(() =>
            {
                var c = new ChipFolder();
                Assert.AreEqual(string.Empty, c.NameFolder);
            });
        }

        [TestMethod]
        public void NameFolder_GetSet_RoundTripsValue()
        {
            RunOnSta(() =>
            {
                var c = new ChipFolder();

                c.NameFolder = "Inbox";
                Assert.AreEqual("Inbox", c.NameFolder);

                c.NameFolder = string.Empty;
                Assert.AreEqual(string.Empty, c.NameFolder);

                // Null is expected to be stored as is, not replaced with the string.Empty default.
                c.NameFolder = null;
                Assert.IsNull(c.NameFolder);
            });
        }

        [TestMethod]
        public void NameFolder_GetSet_GoesThroughDependencyProperty()
        {
            RunOnSta(() =>
            {
                var c = new ChipFolder();

                // Setting via the raw SetValue must be observable through the CLR property.
                ((WpfDependencyObject)c).SetValue(ChipFolder.NameFolderProperty, "Sent");
                // Passes only if the CLR getter reads through GetValue rather than a separate
                // backing field.
                Assert.AreEqual("Sent", c.NameFolder);

                // Setting via the CLR property must be observable through GetValue.
                c.NameFolder = "Drafts";
                Assert.AreEqual("Drafts", (string)((WpfDependencyObject)c).GetValue(ChipFolder.NameFolderProperty));
            });
        }

        [TestMethod]
        public void NameFolder_AcceptsLongAndUnicodeStrings()
        {
            RunOnSta(() =>
            {
                var c = new ChipFolder();

                // 1024 repeated 'a' characters check that the value is stored without truncation.
                string longValue = new string('a', 1024);
                c.NameFolder = longValue;
                Assert.AreEqual(longValue, c.NameFolder);

                c.NameFolder = "中文 - sub: èéñ";
                Assert.AreEqual("中文 - sub: èéñ", c.NameFolder);
            });
        }

        #endregion

        #region ClickEvent (routed event) registration

        [TestMethod]
        public void ClickEvent_RegisteredWithExpectedMetadata()
        {
            WpfRoutedEvent evt = ChipFolder.ClickEvent;

            Assert.IsNotNull(evt);
            // The routed event is registered as "ClickExit" while its static field is named
            // ClickEvent; both names are fixed by these tests.
            Assert.AreEqual("ClickExit",         evt.Name);
            // Bubble routing sends the event from the raising element up through its ancestors.
            Assert.AreEqual(WpfRoutingStrategy.Bubble, evt.RoutingStrategy);
            Assert.AreEqual(typeof(WpfRoutedEventHandler), evt.HandlerType);
            Assert.AreEqual(typeof(ChipFolder), evt.OwnerType);
        }

        [TestMethod]
        public void ClickExit_CLREventAccessors_AddAndRemoveHandlers()
        {
            RunOnSta(() =>
            {
                var c = new ChipFolder();
                int fired = 0;
                // The lambda captures fired, so the count is visible after each raise.
                WpfRoutedEventHandler handler = (s, e) => fired++;

                c.ClickExit += handler;
                InvokeRaiseClickEvent(c);
                Assert.AreEqual(1, fired);

                c.ClickExit -= handler;
                InvokeRaiseClickEvent(c);
                // The second raise finds no handler, so fired stays at 1.
                Assert.AreEqual(1, fired, "Remove should detach the handler.");
            });
        }

        [TestMethod]
        public void RaiseClickEvent_RaisesClickEventWithRightSourceAndKey()
        {
            RunOnSta(() =>
            {
                var c = new ChipFolder();
                WpfRoutedEventArgs received = null;
                object sender = null;
                c.ClickExit += (s, e) =>
                {
                    sender = s;
                    received = e;
                };

                InvokeRaiseClickEvent(c);

                Assert.IsNotNull(received);
                Assert.AreSame(ChipFolder.ClickEvent, received.RoutedEvent);
                // RaiseEvent sets Source to the raising element when the args carry none, so
                // Source and sender are both c.
                Assert.AreSame(c, received.Source);
                Assert.AreSame(c, sender);
            });
        }

        [TestMethod]
        public void RaiseClickEvent_FiresAllRegisteredHandlers()
        {
            RunOnSta(() =>
            {
                var c = new ChipFolder();
                int firstFires  = 0;
                int secondFires = 0;
                c.ClickExit += (s, e) => firstFires++;
                c.ClickExit += (s, e) => secondFires++;

                InvokeRaiseClickEvent(c);
                InvokeRaiseClickEvent(c);

                // Two raises, each reaching both handlers once, give 2 for each counter.
                Assert.AreEqual(2, firstFires);
                Assert.AreEqual(2, secondFires);
            });
        }

        [TestMethod]
        public void OnClickExit_PrivateHandler_DelegatesTo_RaiseClickEvent()
        {
            RunOnSta(() =>
            {
                var c = new ChipFolder();
                int count = 0;
                c.ClickExit += (s, e) => count++;

                // Invoke the private instance method OnClickExit(object, RoutedEventArgs).
                var method = typeof(ChipFolder).GetMethod(
                    "OnClickExit",
                    BindingFlags.NonPublic | BindingFlags.Instance);
                Assert.IsNotNull(method);
                Assert.AreEqual(typeof(void), method.ReturnType);
                Assert.AreEqual(2, method.GetParameters().Length);

                // The args are a fresh RoutedEventArgs with no routed event set, so count reaches
                // 1 only if OnClickExit raises ClickExit itself.
                method.Invoke(c, new object[] { c, new WpfRoutedEventArgs() });

                Assert.AreEqual(1, count, "OnClickExit should raise the public ClickExit routed event.");
            });
        }

        /// <summary>
        /// Invokes the private instance method
        /// <c>ChipFolder.RaiseClickEvent()</c> via reflection.
        /// </summary>
        private static void InvokeRaiseClickEvent(ChipFolder c)
        {
            // The method is looked up on every call, and the asserts below check its signature
            // before Invoke, which needs a parameterless method when passed null arguments.
            var method = typeof(ChipFolder).GetMethod(
                "RaiseClickEvent",
                BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.IsNotNull(method, "Expected private void RaiseClickEvent().");
            Assert.AreEqual(typeof(void), method.ReturnType);
            Assert.AreEqual(0, method.GetParameters().Length);
            // An exception thrown inside RaiseClickEvent or a handler reaches the caller wrapped
            // in TargetInvocationException.
            method.Invoke(c, null);
        }

        #endregion

        #region Private template field shape

        [TestMethod]
        public void PrivateFields_DeclaredWithExpectedTypes_AndDefaultToNull()
        {
            (string Name, string TypeName)[] expected =
            {
                ("_buttonExit", "Button"),
                ("_folderName", "TextBlock"),
            };

            // Each tuple is deconstructed into the expected field name and the simple name of its
            // type.
            foreach ((string name, string typeName) in expected)
            {
                FieldInfo fi = typeof(ChipFolder).GetField(
                    name,
                    BindingFlags.Instance | BindingFlags.NonPublic);
                Assert.IsNotNull(fi, $"Expected private instance field '{name}'.");
                // Only the simple type name is compared, so any type named Button or TextBlock
                // passes, whatever its namespace.
                Assert.AreEqual(typeName, fi.FieldType.Name);
            }

            // Before OnApplyTemplate runs (no template applied), the fields stay null.
            RunOnSta(() =>
            {
                var c = new ChipFolder();
                foreach ((string name, _) in expected)
                {
                    FieldInfo fi = typeof(ChipFolder).GetField(
                        name,
                        BindingFlags.Instance | BindingFlags.NonPublic);
                    // The control is never added to a tree or given a template, so nothing assigns
                    // these fields and null is expected.
                    Assert.IsNull(fi.GetValue(c), $"Field '{name}' should be null until OnApplyTemplate runs.");
                }
            });
        }

        #endregion

        #region OnApplyTemplate (public override)

        [TestMethod]
        public void OnApplyTemplate_IsPublicVirtualOverride_NoArgs()
        {
            MethodInfo method = typeof(ChipFolder).GetMethod(
                "OnApplyTemplate",
                BindingFlags.Public | BindingFlags.Instance);
            Assert.IsNotNull(method);
            Assert.AreEqual(typeof(void), method.ReturnType);
            Assert.AreEqual(0, method.GetParameters().Length);
            // DeclaringType is ChipFolder only if ChipFolder declares the method itself; an
            // inherited OnApplyTemplate would report its base class.
            Assert.AreEqual(typeof(ChipFolder), method.DeclaringType,
                "OnApplyTemplate should be overridden in ChipFolder.");
            // IsVirtual is true for overrides as well as for newly declared virtual methods.
            Assert.IsTrue(method.IsVirtual);
        }

        #endregion
    }
}
