/*
 * Pins the input-to-output behaviour of the add-in's WPF value converters by calling Convert and
 * ConvertBack directly, with no binding engine or XAML involved. Each test builds its own
 * converter instance and passes a value, a target type, an optional parameter and the invariant
 * culture. It then asserts on the returned object, its type, or the exception thrown. Single-value
 * converters turn booleans, visibilities, collections, file names and InfoPanelStateEnum values
 * into visibilities, grid lengths, brushes or XAML resource names. The multi-value converters take
 * object arrays in which each element's position carries meaning.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Kleos.Outlook.View.Controls;
using TelroVo.Kleos.Outlook.View.Converters;

namespace AddIn_Test_Project.Tests.View
{
    /// <summary>
    /// The category tag lets a test run include or exclude these tests as a group, since they
    /// depend on WPF types such as Visibility, GridLength and SolidColorBrush from the Windows
    /// desktop assemblies.
    /// </summary>
    [TestClass]
    [TestCategory("Windows")]
    public class ViewConvertersTests
    {
        [TestMethod]
        public void BoolToVisibilityConverterReverse_True_ReturnsCollapsed()
        {
            var converter = new BoolToVisibilityConverterReverse();

            // True must map to Collapsed rather than Hidden, so the bound element also gives up
            // its layout space instead of leaving a blank gap.
            var result = converter.Convert(true, typeof(Visibility), null, CultureInfo.InvariantCulture);

            Assert.AreEqual(Visibility.Collapsed, result);
        }

        [TestMethod]
        public void BoolToVisibilityConverterReverse_False_ReturnsVisible()
        {
            var converter = new BoolToVisibilityConverterReverse();

            var result = converter.Convert(false, typeof(Visibility), null, CultureInfo.InvariantCulture);

            Assert.AreEqual(Visibility.Visible, result);
        }

        /// <summary>
        /// ExpectedException passes only on exactly NotImplementedException, because derived types
        /// are rejected by default, so ConvertBack must throw that type itself.
        /// </summary>
        [TestMethod]
        [ExpectedException(typeof(NotImplementedException))]
        public void BoolToVisibilityConverterReverse_ConvertBack_Throws()
        {
            var converter = new BoolToVisibilityConverterReverse();

            converter.ConvertBack(Visibility.Visible, typeof(bool), null, CultureInfo.InvariantCulture);
        }

        [TestMethod]
        public void ContraryofVisibilityConverter_Visible_ReturnsCollapsed()
        {
            var converter = new ContraryofVisibilityConverter();

            var result = converter.Convert(Visibility.Visible, typeof(Visibility), null, CultureInfo.InvariantCulture);

            Assert.AreEqual(Visibility.Collapsed, result);
        }

        [TestMethod]
        public void ContraryofVisibilityConverter_Collapsed_ReturnsVisible()
        {
            var converter = new ContraryofVisibilityConverter();

            var result = converter.Convert(Visibility.Collapsed, typeof(Visibility), null, CultureInfo.InvariantCulture);

            Assert.AreEqual(Visibility.Visible, result);
        }

        [TestMethod]
        public void ContraryofVisibilityConverter_Hidden_ReturnsVisible()
        {
            var converter = new ContraryofVisibilityConverter();

            // Hidden maps to Visible just as Collapsed does. With Visible, Hidden and Collapsed as
            // the three named Visibility values, these three tests cover every one of them.
            var result = converter.Convert(Visibility.Hidden, typeof(Visibility), null, CultureInfo.InvariantCulture);

            Assert.AreEqual(Visibility.Visible, result);
        }

        [TestMethod]
        public void CollectionToVisibilityConverter_NonEmptyCollection_ReturnsVisible()
        {
            var converter = new CollectionToVisibilityConverter();
            // Any element count above zero yields Visible. Only emptiness matters here, not the
            // element type or the values.
            var data = new List<int> { 1, 2, 3 };

            var result = converter.Convert(data, typeof(Visibility), null, CultureInfo.InvariantCulture);

            Assert.AreEqual(Visibility.Visible, result);
        }

        [TestMethod]
        public void CollectionToVisibilityConverter_EmptyCollection_ReturnsCollapsed()
        {
            var converter = new CollectionToVisibilityConverter();
            var data = new List<int>();

            var result = converter.Convert(data, typeof(Visibility), null, CultureInfo.InvariantCulture);

            Assert.AreEqual(Visibility.Collapsed, result);
        }

        [TestMethod]
        public void ExpanderToBooleanConverter_EqualValues_ReturnsTrue()
        {
            var converter = new ExpanderToBooleanConverter();

            // The converter compares the bound value with the converter parameter: "foo" against
            // "foo" gives true, and against "bar" gives false.
            var result = converter.Convert("foo", typeof(bool), "foo", CultureInfo.InvariantCulture);

            Assert.AreEqual(true, result);
        }

        [TestMethod]
        public void ExpanderToBooleanConverter_DifferentValues_ReturnsFalse()
        {
            var converter = new ExpanderToBooleanConverter();

            var result = converter.Convert("foo", typeof(bool), "bar", CultureInfo.InvariantCulture);

            Assert.AreEqual(false, result);
        }

        [TestMethod]
        public void ExpanderToBooleanConverter_NullValue_ReturnsFalse()
        {
            var converter = new ExpanderToBooleanConverter();

            // A null value with a non-null parameter must come back as false rather than throwing.
            var result = converter.Convert(null, typeof(bool), "foo", CultureInfo.InvariantCulture);

            Assert.AreEqual(false, result);
        }

        [TestMethod]
        public void ExpanderToBooleanConverter_ConvertBack_True_ReturnsParameter()
        {
            var converter = new ExpanderToBooleanConverter();

            // ConvertBack is the reverse of the equality check. A true input hands back the
            // parameter itself, so the bound source is set to "param".
            var result = converter.ConvertBack(true, typeof(object), "param", CultureInfo.InvariantCulture);

            Assert.AreEqual("param", result);
        }

        [TestMethod]
        public void ExpanderToBooleanConverter_ConvertBack_False_ReturnsNull()
        {
            var converter = new ExpanderToBooleanConverter();

            // A false input yields null instead of the parameter.
            var result = converter.ConvertBack(false, typeof(object), "param", CultureInfo.InvariantCulture);

            Assert.IsNull(result);
        }

        [TestMethod]
        public void BoolToRowHeigth_True_ReturnsHalfStar()
        {
            var converter = new BoolToRowHeigth();

            // The unboxing cast to GridLength throws InvalidCastException if the converter returns
            // any other type, so the cast is itself part of the check.
            var result = (GridLength)converter.Convert(true, typeof(GridLength), "0", CultureInfo.InvariantCulture);

            Assert.AreEqual(GridUnitType.Star, result.GridUnitType);
            // A true input with parameter "0" must give a 0.5 star row, a proportional share of
            // the remaining space rather than a fixed size.
            Assert.AreEqual(0.5, result.Value);
        }

        [TestMethod]
        public void BoolToRowHeigth_False_Parameter0_Returns95()
        {
            var converter = new BoolToRowHeigth();

            // With false, the parameter selects the result. "0" gives a fixed 95-pixel row, while
            // "1" in the next test gives a zero-pixel row.
            var result = (GridLength)converter.Convert(false, typeof(GridLength), "0", CultureInfo.InvariantCulture);

            Assert.AreEqual(GridUnitType.Pixel, result.GridUnitType);
            Assert.AreEqual(95, result.Value);
        }

        [TestMethod]
        public void BoolToRowHeigth_False_Parameter1_ReturnsZero()
        {
            var converter = new BoolToRowHeigth();

            var result = (GridLength)converter.Convert(false, typeof(GridLength), "1", CultureInfo.InvariantCulture);

            Assert.AreEqual(GridUnitType.Pixel, result.GridUnitType);
            // A zero-pixel row hides its content while the Grid keeps the row definition.
            Assert.AreEqual(0, result.Value);
        }

        [TestMethod]
        public void WidthColumnConverter_Collapsed_ReturnsAuto()
        {
            var converter = new WidthColumnConverter();

            var result = (GridLength)converter.Convert(Visibility.Collapsed, typeof(GridLength), null, CultureInfo.InvariantCulture);

            // GridLength overrides Equals, so comparing with GridLength.Auto checks both the unit
            // type and the value.
            Assert.AreEqual(GridLength.Auto, result);
        }

        [TestMethod]
        public void WidthColumnConverter_Visible_ReturnsTwoStar()
        {
            var converter = new WidthColumnConverter();

            var result = (GridLength)converter.Convert(Visibility.Visible, typeof(GridLength), null, CultureInfo.InvariantCulture);

            Assert.AreEqual(GridUnitType.Star, result.GridUnitType);
            // Visible gives a 2-star column, twice the share of a 1-star sibling column.
            Assert.AreEqual(2, result.Value);
        }

        [TestMethod]
        public void ExtToImageConverter_MapsKnownExtensionsAndFallbacks()
        {
            var converter = new ExtToImageConverter();

            // Mapping goes by group of extension, not by the literal extension text, so an .xml
            // file gets the HTML icon.
            Assert.AreEqual("file_html.xaml", converter.Convert("invoice.xml", typeof(string), null, CultureInfo.InvariantCulture));
            Assert.AreEqual("file_text.xaml", converter.Convert("notes.txt", typeof(string), null, CultureInfo.InvariantCulture));
            Assert.AreEqual("file_pdf.xaml", converter.Convert("scan.pdf", typeof(string), null, CultureInfo.InvariantCulture));
            Assert.AreEqual("file_doc.xaml", converter.Convert("letter.doc", typeof(string), null, CultureInfo.InvariantCulture));
            Assert.AreEqual("file_pptx.xaml", converter.Convert("slides.pptx", typeof(string), null, CultureInfo.InvariantCulture));
            Assert.AreEqual("file_xlsx.xaml", converter.Convert("sheet.xlsx", typeof(string), null, CultureInfo.InvariantCulture));
            Assert.AreEqual("file_email.xaml", converter.Convert("mail.msg", typeof(string), null, CultureInfo.InvariantCulture));
            // Both jpeg and other image types share one image icon. Only jpeg is checked here.
            Assert.AreEqual("file_image.xaml", converter.Convert("photo.jpeg", typeof(string), null, CultureInfo.InvariantCulture));
            // An extension outside every known group falls back to the unknown-file icon.
            Assert.AreEqual("file_unknown.xaml", converter.Convert("signature.p7m", typeof(string), null, CultureInfo.InvariantCulture));
            // Null input is expected to throw exactly NullReferenceException. This differs from
            // FileExtToImagePathConverter below, which maps null to the unknown icon.
            Assert.ThrowsException<NullReferenceException>(() => converter.Convert(null, typeof(string), null, CultureInfo.InvariantCulture));
            // ConvertBack is one-way only for this converter and must throw
            // NotImplementedException.
            Assert.ThrowsException<NotImplementedException>(() => converter.ConvertBack(null, typeof(string), null, CultureInfo.InvariantCulture));
        }

        [TestMethod]
        public void FileExtensionConverters_MapKnownValuesAndFallbacks()
        {
            var fileConverter = new FileExtToImagePathConverter();
            var extensionConverter = new ExtensionToImageConverter();

            // FileExtToImagePathConverter takes whole file names and maps on the part after the
            // last dot. ExtensionToImageConverter, used further down, takes a bare
            // extension with no dot.
            Assert.AreEqual("file_xls.xaml", fileConverter.Convert("budget.xls", typeof(string), null, CultureInfo.InvariantCulture));
            // Extensions with no common meaning still land in a known group; this one maps to the
            // email icon.
            Assert.AreEqual("file_email.xaml", fileConverter.Convert("message.pctefilingfinal", typeof(string), null, CultureInfo.InvariantCulture));
            // A suffix longer than "pdf" still gets the PDF icon, so any code relying on plain
            // prefix or suffix matching must keep this case.
            Assert.AreEqual("file_pdf.xaml", fileConverter.Convert("copy.pdfcopy", typeof(string), null, CultureInfo.InvariantCulture));
            Assert.AreEqual("file_doc.xaml", fileConverter.Convert("draft.new", typeof(string), null, CultureInfo.InvariantCulture));
            // This extension maps to the HTML icon, the same group that .xml uses in
            // ExtToImageConverter.
            Assert.AreEqual("file_html.xaml", fileConverter.Convert("feed.jura_document", typeof(string), null, CultureInfo.InvariantCulture));
            // Archive extensions such as 7z map to a compressed-file icon, a group that
            // ExtToImageConverter is not tested for.
            Assert.AreEqual("file_compressed.xaml", fileConverter.Convert("archive.7z", typeof(string), null, CultureInfo.InvariantCulture));
            Assert.AreEqual("file_image.xaml", fileConverter.Convert("image.png", typeof(string), null, CultureInfo.InvariantCulture));
            // An unrecognised extension, even one that looks like the matched ones, must fall back
            // to the unknown icon.
            Assert.AreEqual("file_unknown.xaml", fileConverter.Convert("unknown.court_message", typeof(string), null, CultureInfo.InvariantCulture));
            // Null input is tolerated here and yields the unknown icon instead of throwing.
            Assert.AreEqual("file_unknown.xaml", fileConverter.Convert(null, typeof(string), null, CultureInfo.InvariantCulture));

            Assert.AreEqual("file_text.xaml", extensionConverter.Convert("txt", typeof(string), null, CultureInfo.InvariantCulture));
            Assert.AreEqual("file_email.xaml", extensionConverter.Convert("pctefilingfinal", typeof(string), null, CultureInfo.InvariantCulture));
            Assert.AreEqual("file_pdf.xaml", extensionConverter.Convert("pdfcopy", typeof(string), null, CultureInfo.InvariantCulture));
            Assert.AreEqual("file_doc.xaml", extensionConverter.Convert("new", typeof(string), null, CultureInfo.InvariantCulture));
            // This bare extension maps to the HTML icon, as the jura_document case does in the
            // file-name converter.
            Assert.AreEqual("file_html.xaml", extensionConverter.Convert("einvoicedocument", typeof(string), null, CultureInfo.InvariantCulture));
            Assert.AreEqual("file_compressed.xaml", extensionConverter.Convert("rar", typeof(string), null, CultureInfo.InvariantCulture));
            Assert.AreEqual("file_unknown.xaml", extensionConverter.Convert("p7m", typeof(string), null, CultureInfo.InvariantCulture));
            // Docx keeps its own icon, distinct from file_doc, which the "new" case above returns.
            Assert.AreEqual("file_docx.xaml", extensionConverter.Convert("docx", typeof(string), null, CultureInfo.InvariantCulture));

            // Both file-extension converters are one-way, so their ConvertBack methods must throw.
            Assert.ThrowsException<NotImplementedException>(() => fileConverter.ConvertBack(null, typeof(string), null, CultureInfo.InvariantCulture));
            Assert.ThrowsException<NotImplementedException>(() => extensionConverter.ConvertBack(null, typeof(string), null, CultureInfo.InvariantCulture));
        }

        [TestMethod]
        public void FolderAndInfoPanelConverters_ReturnExpectedVisualValues()
        {
            var folderConverter = new ChangeDefaultImageFolderConverter();
            var colorConverter = new ChangeDefaultImageColorConverter();
            var multiConverter = new MultiValueConverter();
            var brushConverter = new InfoPanelTypeToBrushConverter();
            var backgroundConverter = new InfoPanelTypeBackgroundConverter();
            var stateConverter = new InfoPanelStateConverter();

            // A true flag selects the windowed folder icon and false selects the plain one.
            Assert.AreEqual("folder_window.xaml", folderConverter.Convert(true, typeof(string), null, CultureInfo.InvariantCulture));
            Assert.AreEqual("folder.xaml", folderConverter.Convert(false, typeof(string), null, CultureInfo.InvariantCulture));
            // A non-bool value yields null instead of throwing.
            Assert.IsNull(folderConverter.Convert("bad", typeof(string), null, CultureInfo.InvariantCulture));

            // Only the returned type is asserted, not the colour, so the colour choice can change
            // without breaking this test.
            Assert.IsInstanceOfType(colorConverter.Convert(true, typeof(Brush), null, CultureInfo.InvariantCulture), typeof(SolidColorBrush));
            Assert.IsInstanceOfType(colorConverter.Convert(false, typeof(Brush), null, CultureInfo.InvariantCulture), typeof(SolidColorBrush));

            // The multi-value converter reads a three-element bool array. The combinations
            // true/false/false, false/false/false and true/true/false each yield a
            // SolidColorBrush.
            Assert.IsInstanceOfType(multiConverter.Convert(new object[] { true, false, false }, typeof(Brush), null, CultureInfo.InvariantCulture), typeof(SolidColorBrush));
            Assert.IsInstanceOfType(multiConverter.Convert(new object[] { false, false, false }, typeof(Brush), null, CultureInfo.InvariantCulture), typeof(SolidColorBrush));
            Assert.IsInstanceOfType(multiConverter.Convert(new object[] { true, true, false }, typeof(Brush), null, CultureInfo.InvariantCulture), typeof(SolidColorBrush));
            // The combination false/true/false yields null, so the target property gets no brush
            // from this converter.
            Assert.IsNull(multiConverter.Convert(new object[] { false, true, false }, typeof(Brush), null, CultureInfo.InvariantCulture));
            // A non-bool first element also yields null rather than throwing.
            Assert.IsNull(multiConverter.Convert(new object[] { "bad", true, false }, typeof(Brush), null, CultureInfo.InvariantCulture));

            Assert.IsInstanceOfType(brushConverter.Convert(InfoPanelStateEnum.Positive, typeof(Brush), null, CultureInfo.InvariantCulture), typeof(Brush));
            Assert.IsInstanceOfType(brushConverter.Convert(InfoPanelStateEnum.Inconclusive, typeof(Brush), null, CultureInfo.InvariantCulture), typeof(Brush));
            // Casting 99 to the enum checks that the brush converter still returns a Brush for
            // that value instead of throwing.
            Assert.IsInstanceOfType(brushConverter.Convert((InfoPanelStateEnum)99, typeof(Brush), null, CultureInfo.InvariantCulture), typeof(Brush));

            // The background converter is only checked for returning some Brush for both named
            // states.
            Assert.IsInstanceOfType(backgroundConverter.Convert(InfoPanelStateEnum.Positive, typeof(Brush), null, CultureInfo.InvariantCulture), typeof(Brush));
            Assert.IsInstanceOfType(backgroundConverter.Convert(InfoPanelStateEnum.Inconclusive, typeof(Brush), null, CultureInfo.InvariantCulture), typeof(Brush));

            // Positive maps to the check icon and Inconclusive to the warning icon.
            Assert.AreEqual("check.xaml", stateConverter.Convert(InfoPanelStateEnum.Positive, typeof(string), null, CultureInfo.InvariantCulture));
            Assert.AreEqual("sign_warning.xaml", stateConverter.Convert(InfoPanelStateEnum.Inconclusive, typeof(string), null, CultureInfo.InvariantCulture));
            // For the cast value 99 the converter must return an empty string, not null and not an
            // exception.
            Assert.AreEqual(string.Empty, stateConverter.Convert((InfoPanelStateEnum)99, typeof(string), null, CultureInfo.InvariantCulture));
        }

        [TestMethod]
        public void TabItemTextBlockConverter_UsesVisibilityAndAvailableWidth()
        {
            var converter = new TabItemTextBlockConverter();

            // The first element is a double and the second a Visibility. When the second is
            // Collapsed, the result is Visible with only three elements supplied.
            Assert.AreEqual(
                Visibility.Visible,
                converter.Convert(new object[] { 100d, Visibility.Collapsed, 200d }, typeof(Visibility), "0", CultureInfo.InvariantCulture));

            // With a Visible second element and four elements, 100/70/40 with parameter "0" must
            // yield Collapsed.
            Assert.AreEqual(
                Visibility.Collapsed,
                converter.Convert(new object[] { 100d, Visibility.Visible, 70d, 40d }, typeof(Visibility), "0", CultureInfo.InvariantCulture));

            // Changing the third element to 30 and the parameter to "5" flips the result to
            // Visible, so both values feed the decision.
            Assert.AreEqual(
                Visibility.Visible,
                converter.Convert(new object[] { 100d, Visibility.Visible, 30d, 40d }, typeof(Visibility), "5", CultureInfo.InvariantCulture));

            // ConvertBack is one-way for this converter too; null arguments are passed because the
            // method must throw before using any of them.
            Assert.ThrowsException<NotImplementedException>(() => converter.ConvertBack(null, null, null, CultureInfo.InvariantCulture));
        }
    }
}
