/*
 * Tests check the model-view pieces. Bound views show table cells and are reused as a model
 * changes. List models map flat positions onto rows and columns. A linear layout positions and
 * sizes its children. Controls find their scene file through an attribute and adopt a given scene.
 * A watermark behavior and a conditional disposable are also checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Monosyne;
using Monosyne.MVC;
using Monosyne.Platform;
using Monosyne.Scene.V2;
using Monosyne.Scene.V2.Widgets;
using Monosyne.Utils;
using SYDENOR.Common.UI;
using SYDENOR.Common.UI.Controls;
using SYDENOR.Common.UI.ModelView;

namespace SYDENOR.Common.Tests
{
    public class ModelViewTests
    {
        /// <summary>
        /// Records Dispose so tests can see that disposal reaches child objects.
        /// </summary>
        private class Probe : SceneObject
        {
            public bool Disposed;

            public Probe(Game game) : base(game)
            {
            }

            protected override void Dispose(bool disposing)
            {
                Disposed = true;
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Logs each SetData call as "model:tag" into a list shared with the test.
        /// </summary>
        private class View<T> : ScrollSceneItem, IDataView<T>
        {
            private readonly List<string> _shown;

            public View(SceneObject scene, List<string> shown) : base(scene, null)
            {
                _shown = shown;
            }

            public void SetData(T model, int tag)
            {
                _shown.Add(model + ":" + tag);
            }
        }

        /// <summary>
        /// The attribute path supplies both the scene file and its folder, popups/win.
        /// </summary>
        [SceneResource("popups/win/WinPopup.scene")]
        private class WinPopup : Popup<int>
        {
            public WinPopup(SceneObject scene, Monosyne.Content.IHierarchicContentManager cm) : base(scene, cm)
            {
            }
        }

        /// <summary>
        /// A derived attribute with its own path. The test expects the lookup to throw for a class
        /// marked with it.
        /// </summary>
        private class OwnSceneAttribute : SceneResourceAttribute
        {
            public OwnSceneAttribute(string path) : base(path)
            {
            }
        }

        [OwnScene("x/y.scene")]
        private class OtherControl
        {
        }

        /// <summary>
        /// Has no scene attribute; the test uses it for the failing lookup and for the watermark.
        /// </summary>
        private class Edit : AbstractTextEdit
        {
            public Edit(Game game) : base(game)
            {
            }
        }

        /// <summary>
        /// Initializes the game and runs one frame before returning. The caller disposes the game.
        /// </summary>
        private static TestGame Start(TestAssets assets)
        {
            var game = new TestGame(new StandInPlatform(1280, 720, assets.Folder));
            game.Initialize();
            game.Frames(1);
            return game;
        }

        /// <summary>
        /// Builds a sized scene with two Probe children so tests can see how a view treats them.
        /// </summary>
        private static SceneObject Scene(Game game, int width, int height)
        {
            var scene = new SceneObject(game) { Size = new Size(width, height) };
            scene.AddChild(new Probe(game));
            scene.AddChild(new Probe(game));
            return scene;
        }

        [Fact]
        public void TableShowsEachCellThroughTheViewBoundToItsDataType()
        {
            using (var assets = TestAssets.Default())
            using (var game = Start(assets))
            {
                var shown = new List<string>();
                var made = new List<object>();
                var binding = new DataViewBindingEx();
                binding.Bind<string, View<string>>();
                binding.Bind<int, View<int>>();
                // Each factory records the views it makes. String cells measure 200×40, and int
                // cells 200×60.
                binding.RegisterViewFactory(() => { var v = new View<string>(Scene(game, 200, 40), shown); made.Add(v); return v; });
                binding.RegisterViewFactory(() => { var v = new View<int>(Scene(game, 200, 60), shown); made.Add(v); return v; });
                // A width of 600 split over 3 columns gives the default column width of 200.
                var table = ModelViewUtils.CreateTable(game, binding, new Size(600, 400), 3);
                game.AddComponent(table);
                Assert.Equal(200, table.DefaultColumnWidth);

                // Five items in 3 columns give two rows. Index(0,1) holds the int 1.
                var model = new WrappedListModel<object>(new List<object> { "a", 1, "b", 2, "c" }, 3);
                // Asking for a size hint makes exactly one int view, which is used to measure.
                Assert.Equal(new Size(200, 60), binding.SizeHint(model.Index(0, 1), typeof(int)));
                Assert.Single(made);

                // Each cell is shown once in list order with tag 0. Five cells need three string
                // views and two int views. The count staying at 5 means the view made for the size
                // hint serves a cell.
                table.Model = model;
                Assert.Equal(new[] { "a:0", "1:0", "b:0", "2:0", "c:0" }, shown);
                // The size is kept: no item is made for it while every int view is in a cell.
                Assert.Equal(new Size(200, 60), binding.SizeHint(model.Index(0, 1), typeof(int)));
                Assert.Equal(5, made.Count);

                shown.Clear();
                // Removes two items starting at position 1, the 1 and the "b". The three that
                // remain are shown again.
                model.RemoveRows(1, 2);
                Assert.Equal(new[] { "a:0", "2:0", "c:0" }, shown);
                shown.Clear();
                // After Update appends 7, all four cells are shown again. The view count stays at
                // 5, so existing views are reused.
                model.Invalidate("c");
                model.Update(new List<object> { 7 });
                Assert.Equal(new[] { "a:0", "2:0", "c:0", "7:0" }, shown);
                Assert.Equal(5, made.Count);

                // made[0] is the int view created for the size hint. The Probe children of its
                // scene appear in Views, detached with no parent.
                var view = (View<int>)made[0];
                var children = view.Views.Cast<Probe>().ToList();
                Assert.Equal(2, children.Count);
                Assert.All(children, c => Assert.Null(c.Parent));
                var ownedDisposed = false;
                view.AddOwnerhip(new DisposableSource(() => ownedDisposed = true));
                // Disposing the view disposes those children and every owned disposable.
                view.Dispose();
                Assert.All(children, c => Assert.True(c.Disposed));
                Assert.True(ownedDisposed);
            }
        }

        [Fact]
        public void ModelsMapListPositionsOntoRowsAndColumns()
        {
            // Seven items in 3 columns give 3 rows, and six give 2. Index(1,1) is position 1×3+1 =
            // 4.
            var wrapped = new WrappedListModel<int>(new List<int> { 0, 1, 2, 3, 4, 5, 6 }, 3);
            Assert.Equal(3, wrapped.RowsCount);
            Assert.Equal(2, new WrappedListModel<int>(new List<int> { 0, 1, 2, 3, 4, 5 }, 3).RowsCount);
            Assert.Equal(4, wrapped.Data(wrapped.Index(1, 1)));
            Assert.Equal(typeof(int), wrapped.TypeRole(wrapped.Index(2, 0)));
            // Index(2,1) is position 7, past the end, so both data and type are null rather than
            // an error.
            Assert.Null(wrapped.Data(wrapped.Index(2, 1)));
            Assert.Null(wrapped.TypeRole(wrapped.Index(2, 1)));
            // A row past the row count throws ArgumentOutOfRangeException, and a column of 3 or
            // more throws InvalidOperationException.
            Assert.Throws<ArgumentOutOfRangeException>(() => wrapped.Data(wrapped.Index(3, 1)));
            Assert.Throws<InvalidOperationException>(() => wrapped.Data(wrapped.Index(0, 3)));

            var simple = new SimpleListModel<string>(new List<string> { "a", null });
            // A null item has no type, so TypeRole is null.
            Assert.Null(simple.TypeRole(simple.Index(1, 0)));

            var source = "abcdefghij".Select(c => c.ToString()).ToList();
            // Ten items at 4 per row give 3 rows. Position 5 still reads "f", so the change to
            // source made after construction is not seen. Index(2,2) is position 10, past the end,
            // so it is null.
            var wrap = new WrapSimpleListModel<string>(source, 4);
            source[5] = "z";
            Assert.Equal(3, wrap.RowsCount);
            Assert.Equal("f", wrap.Data(wrap.Index(1, 1)));
            Assert.Null(wrap.Data(wrap.Index(2, 2)));
            // Splits the items into groups of 2 with a shorter last group. Empty input gives no
            // groups.
            var groups = WrapSimpleListModel<int>.SplitEnumerable(new[] { 1, 2, 3, 4, 5 }, 2);
            Assert.Equal(new[] { "1,2", "3,4", "5" }, groups.Select(g => string.Join(",", g)));
            Assert.Empty(WrapSimpleListModel<int>.SplitEnumerable(new int[0], 2));
        }

        [Fact]
        public void LinearLayoutPlacesChildrenInARowOrColumnAndEndsAtTheLast()
        {
            using (var assets = TestAssets.Default())
            using (var game = Start(assets))
            {
                var row = new LinearLayout(game, LinearLayout.Direction.Horizontal);
                var a = new Probe(game) { Size = new Size(40, 10) };
                var b = new Probe(game) { Size = new Size(60, 30) };
                var c = new Probe(game) { Size = new Size(25, 50) };
                row.Add(a);
                row.Add(b);
                game.AddComponent(row);
                // The row width sums its children's widths, 40+60, and its height takes the
                // tallest child, 30.
                Assert.Equal(new Size(100, 30), row.Size);

                row.Insert(0, c);
                // After c is inserted first, X positions accumulate: 0, then 25, then 25+40 = 65.
                row.Layout();
                Assert.Equal(new[] { 0f, 25f, 65f }, new[] { c, a, b }.Select(o => o.TransformModel.Position.X));
                // Removing a detaches it. Layout then moves b to 25 and shrinks the width to
                // 25+60.
                row.Remove(a);
                row.Layout();
                Assert.Null(a.Parent);
                Assert.Equal(25f, b.TransformModel.Position.X);
                Assert.Equal(new Size(85, 30), row.Size);
                // RemoveAll disposes the remaining children and empties the size.
                row.RemoveAll();
                row.Layout();
                Assert.True(b.Disposed);
                Assert.Equal(Size.Empty, row.Size);

                var column = new LinearLayout(game, LinearLayout.Direction.Vertical);
                var d = new Probe(game) { Size = new Size(40, 10) };
                column.Add(new Probe(game) { Size = new Size(80, 10) });
                column.Add(d);
                column.Layout();
                // d sits below the 10-high first child. The test expects the width to be 40, the
                // last child's width, not the widest 80.
                Assert.Equal(10f, d.TransformModel.Position.Y);
                Assert.Equal(new Size(40, 20), column.Size);
            }
        }

        [Fact]
        public void ControlsTakeTheirSceneAndTheFolderOfTheirSceneResource()
        {
            // The assets hold a resolution entry and an empty scene file at the popup's attribute
            // path.
            var entries = new Dictionary<string, string> { { "scene.resolution", "640" }, { "popups/win/WinPopup.scene", "" } };
            using (var assets = new TestAssets(entries))
            using (var game = Start(assets))
            {
                // The path comes from the attribute, and the content folder is the directory part
                // of that path.
                Assert.Equal("popups/win/WinPopup.scene", SceneFactory.GetControlResourcePath(typeof(WinPopup)));
                var folder = SceneFactory.ResolveContentManager(typeof(WinPopup));
                Assert.Equal("popups/win", folder);
                Assert.Throws<InvalidOperationException>(() => SceneFactory.GetControlResourcePath(typeof(Edit)));
                Assert.Throws<InvalidOperationException>(() => SceneFactory.GetControlResourcePath(typeof(OtherControl)));

                var cm = game.ResourceManager.GetContentManager(folder);
                var scene = new SceneObject(game) { Size = new Size(300, 200) };
                // Constructing the popup makes it the parent of the scene and gives it the scene's
                // size. It also sets the scene Id to the type name unless an Id is already set, as
                // "win" is.
                var popup = new WinPopup(scene, cm);
                Assert.Same(popup, scene.Parent);
                Assert.Equal(new Size(300, 200), popup.Size);
                Assert.Equal("WinPopup", scene.Id);
                var named = new SceneObject(game) { Id = "win" };
                new WinPopup(named, cm);
                Assert.Equal("win", named.Id);

                var edit = new Edit(game);
                // The watermark behavior clears the typed text, switches the line to Blink mode,
                // and sets the watermark.
                edit.EditedLine.Text = "typed";
                new WatermarkBehavior(edit, "Your name");
                Assert.Equal(EditedLineMode.Blink, edit.EditedLine.Mode);
                Assert.Equal("", edit.EditedLine.Text);
                Assert.Equal("Your name", edit.EditedLine.Watermark);

                var disposed = 0;
                // With true, the factory runs and its result is disposed. With false, the throwing
                // factory is never called, and the result can still be disposed.
                Using.Conditional(true, () => new DisposableSource(() => disposed++)).Dispose();
                Using.Conditional(false, () => throw new InvalidOperationException()).Dispose();
                Assert.Equal(1, disposed);
            }
        }
    }
}
