/*
 * Drives the avatar editor screen. At start it fills the named AvatarEditorData store from the
 * layer and cosmetics JSON resources. It then builds one toggle item in the scroll view per layer
 * and per entry, and dresses the avatar with each layer's first entry. _curLayer decides what the
 * list shows: -1 shows the layer items, and any other value shows that layer's entries. Clicking a
 * layer item switches the list to that layer, while clicking an entry sends it to
 * AvatarController.ActivateItem.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Fields mirror one cosmetics record; ParseCosmeticsData hands layer, name, model, texture, color
/// and preview_thumb to AddEntry.
/// </summary>
[System.Serializable]
public class CosmeticsJsonData
{
    public string layer;
    public string model;
    public string texture;
    public string color;
    public string preview_thumb;
    public string name;
    public List<string> tags;
}

[System.Serializable]
public class LayerJsonData
{
    public string layer;
    public string name;
    public string preview_thumb;
}


public class AvatarEditorController : MonoBehaviour
{
    public Text EditorHeaderText;
    public GameObject ScrollViewContentArea;
    public GameObject ScrollViewItemPrefab;
    public AvatarController Avatar;

    private AvatarEditorData _editorData;
    /// <summary>
    /// -1 means the layer selection list; any other value is an index into _editorData.LayerList.
    /// </summary>
    private int _curLayer = -1;

    void Start()
    {
        // Get Layer/Cosmetics data store
        if (_editorData == null)
        {
            _editorData = AvatarEditorData.GetInstance("AvatarData");
        }

        // Load layer data
        var layerJsonData = Utils.StaticMethodsSeek.LoadJsonResource<LayerJsonData[]>("Data/AvatarLayers");
        // Layers are parsed before cosmetics so entries find their declared layers instead of
        // AddEntry creating an "Unknown" layer for them.
        this.ParseLayerData(layerJsonData);

        // Load wearables data
        var cosmeticsJsonData = Utils.StaticMethodsSeek.LoadJsonResource<CosmeticsJsonData[]>("Data/Cosmetics");
        this.ParseCosmeticsData(cosmeticsJsonData);
        this.InitializeEditorGui();
        this.InitializeAvatar();
        // _curLayer is still -1 here, so the layer selection list is shown first.
        this.ShowScrollViewLayer(_curLayer);
    }

    public void OnClickItem(GameObject item)
    {
        var toggle = item.GetComponent<Toggle>();
        // The listener fires when a toggle turns on and when it turns off; only turning on counts
        // as a click.
        if (!toggle.isOn)
            return;

        if (_curLayer == -1)
            {
                var layerId = FindSelectedLayerId(item);
                if (layerId == -1)
                {
                    Debug.Log("ControllerAvatarEditor: Unable to find selected layer.");
                    return;
                }
                SetScrollViewToLayer(layerId);
            }
            else
            {
                var itemId = FindSelectedItemId(item);
                if (itemId >= 0)
                {
                    // Example: with layer 2 shown and its first item clicked,
                    // LayerList[2].EntryList[0] is applied. An itemId of -1 means the item is not
                    // in the current layer, and nothing happens.
                    Avatar.ActivateItem(_editorData.LayerList[_curLayer].EntryList[itemId]);
                }
            }
    }
    public void OnClickLayerSelect()
    {
        SetScrollViewToLayer(-1);
    }

    public void OnClickNextLayer()
    {
        // Wraps to the first layer after the last one, and from the layer selection list (-1) goes
        // to layer 0. Example: with 3 layers, from 2 it goes to 0.
        var nextLayer = _curLayer + 1;
        if (nextLayer >= _editorData.LayerList.Count)
        {
            nextLayer = 0;
        }
        SetScrollViewToLayer(nextLayer);
    }

    private int FindSelectedLayerId(GameObject item)
    {
        for (int i = 0; i < _editorData.LayerList.Count; ++i)
        {
            if (_editorData.LayerList[i].ScrollItem == item)
                return i;
        }
        return -1;
    }
    private int FindSelectedItemId(GameObject item)
    {
        for (int i = 0; i < _editorData.LayerList[_curLayer].EntryList.Count; ++i)
        {
            if (_editorData.LayerList[_curLayer].EntryList[i].ScrollItem == item)
                return i;
        }
        return -1;
    }

    public void SetScrollViewToLayer(int layer)
    {
        // Hiding only when the layer changes keeps the current items and their toggle states when
        // the same layer is chosen again.
        if (_curLayer != layer)
        {
            this.HideScrollViewLayer(_curLayer);
        }
        this.ShowScrollViewLayer(layer);
        _curLayer = layer;
    }

    private void ShowScrollViewLayer(int layerIdx)
    {
        if (layerIdx == -1)
        {
            foreach (var layerItem in _editorData.LayerList)
            {
                layerItem.ScrollItem.SetActive(true);
            }
            EditorHeaderText.text = "Select Group";
        }
        else
        {
            var layer = _editorData.LayerList[layerIdx];
            foreach (var entry in layer.EntryList)
            {
                entry.ScrollItem.SetActive(true);
            }
            EditorHeaderText.text = layer.LayerName;
        }
    }
    private void HideScrollViewLayer(int layerIdx)
    {
        if (layerIdx == -1)
        {
            foreach (var layerItem in _editorData.LayerList)
            {
                var toggle = layerItem.ScrollItem.GetComponent<Toggle>();
                // Items are switched off before hiding so the layer shows nothing selected when it
                // is shown again.
                this.SetToggleIsOn(toggle, false);
                layerItem.ScrollItem.SetActive(false);
            }
        }
        else
        {
            var layer = _editorData.LayerList[layerIdx];
            foreach (var entry in layer.EntryList)
            {
                var toggle = entry.ScrollItem.GetComponent<Toggle>();
                this.SetToggleIsOn(toggle, false);
                entry.ScrollItem.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Shared event with no listeners, swapped in while a toggle's value is set.
    /// </summary>
    static readonly Toggle.ToggleEvent EmptyToggleEvent = new Toggle.ToggleEvent();
    private void SetToggleIsOn(Toggle instance, bool isOn)
    {
        // While the empty event is in place, setting isOn calls none of the listeners, so
        // switching items off does not run OnClickItem; the original event is restored afterwards.
        var delegatesCopy = instance.onValueChanged;
        instance.onValueChanged = EmptyToggleEvent;
        instance.isOn = isOn;
        instance.onValueChanged = delegatesCopy;
    }
        
    private void ParseLayerData(LayerJsonData[] data)
    {
        for (int i = 0; i < data.Length; ++i)
        {
            _editorData.AddLayer(data[i].layer, data[i].name, data[i].preview_thumb);
        }
    }

    private void ParseCosmeticsData(CosmeticsJsonData[] data)
    {
        for (int i = 0; i < data.Length; ++i)
        {
            _editorData.AddEntry(data[i].layer, data[i].name, data[i].model, data[i].texture, data[i].color, data[i].preview_thumb);
        }
    }

    private void InitializeEditorGui()
    {
        foreach (var layer in _editorData.LayerList)
        {
            // Layer items and entry items are all children of the same content area and start
            // hidden; ShowScrollViewLayer decides which ones appear.
            layer.ScrollItem = Instantiate(ScrollViewItemPrefab, ScrollViewContentArea.transform);
            var previewImage = layer.ScrollItem.transform.Find("Mask/Thumbnail");
            var previewImageInstance = previewImage.GetComponent<Image>();
            // The sprite may still be null while its preview downloads; UpdateLayerPreviewImage in
            // AvatarEditorData assigns it once loaded.
            if (layer.PreviewImage != null)
            {               
                previewImageInstance.sprite = layer.PreviewImage;
            }

            var toggle = layer.ScrollItem.GetComponent<Toggle>();
            // The foreach variable is a new one each iteration, so each listener refers to its own
            // item.
            toggle.onValueChanged.AddListener(value => { this.OnClickItem(layer.ScrollItem); });
            // All items share the content area's ToggleGroup, so switching one on switches the
            // others off.
            toggle.group = ScrollViewContentArea.GetComponent<ToggleGroup>();
            toggle.isOn = false;
            layer.ScrollItem.SetActive(false);
        }

        foreach (var layer in _editorData.LayerList)
        {
            foreach (var entry in layer.EntryList)
            {
                entry.ScrollItem = Instantiate(ScrollViewItemPrefab, ScrollViewContentArea.transform);
                var previewImage = entry.ScrollItem.transform.Find("Mask/Thumbnail");
                var previewImageInstance = previewImage.GetComponent<Image>();
                if (entry.PreviewImage != null)
                {
                    previewImageInstance.sprite = entry.PreviewImage;
                }

                var toggle = entry.ScrollItem.GetComponent<Toggle>();
                toggle.onValueChanged.AddListener(value => { this.OnClickItem(entry.ScrollItem); });
                toggle.group = ScrollViewContentArea.GetComponent<ToggleGroup>();
                toggle.isOn = false;
                entry.ScrollItem.SetActive(false);
            }
        }
    }

    private void InitializeAvatar()
    {
        foreach (var layer in _editorData.LayerList)
        {
            // Layers with no entries leave the avatar unchanged.
            if (layer.EntryList == null || layer.EntryList.Count <= 0)
                continue;

            // Get first entry
            AvatarEditorData.Entry firstEntry = layer.EntryList[0];
            // Layers are visited in list order, so the hair layer must come before hair_color for
            // the colour to find a hair model.
            Avatar.ActivateItem(firstEntry);
        }
    }

    public void OnClickSave()
    {
        NavigationBar.GetInstance().NavigateBack();
    }
}
