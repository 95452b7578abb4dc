/*
 * Holds the avatar editor's layers and their cosmetic entries in named instances that survive
 * scene loads, looked up through GetInstance. AddLayer and AddEntry build the lists and start
 * loading each asset. Models and non-http paths load at once from Resources, http urls download
 * through WWW in coroutines, and hex colours become a colour plus a swatch sprite. Loaded data is
 * written back into the Layer or Entry object, and a preview that arrives after the editor has
 * built its scroll items updates that item's thumbnail. An entry read before its http download
 * ends still has null data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

[Serializable]
public class AvatarEditorData : MonoBehaviour
{
    public class Layer
    {
        public string LayerId;
        public string LayerName;
        public string PreviewUrl;
        public Sprite PreviewImage;
        /// <summary>
        /// Set by AvatarEditorController when it builds the list; null until then, which the
        /// preview update methods check.
        /// </summary>
        public GameObject ScrollItem;
        public List<Entry> EntryList;
    }

    public class Entry
    {
        public string LayerId;
        public string Name;
        public string PreviewUrl;
        public Sprite PreviewImage;
        public GameObject ScrollItem;
        public string ModelUrl;
        public GameObject ModelData;
        public string TextureUrl;
        public Texture2D TextureData;
        public string ColorHex;
        public Color ColorData;
    }

    public List<Layer> LayerList;

    private static AvatarEditorData _instance;
    private static Dictionary<string, AvatarEditorData> _managers;

    /// <summary>
    /// Example: two calls with "AvatarData" return the same instance, while a new name creates a
    /// new GameObject with that name. DontDestroyOnLoad keeps it across scene loads, so the data
    /// and loaded assets outlive the editor scene.
    /// </summary>
    public static AvatarEditorData GetInstance(string managerName)
    {
        if (_managers == null)
        {
            _managers = new Dictionary<string, AvatarEditorData>();
        }

        // Instance exists
        if (_managers.ContainsKey(managerName))
        {
            return _managers[managerName];
        }

        // Instance doesnt exist, create
        var instanceObj = new GameObject(managerName);
        AvatarEditorData instance = instanceObj.AddComponent<AvatarEditorData>();
        DontDestroyOnLoad(instance);
        _managers.Add(managerName, instance);
        return instance;
    }
    
    #region Layer Functions
    public void AddLayer(string layer, string name, string thumbUrl)
    {
        if (LayerList == null)
        {
            LayerList = new List<Layer>();
        }

        // Assert that layer does not exist
        if (LayerList.Exists(x => x.LayerId == layer))
        {
            // Duplicate ids are logged and ignored, so the first layer with an id keeps its name
            // and thumbnail.
            Debug.Log("ControllerAvatarEditor: Cannot add Layer (" + name + ") already exists.");
            return;
        }

        // Define
        Layer newLayer = new Layer
        {
            LayerId = layer,
            LayerName = name,
            PreviewUrl = thumbUrl,
            PreviewImage = null,
            EntryList = new List<Entry>(),
        };

        // Load async Stuff
        if (!string.IsNullOrEmpty(newLayer.PreviewUrl))
        {
            // Started before the layer is added to the list; a Resources path runs to completion
            // inside this call.
            StartCoroutine(this.LoadLayerSpriteDataAsync(newLayer, newLayer.PreviewUrl));
        }

        // Add to Set
        LayerList.Add(newLayer);
    }
    #endregion // Layer Functions

    #region Entry Functions
    public void AddEntry(
        string layer, string name,
        string modelUrl, string textureUrl, string color, string thumbUrl)
    {
        if (LayerList == null)
        {
            LayerList = new List<Layer>();
        }

        // Assert that layers exist
        var layerIdx = LayerList.FindIndex(x => x.LayerId == layer);
        if (layerIdx == -1)
        {
            // Example: an entry for layer "hats" with no such layer appends a layer named
            // "Unknown: hats" with thumbnail path "DefaultMissingThumbUrl". That path is looked up
            // in Resources since it does not start with http. The index is then searched again to
            // find the new layer.
            this.AddLayer(layer, "Unknown: " + layer, "DefaultMissingThumbUrl");
            layerIdx = LayerList.FindIndex(x => x.LayerId == layer);
        }

        if (LayerList[layerIdx].EntryList == null)
        {
            LayerList[layerIdx].EntryList = new List<Entry>();
        }

        // Assert that entry does not exist
        if (LayerList[layerIdx].EntryList.Exists(x => x.Name == name))
        {
            // Names only need to be unique within their layer; a duplicate is logged and dropped.
            Debug.Log("ControllerAvatarEditor: Cannot add Entry (" + name + ") already exisits.");
            return;
        }

        // Define
        Entry newEntry = new Entry
        {
            LayerId = layer,
            Name = name,
            ModelUrl = modelUrl,
            ModelData = null,
            TextureUrl = textureUrl,
            TextureData = null,
            ColorHex = color,
            ColorData = Color.magenta,
            PreviewUrl = thumbUrl,
            PreviewImage = null,
        };

        // Load async data
        if (!string.IsNullOrEmpty(newEntry.ModelUrl))
        {
            this.LoadModelDataFromResources(newEntry, newEntry.ModelUrl);
        }
        if (!string.IsNullOrEmpty(newEntry.TextureUrl))
        {
            StartCoroutine(this.LoadTextureDataAsync(newEntry, newEntry.TextureUrl));
        }
        // The magenta set above is only a placeholder: LoadColorDataAsync sets ColorData before
        // its first yield, so the real colour is in place when StartCoroutine returns.
        if (!string.IsNullOrEmpty(newEntry.ColorHex))
        {
            StartCoroutine(this.LoadColorDataAsync(newEntry, newEntry.ColorHex));
        }
        // Both the colour and the preview loads write PreviewImage, and the colour runs first. A
        // preview that loads therefore replaces the swatch, and the swatch stays when there is no
        // preview or it fails. The entry is added to its layer only after these loads start, by
        // which time synchronous loads have already filled it.
        if (!string.IsNullOrEmpty(newEntry.PreviewUrl))
        {
            StartCoroutine(this.LoadEntrySpriteDataAsync(newEntry, newEntry.PreviewUrl));
        }

        // Add to Set
        LayerList[layerIdx].EntryList.Add(newEntry);
    }
    #endregion // Entry Functions

    #region Load Model Functions
    private void LoadModelDataFromResources(Entry entry, string url)
    {
        // ModelData holds the loaded prefab asset itself; AvatarController instantiates it.
        var newModel = Resources.Load<GameObject>(url);
        if (newModel == null)
        {
            Debug.LogError("Failed to load model url: " + url);
            return;
        }
        entry.ModelData = newModel;
    }
    private IEnumerator LoadModelDataAsync(Entry entry, string url)
    {
        yield return null;
    }
    #endregion // Load Model Function

    #region Load Texture Data From Resource Folder
    private void LoadEntryTextureDataFromResources(Entry entry, string url)
    {
        var newTexture = Resources.Load<Texture2D>(url);
        if (newTexture == null)
        {
            Debug.LogError("Failed to load texture url: " + url);
            return;
        }
        entry.TextureData = newTexture;
    }

    private IEnumerator LoadEntryTextureDataFromUrl(Entry entry, string url)
    {
        var www = new WWW(url);
        yield return www;

        // On failure the entry's TextureData stays null.
        if (www.error != null)
        {
            Debug.LogError("Failed to load texture url: " + url);
            Debug.LogError("Error : " + www.error);
            www.Dispose();
            yield break;
        }

        // The 2x2 size is only a starting size; LoadImageIntoTexture replaces it with the
        // downloaded image's size and pixels.
        var texture = new Texture2D(2, 2, TextureFormat.DXT5, false);
        www.LoadImageIntoTexture(texture);
        entry.TextureData = texture;
        www.Dispose();
    }

    private IEnumerator LoadTextureDataAsync(Entry entry, string url)
    {
        // Any url beginning with http, https included, is downloaded; anything else is treated as
        // a Resources path and loaded without waiting.
        if (url.StartsWith("http"))
        {
            yield return this.LoadEntryTextureDataFromUrl(entry, url);
        }
        else
        {
            this.LoadEntryTextureDataFromResources(entry, url);
        }
    }
    #endregion // Load Texture Data Functions

    #region Load Entry Sprite Data From Resource Folder
    private void LoadEntrySpriteDataFromResources(Entry entry, string url)
    {
        var newTexture = Resources.Load<Texture2D>(url);
        if (newTexture == null)
        {
            Debug.LogError("Failed to load texture url: " + url);
            return;
        }
        Rect rec = new Rect(0f, 0f, newTexture.width, newTexture.height);
        // The sprite covers the whole texture, is pivoted at its centre and uses 100 pixels per
        // unit.
        entry.PreviewImage = Sprite.Create(newTexture, rec, new Vector2(0.5f, 0.5f), 100.0f);
    }

    private IEnumerator LoadEntrySpriteDataFromUrl(Entry entry, string url)
    {
        var www = new WWW(url);
        yield return www;

        if (www.error != null)
        {
            Debug.LogError("Failed to load texture url: " + url);
            Debug.LogError("Error : " + www.error);
            www.Dispose();
            yield break;
        }

        var texture = new Texture2D(2, 2, TextureFormat.DXT5, false);
        www.LoadImageIntoTexture(texture);
        Rect rec = new Rect(0f, 0f, texture.width, texture.height);
        entry.PreviewImage = Sprite.Create(texture, rec, new Vector2(0.5f, 0.5f), 100.0f);
        www.Dispose();
    }

    private IEnumerator LoadEntrySpriteDataAsync(Entry entry, string url)
    {
        if (url.StartsWith("http"))
        {
            yield return this.LoadEntrySpriteDataFromUrl(entry, url);
        } else
        {
            this.LoadEntrySpriteDataFromResources(entry, url);
        }

        // Runs after either branch, so the thumbnail is refreshed whether the sprite came from a
        // download or from Resources.
        this.UpdateEntryPreviewImage(entry);
    }

    private void UpdateEntryPreviewImage(Entry entry)
    {
        // ScrollItem is null when the sprite loads before the editor builds its items;
        // InitializeEditorGui then assigns the sprite itself.
        if (entry.ScrollItem == null)
        {
            return;
        }

        var previewImage = entry.ScrollItem.transform.Find("Mask/Thumbnail");
        var previewImageInstance = previewImage.GetComponent<Image>();
        if (entry.PreviewImage != null)
        {
            previewImageInstance.sprite = entry.PreviewImage;
        }
    }
    #endregion // Load Entry Sprite Functions

    #region Load Layer Sprite Data From Resource Folder
    private void LoadLayerSpriteDataFromResources(Layer layer, string url)
    {
        var newTexture = Resources.Load<Texture2D>(url);
        if (newTexture == null)
        {
            Debug.LogError("Failed to load texture url: " + url);
            return;
        }
        Rect rec = new Rect(0f, 0f, newTexture.width, newTexture.height);
        layer.PreviewImage = Sprite.Create(newTexture, rec, new Vector2(0.5f, 0.5f), 100.0f);
    }

    private IEnumerator LoadLayerSpriteDataFromUrl(Layer layer, string url)
    {
        var www = new WWW(url);
        yield return www;

        if (www.error != null)
        {
            Debug.LogError("Failed to load texture url: " + url);
            Debug.LogError("Error : " + www.error);
            www.Dispose();
            yield break;
        }

        var texture = new Texture2D(2, 2, TextureFormat.DXT5, false);
        www.LoadImageIntoTexture(texture);
        Rect rec = new Rect(0f, 0f, texture.width, texture.height);
        layer.PreviewImage = Sprite.Create(texture, rec, new Vector2(0.5f, 0.5f), 100.0f);
        www.Dispose();
    }

    private IEnumerator LoadLayerSpriteDataAsync(Layer layer, string url)
    {
        if (url.StartsWith("http"))
        {
            yield return this.LoadLayerSpriteDataFromUrl(layer, url);
        }
        else
        {
            this.LoadLayerSpriteDataFromResources(layer, url);
        }

        // As with entries, only a preview arriving after the scroll item exists is pushed to it
        // here.
        this.UpdateLayerPreviewImage(layer);
    }

    private void UpdateLayerPreviewImage(Layer layer)
    {
        if (layer.ScrollItem == null)
        {
            return;
        }

        var previewImage = layer.ScrollItem.transform.Find("Mask/Thumbnail");
        var previewImageInstance = previewImage.GetComponent<Image>();
        if (layer.PreviewImage != null)
        {
            previewImageInstance.sprite = layer.PreviewImage;
        }
    }
    #endregion // Layer Entry Functions

    #region Load Color Functions
    private IEnumerator LoadColorDataAsync(Entry entry, string colorHex)
    {
        // Runs before the first yield, so it completes inside the StartCoroutine call in AddEntry.
        entry.ColorData = ColorsUtils.HexToColor(colorHex);

        // Create new Texture using a color
        var width = 2;
        var height = 2;
        var texture = new Texture2D(width, height, TextureFormat.ARGB32, false);
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                texture.SetPixel(x, y, entry.ColorData);
            }
        }
        // Apply uploads the SetPixel changes so the sprite shows the colour.
        texture.Apply();
        Rect rec = new Rect(0f, 0f, texture.width, texture.height);
        entry.PreviewImage = Sprite.Create(texture, rec, new Vector2(0.5f, 0.5f), 100.0f);
        // The only yield, which makes this a coroutine; all the work above is already done by this
        // point.
        yield return null;
    }
    #endregion // Load Color Functions
}
