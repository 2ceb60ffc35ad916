using UIOverhaul.Commands;
using UIOverhaul.Safezone;
using UIOverhaul.Selection;
using UnityEngine;
using Xunit;

namespace UIOverhaul.Tests
{
    public class SelectionTests : EngineTest
    {
        public override void Dispose()
        {
            SceneObjectRegistry.SetAllVisible(true);   // static: the next test starts with products shown
            base.Dispose();
        }

        [Fact]
        public void Place_BuildsPickableBoxOnConfiguratorLayer_SafezoneOnlyForCatalogCodes()
        {
            var product = SceneObjectFactory.Place("PG-SW-2", new Vector3(3, 0, 0));
            var deco = SceneObjectFactory.Place("dec-bench", new Vector3(9, 0, 0));

            Assert.Equal(LayerMask.NameToLayer("ConfiguratorObject"), product.gameObject.layer);
            Assert.NotNull(product.GetComponent<BoxCollider>());
            Assert.Equal(new[] { product, deco }, SceneObjectRegistry.All);
            Assert.NotNull(SafezoneManager.Instance.GetWorldPolygon(product));
            Assert.Null(SafezoneManager.Instance.GetWorldPolygon(deco));
            Assert.True(Physics.Raycast(new Ray(new Vector3(3, 5, 0), Vector3.down), out var hit, 10f,
                LayerMask.GetMask("ConfiguratorObject")));
            Assert.Same(product.transform, hit.transform);
        }

        [Fact]
        public void SetAllVisible_HidesRenderersOnly_AndNewObjectsArriveHidden()
        {
            var a = SceneObjectFactory.Place("PG-SL-T", Vector3.zero);
            SceneObjectRegistry.SetAllVisible(false);
            var b = SceneObjectFactory.Place("PG-SL-T", new Vector3(5, 0, 0));

            Assert.False(a.GetComponent<Renderer>().enabled);
            Assert.False(b.GetComponent<Renderer>().enabled);
            Assert.Equal(2, SceneObjectRegistry.All.Count);
            Assert.Equal(1f, a.Bounds.size.x, 3);
        }

        [Fact]
        public void SelectionCommands_Undo_DeletedObjectLeavesSelection()
        {
            var a = SceneObjectFactory.Place("dec-a", Vector3.zero);
            var b = SceneObjectFactory.Place("dec-b", new Vector3(3, 0, 0));
            var sel = SelectionManager.Instance;
            var cmds = CommandManager.Instance;
            int changes = 0;
            sel.OnSelectionChanged += () => changes++;

            cmds.Execute(new SelectionCommand(sel.GetSelectionSnapshot(), new[] { a }));
            cmds.Execute(new SelectionCommand(sel.GetSelectionSnapshot(), new[] { b }));
            cmds.Undo();
            Assert.True(a.IsSelected && !b.IsSelected);
            Assert.Equal(3, changes);

            Object.DestroyImmediate(a.gameObject);
            Assert.Empty(sel.GetSelectionSnapshot());
        }
    }
}
