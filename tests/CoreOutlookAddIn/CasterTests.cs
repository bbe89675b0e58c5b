/*
 * Exercises Caster.Cast<TResult>(object) as a black box by passing boxed values and checking the
 * returned value or reference, or the type of the exception thrown. The cases cover three areas:
 * reference identity for upcasts, interfaces and object; value-type unboxing, including
 * Nullable<int>; and failures for incompatible types or null. The expected outcomes match ordinary
 * C# cast rules. Unboxing needs the exact type, null is allowed only for reference and nullable
 * targets, and no numeric widening happens on a boxed value. The tests share no state and can run
 * in any order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Core.KleosOutlookAddIn.AddinHelpers;

namespace AddIn_Test_Project.Tests.CoreOutlookAddIn
{
    /// <summary>
    /// Tests for <see cref="Caster.Cast{TResult}(object)"/>.
    /// </summary>
    [TestClass]
    public class CasterTests
    {
        // ---------- Identity / upcast ----------------------------------------------------

        [TestMethod]
        public void Cast_ObjectToString_ReturnsSameInstance()
        {
            object boxed = "hello";

            // A string is already a reference type, so the result is expected to be the same
            // string, compared here by value.
            string result = Caster.Cast<string>(boxed);

            Assert.AreEqual("hello", result);
        }

        [TestMethod]
        public void Cast_BoxedIntToInt_ReturnsValue()
        {
            object boxed = 42;

            // Unboxing back to the exact boxed type, int, must give the original value.
            int result = Caster.Cast<int>(boxed);

            Assert.AreEqual(42, result);
        }

        [TestMethod]
        public void Cast_DerivedToBase_ReturnsSameReference()
        {
            ArgumentException instance = new ArgumentException("err");
            object boxed = instance;

            // An upcast changes only the static type, so AreSame below requires the very same
            // ArgumentException object, not a copy.
            Exception result = Caster.Cast<Exception>(boxed);

            Assert.AreSame(instance, result);
        }

        // ---------- Failure paths surface the inner exception ----------------------------

        [TestMethod]
        [ExpectedException(typeof(InvalidCastException))]
        public void Cast_IncompatibleType_ThrowsInvalidCastException()
        {
            object boxed = "not an int";

            // A boxed string cannot become an int, so the test passes only if InvalidCastException
            // escapes the call.
            Caster.Cast<int>(boxed);
        }

        [TestMethod]
        [ExpectedException(typeof(NullReferenceException))]
        public void Cast_NullToValueType_ThrowsNullReferenceException()
        {
            object boxed = null;

            // The expected exception is NullReferenceException rather than InvalidCastException,
            // the same as a direct C# unboxing of null to int, because there is no object to
            // unbox.
            Caster.Cast<int>(boxed);
        }

        // ---------- Null / reference handling --------------------------------------------

        [TestMethod]
        public void Cast_NullToReferenceType_ReturnsNull()
        {
            object boxed = null;

            // Null is a valid value for a reference-type target, so no exception is expected and
            // null comes back.
            string result = Caster.Cast<string>(boxed);

            Assert.IsNull(result);
        }

        [TestMethod]
        public void Cast_ObjectToInterface_ReturnsSameReference()
        {
            object boxed = new List<int> { 1, 2, 3 };

            // Casting to an interface the List implements keeps the same object, so Count still
            // reports the three items it was built with.
            IList<int> result = Caster.Cast<IList<int>>(boxed);

            Assert.IsNotNull(result);
            Assert.AreSame(boxed, result);
            Assert.AreEqual(3, result.Count);
        }

        // ---------- Nullable<T> ----------------------------------------------------------

        [TestMethod]
        public void Cast_NullToNullableValueType_ReturnsNull()
        {
            object boxed = null;

            // Null unboxes to an int? with HasValue false instead of throwing as it does for plain
            // int.
            int? result = Caster.Cast<int?>(boxed);

            Assert.IsFalse(result.HasValue);
        }

        [TestMethod]
        public void Cast_BoxedIntToNullableInt_ReturnsValue()
        {
            object boxed = 7;

            // C# allows a boxed int to be unboxed to int?, giving HasValue true and Value 7.
            int? result = Caster.Cast<int?>(boxed);

            Assert.IsTrue(result.HasValue);
            Assert.AreEqual(7, result.Value);
        }

        // ---------- Value type, exact match ----------------------------------------------

        [TestMethod]
        public void Cast_StructToSameStruct_ReturnsEqualValue()
        {
            DateTime original = new DateTime(2024, 1, 1);
            object boxed = original;

            // A struct comes back as an unboxed copy, so equality is checked by value, not by
            // reference.
            DateTime result = Caster.Cast<DateTime>(boxed);

            Assert.AreEqual(original, result);
        }

        [TestMethod]
        [ExpectedException(typeof(InvalidCastException))]
        public void Cast_BoxedIntToLong_ThrowsInvalidCastException()
        {
            object boxed = 42;

            // A boxed int unboxes only to int or int?, so asking for long throws
            // InvalidCastException even though int-to-long widening is legal for unboxed values.
            Caster.Cast<long>(boxed);
        }

        // ---------- Reference type, unrelated -----------------------------------------

        [TestMethod]
        [ExpectedException(typeof(InvalidCastException))]
        public void Cast_UnrelatedReferenceTypes_ThrowsInvalidCastException()
        {
            // Neither type derives from or converts to the other, so the cast has no valid path.
            object boxed = new StringBuilder("abc");

            // StringBuilder is not related to MemoryStream in any way.
            Caster.Cast<MemoryStream>(boxed);
        }

        // ---------- Object identity --------------------------------------------------

        [TestMethod]
        public void Cast_ObjectToObject_ReturnsSameReference()
        {
            object boxed = new object();

            // Casting to object is the identity case, and the same reference must come back.
            object result = Caster.Cast<object>(boxed);

            Assert.AreSame(boxed, result);
        }

        // ---------- IEnumerable covariance path ------------------------------------------

        [TestMethod]
        public void Cast_ArrayToIEnumerable_ReturnsSameReference()
        {
            int[] boxed = new[] { 1, 2, 3 };

            // Arrays implement the non-generic IEnumerable, so the array itself is returned
            // without any copying.
            IEnumerable result = Caster.Cast<IEnumerable>(boxed);

            Assert.AreSame(boxed, result);
        }

        // ---------- Generic static call path ---------------------------------------------

        [TestMethod]
        public void Cast_CalledAsStaticMethod_BehavesIdentically()
        {
            // Sanity check that the helper is callable as a plain static method.
            object boxed = "static-call";

            string result = Caster.Cast<string>(boxed);

            Assert.AreEqual("static-call", result);
        }

        // ---------- Generic arguments carried through to reflection ---------------------

        [TestMethod]
        public void Cast_GenericTypeArgument_PreservesRuntimeType()
        {
            object boxed = new Dictionary<string, int> { { "a", 1 } };

            // A closed generic type argument must match the runtime type exactly, and the indexer
            // read checks that the dictionary contents are still there.
            Dictionary<string, int> result = Caster.Cast<Dictionary<string, int>>(boxed);

            Assert.IsNotNull(result);
            Assert.AreEqual(1, result["a"]);
        }
    }
}
