/*
 * Checks the extended control library one control at a time inside a PluginHost: book, cube, cover
 * flow, reflector, expander, color picker, HTML host, and the property grid with its boxes and
 * editors. Show starts the host with an application whose root visual is built at startup, and it
 * fails early on startup errors. Its lambda stores the new control in a local so the test can
 * drive it. Tests call host.Pump between a change and the checks that depend on it. Tree and Box
 * find parts of the property grid's visual tree by member name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Hosting;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using C1.Silverlight.Extended;
using C1.Silverlight.Extended.PropertyGrid;
using Xunit;

namespace HelpBurnerApplication.Tests
{
    public class ExtendedTests
    {
        // an object for the property grid, with a value of each kind its editors take
        public class Sample
        {
            /// <summary>
            /// The DefaultValue attributes give the values that the reset button restores:
            /// "Untitled" for Title and the theme named Apex for Palette.
            /// </summary>
            [DefaultValue("Untitled")]
            public string Title { get; set; }
            public Color Color { get; set; }
            [DefaultValue("Apex")]
            public ColorPalette Palette { get; set; }
            public Uri Link { get; set; }
            /// <summary>
            /// Parts gives the grid a collection to edit, and Ring gives it a method to call. Rings
            /// has a private setter, so only Ring changes it.
            /// </summary>
            public List<Sample> Parts { get; set; }
            public int Rings { get; private set; }
            public void Ring() { Rings++; }
        }

        // the host's documents folder under a temporary HOME
        public ExtendedTests() { ProgramSession.NewHome(); }

        // starts the plug-in with root as the application's page
        static PluginHost Show(Func<UIElement> root)
        {
            // Startup sets RootVisual, so root runs only after the application has started inside
            // the host.
            var host = PluginHost.Start(() =>
            {
                var app = new Application();
                app.Startup += (s, e) => app.RootVisual = root();
                return app;
            });
            // Any error raised during startup fails the test here, with the errors joined one per
            // line as the message.
            Assert.True(host.Errors.Count == 0, string.Join("\n", host.Errors));
            return host;
        }

        /// <summary>
        /// Depth-first walk of the visual tree, each node before its children; the recursion is
        /// lazy and yields nodes as it goes.
        /// </summary>
        static IEnumerable<DependencyObject> Tree(DependencyObject root)
        {
            yield return root;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
                foreach (var d in Tree(VisualTreeHelper.GetChild(root, i))) yield return d;
        }

        /// <summary>
        /// The one PropertyBox for the named member; Single throws if the grid shows none or
        /// several.
        /// </summary>
        static PropertyBox Box(DependencyObject grid, string member)
        {
            return Tree(grid).OfType<PropertyBox>().Single(b => b.PropertyAttribute.MemberName == member);
        }

        // a template whose Disabled state dims its root to half
        static ControlTemplate DimmedWhenDisabled()
        {
            // The factory builds a Grid root whose only visual state animates the root's own
            // Opacity to 0.5. With no From, the animation starts at the current opacity. The state
            // is placed in the root's name scope under the name Disabled, the name used to find it
            // when the control changes state.
            return new ControlTemplate
            {
                Factory = () =>
                {
                    var root = new Grid();
                    var dim = new DoubleAnimation { To = 0.5 };
                    Storyboard.SetTarget(dim, root);
                    Storyboard.SetTargetProperty(dim, new PropertyPath("Opacity"));
                    var disabled = new VisualState { Storyboard = new Storyboard { Children = { dim } } };
                    VisualStateManager.GetVisualStateGroups(root).Add(new VisualStateGroup { States = { disabled } });
                    root.OwnNameScope = new NameScope { { "Disabled", disabled } };
                    return root;
                }
            };
        }

        /// <summary>
        /// The example app's NextPage button must move to page 2, and the book must show a Chapter
        /// 1 text block, with no host errors.
        /// </summary>
        [Fact]
        public void Example_TurnsToPagesShowingTheirDataItems()
        {
            var host = PluginHost.Start(() => new ExtendedExample.App());
            host.Execute("click NextPage");
            Assert.Equal("TextBlock #PageNumber \"Page 2\"", host.Execute("dump PageNumber"));
            Assert.Contains("TextBlock \"Chapter 1\"", host.Execute("dump Book"));
            Assert.Empty(host.Errors);
        }

        /// <summary>
        /// Six pages at 400 by 300. TurnPage(true) reports success and moves from page 0 to 2, two
        /// pages per turn, and the PageDown key brings the book back to 0. A drag from near the
        /// bottom-right corner to the left edge turns forward again, and DragPageFinished reports
        /// target 2.
        /// </summary>
        [Fact]
        public void Book_TurnsPagesByMethodKeyAndCornerDrag()
        {
            C1Book book = null;
            var host = Show(() => book = new C1Book { Width = 400, Height = 300, ItemsSource = Enumerable.Range(0, 6).Select(i => new Border()).ToList() });
            Assert.True(book.TurnPage(true));
            host.Pump();
            Assert.Equal(2, book.CurrentPage);
            host.Key(book, "PageDown");
            host.Pump();
            Assert.Equal(0, book.CurrentPage);
            int finished = -1;
            book.DragPageFinished += (s, e) => finished = e.TargetPage;
            host.Drag(host.Find("Root"), new Point(395, 295), new Point(5, 295));
            host.Pump();
            Assert.Equal(2, finished);
            Assert.Equal(2, book.CurrentPage);
        }

        /// <summary>
        /// One Border per CubeFace, each tagged with the attached Face property. ShowFace(Right)
        /// sets RotationZ to 90. ShowItem of the top face sets RotationX to 90 and brings RotationZ
        /// back to 0, leaving the top face visible and the bottom one collapsed. Angles are
        /// compared to six decimals.
        /// </summary>
        [Fact]
        public void Cube_RotatesToAFaceAndToAnItem()
        {
            C1Cube cube = null;
            var faces = Enum.GetValues(typeof(CubeFace)).Cast<CubeFace>().ToDictionary(f => f, f => new Border());
            var host = Show(() =>
            {
                cube = new C1Cube { Width = 200, Height = 200 };
                foreach (var face in faces) { C1Cube.SetFace(face.Value, face.Key); cube.Items.Add(face.Value); }
                return cube;
            });
            cube.ShowFace(CubeFace.Right);
            host.Pump();
            Assert.Equal(90, cube.RotationZ, 6);
            cube.ShowItem(faces[CubeFace.Top]);
            host.Pump();
            Assert.Equal(90, cube.RotationX, 6);
            Assert.Equal(0, cube.RotationZ, 6);
            Assert.Equal(Visibility.Visible, faces[CubeFace.Top].Visibility);
            Assert.Equal(Visibility.Collapsed, faces[CubeFace.Bottom].Visibility);
        }

        /// <summary>
        /// The selected cover must have the highest ZIndex and a Matrix3DProjection, and clicking a
        /// cover must select it.
        /// </summary>
        [Fact]
        public void CoverFlow_BringsTheSelectedCoverToTheFront()
        {
            C1CoverFlow flow = null;
            var host = Show(() => flow = new C1CoverFlow { Width = 600, Height = 300, ItemsSource = Enumerable.Range(0, 5).Select(i => new Border { Width = 100, Height = 100 }).ToList() });
            Func<int, C1CoverFlowItem> cover = i => (C1CoverFlowItem)flow.ItemContainerGenerator.ContainerFromIndex(i);
            // front is the index of the cover with the highest ZIndex; OrderBy is stable, so on a
            // tie the highest index wins.
            Func<int> front = () => Enumerable.Range(0, 5).OrderBy(i => Canvas.GetZIndex(cover(i))).Last();
            flow.SelectedIndex = 2;
            host.Pump();
            Assert.Equal(2, front());
            Assert.IsType<Matrix3DProjection>(cover(2).ContentProjection);
            host.Click(cover(3));
            host.Pump();
            Assert.Equal(3, flow.SelectedIndex);
            Assert.Equal(3, front());
            flow.SelectedIndex = 42; // past the last cover: the scroll bar keeps it to the last
            host.Pump();
            Assert.Equal(4, flow.SelectedIndex);
            Assert.Equal(4, front());
        }

        /// <summary>
        /// With AutoUpdateReflection false the reflector does not update by itself, so
        /// UpdateReflection must replace the brush's bitmap. The new bitmap must be 50 pixels high,
        /// like the content, and the reflection panel must be as wide as the content and sit at
        /// plane 0.5.
        /// </summary>
        [Fact]
        public void CoverFlowItem_UpdatesItsReflection()
        {
            C1CoverFlowItem item = null;
            var content = new Border { Width = 100, Height = 50 };
            var host = Show(() => new StackPanel { Orientation = Orientation.Horizontal, Children = { (item = new C1CoverFlowItem { AutoUpdateReflection = false, Content = content }) } });
            var reflector = (C1Reflector)host.Find("Reflector");
            Assert.False(reflector.AutoUpdate);
            var effect = new ReflectionEffect();
            reflector.ReflectionEffects.Add(effect);
            host.Pump();
            Assert.Equal(0.5, effect.ReflectionPlane, 6);
            var reflection = (Panel)host.Find("Reflection");
            Assert.Equal(100, reflection.Width);
            // The reflection bitmap is the Background of the first child of the first child of the
            // Reflection panel.
            var brush = (ImageBrush)((Panel)((Panel)reflection.Children[0]).Children[0]).Background;
            var before = brush.ImageSource;
            item.UpdateReflection();
            Assert.NotSame(before, brush.ImageSource);
            Assert.Equal(50, ((WriteableBitmap)brush.ImageSource).PixelHeight);
            // updating on its own, it follows a later resize of the content
            item.AutoUpdateReflection = true;
            host.Pump();
            content.Width = 160;
            host.Pump();
            Assert.Equal(160, ((WriteableBitmap)brush.ImageSource).PixelWidth);
        }

        /// <summary>
        /// SelectedIndex 3 is set in the initializer, before the template supplies the scroll bar.
        /// Once the template is applied, the scroll bar must show 3 and the selection must still be
        /// 3.
        /// </summary>
        [Fact]
        public void CoverFlow_ScrollBarShowsASelectionMadeBeforeItsTemplate()
        {
            C1CoverFlow flow = null;
            var host = Show(() => flow = new C1CoverFlow { Width = 600, Height = 300, SelectedIndex = 3, ItemsSource = Enumerable.Range(0, 5).Select(i => new Border()).ToList() });
            Assert.Equal(3, ((ScrollBar)host.Find("Scroll")).Value);
            Assert.Equal(3, flow.SelectedIndex);
        }

        /// <summary>
        /// Reads CompositionTarget's private static _rendering delegate by reflection; the
        /// reflector counts as capturing while a handler whose target is a C1VisualImageSource is
        /// on it. Showing the reflector adds the handler. Removing it from the tree and pumping
        /// takes the handler off, and adding it again puts the handler back.
        /// </summary>
        [Fact]
        public void Reflector_CapturesEachFrameOnlyWhileShown()
        {
            var rendering = typeof(CompositionTarget).GetField("_rendering", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            Func<bool> capturing = () => rendering.GetValue(null) is Delegate d && d.GetInvocationList().Any(h => h.Target is C1VisualImageSource);
            var panel = new StackPanel();
            var reflector = new C1Reflector { Content = new Border { Width = 100, Height = 50 } };
            var host = Show(() => { panel.Children.Add(reflector); return panel; });
            Assert.True(capturing());
            panel.Children.Remove(reflector);
            host.Pump();
            Assert.False(capturing());
            panel.Children.Add(reflector);
            host.Pump();
            Assert.True(capturing());
        }

        /// <summary>
        /// Runs for C1Expander and for C1AccordionItem, each in its own host. The header shows as
        /// the ExpandButton's content, and a click expands the control and shows ExpandSite.
        /// Setting IsExpanded to false in code must raise the event, uncheck the button and
        /// collapse the site, so the events arrive as true then false.
        /// </summary>
        [Fact]
        public void ExpanderAndAccordionItem_ExpandAndCollapse()
        {
            foreach (var expander in new C1Expander[] { new C1Expander(), new C1AccordionItem() })
            {
                var host = Show(() => { expander.Header = "More"; expander.Content = new TextBlock(); return expander; });
                var changes = new List<bool>();
                expander.IsExpandedChanged += (s, e) => changes.Add(e.NewValue);
                var button = (ToggleButton)host.Find("ExpandButton");
                Assert.Equal("More", button.Content);
                host.Click(button);
                Assert.Equal(Visibility.Visible, host.Find("ExpandSite").Visibility);
                expander.IsExpanded = false;
                Assert.Equal(new[] { true, false }, changes);
                Assert.False(button.IsChecked);
                Assert.Equal(Visibility.Collapsed, host.Find("ExpandSite").Visibility);
            }
        }

        /// <summary>
        /// Verve's fifth entry is Accent 1, and clicking the fifth palette button picks it, FF388C,
        /// and closes the drop-down. The hex box shows the color as AARRGGBB, here FFFF388C, and
        /// accepts lower case: 800000ff is alpha 0x80, red 0, green 0 and blue 0xFF.
        /// </summary>
        [Fact]
        public void ColorPicker_PicksFromThePaletteAndTheHexBox()
        {
            var verve = ColorPalette.GetColorPalette(Office2007ColorTheme.Verve);
            Assert.Equal("Accent 1", verve[4].Description);
            C1ColorPicker picker = null;
            var host = Show(() => picker = new C1ColorPicker { Palette = verve });
            host.Click(host.Find("DropDownButton"));
            host.Click(((Panel)host.Find("PaletteButtons")).Children[4]);
            Assert.Equal(Color.FromArgb(255, 0xFF, 0x38, 0x8C), picker.SelectedColor);
            Assert.False(picker.IsDropDownOpen);
            host.Click(host.Find("DropDownButton"));
            var hex = (C1HexColorBox)host.Find("HexBox");
            Assert.Equal("FFFF388C", hex.Text);
            host.Text(hex, "800000ff");
            Assert.Equal(Color.FromArgb(0x80, 0, 0, 0xFF), picker.SelectedColor);
        }

        /// <summary>
        /// The HTML goes into a div in the page body, given the control's 200 px width and display
        /// block. After SourceUri is set and the host pumps, the div holds an iframe filling it,
        /// with the address as src.
        /// </summary>
        [Fact]
        public void HtmlHost_PutsItsHtmlAndThenItsAddressIntoThePage()
        {
            C1HtmlHost html = null;
            var host = Show(() => new StackPanel { Children = { (html = new C1HtmlHost { Width = 200, Height = 100, SourceHtml = "<p>Hello</p>" }) } });
            var overlay = HtmlPage.Document.Body.Children.OfType<HtmlElement>().Single(e => e.TagName == "div");
            Assert.EndsWith("><p>Hello</p></div>", (string)overlay.GetProperty("innerHTML"));
            Assert.Equal("200px", overlay.GetStyleAttribute("width"));
            Assert.Equal("block", overlay.GetStyleAttribute("display"));
            html.SourceUri = new Uri("http://localhost/help.html");
            host.Pump();
            Assert.StartsWith("<iframe width=\"100%\" height=\"100%\" src=\"http://localhost/help.html\"", (string)overlay.GetProperty("innerHTML"));
        }

        /// <summary>
        /// A host inside a popup that is never opened must start without errors and keep its
        /// element's parent out of the page body. Dispose is called at the end.
        /// </summary>
        [Fact]
        public void HtmlHost_InAClosedPopupStaysOutOfThePage()
        {
            C1HtmlHost html = null;
            var host = Show(() => new StackPanel { Children = { new Popup { Child = (html = new C1HtmlHost { Width = 200, Height = 100, SourceHtml = "<p>Later</p>" }) } } });
            host.Pump();
            Assert.Empty(host.Errors);
            Assert.DoesNotContain(html.HtmlElement.Parent, HtmlPage.Document.Body.Children);
            html.Dispose();
        }

        /// <summary>
        /// Edits each property through the editor its box shows. Title takes text, and Color uses
        /// the drop-down, whose second palette button gives black. Palette is selected by theme
        /// index, and Link takes text parsed into a Uri. For Parts, the box's own OpenButton opens
        /// the collection editor, whose AddButton adds one Sample and raises the box's ValueChanged
        /// once.
        /// </summary>
        [Fact]
        public void PropertyGrid_EditsEachKindOfValueThroughItsEditor()
        {
            var sample = new Sample { Parts = new List<Sample>() };
            C1PropertyGrid grid = null;
            var host = Show(() => grid = new C1PropertyGrid { SelectedObject = sample });
            host.Text((UIElement)Box(grid, "Title").CurrentEditor, "Guide");
            Assert.Equal("Guide", sample.Title);
            host.Click(host.Find("DropDownButton"));
            host.Click(((Panel)host.Find("PaletteButtons")).Children[1]);
            Assert.Equal(Colors.Black, sample.Color);
            host.Select((UIElement)Box(grid, "Palette").CurrentEditor, (int)Office2007ColorTheme.Civic);
            Assert.Equal("Civic", sample.Palette.ThemeName);
            host.Text((UIElement)Box(grid, "Link").CurrentEditor, "http://localhost/a.html");
            Assert.Equal(new Uri("http://localhost/a.html"), sample.Link);
            var parts = Box(grid, "Parts");
            int changes = 0;
            parts.ValueChanged += (s, e) => changes++;
            host.Click(Tree(parts).OfType<Button>().Single(b => b.Name == "OpenButton"));
            host.Click(host.Find("AddButton"));
            Assert.Single(sample.Parts);
            Assert.Equal(1, changes);
        }

        [Fact]
        public void PropertyBox_ResetsAValueToItsDefault()
        {
            var sample = new Sample { Title = "Guide" };
            C1PropertyGrid grid = null;
            var host = Show(() => grid = new C1PropertyGrid { SelectedObject = sample });
            // the palette, null at first, was reset to its default: its editor was attached again and lists each theme once
            Assert.Equal("Apex", sample.Palette.ThemeName);
            var palette = Box(grid, "Palette");
            var editor = (ColorPaletteEditor)palette.CurrentEditor;
            Assert.Equal(23, editor.Items.Count);
            // After Metro is selected, the reset button must restore Apex both on the object and
            // as the editor's selected item. Resetting Title must likewise restore Untitled on the
            // object and in its text box.
            host.Select(editor, (int)Office2007ColorTheme.Metro);
            host.Click(palette.ResetButton);
            Assert.Equal("Apex", sample.Palette.ThemeName);
            Assert.Equal("Apex", ((ColorPalette)editor.SelectedItem).ThemeName);
            var title = Box(grid, "Title");
            host.Click(title.ResetButton);
            Assert.Equal("Untitled", sample.Title);
            Assert.Equal("Untitled", ((TextBox)title.CurrentEditor).Text);
        }

        /// <summary>
        /// Clicking the method box's ActionButton must call Sample.Ring exactly once.
        /// </summary>
        [Fact]
        public void MethodBox_InvokesItsMethod()
        {
            var sample = new Sample();
            var host = Show(() => new C1PropertyGrid { SelectedObject = sample });
            host.Click(host.Find("ActionButton"));
            Assert.Equal(1, sample.Rings);
        }

        /// <summary>
        /// A MethodBox with no method set shows an ActionButton with no content.
        /// </summary>
        [Fact]
        public void MethodBox_ShowsNoCaptionWithoutAMethod()
        {
            var box = new MethodBox();
            var host = Show(() => box);
            Assert.Null(((Button)host.Find("ActionButton")).Content);
        }

        /// <summary>
        /// The color button uses the dimming template. Disabling it must move it to the Disabled
        /// state and set the template root's opacity to 0.5, which is read with no pump in between.
        /// </summary>
        [Fact]
        public void ColorButton_LooksDisabledOnceDisabled()
        {
            C1ColorButton button = null;
            var host = Show(() => button = new C1ColorButton { Template = DimmedWhenDisabled() });
            button.IsEnabled = false;
            Assert.Equal(0.5, ((UIElement)VisualTreeHelper.GetChild(button, 0)).Opacity);
        }

        /// <summary>
        /// Replacing the box's CurrentEditor detaches the collection editor. A later Add still puts
        /// the item into sample.Parts, but the detached editor must raise no ValueChanged.
        /// </summary>
        [Fact]
        public void CollectionEditor_StopsNotifyingOnceDetached()
        {
            var sample = new Sample { Parts = new List<Sample>() };
            C1PropertyGrid grid = null;
            var host = Show(() => grid = new C1PropertyGrid { SelectedObject = sample });
            var parts = Box(grid, "Parts");
            host.Click(Tree(parts).OfType<Button>().Single(b => b.Name == "OpenButton"));
            var editor = (CollectionEditor)parts.CurrentEditor;
            int changes = 0;
            editor.ValueChanged += (s, e) => changes++;
            parts.CurrentEditor = new StringEditor();
            host.Click(host.Find("AddButton"));
            Assert.Single(sample.Parts);
            Assert.Equal(0, changes);
        }
    }
}
