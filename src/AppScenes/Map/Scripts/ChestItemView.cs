/*
 * Fills one loot cell of the chest screen: ShowData, called after ChestScreenLootType is set,
 * writes the loot name and starts loading its icon from the loot's URL.
 */
using Objects;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;

namespace AppScenes.Map.Scripts
{
  public class ChestItemView : MonoBehaviour
  {
    [SerializeField]
    private Image icon;

    [SerializeField]
    private Text name;

    [HideInInspector]
    public LootType ChestScreenLootType;
    [HideInInspector]
    public ChestScreen ChestScreen;

    public void ShowData()
    {
      name.text = ChestScreenLootType.name;
      StartCoroutine(StaticMethodsSeek.LoadImageFromUrl(icon, ChestScreenLootType.icon_url));
    }
  }
}
