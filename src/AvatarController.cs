/*
 * Applies cosmetic choices to an avatar. ActivateItem takes an editor entry and routes it by layer
 * id to a handler. That handler swaps the hair model under HairAttachPoint, colours the hair
 * model's material, or writes a colour or texture into the avatar mesh's material. Skin, shirt,
 * pants and shoes colours go through a procedural material that is rebuilt after each change,
 * while face and decal set shader texture properties directly. Hair state lives in _curHair and
 * _curHairMaterial, so a hair model must be activated before a hair colour.
 */
using System.Collections.Generic;
using UnityEngine;


public class AvatarController : MonoBehaviour
{
    public GameObject AvatarMesh;
    public GameObject HairAttachPoint;
    /// <summary>
    /// The hair instance parented under HairAttachPoint; null until the first hair entry is
    /// activated.
    /// </summary>
    private GameObject _curHair;
    // The copy of the current hair's material that a hair colour made, destroyed with that hair.
    private Material _curHairMaterial;

    // Textures
    public const string SkinTexture = "_SkinTex";
    public const string SkinColor = "_SkinColor";
    public const string ShirtTexture = "_ShirtTex";
    public const string ShirtColor = "_ShirtColor";
    public const string PantsTexture = "_PantsTex";
    public const string PantsColor = "_PantsColor";
    public const string ShoesTexture = "_ShoesTex";
    public const string ShoesColor = "_ShoesColor";
    public const string DecalTexture = "_DecalTex";
    public const string DecalColor = "_DecalColor";
    public const string FaceTexture = "_FaceTex";
    public const string FaceColor = "_FaceColor";
    /// <summary>
    /// Unlike the other names, this property is set on the hair model's material rather than on the
    /// avatar mesh.
    /// </summary>
    public const string HairColor = "_Color";

    // Procedural Shader Properties
    public const string ProceduralShirtColor = "TSHIRTOutput_Color";
    public const string ProceduralPantsColor = "PANTSOutput_Color";
    public const string ProceduralShoesColor = "SHOEOutput_Color";
    public const string ProceduralSkinColor = "SKINOutput_Color";

    void Start ()
    {
        var config = Utils.StaticMethodsSeek.LoadJsonResource<AvatarConfig>("Data/DefaultAvatar");
    }

	void Update ()
    {
		
	}

    private static Dictionary<string, int> ro;

    /// <summary>
    /// Chooses the handler by the entry's LayerId and passes it the matching field: ModelData,
    /// TextureData or ColorData. A LayerId not listed here is ignored without a message. Example:
    /// an entry with LayerId "shirt" calls ActivateShirtColor with its ColorData.
    /// </summary>
    public void ActivateItem(AvatarEditorData.Entry entry)
    {
        switch (entry.LayerId)
        {
            case "body_shape":
                this.ActivateBodyModel(entry.ModelData);
                break;
            case "skin":
                this.ActivateSkinTexture(entry.TextureData);
                break;
            case "skin_color":
                this.ActivateSkinColor(entry.ColorData);
                break;
            case "hair":
                this.ActivateHairModel(entry.ModelData);
                break;
            case "hair_texture":
                this.ActivateHairTexture(entry.TextureData);
                break;
            case "hair_color":
                this.ActivateHairColor(entry.ColorData);
                break;
            case "eyebrows":
                this.ActivateEyebrowsTexture(entry.TextureData);
                break;
            case "eyebrows_color":
                this.ActivateEyebrowsColor(entry.ColorData);
                break;
            case "face":           
                this.ActivateFaceTexture(entry.TextureData);
                break;
            case "shirt":
                this.ActivateShirtColor(entry.ColorData);
                break;
            case "pants":
                this.ActivatePantsColor(entry.ColorData);
                break;
            case "shoes":
                this.ActivateShoesColor(entry.ColorData);
                break;
            case "decal":
                this.ActivateDecalTexture(entry.TextureData);
                break;
        }
    }

    private void ActivateBodyModel(GameObject mesh)
    {

    }

    private void ActivateSkinTexture(Texture2D texture)
    {

    }

    private void ActivateSkinColor(Color color)
    {
        // sharedMaterial is the material object the renderer itself uses rather than a fresh copy,
        // so the change reaches every renderer sharing it.
        var mat = AvatarMesh.GetComponent<SkinnedMeshRenderer>().sharedMaterial as ProceduralMaterial;
        mat.SetProceduralColor(ProceduralSkinColor, color);
        // Setting a procedural input does not regenerate the textures by itself; rebuilding makes
        // the new colour visible.
        mat.RebuildTextures();
    }

    private void ActivateHairModel(GameObject model)
    {
        // Remove cur hair
        if (_curHair != null)
        {
            Destroy(_curHair);
            // The material copy made by ActivateHairColor belongs to the old hair, so it is
            // destroyed together with that hair.
            Destroy(_curHairMaterial);
        }

        // Instantiate new hair model attachment
        var hairModel = Instantiate(model);
        // Passing false keeps the prefab's local position, rotation and scale, so the hair sits
        // relative to the attach point instead of keeping its world placement.
        hairModel.transform.SetParent(HairAttachPoint.transform, false);

        // Set cur hair
        _curHair = hairModel;
    }

    private void ActivateHairTexture(Texture texture)
    {
    }

    private void ActivateHairColor(Color color)
    {
        // Reading material rather than sharedMaterial gives this renderer its own copy, so the
        // hair prefab's material is left unchanged; the copy is stored so ActivateHairModel can
        // destroy it.
        var mat = _curHair.GetComponentInChildren<MeshRenderer>().material;
        _curHairMaterial = mat;
        mat.SetColor(HairColor, color);
    }

    private void ActivateEyebrowsTexture(Texture texture)
    {

    }

    private void ActivateEyebrowsColor(Color color)
    {

    }

    private void ActivateFaceTexture(Texture texture)
    {
        // Reading material gives the avatar mesh its own material copy, which sharedMaterial
        // returns from then on, so later colour and decal calls work on that copy.
        var mat = AvatarMesh.GetComponent<SkinnedMeshRenderer>().material;
        mat.SetTexture(FaceTexture, texture);
    }

    private void ActivateShirtColor(Color color)
    {
        var mat = AvatarMesh.GetComponent<SkinnedMeshRenderer>().sharedMaterial as ProceduralMaterial;
        mat.SetProceduralColor(ProceduralShirtColor, color);
        mat.RebuildTextures();
    }

    private void ActivatePantsColor(Color color)
    {
        var mat = AvatarMesh.GetComponent<SkinnedMeshRenderer>().sharedMaterial as ProceduralMaterial;
        mat.SetProceduralColor(ProceduralPantsColor, color);
        mat.RebuildTextures();
    }

    private void ActivateShoesColor(Color color)
    {
        var mat = AvatarMesh.GetComponent<SkinnedMeshRenderer>().sharedMaterial as ProceduralMaterial;
        mat.SetProceduralColor(ProceduralShoesColor, color);
        mat.RebuildTextures();
    }

    private void ActivateDecalTexture(Texture texture)
    {
        // Unlike the procedural colours, a texture property takes effect without a rebuild.
        var mat = AvatarMesh.GetComponent<SkinnedMeshRenderer>().sharedMaterial;
        mat.SetTexture(DecalTexture, texture);
    }
}
