/*
 * Tests a WPF image control, and an identically named copy of it in a second assembly, entirely
 * through reflection: types are found by full name, and properties and non-public methods are
 * reached with `PropertyInfo` and `MethodInfo`. Every test that builds a control runs its body
 * through `RunOnSta`, because WPF elements need a single-threaded apartment thread. The tests set
 * `Source`, `IsEnabled` and the control's own properties, then check the resulting `SourceType`,
 * `Opacity` or first drawing brush. Tests that load an embedded resource first replace the
 * control's static caches, so an entry left by an earlier test cannot decide the result.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Kleos.Outlook.View.Controls;

namespace AddIn_Test_Project.Tests.View
{
    [TestClass]
    [TestCategory("Windows")]
    public class VectorImageTests
    {
        /// <summary>
        /// `SearchControl` serves only to reach its assembly; the control is then looked up by full
        /// name. `Assembly.GetType` returns null for an unknown name, which surfaces later as a
        /// failure in whichever helper first uses the type.
        /// </summary>
        private static readonly Type VectorImageType = typeof(SearchControl).Assembly.GetType("TelroVo.Kleos.Outlook.View.UserControls.VectorImage");
        private static readonly Type DisabledModeType = typeof(SearchControl).Assembly.GetType("TelroVo.Kleos.Outlook.View.UserControls.ImageDisabledModeEnum");
        private static readonly Type SourceTypeEnum = typeof(SearchControl).Assembly.GetType("TelroVo.Kleos.Outlook.View.UserControls.ImageSourceTypeEnum");
        /// <summary>
        /// The same full type name is resolved in a separately loaded assembly. The two types are
        /// distinct, so each needs its own `PropertyInfo` and `MethodInfo` lookups.
        /// </summary>
        private static readonly Type CoreAddInVectorImageType = Assembly.Load("TelroVo.Core.Outlook.AddIn").GetType("TelroVo.Kleos.Outlook.View.UserControls.VectorImage");

        /// <summary>
        /// Runs `action` on a new STA thread and blocks until it ends. An assertion failure or any
        /// other exception thrown there is carried back and rethrown on the test thread, so the
        /// test still fails.
        /// </summary>
        private static void RunOnSta(Action action)
        {
            // Written by the worker thread and read only after `Join` returns true, which makes
            // the write visible here.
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
            // A background thread that hangs past the timeout does not keep the test process
            // alive.
            thread.IsBackground = true;
            thread.Start();

            // After 15 seconds without completion the test fails; `Assert.Fail` throws, so
            // `captured` is never read in that case.
            if (!thread.Join(TimeSpan.FromSeconds(15)))
            {
                Assert.Fail("STA test thread timed out.");
            }

            if (captured != null)
            {
                throw captured;
            }
        }

        [TestMethod]
        public void Enums_HaveExpectedValues()
        {
            // Pins the numeric values behind each enum name, so a reordering of members fails
            // here, not in callers that store the numbers.
            Assert.AreEqual(0, Convert.ToInt32(Enum.Parse(DisabledModeType, "Ghosted")));
            Assert.AreEqual(1, Convert.ToInt32(Enum.Parse(DisabledModeType, "Grayed")));
            Assert.AreEqual(0, Convert.ToInt32(Enum.Parse(SourceTypeEnum, "Empty")));
            Assert.AreEqual(1, Convert.ToInt32(Enum.Parse(SourceTypeEnum, "Bitmap")));
            Assert.AreEqual(2, Convert.ToInt32(Enum.Parse(SourceTypeEnum, "Vector")));
        }

        [TestMethod]
        public void Constructor_SetsSnapsToDevicePixels_AndDefaultAssemblyName()
        {
            RunOnSta(() =>
            {
                object vectorImage = CreateVectorImage();
                Assert.IsTrue(((Image)vectorImage).SnapsToDevicePixels);
                // The static property is read with a null instance and checked against its default
                // value before any test assigns it.
                Assert.AreEqual("TelroVo.Kleos.Outlook.Icons", GetStaticProperty("IconsAssemblyName"));
                // A freshly constructed control with no source reports `Empty`.
                Assert.AreEqual("Empty", GetProperty(vectorImage, "SourceType").ToString());
            });
        }

        [TestMethod]
        public void SourceType_DetectsBitmapAndVectorSources()
        {
            RunOnSta(() =>
            {
                Image vectorImage = (Image)CreateVectorImage();

                // A 1×1 pixel at 96 DPI in `Bgra32` takes 4 bytes, so the stride is 1 × 4 = 4 and
                // the buffer holds exactly one pixel.
                vectorImage.Source = BitmapSource.Create(1, 1, 96, 96, PixelFormats.Bgra32, null, new byte[4], 4);
                Assert.AreEqual("Bitmap", GetProperty(vectorImage, "SourceType").ToString());

                vectorImage.Source = CreateDrawingImage(Brushes.Red);
                Assert.AreEqual("Vector", GetProperty(vectorImage, "SourceType").ToString());
            });
        }

        [TestMethod]
        public void DependencyProperties_RoundTrip()
        {
            RunOnSta(() =>
            {
                object vectorImage = CreateVectorImage();

                SetProperty(vectorImage, "DisabledMode", Enum.Parse(DisabledModeType, "Grayed"));
                SetProperty(vectorImage, "DefaultColor", Brushes.Blue);
                SetProperty(vectorImage, "MouseEnterColor", Brushes.Green);
                // Null is a valid value here; the round trip checks that setting it does not throw
                // and reads back as null.
                SetProperty(vectorImage, "ImagePath", null);

                Assert.AreEqual("Grayed", GetProperty(vectorImage, "DisabledMode").ToString());
                Assert.AreEqual(Brushes.Blue, GetProperty(vectorImage, "DefaultColor"));
                Assert.AreEqual(Brushes.Green, GetProperty(vectorImage, "MouseEnterColor"));
                Assert.IsNull(GetProperty(vectorImage, "ImagePath"));
            });
        }

        [TestMethod]
        public void ImagePath_NullOrEmpty_ClearsSource()
        {
            RunOnSta(() =>
            {
                Image vectorImage = (Image)CreateVectorImage();
                vectorImage.Source = CreateDrawingImage(Brushes.Red);

                // An empty path is expected to clear an existing vector source and return
                // `SourceType` to `Empty`.
                SetProperty(vectorImage, "ImagePath", string.Empty);

                Assert.IsNull(vectorImage.Source);
                Assert.AreEqual("Empty", GetProperty(vectorImage, "SourceType").ToString());
            });
        }

        [TestMethod]
        public void ImagePath_LoadsEmbeddedVectorResource()
        {
            RunOnSta(() =>
            {
                // Fresh caches make the load below go through resource loading rather than reuse
                // an entry from another test.
                ResetVectorImageCaches();

                Image vectorImage = (Image)CreateVectorImage();
                SetProperty(vectorImage, "DefaultColor", Brushes.Red);

                // The test expects this resource name to resolve to a `DrawingImage`, so the
                // loaded image counts as `Vector`.
                SetProperty(vectorImage, "ImagePath", "ok.xaml");

                Assert.IsInstanceOfType(vectorImage.Source, typeof(DrawingImage));
                Assert.AreEqual("Vector", GetProperty(vectorImage, "SourceType").ToString());
            });
        }

        [TestMethod]
        public void DisabledMode_Ghosted_RestoresPreviousOpacity()
        {
            RunOnSta(() =>
            {
                Image vectorImage = (Image)CreateVectorImage();
                vectorImage.Source = CreateDrawingImage(Brushes.Red);
                SetProperty(vectorImage, "DisabledMode", Enum.Parse(DisabledModeType, "Ghosted"));
                // Opacity is set after the mode and before disabling, so 0.8 is the value the
                // control must remember and restore.
                vectorImage.Opacity = 0.8;

                vectorImage.IsEnabled = false;
                // Disabled in `Ghosted` mode, the control is expected to show at opacity 0.5,
                // whatever value it had before.
                Assert.AreEqual(0.5, vectorImage.Opacity);

                vectorImage.IsEnabled = true;
                Assert.AreEqual(0.8, vectorImage.Opacity);
            });
        }

        [TestMethod]
        public void DisabledMode_Grayed_ChangesVectorBrush()
        {
            RunOnSta(() =>
            {
                DrawingImage originalImage = CreateDrawingImage(Brushes.Red);
                Image vectorImage = (Image)CreateVectorImage();
                vectorImage.Source = originalImage;
                // `DefaultColor` is the brush the control is expected to put back when it is
                // re-enabled.
                SetProperty(vectorImage, "DefaultColor", Brushes.Red);
                SetProperty(vectorImage, "DisabledMode", Enum.Parse(DisabledModeType, "Grayed"));

                vectorImage.IsEnabled = false;
                // `Source` is read again after the state change, so the check holds whether the
                // control edits the drawing in place or swaps in a new image.
                Assert.AreEqual(Brushes.DimGray, GetFirstBrush((DrawingImage)vectorImage.Source));

                vectorImage.IsEnabled = true;
                Assert.AreEqual(Brushes.Red, GetFirstBrush((DrawingImage)vectorImage.Source));
            });
        }

        [TestMethod]
        public void OverrideImageBrush_ChangesGeometryAndGroupBrushes()
        {
            RunOnSta(() =>
            {
                object vectorImage = CreateVectorImage();
                DrawingImage drawingImage = CreateDrawingImage(Brushes.Red);

                // Invoked as a non-public instance method. The assertion reads the `DrawingImage`
                // that was passed in, so the override must change that object itself.
                InvokeInstance(vectorImage, "OverrideImageBrush", drawingImage, Brushes.Green);

                Assert.AreEqual(Brushes.Green, GetFirstBrush(drawingImage));
            });
        }

        [TestMethod]
        public void OnMouseEnterAndLeave_RoundTripDefaultColor()
        {
            RunOnSta(() =>
            {
                Image vectorImage = (Image)CreateVectorImage();
                vectorImage.Source = CreateDrawingImage(Brushes.Red);
                SetProperty(vectorImage, "DefaultColor", Brushes.Red);
                SetProperty(vectorImage, "MouseEnterColor", Brushes.Green);

                // The handlers are called directly with built event args, so no real mouse input
                // or visible window is needed.
                InvokeInstance(vectorImage, "OnMouseEnter", CreateMouseEventArgs(UIElement.MouseEnterEvent));
                // While the pointer is over the control, `DefaultColor` itself is expected to hold
                // the hover brush. Leaving restores the earlier brush.
                Assert.AreEqual(Brushes.Green, GetProperty(vectorImage, "DefaultColor"));

                InvokeInstance(vectorImage, "OnMouseLeave", CreateMouseEventArgs(UIElement.MouseLeaveEvent));
                Assert.AreEqual(Brushes.Red, GetProperty(vectorImage, "DefaultColor"));
            });
        }

        /// <summary>
        /// Runs the same scenarios against the second assembly's copy of the control, in one
        /// sequence on a single instance.
        /// </summary>
        [TestMethod]
        public void CoreAddInDuplicateVectorImage_ExercisesBitmapVectorResourceAndMouseBranches()
        {
            RunOnSta(() =>
            {
                // The enum is taken from the second assembly, because a value of the first
                // assembly's enum type would be rejected by this copy's `DisabledMode` setter.
                Type disabledModeType = CoreAddInVectorImageType.Assembly.GetType("TelroVo.Kleos.Outlook.View.UserControls.ImageDisabledModeEnum");
                ResetVectorImageCaches(CoreAddInVectorImageType);
                // The icon assembly name is set explicitly before `ImagePath` is loaded below, so
                // this static property is in place for that load.
                SetStaticProperty(CoreAddInVectorImageType, "IconsAssemblyName", "TelroVo.Kleos.Outlook.Icons");

                Image vectorImage = (Image)CreateVectorImage(CoreAddInVectorImageType);
                Assert.IsTrue(vectorImage.SnapsToDevicePixels);

                vectorImage.Source = BitmapSource.Create(1, 1, 96, 96, PixelFormats.Bgra32, null, new byte[4], 4);
                Assert.AreEqual("Bitmap", GetProperty(CoreAddInVectorImageType, vectorImage, "SourceType").ToString());

                DrawingImage drawingImage = CreateDrawingImage(Brushes.Red);
                vectorImage.Source = drawingImage;
                SetProperty(CoreAddInVectorImageType, vectorImage, "DefaultColor", Brushes.Red);
                SetProperty(CoreAddInVectorImageType, vectorImage, "MouseEnterColor", Brushes.Green);
                // The mode is set last, after both colors, before the control is disabled.
                SetProperty(CoreAddInVectorImageType, vectorImage, "DisabledMode", Enum.Parse(disabledModeType, "Grayed"));
                Assert.AreEqual("Vector", GetProperty(CoreAddInVectorImageType, vectorImage, "SourceType").ToString());

                vectorImage.IsEnabled = false;
                Assert.AreEqual(Brushes.DimGray, GetFirstBrush((DrawingImage)vectorImage.Source));
                vectorImage.IsEnabled = true;
                Assert.AreEqual(Brushes.Red, GetFirstBrush((DrawingImage)vectorImage.Source));

                InvokeInstance(CoreAddInVectorImageType, vectorImage, "OnMouseEnter", CreateMouseEventArgs(UIElement.MouseEnterEvent));
                Assert.AreEqual(Brushes.Green, GetProperty(CoreAddInVectorImageType, vectorImage, "DefaultColor"));

                InvokeInstance(CoreAddInVectorImageType, vectorImage, "OnMouseLeave", CreateMouseEventArgs(UIElement.MouseLeaveEvent));
                Assert.AreEqual(Brushes.Red, GetProperty(CoreAddInVectorImageType, vectorImage, "DefaultColor"));

                // Clearing comes before the resource load, so the final assertion shows that a
                // `DrawingImage` is loaded again after `Source` was null.
                SetProperty(CoreAddInVectorImageType, vectorImage, "ImagePath", string.Empty);
                Assert.IsNull(vectorImage.Source);

                SetProperty(CoreAddInVectorImageType, vectorImage, "ImagePath", "ok.xaml");
                Assert.IsInstanceOfType(vectorImage.Source, typeof(DrawingImage));
            });
        }

        private static object CreateVectorImage()
        {
            return CreateVectorImage(VectorImageType);
        }

        /// <summary>
        /// Relies on the type having a public parameterless constructor; `Activator.CreateInstance`
        /// throws otherwise.
        /// </summary>
        private static object CreateVectorImage(Type vectorImageType)
        {
            return Activator.CreateInstance(vectorImageType);
        }

        /// <summary>
        /// Builds the exact shape `GetFirstBrush` expects: a `DrawingGroup` whose first child is a
        /// `GeometryDrawing` painting a closed triangle (0,0)–(10,0)–(10,10) with `brush`.
        /// </summary>
        private static DrawingImage CreateDrawingImage(Brush brush)
        {
            DrawingGroup drawingGroup = new DrawingGroup();
            drawingGroup.Children.Add(new GeometryDrawing
            {
                Brush = brush,
                Geometry = Geometry.Parse("M 0,0 L 10,0 L 10,10 Z")
            });

            return new DrawingImage(drawingGroup);
        }

        /// <summary>
        /// The casts assume the layout built by `CreateDrawingImage` or an equivalent one; any
        /// other drawing layout throws `InvalidCastException`.
        /// </summary>
        private static Brush GetFirstBrush(DrawingImage image)
        {
            DrawingGroup drawingGroup = (DrawingGroup)image.Drawing;
            GeometryDrawing drawing = (GeometryDrawing)drawingGroup.Children[0];
            return drawing.Brush;
        }

        /// <summary>
        /// Always targets the first assembly's type; a null target is passed because the property
        /// is static.
        /// </summary>
        private static object GetStaticProperty(string propertyName)
        {
            PropertyInfo property = VectorImageType.GetProperty(propertyName);
            return property.GetValue(null, null);
        }

        /// <summary>
        /// `GetProperty` without binding flags finds only public members, so only public static
        /// properties can be set here.
        /// </summary>
        private static void SetStaticProperty(Type vectorImageType, string propertyName, object value)
        {
            PropertyInfo property = vectorImageType.GetProperty(propertyName);
            property.SetValue(null, value, null);
        }

        private static object GetProperty(object instance, string propertyName)
        {
            return GetProperty(VectorImageType, instance, propertyName);
        }

        /// <summary>
        /// Finds only public properties; reading a non-public one through this helper fails on the
        /// null `PropertyInfo`.
        /// </summary>
        private static object GetProperty(Type vectorImageType, object instance, string propertyName)
        {
            PropertyInfo property = vectorImageType.GetProperty(propertyName);
            return property.GetValue(instance, null);
        }

        private static void SetProperty(object instance, string propertyName, object value)
        {
            SetProperty(VectorImageType, instance, propertyName, value);
        }

        private static void SetProperty(Type vectorImageType, object instance, string propertyName, object value)
        {
            PropertyInfo property = vectorImageType.GetProperty(propertyName);
            property.SetValue(instance, value, null);
        }

        /// <summary>
        /// Forwards the `params` array unchanged to the overload below.
        /// </summary>
        private static object InvokeInstance(object instance, string methodName, params object[] args)
        {
            return InvokeInstance(VectorImageType, instance, methodName, args);
        }

        private static object InvokeInstance(Type vectorImageType, object instance, string methodName, params object[] args)
        {
            // Searches only non-public instance methods, so a public method of the same name is
            // not found here.
            MethodInfo method = vectorImageType.GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic);
            return method.Invoke(instance, args);
        }

        private static void ResetVectorImageCaches()
        {
            ResetVectorImageCaches(VectorImageType);
        }

        /// <summary>
        /// Replaces each named non-public static cache with a new instance of its declared type.
        /// The constructor gets two arguments: a name made unique by a 32-digit hex GUID, and null.
        /// </summary>
        private static void ResetVectorImageCaches(Type vectorImageType)
        {
            string[] names = { "VectorImageCache", "RasterImageCache" };
            foreach (string name in names)
            {
                PropertyInfo property = vectorImageType.GetProperty(name, BindingFlags.Static | BindingFlags.NonPublic);
                // A fresh GUID on every call keeps each new cache's name distinct from those made
                // in earlier calls or tests.
                property.SetValue(null, Activator.CreateInstance(property.PropertyType, name + Guid.NewGuid().ToString("N"), null), null);
            }
        }

        private static MouseEventArgs CreateMouseEventArgs(RoutedEvent routedEvent)
        {
            // The args are tied to the primary mouse device and stamped with the current tick
            // count.
            MouseEventArgs args = new MouseEventArgs(Mouse.PrimaryDevice, Environment.TickCount);
            // The routed event is set here because the constructor leaves it unset.
            args.RoutedEvent = routedEvent;
            return args;
        }
    }
}
