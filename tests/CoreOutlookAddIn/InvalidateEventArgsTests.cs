/*
 * Unit tests pin down the contract of InvalidateEventArgs: a public, non-abstract, non-sealed
 * EventArgs subclass with one public string constructor, whose argument is exposed unchanged
 * through a read-only ControlID property. The value tests cover ordinary, null, empty, whitespace,
 * Unicode and very long IDs, plus reference identity. Reflection checks the shape of the type.
 * Each test builds its own instances, so no state is shared and the tests can run in any order.
 */
using System;
using System.Reflection;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Core.KleosOutlookAddIn;

namespace AddIn_Test_Project.Tests.CoreOutlookAddIn
{
    [TestClass]
    public class InvalidateEventArgsTests
    {
        [TestMethod]
        public void Ctor_StoresControlIdValue()
        {
            var args = new InvalidateEventArgs("btnRefresh");

            Assert.AreEqual("btnRefresh", args.ControlID);
        }

        [TestMethod]
        public void Ctor_AllowsNullControlId()
        {
            // The constructor must accept null without throwing and store it as is, with no
            // substitution such as an empty string.
            var args = new InvalidateEventArgs((string)null);

            Assert.IsNull(args.ControlID);
        }

        [TestMethod]
        public void Ctor_AllowsEmptyControlId()
        {
            var args = new InvalidateEventArgs(string.Empty);

            Assert.AreEqual(string.Empty, args.ControlID);
        }

        [TestMethod]
        public void InheritsFromEventArgs()
        {
            var args = new InvalidateEventArgs("ctrl");

            Assert.IsInstanceOfType(args, typeof(EventArgs));
        }

        [TestMethod]
        public void ControlID_IsReadOnly()
        {
            // CanWrite is false only when the property has no set accessor at all, so this rules
            // out a private setter as well as a public one.
            PropertyInfo controlIdProp = typeof(InvalidateEventArgs).GetProperty("ControlID");

            Assert.IsNotNull(controlIdProp);
            Assert.IsTrue(controlIdProp.CanRead);
            Assert.IsFalse(controlIdProp.CanWrite);
        }

        [TestMethod]
        public void Ctor_PreservesWhitespaceControlId()
        {
            // Whitespace must not be trimmed or treated as empty.
            var args = new InvalidateEventArgs("   ");

            Assert.AreEqual("   ", args.ControlID);
        }

        [TestMethod]
        public void Ctor_PreservesUnicodeAndSpecialCharacters()
        {
            var args = new InvalidateEventArgs("ctrl_éè_#1@!/中文");

            Assert.AreEqual("ctrl_éè_#1@!/中文", args.ControlID);
        }

        [TestMethod]
        public void Ctor_PreservesLongControlId()
        {
            // A 4096-character ID checks that the value is not truncated, and the length assertion
            // confirms it.
            var controlId = new string('x', 4096);
            var args = new InvalidateEventArgs(controlId);

            Assert.AreEqual(controlId, args.ControlID);
            Assert.AreEqual(4096, args.ControlID.Length);
        }

        [TestMethod]
        public void ControlID_ReturnsSameReferenceAsProvided()
        {
            var controlId = "btnSave";
            var args = new InvalidateEventArgs(controlId);

            // AreSame compares references, so the constructor must keep the exact string instance
            // it was given rather than building a new one.
            Assert.AreSame(controlId, args.ControlID);
        }

        [TestMethod]
        public void ControlID_IsStable_AcrossMultipleAccesses()
        {
            var args = new InvalidateEventArgs("btn");
            var first = args.ControlID;
            var second = args.ControlID;

            Assert.AreEqual(first, second);
            // Both reads must return the same stored reference, not a freshly built string.
            Assert.AreSame(first, second);
        }

        [TestMethod]
        public void DifferentInstances_AreIndependent()
        {
            var first = new InvalidateEventArgs("A");
            var second = new InvalidateEventArgs("B");

            Assert.AreEqual("A", first.ControlID);
            Assert.AreEqual("B", second.ControlID);
            // The real check is that each instance keeps its own value, which would fail if
            // ControlID were backed by shared state.
            Assert.AreNotSame(first, second);
        }

        [TestMethod]
        public void Class_IsPublic()
        {
            var type = typeof(InvalidateEventArgs);

            Assert.IsTrue(type.IsPublic, "InvalidateEventArgs should be a public class.");
            Assert.IsTrue(type.IsClass);
            Assert.IsFalse(type.IsAbstract);
            // Not sealed, so the type can still be subclassed.
            Assert.IsFalse(type.IsSealed);
        }

        [TestMethod]
        public void Constructor_HasSingleStringParameter()
        {
            // GetConstructors returns only public instance constructors, so a non-public overload
            // would not fail this test.
            ConstructorInfo[] ctors = typeof(InvalidateEventArgs).GetConstructors();

            Assert.AreEqual(1, ctors.Length, "Expected exactly one public constructor.");
            ParameterInfo[] parameters = ctors[0].GetParameters();
            Assert.AreEqual(1, parameters.Length);
            Assert.AreEqual(typeof(string), parameters[0].ParameterType);
        }

        [TestMethod]
        public void CanBeUsedAsEventArgs_InEventHandler()
        {
            InvalidateEventArgs received = null;
            EventHandler<InvalidateEventArgs> handler = (sender, e) => { received = e; };
            var args = new InvalidateEventArgs("btnReload");

            // The delegate is called directly, with no event involved, to show that the same
            // instance reaches the handler.
            handler.Invoke(this, args);

            Assert.IsNotNull(received);
            Assert.AreSame(args, received);
            Assert.AreEqual("btnReload", received.ControlID);
        }

        [TestMethod]
        public void CanBeAssignedToEventArgsBaseReference()
        {
            // Implicit upcast. The explicit cast back must succeed and recover the original
            // ControlID.
            EventArgs baseRef = new InvalidateEventArgs("ctrl");

            Assert.IsInstanceOfType(baseRef, typeof(InvalidateEventArgs));
            Assert.AreEqual("ctrl", ((InvalidateEventArgs)baseRef).ControlID);
        }
    }
}
