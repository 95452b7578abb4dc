/*
 * Exercises the avatar editor controller on a hand-built scene: Open fills the controller's
 * objects and runs one engine step, and then the tests tap list items through their Toggles. They
 * read back the header text, the number of list items on show, the thumbnails and what the avatar
 * wears. Hair is checked through the copy under the hair attach point and its material colour, and
 * the body through the colour properties and textures of its ProceduralMaterial.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Seek.Tests
{
    public class AvatarTests : EngineTest
    {
        AvatarEditorController _ed;
        string Header => _ed.EditorHeaderText.text;
        static string Scene => SceneManager.GetActiveScene().name;
        /// <summary>
        /// Finds a layer by id in the editor data that the controller holds under _editorData, so a
        /// test can reach each layer's list item and entries.
        /// </summary>
        AvatarEditorData.Layer Layer(string id) => _ed.Get<AvatarEditorData>("_editorData").LayerList.Find(l => l.LayerId == id);
        ProceduralMaterial Body => (ProceduralMaterial)_ed.Avatar.AvatarMesh.GetComponent<Renderer>().sharedMaterial;
        Transform HairPoint => _ed.Avatar.HairAttachPoint.transform;
        Color HairColor => HairPoint.GetComponentInChildren<MeshRenderer>().sharedMaterial.color;
        /// <summary>
        /// Counts only the active children of the content area, that is, the list items now on
        /// show.
        /// </summary>
        int Shown() => _ed.ScrollViewContentArea.transform.Cast<Transform>().Count(t => t.gameObject.activeSelf);
        static Sprite Thumb(GameObject item) => item.transform.Find("Mask/Thumbnail").GetComponent<Image>().sprite;
        static Color Hex(string hex) => ColorsUtils.HexToColor(hex);
        static void Tap(GameObject item) => item.GetComponent<Toggle>().isOn = true;

        /// <summary>The editor scene: body with its Substance material, item prefab, content area.</summary>
        void Open()
        {
            _ed = Stage.Make<AvatarEditorController>(c =>
            {
                Stage.Fill(c.Avatar);
                c.Avatar.AvatarMesh.AddComponent<SkinnedMeshRenderer>().sharedMaterial = new ProceduralMaterial(Shader.Find("Substance"));
                c.ScrollViewContentArea.AddComponent<ToggleGroup>().allowSwitchOff = true;
                c.ScrollViewItemPrefab.AddComponent<Toggle>();
                Stage.Add<Image>("Thumbnail", Stage.Go("Mask", c.ScrollViewItemPrefab.transform).transform);
                c.ScrollViewItemPrefab.SetActive(false);
            });
            EngineHost.Step();
        }

        [Fact] // L1
        public void OpeningListsTheLayersAndDressesTheAvatarInEachFirstEntry()
        {
            Open();
            Assert.Empty(EngineHost.Errors);
            Assert.Equal(("Select Group", 13), (Header, Shown()));
            Assert.Equal(("face", "hair_short"), (Thumb(Layer("face").ScrollItem).name, Thumb(Layer("hair").EntryList[0].ScrollItem).name));
            Assert.Equal(Hex("#C0392B"), Thumb(Layer("shirt").EntryList[0].ScrollItem).texture.GetPixel(0, 0));
            Assert.Equal("hair_short(Clone)", HairPoint.GetChild(0).name);
            Assert.Equal(Hex("#6A4E42"), HairColor);
            // Each body part's colour is read from the procedural property named by the part plus
            // Output_Color, for example SKINOutput_Color, and compared with the hex colour of that
            // layer's first entry.
            Assert.Equal(new[] { "#E0AC69", "#C0392B", "#34495E", "#FFFFFF" }.Select(Hex),
                new[] { "SKIN", "TSHIRT", "PANTS", "SHOE" }.Select(p => Body.GetProceduralColor(p + "Output_Color")));
            Assert.Equal(("face_smile", "decal_star"), (Body.GetTexture("_FaceTex").name, Body.GetTexture("_DecalTex").name));
        }

        [Fact] // L2
        public void TappingALayerShowsItsEntriesAndAnEntryDressesTheAvatar()
        {
            Open();
            Tap(Layer("hair").ScrollItem);
            Assert.Equal(("Hair", 2), (Header, Shown()));
            // Picking hair's second entry replaces the short hair, so only one hair_long copy is
            // left under the attach point.
            Tap(Layer("hair").EntryList[1].ScrollItem);
            EngineHost.Step();
            Assert.Equal(new[] { "hair_long(Clone)" }, HairPoint.Cast<Transform>().Select(t => t.name));
            // The two Next presses move away from the hair list before hair_color's second entry
            // is tapped.
            _ed.OnClickNextLayer();
            _ed.OnClickNextLayer();
            Tap(Layer("hair_color").EntryList[1].ScrollItem);
            Assert.Equal(Hex("#E6C35C"), HairColor);
        }

        [Fact] // L1, L2: an entry of a layer the data lacks
        public void AnEntryOfAnUnknownLayerLandsInAPlaceholderLayerAndDressesNothing()
        {
            // The entry is added to the data before Open, under a layer id that the data has no
            // layer for.
            AvatarEditorData.GetInstance("AvatarData").AddEntry("wings", "Feathers", null, null, "#00FF00", null);
            Open();
            var wings = Layer("wings");
            Assert.Equal("DefaultMissingThumbUrl", Thumb(wings.ScrollItem).name);
            Tap(wings.ScrollItem);
            Assert.Equal(("Unknown: wings", 1), (Header, Shown()));
            // An unchanged RebuildCount shows that the body material was not rebuilt, and the hair
            // keeps its first colour, #6A4E42.
            var rebuilds = Body.RebuildCount;
            Tap(wings.EntryList[0].ScrollItem);
            Assert.Equal((rebuilds, Hex("#6A4E42")), (Body.RebuildCount, HairColor));
        }

        [Fact] // L3
        public void BackShowsTheLayerListAndNextLayerWrapsAround()
        {
            Open();
            Tap(Layer("decal").ScrollItem);
            // From decal, Next wraps round to Body Shape.
            _ed.OnClickNextLayer();
            Assert.Equal(("Body Shape", 1), (Header, Shown()));
            _ed.OnClickLayerSelect();
            Assert.Equal(("Select Group", 13), (Header, Shown()));
            Tap(Layer("decal").ScrollItem);
            Assert.Equal("Decal", Header);
        }

        [Fact] // L4
        public void SaveGoesBackToTheScenePushedLast()
        {
            // ProfileScene is made current and pushed on the back stack before the move to
            // AvatarEditor, so it is the scene that Save should return to.
            NavigationBar.RestartWithScene("ProfileScene");
            EngineHost.Step();
            NavigationBar.GetInstance().PushCurrentSceneToNavigateBackStack();
            SceneManager.LoadScene("AvatarEditor");
            EngineHost.Step();
            Open();
            Assert.Equal("AvatarEditor", Scene);
            _ed.OnClickSave();
            // Two steps give the scene load that Save starts time to take effect.
            EngineHost.Step(2);
            Assert.Equal("ProfileScene", Scene);
        }
    }
}
