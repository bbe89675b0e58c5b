/*
 * Tests DraggableTreeView's drag-and-drop handlers, helpers and event args by reaching its
 * non-public members through reflection, with no window or real mouse input. Each test body runs
 * inside RunOnSta, which creates the WPF controls on a single-threaded-apartment thread and
 * rethrows any failure on the test thread. Private fields are seeded with SetPrivate before a
 * handler is invoked, so setup must come before the call.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;
using TelroVo.Kleos.Outlook.View.UserControls;

namespace AddIn_Test_Project.Tests.View
{
    [TestClass]
    [TestCategory("Windows")]
    public class DraggableTreeViewTests
    {
        /// <summary>
        /// Runs the action on a new STA thread and waits for it. An exception thrown there is
        /// stored in captured and rethrown after Join, so MSTest reports it instead of losing it
        /// with the worker thread.
        /// </summary>
        private static void RunOnSta(Action action)
        {
            Exception captured = null;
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
            thread.SetApartmentState(ApartmentState.STA);
            // A background thread does not keep the test process alive if it hangs past the
            // timeout.
            thread.IsBackground = true;
            thread.Start();
            // Join returns false after 15 seconds, and Assert.Fail throws, so captured is not
            // checked in that case.
            if (!thread.Join(TimeSpan.FromSeconds(15)))
                Assert.Fail("STA test thread timed out.");
            if (captured != null) throw captured;
        }

        [TestMethod]
        public void DisabledDragHandlers_ReturnBeforeUsingEventArgs()
        {
            RunOnSta(() =>
            {
                var tree = new DraggableTreeView { AllowDrop = false };
                // Each handler gets null event args while AllowDrop is false. The test passes only
                // if none of them throws. Reflection wraps any exception in
                // TargetInvocationException, and RunOnSta rethrows it.
                InvokePrivate(tree, "TreeView_MouseDown", tree, null);
                InvokePrivate(tree, "treeView_MouseMove", tree, null);
                InvokePrivate(tree, "treeView_DragOver", tree, null);
                InvokePrivate(tree, "treeView_Drop", tree, null);
            });
        }

        [TestMethod]
        public void CheckDropTarget_ComparesTreeViewItemHeaders()
        {
            RunOnSta(() =>
            {
                var tree = new DraggableTreeView();
                var source = new TreeViewItem { Header = "source" };
                var target = new TreeViewItem { Header = "target" };
                var same = new object();

                // Distinct string headers give true. One shared object as both headers gives
                // false. A null source header gives false.
                Assert.AreEqual(true, (bool)InvokePrivate(tree, "CheckDropTarget", source, target));
                source.Header = same; target.Header = same;
                Assert.AreEqual(false, (bool)InvokePrivate(tree, "CheckDropTarget", source, target));
                source.Header = null; target.Header = "target";
                Assert.AreEqual(false, (bool)InvokePrivate(tree, "CheckDropTarget", source, target));
            });
        }

        [TestMethod]
        public void VisualHelpers_ReturnNearestContainerOrNull()
        {
            RunOnSta(() =>
            {
                var tree = new DraggableTreeView();
                var item = new TreeViewItem { Header = "item" };
                Assert.AreSame(item, InvokePrivate(tree, "GetNearestContainer", item));
                // The cast makes params build a one-element array holding null. A bare null would
                // pass no argument array at all.
                Assert.IsNull(InvokePrivate(tree, "GetNearestContainer", (object)null));

                var border = new Border();
                var text = new TextBlock();
                // Setting Child puts the TextBlock under the Border in the visual tree, so the
                // search has a parent one level up.
                border.Child = text;
                Assert.AreSame(border, InvokeStaticGeneric("FindVisualParent", typeof(Border), text));
                Assert.IsNull(InvokeStaticGeneric("FindVisualParent", typeof(Border), (object)null));
            });
        }

        [TestMethod]
        public void DroppingRoutedEventArgs_ExposesSourceAndTargetHeaders()
        {
            RunOnSta(() =>
            {
                var source = new TreeViewItem { Header = "source" };
                var target = new TreeViewItem { Header = "target" };
                var args = new DroppingRoutedEventArgs(source, target, DraggableTreeView.DroppingElementEvent);
                // Through the interface, SourceItem and TargetItem are expected to be the header
                // strings. The class's own properties return the TreeViewItems themselves.
                IDroppingElement dropping = args;

                Assert.AreSame(source, args.SourceItem);
                Assert.AreSame(target, args.TargetItem);
                Assert.AreEqual("source", dropping.SourceItem);
                Assert.AreEqual("target", dropping.TargetItem);
            });
        }

        [TestMethod]
        public void EnabledHandlers_WithNullDragArgs_ExerciseGuardAndCatchBranches()
        {
            RunOnSta(() =>
            {
                var tree = new DraggableTreeView { AllowDrop = true };
                var item = new TreeViewItem { Header = "source" };

                InvokePrivate(tree, "TreeView_MouseDown", tree, CreateMouseButtonArgs(MouseButton.Left));

                // The fields are set as if a drag began at the origin with item as the dragged
                // element, before DragOver runs with null args.
                SetPrivate(tree, "_lastMouseDown", new Point(0, 0));
                SetPrivate(tree, "draggedItem", item);
                InvokePrivate(tree, "treeView_DragOver", tree, null);

                // Drop runs with this flag already set and null args. The only check afterwards is
                // that the item's header is still non-null.
                SetPrivate(tree, "_dragOverAppened", true);
                InvokePrivate(tree, "treeView_Drop", tree, null);

                Assert.IsNotNull(item.Header);
            });
        }

        /// <summary>
        /// The lookup is by name only. A renamed member makes GetMethod return null, so Invoke
        /// fails. Overloads with the same name would make GetMethod throw AmbiguousMatchException.
        /// </summary>
        private static object InvokePrivate(object instance, string methodName, params object[] args)
        {
            return typeof(DraggableTreeView).GetMethod(methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(instance, args);
        }

        private static object InvokeStaticGeneric(string methodName, Type typeArgument, params object[] args)
        {
            // The generic helper is closed over typeArgument, then invoked with a null target
            // because it is static.
            return typeof(DraggableTreeView).GetMethod(methodName, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
                .MakeGenericMethod(typeArgument).Invoke(null, args);
        }

        private static void SetPrivate(object instance, string fieldName, object value)
        {
            typeof(DraggableTreeView).GetField(fieldName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(instance, value);
        }

        private static MouseButtonEventArgs CreateMouseButtonArgs(MouseButton button)
        {
            // Timestamp 0 and the primary mouse device, with RoutedEvent set to MouseDown, so the
            // handler gets args shaped like a real button press.
            return new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, button) { RoutedEvent = UIElement.MouseDownEvent };
        }
    }
}
