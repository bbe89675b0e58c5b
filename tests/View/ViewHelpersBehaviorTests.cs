/*
 * Tests WPF view helpers, behaviors, a template selector and value converters by building small
 * element trees and checking what the helpers do to them. Every test body runs through RunOnSta,
 * which runs it on a background STA thread, waits for it to finish and rethrows any exception on
 * the calling thread so that failed assertions still fail the test. Private and generic members
 * are reached through the reflection helpers InvokeGeneric, InvokePrivate, InvokeStatic, Attach
 * and Invoke. Small nested test doubles record command calls and hold view-model values that the
 * selector writes back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interactivity;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Core.KleosOutlookAddIn;
using TelroVo.Core.Outlook.Model;
using InputType = TelroVo.Core.Outlook.Model.InputType;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;
using TelroVo.Kleos.Outlook.View;
using TelroVo.Kleos.Outlook.View.Controls;
using TelroVo.Kleos.Outlook.View.Helpers;
using TelroVo.Kleos.Outlook.View.TopMouseScrollPriorityBehavior;
using TelroVo.Kleos.Outlook.View.Converters;
using TelroVo.Kleos.Outlook.View.TreeViewBehavior;
using TelroVo.Kleos.Outlook.View.UserControls;

namespace AddIn_Test_Project.Tests.View
{
    /// <summary>
    /// The Windows category marks these tests as needing a real WPF runtime, because they create
    /// controls and attached properties.
    /// </summary>
    [TestClass]
    [TestCategory("Windows")]
    public class ViewHelpersBehaviorTests
    {
        [TestMethod]
        public void DependencyObjectExtensions_WithLogicalAndVisualTrees_FindParentsAndChildren()
        {
            // WPF controls can only be created and used on an STA thread, so the whole body runs
            // inside RunOnSta.
            RunOnSta(() =>
            {
                var panel = new StackPanel();
                var grid = new Grid();
                var target = new Button { Name = "FindMe" };
                var sibling = new TextBlock { Text = "child" };

                // This builds the tree StackPanel > Grid > {Button, TextBlock}, so that the Button
                // has two ancestors of different types and a sibling for the child searches to
                // skip.
                panel.Children.Add(grid);
                grid.Children.Add(target);
                grid.Children.Add(sibling);

                // The same helper type name is loaded from two assemblies, and each copy is
                // checked with the same assertions.
                foreach (var helperType in DependencyObjectExtensionTypes())
                {
                    Assert.AreSame(grid, InvokeGeneric(helperType, "TryFindParent", typeof(Grid), new object[] { target }));
                    // Starting at the button with a null second argument finds the outer
                    // StackPanel; in the next line the test expects null when the search starts at
                    // the grid and the panel itself is passed as the second argument.
                    Assert.AreSame(panel, InvokeGeneric(helperType, "GetAncestor", typeof(StackPanel), new object[] { target, null }));
                    Assert.IsNull(InvokeGeneric(helperType, "GetAncestor", typeof(StackPanel), new object[] { grid, panel }));

                    // The argument array is kept in a variable because reflection writes the out
                    // parameter back into args[1], where the found button is then checked.
                    object[] args = { panel, null };
                    Assert.AreEqual(true, InvokeGeneric(helperType, "TryFindChild", typeof(Button), args));
                    Assert.AreSame(target, args[1]);
                    Assert.AreSame(target, InvokeGeneric(helperType, "FindChild", typeof(Button), new object[] { panel }));
                    // The predicate overload has two parameters, so InvokeGeneric picks it over
                    // the one-argument FindChild by parameter count.
                    Func<Button, bool> hasName = x => x.Name == "FindMe";
                    Assert.AreSame(target, InvokeGeneric(helperType, "FindChild", typeof(Button), new object[] { panel, hasName }));

                    // The generic return type is only known at run time, so the result is cast to
                    // the non-generic IEnumerable before LINQ is applied; the always-true
                    // predicate should return both the grid and the button.
                    var descendants = ((System.Collections.IEnumerable)InvokeGeneric(
                        helperType,
                        "FindChildren",
                        typeof(FrameworkElement),
                        new object[] { panel, new Func<FrameworkElement, bool>(x => true) })).Cast<object>().ToList();
                    Assert.IsTrue(descendants.Contains(grid));
                    Assert.IsTrue(descendants.Contains(target));

                    // FindVisualChildren is checked separately because it walks the visual tree
                    // rather than taking a predicate.
                    var visuals = ((System.Collections.IEnumerable)InvokeGeneric(
                        helperType,
                        "FindVisualChildren",
                        typeof(Button),
                        new object[] { panel })).Cast<object>().ToList();
                    Assert.IsTrue(visuals.Contains(target));
                }
            });
        }

        [TestMethod]
        public void PasswordHelper_AttachAndPasswordProperty_SynchronizePasswordBox()
        {
            RunOnSta(() =>
            {
                var box = new PasswordBox();

                // Attach is switched on before Password is set, so that the value reaches the box
                // and changes typed into the box flow back into the attached property.
                PasswordHelper.SetAttach(box, true);
                PasswordHelper.SetPassword(box, "initial");
                Assert.AreEqual("initial", box.Password);
                Assert.AreEqual("initial", PasswordHelper.GetPassword(box));

                box.Password = "changed";
                Assert.AreEqual("changed", PasswordHelper.GetPassword(box));

                // After detaching, setting box.Password no longer updates the attached value, so
                // it still reads "changed" and not "detached".
                PasswordHelper.SetAttach(box, false);
                box.Password = "detached";
                Assert.AreEqual("changed", PasswordHelper.GetPassword(box));
                Assert.IsFalse(PasswordHelper.GetAttach(box));
            });
        }

        [TestMethod]
        public void DragDropExtension_AttachedPropertyAndParentLookup_ExerciseBranches()
        {
            RunOnSta(() =>
            {
                var panel = new StackPanel();
                var child = new Button();
                panel.Children.Add(child);

                // The attached flag is toggled both ways to cover setting true and setting false.
                DragDropExtension.SetScrollOnDragDrop(panel, true);
                Assert.IsTrue(DragDropExtension.GetScrollOnDragDrop(panel));

                DragDropExtension.SetScrollOnDragDrop(panel, false);
                Assert.IsFalse(DragDropExtension.GetScrollOnDragDrop(panel));

                // GetFirstVisualParent walks up from the button and stops at the first StackPanel
                // it meets.
                Assert.AreSame(panel, DragDropExtension.GetFirstVisualParent<StackPanel>(child));
                Assert.ThrowsException<ArgumentNullException>(() => DragDropExtension.GetScrollOnDragDrop(null));
                Assert.ThrowsException<ArgumentNullException>(() => DragDropExtension.SetScrollOnDragDrop(null, true));
                // The test expects that setting the attached property on a bare DependencyObject
                // throws InvalidOperationException.
                Assert.ThrowsException<InvalidOperationException>(
                    () => new DependencyObject().SetValue(DragDropExtension.ScrollOnDragDropProperty, true));
            });
        }

        [TestMethod]
        public void AccessKeysManagerScoping_AttachedPropertiesAndPrivateParser_ExerciseBranches()
        {
            RunOnSta(() =>
            {
                var textBox = new TextBox { Text = "abc", CaretIndex = 1 };

                // The number-pad setting is stored as the decimal string of a Key enum value, and
                // the getter returns that same string.
                AccessKeysManagerScoping.SetNumberPadKeyDetection(textBox, ((int)Key.Subtract).ToString());
                Assert.AreEqual(((int)Key.Subtract).ToString(), AccessKeysManagerScoping.GetNumberPadKeyDetection(textBox));

                AccessKeysManagerScoping.SetIsEnabled(textBox, true);
                Assert.IsTrue(AccessKeysManagerScoping.GetIsEnabled(textBox));
                AccessKeysManagerScoping.SetIsEnabled(textBox, false);
                Assert.IsFalse(AccessKeysManagerScoping.GetIsEnabled(textBox));

                // addChar is private and static, and it takes a key string, the pressed Key and
                // the target TextBox; a string that cannot be parsed as a number makes it return
                // false without editing the box.
                var addChar = typeof(AccessKeysManagerScoping).GetMethod("addChar", BindingFlags.NonPublic | BindingFlags.Static);
                Assert.IsNotNull(addChar);
                Assert.AreEqual(false, addChar.Invoke(null, new object[] { "not-a-number", Key.Subtract, textBox }));
            });
        }
        [TestMethod]
        public void AccessKeysManagerScoping_PrivateParser_InsertsMatchingKeyAtCaret()
        {
            RunOnSta(() =>
            {
                var textBox = new TextBox { Text = "abc", CaretIndex = 1 };
                var addChar = typeof(AccessKeysManagerScoping).GetMethod("addChar", BindingFlags.NonPublic | BindingFlags.Static);

                // Worked example: with Text "abc" and the caret at 1, passing the string of
                // NumPad1 together with NumPad1 itself inserts one character at the caret, so the
                // length goes from 3 to 4 and the caret moves from 1 to 2.
                bool inserted = (bool)addChar.Invoke(null, new object[] { ((int)Key.NumPad1).ToString(), Key.NumPad1, textBox });

                Assert.IsTrue(inserted);
                Assert.AreEqual(4, textBox.Text.Length);
                Assert.AreEqual(2, textBox.CaretIndex);
            });
        }

        [TestMethod]
        public void TreeViewExtensions_EmptyTreeAndMissingContainer_ExerciseFallbacks()
        {
            RunOnSta(() =>
            {
                var tree = new TreeView();
                // On a tree with no items, looking up the container for an item that is not there
                // returns null.
                Assert.IsNull(tree.XContainerFromItem("missing"));
                // The reverse lookup on a detached TreeViewItem may throw InvalidCastException;
                // that exception is swallowed, so the test passes whether or not it is thrown.
                try
                {
                    tree.XItemFromContainer(new TreeViewItem());
                }
                catch (InvalidCastException)
                {
                }
            });
        }

        [TestMethod]
        public void InvokeDelegateCommandAction_ResolvesDirectAndDataContextCommands()
        {
            RunOnSta(() =>
            {
                // The first case sets Command directly: the event argument "payload" is stored in
                // InvokeParameter, while Execute receives the configured CommandParameter
                // "direct".
                var directCommand = new RecordingCommand(canExecute: true);
                var directAction = new InvokeDelegateCommandAction
                {
                    Command = directCommand,
                    CommandParameter = "direct"
                };
                Attach(directAction, new Button());

                Invoke(directAction, "payload");
                Assert.AreEqual("payload", directAction.InvokeParameter);
                Assert.AreEqual("direct", directCommand.ExecutedParameter);

                // The second case has no Command, so the action resolves the command through
                // CommandName on the associated button's DataContext, and Execute receives 42.
                var hostedCommand = new RecordingCommand(canExecute: true);
                var dataContextAction = new InvokeDelegateCommandAction
                {
                    CommandName = "NamedCommand",
                    CommandParameter = 42
                };
                Attach(dataContextAction, new Button { DataContext = new CommandHost(hostedCommand) });

                Invoke(dataContextAction, EventArgs.Empty);
                Assert.AreEqual(42, hostedCommand.ExecutedParameter);

                // When CanExecute returns false, Execute is never called and ExecutedParameter
                // stays null.
                var blockedCommand = new RecordingCommand(canExecute: false);
                var blockedAction = new InvokeDelegateCommandAction
                {
                    Command = blockedCommand,
                    CommandParameter = "blocked"
                };
                Attach(blockedAction, new Button());
                Invoke(blockedAction, null);

                Assert.IsNull(blockedCommand.ExecutedParameter);
            });
        }

        [TestMethod]
        public void DraggableTreeView_PrivateDropHelpersAndRoutedArgs_ExerciseBranches()
        {
            RunOnSta(() =>
            {
                var tree = new DraggableTreeView();
                var sourceData = new TreeViewItem { Header = "source" };
                var target = new TreeViewItem { Header = "target" };
                var sameSource = new TreeViewItem { Header = sourceData.Header };

                // The three calls show that a drop onto an item with a different header is
                // allowed, a drop onto an item with the same header is refused, and a source with
                // no header is refused.
                Assert.AreEqual(true, InvokePrivate(tree, "CheckDropTarget", sourceData, target));
                Assert.AreEqual(false, InvokePrivate(tree, "CheckDropTarget", sourceData, sameSource));
                Assert.AreEqual(false, InvokePrivate(tree, "CheckDropTarget", new TreeViewItem(), target));
                // Given a TreeViewItem, GetNearestContainer returns that same item.
                Assert.AreSame(sourceData, InvokePrivate(tree, "GetNearestContainer", sourceData));

                // The class properties return the TreeViewItems themselves, while the
                // IDroppingElement view of the same arguments returns their headers "source" and
                // "target".
                var args = new DroppingRoutedEventArgs(sourceData, target, DraggableTreeView.DroppingElementEvent);
                IDroppingElement typedArgs = args;
                Assert.AreSame(sourceData, args.SourceItem);
                Assert.AreSame(target, args.TargetItem);
                Assert.AreEqual("source", typedArgs.SourceItem);
                Assert.AreEqual("target", typedArgs.TargetItem);
            });
        }

        [TestMethod]
        public void WizardCreateMailTemplateSelector_WithFakeRequests_SelectsResourcesAndNormalizesText()
        {
            RunOnSta(() =>
            {
                // The selector looks templates up by resource key on the container, so the
                // presenter holds the two keys that the requests below should resolve to.
                var selector = new DataContextTemplateSelector();
                var presenter = new ContentPresenter();
                var booleanTemplate = new DataTemplate();
                var doubleTemplate = new DataTemplate();
                presenter.Resources.Add("BooleanRequest", booleanTemplate);
                presenter.Resources.Add("DoubleMultiSelectionRequest", doubleTemplate);

                var booleanRequest = new FakeRequestInfo
                {
                    InputType = InputType.Boolean,
                    Question = "Question<br><tab>One",
                    Help = "Help<br><tab>Two"
                };
                // Besides choosing the template, SelectTemplate writes back into the request: a
                // Boolean request gets the default answer "N", "<br>" becomes a newline and
                // "<tab>" becomes a space, so "Question<br><tab>One" becomes "Question\n One".
                Assert.AreSame(booleanTemplate, selector.SelectTemplate(booleanRequest, presenter));
                Assert.AreEqual("N", booleanRequest.Answer);
                Assert.AreEqual("Question\n One", booleanRequest.Question);
                Assert.AreEqual("Help\n Two", booleanRequest.Help);

                // A Double request with MultiSelection set resolves to the
                // "DoubleMultiSelectionRequest" key and gets the default answer "0.0".
                var multiRequest = new FakeRequestInfo { InputType = InputType.Double, MultiSelection = true };
                Assert.AreSame(doubleTemplate, selector.SelectTemplate(multiRequest, presenter));
                Assert.AreEqual("0.0", multiRequest.Answer);

                // No resource exists for an Integer request, so the selector returns null.
                var noTemplate = new FakeRequestInfo { InputType = InputType.Integer };
                Assert.IsNull(selector.SelectTemplate(noTemplate, presenter));
            });
        }

        [TestMethod]
        public void TopMouseScrollPriorityBehavior_AttachesDetachesAndHandlesWheelBranches()
        {
            RunOnSta(() =>
            {
                // The content is two 200-high borders inside a 50-high viewer, so it is taller
                // than the viewer.
                var viewer = new ScrollViewer
                {
                    Content = new StackPanel
                    {
                        Children = { new Border { Height = 200 }, new Border { Height = 200 } }
                    },
                    Height = 50
                };

                TopMouseScrollPriorityBehavior.SetTopMouseScrollPriority(viewer, true);
                Assert.IsTrue(TopMouseScrollPriorityBehavior.GetTopMouseScrollPriority(viewer));

                // The private wheel handler is called directly with deltas of -120 and 120, one
                // notch in each direction; no offsets are asserted, so these calls only have to
                // complete without throwing.
                InvokeStatic(typeof(TopMouseScrollPriorityBehavior), "ScrollViewer_PreviewMouseWheel", viewer, CreateWheelArgs(-120));
                InvokeStatic(typeof(TopMouseScrollPriorityBehavior), "ScrollViewer_PreviewMouseWheel", viewer, CreateWheelArgs(120));

                TopMouseScrollPriorityBehavior.SetTopMouseScrollPriority(viewer, false);
                Assert.IsFalse(TopMouseScrollPriorityBehavior.GetTopMouseScrollPriority(viewer));
            });
        }

        [TestMethod]
        public void TreeViewBehavior_AttachDetachAndSelectedItem_ExerciseBranches()
        {
            RunOnSta(() =>
            {
                var tree = new TreeView();
                var item = new TreeViewItem { Header = "selected" };
                tree.Items.Add(item);
                var behavior = new TreeViewBehavior();
                // Adding the behavior to the Interaction collection is what attaches it to the
                // tree, and removing it later detaches it.
                Interaction.GetBehaviors(tree).Add(behavior);

                // Setting SelectedItem on the behavior marks the matching TreeViewItem as
                // selected.
                behavior.SelectedItem = item;
                Assert.IsTrue(item.IsSelected);

                // Raising the private selection handler with the new value "manual" copies that
                // value into SelectedItem.
                InvokePrivate(behavior, "OnTreeViewSelectedItemChanged", tree, new RoutedPropertyChangedEventArgs<object>(null, "manual"));
                Assert.AreEqual("manual", behavior.SelectedItem);

                Interaction.GetBehaviors(tree).Remove(behavior);
            });
        }

        [TestMethod]
        public void ViewConverters_BroadValueSmoke_ExercisesConvertAndConvertBackBranches()
        {
            RunOnSta(() =>
            {
                // Converters are found by namespace, must be concrete, have a parameterless
                // constructor and implement either converter interface, and they are sorted by
                // full name so they always run in the same order.
                var converterTypes = typeof(ToolTipVisibilityConverter).Assembly.GetTypes()
                    .Where(type => type.Namespace == "TelroVo.Kleos.Outlook.View.Converters")
                    .Where(type => !type.IsAbstract)
                    .Where(type => type.GetConstructor(Type.EmptyTypes) != null)
                    .Where(type => typeof(IValueConverter).IsAssignableFrom(type) || typeof(IMultiValueConverter).IsAssignableFrom(type))
                    .OrderBy(type => type.FullName, StringComparer.Ordinal)
                    .ToList();

                foreach (var converterType in converterTypes)
                {
                    var actual = Activator.CreateInstance(converterType);

                    var single = actual as IValueConverter;
                    if (single != null)
                    {
                        // Each call goes through Try, so a converter that throws on an unsupported
                        // input does not fail the test.
                        foreach (var value in ConverterValues())
                            Try(() => single.Convert(value, typeof(object), null, System.Globalization.CultureInfo.InvariantCulture));
                        Try(() => single.ConvertBack(true, typeof(object), null, System.Globalization.CultureInfo.InvariantCulture));
                    }

                    var multi = actual as IMultiValueConverter;
                    if (multi != null)
                    {
                        foreach (var values in MultiConverterValues())
                            Try(() => multi.Convert(values, typeof(object), null, System.Globalization.CultureInfo.InvariantCulture));
                        Try(() => multi.ConvertBack(true, new[] { typeof(object), typeof(object) }, null, System.Globalization.CultureInfo.InvariantCulture));
                    }
                }

                // The only hard check is that the search found at least 10 converters.
                Assert.IsTrue(converterTypes.Count >= 10);
            });
        }

        /// <summary>
        /// throwOnError makes a missing type fail the test at lookup time instead of yielding null.
        /// </summary>
        private static IEnumerable<Type> DependencyObjectExtensionTypes()
        {
            yield return typeof(ComboBoxControl).Assembly.GetType(
                "TelroVo.Kleos.Outlook.View.Helpers.DependencyObjectExtension",
                throwOnError: true);
            yield return typeof(WindowService).Assembly.GetType(
                "TelroVo.Kleos.Outlook.View.Helpers.DependencyObjectExtension",
                throwOnError: true);
        }

        /// <summary>
        /// Methods are matched by name, by being a generic definition and by parameter count;
        /// Single throws unless exactly one method matches, which is why overloads must differ in
        /// arity.
        /// </summary>
        private static object InvokeGeneric(Type helperType, string methodName, Type typeArgument, object[] args)
        {
            MethodInfo method = helperType
                .GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
                .Where(x => x.Name == methodName)
                .Where(x => x.IsGenericMethodDefinition)
                .Where(x => x.GetParameters().Length == args.Length)
                .Single();
            return method.MakeGenericMethod(typeArgument).Invoke(null, args);
        }

        /// <summary>
        /// The lookup uses the runtime type of the instance and accepts non-public instance or
        /// static methods.
        /// </summary>
        private static object InvokePrivate(object instance, string methodName, params object[] args)
        {
            var method = instance.GetType().GetMethod(
                methodName,
                BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic);
            return method.Invoke(instance, args);
        }

        /// <summary>
        /// Used for static non-public event handlers, which are invoked with a null target and the
        /// sender and event arguments.
        /// </summary>
        private static object InvokeStatic(Type type, string methodName, params object[] args)
        {
            var method = type.GetMethod(methodName, BindingFlags.Static | BindingFlags.NonPublic);
            return method.Invoke(null, args);
        }

        /// <summary>
        /// The loop walks up the base types until one of them yields an Attach method, then calls
        /// it with the element the action should be attached to.
        /// </summary>
        private static void Attach(InvokeDelegateCommandAction action, DependencyObject associatedObject)
        {
            Type t = action.GetType();
            MethodInfo attach = null;
            while (t != null && attach == null)
            {
                attach = t.GetMethod("Attach", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                t = t.BaseType;
            }
            Assert.IsNotNull(attach);
            attach.Invoke(action, new object[] { associatedObject });
        }

        /// <summary>
        /// Invoke is the non-public entry point that runs the action; the single parameter is
        /// passed as it would be when the trigger fires.
        /// </summary>
        private static void Invoke(InvokeDelegateCommandAction action, object parameter)
        {
            var invoke = typeof(InvokeDelegateCommandAction)
                .GetMethod("Invoke", BindingFlags.NonPublic | BindingFlags.Instance);
            invoke.Invoke(action, new[] { parameter });
        }

        /// <summary>
        /// The thread is a background thread so that a hung body cannot keep the test process
        /// alive; after 15 seconds the test fails, and otherwise any exception captured on the STA
        /// thread is rethrown here.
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
                catch (Exception exception)
                {
                    captured = exception;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            if (!thread.Join(TimeSpan.FromSeconds(15)))
                Assert.Fail("STA test thread timed out.");
            if (captured != null)
                throw captured;
        }

        /// <summary>
        /// RoutedEvent is set so the arguments look like a real PreviewMouseWheel event when they
        /// are passed to the handler.
        /// </summary>
        private static MouseWheelEventArgs CreateWheelArgs(int delta)
        {
            return new MouseWheelEventArgs(Mouse.PrimaryDevice, Environment.TickCount, delta)
            {
                RoutedEvent = UIElement.PreviewMouseWheelEvent
            };
        }

        /// <summary>
        /// The values mix booleans, extension-like strings, an empty string, Visibility values, a
        /// double and an int, so converters reach their type-specific branches.
        /// </summary>
        private static IEnumerable<object> ConverterValues()
        {
            yield return true;
            yield return false;
            yield return "docx";
            yield return ".pdf";
            yield return "M";
            yield return string.Empty;
            yield return Visibility.Visible;
            yield return Visibility.Collapsed;
            yield return 12.5d;
            yield return 1;
        }

        /// <summary>
        /// The arrays differ in length and element types so multi-value converters get both
        /// matching and mismatched input.
        /// </summary>
        private static IEnumerable<object[]> MultiConverterValues()
        {
            yield return new object[] { true, true };
            yield return new object[] { false, true };
            yield return new object[] { 100d, 50d, true, 25d };
            yield return new object[] { Visibility.Visible, Visibility.Collapsed };
        }

        /// <summary>
        /// Every exception is swallowed, because the smoke test only runs code paths and does not
        /// check their results.
        /// </summary>
        private static void Try(Action action)
        {
            try
            {
                action();
            }
            catch
            {
            }
        }

        /// <summary>
        /// CanExecute returns the fixed value passed to the constructor, and Execute records its
        /// parameter; ExecutedParameter stays null until Execute runs.
        /// </summary>
        private sealed class RecordingCommand : ICommand
        {
            private readonly bool _canExecute;
            public RecordingCommand(bool canExecute)
            {
                _canExecute = canExecute;
            }

            public event EventHandler CanExecuteChanged;
            public object ExecutedParameter { get; private set; }

            public bool CanExecute(object parameter)
            {
                return _canExecute;
            }

            public void Execute(object parameter)
            {
                ExecutedParameter = parameter;
            }
        }

        /// <summary>
        /// The property name NamedCommand matches the CommandName used in the DataContext test, so
        /// the action can find it.
        /// </summary>
        private sealed class CommandHost
        {
            public CommandHost(ICommand command)
            {
                NamedCommand = command;
            }

            public ICommand NamedCommand { get; }
        }

        /// <summary>
        /// All properties can be set, so the values the template selector writes into Answer,
        /// Question and Help can be read back.
        /// </summary>
        private sealed class FakeRequestInfo : IRequestInfoViewModel
        {
            public InputType InputType { get; set; }
            public string Answer { get; set; }
            public bool MultiSelection { get; set; }
            public string Question { get; set; }
            public string Help { get; set; }
        }
    }
}
