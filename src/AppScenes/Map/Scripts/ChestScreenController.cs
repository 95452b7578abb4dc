/*
 * Runs the chest details screen and turns the player's button press into a ChestResolution for the
 * caller. ShowChestDetails fills the title, fetches the chest's loot through the API and builds
 * one cell per distinct loot name. It then polls every 0.05 seconds until Boost, Capture or Cancel
 * sets the shared static option. It copies that option into the caller's resolution object and
 * hides the screen, except after Boost, which hides the screen itself. The same object also holds
 * the report screen, whose two dropdowns are filled once in Start and read by index when the
 * report button is pressed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Network;
using Objects;
using Seek.Telemetry;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace AppScenes.Map.Scripts
{
  public class ChestScreenController : CommonScrollable
  {
    public enum ChestButtonOption
    {
      Boost,
      Capture,
      Cancel,
      NotSet
    }

    /// <summary>
    /// Mutable result holder: a coroutine cannot return a value, so the caller passes one in and
    /// reads Option after the yield. It starts as NotSet.
    /// </summary>
    public class ChestResolution
    {
      public ChestButtonOption Option;

      public ChestResolution()
      {
        Option = ChestButtonOption.NotSet;
      }

      public ChestResolution(ChestButtonOption theOption)
      {
        Option = theOption;
      }

      public void CopyFrom(ChestResolution copy)
      {
        Option = copy.Option;
      }
    }

    [Header("Calculation Params")]
    [SerializeField]
    private GameObject playerGameObject;


    [Header("Chest Screen")]
    [Tooltip("Drag the item's prefab which you want to instantiate when the JSON data loads")]
    [SerializeField]
    private GameObject chestItemCellView;
    [Tooltip("Drag the GameObject from the Hierarchy which will be the parent of 'ChestItenCellView'")]
    [SerializeField]
    private GameObject chestScrollParent;
    [SerializeField]
    private Text distanceLootPossiblites;
    

    
    [Header("Chest Description")]
    [SerializeField]
    private GameObject chestDetailsInfo;
    [SerializeField]
    private Text chestDetailsInfoText;
    [SerializeField]
    private Text chestDetailsTitle;
    
    
    private ChestInfoScreen chestInfoScreen;

    
    
    [Header("Chest's Info (Report Screen)")]
    [SerializeField]
    private GameObject informationScreen;
    [SerializeField]
    private Dropdown numberOfChest;
    [SerializeField]
    private Dropdown reasonForReport;
    [SerializeField]
    private InputField reason;

    


    private ChestRootObject chestRootObject;

    [Header("Conditionally Active Items")]
    [SerializeField]
    private Button ButtonBoost; // This is disabled if the chest in question is already boosted

    
    
    /// <summary>
    /// Static, so one pending choice is shared by every controller. ShowChestDetails resets it to
    /// NotSet on each call, and its wait loop ends when a button handler changes it.
    /// </summary>
    private static ChestButtonOption _option;

    private ArPoint _arPoint;

    private void Start()
    {
      chestRootObject = new ChestRootObject();

      FillInfoScreenDropDown();
    }

    /// <summary>
    /// Internal names of the cells already built, used to skip duplicate loot types. It is kept in
    /// step with instantiatedItemsObjects, which holds the matching GameObjects for later
    /// destruction.
    /// </summary>
    private readonly List<string> instantiatedItems = new List<string>();
    private readonly List<GameObject> instantiatedItemsObjects = new List<GameObject>();

    public IEnumerator ShowChestDetails(ChestResolution chestResolution, ArPoint arPoint, Location latlng)
    {
      _option = ChestButtonOption.NotSet;
      _arPoint = arPoint;
      
      // The boost button is disabled when the point already has a boost expiry, since any
      // non-empty value marks it as boosted.
      if (!arPoint.boost_expires.ThisStringIsNullOrWhiteSpace())
      {
        ButtonBoost.interactable = false;
      }
      else
      {
        ButtonBoost.interactable = true;
      }

      if (!gameObject.activeInHierarchy)
      {
        ChestScreen(true);
      }

      string boosted = arPoint.boost_expires.ThisStringIsNullOrWhiteSpace()
        ? string.Empty
        : "<color=#1EC8BDFF>\nBoosted</color>";
      chestDetailsTitle.text = string.Format("{0}{1}", arPoint.type.name, boosted);
      chestDetailsTitle.text += UpdateDistanceText();


      // Cells left alive after an earlier Boost choice are removed here, before the new fetch.
      if (instantiatedItems.Count > 0)
      {
        instantiatedItems.Clear();
        instantiatedItemsObjects.ForEach(Destroy); // Calles 'Destroy' on each item in our list
      }
      
      List<LootType> arPointContents = new List<LootType>();
      // The API coroutine fills arPointContents in place; an empty list leaves the scroll area
      // empty once InstantiateData has cleared it.
      yield return API.fetchArPointContents(arPointContents, arPoint.id, latlng); 
      InstantiateData(arPointContents);
      
      // This loop keeps running after Boost or Cancel deactivate this GameObject, because it runs
      // as a nested iterator inside the caller's coroutine rather than as one started on this
      // object.
      while (_option == ChestButtonOption.NotSet)
      {
        yield return new WaitForSeconds(0.05f);
      }

      ChestResolution _chestResolution = new ChestResolution(_option);
      chestResolution.CopyFrom(_chestResolution);

      // Capture leaves the screen open, so it is closed here. Boost is excluded because Boost()
      // already hid the screen, and its cells stay until the next call.
      if (_chestResolution.Option != ChestButtonOption.Boost)
      {
        instantiatedItems.Clear();
        instantiatedItemsObjects.ForEach(Destroy);
        ChestScreen(false);
      }
    }

    private void FillInfoScreenDropDown()
    {
      FillDropDownChestList();
      FillDropDownReportList();
    }

    private void FillDropDownChestList()
    {
      Dropdown.OptionData singleChestOption = new Dropdown.OptionData();
      singleChestOption.text = "Single Chest";

      Dropdown.OptionData multipleChestOption = new Dropdown.OptionData();
      multipleChestOption.text = "Multiple Chests";

      Dropdown.OptionData defaultChestOption = new Dropdown.OptionData();
      // Empty entry added last; its empty text is what InfoReportButton reads if it is selected.
      defaultChestOption.text = string.Empty;

      numberOfChest.options.Add(singleChestOption);
      numberOfChest.options.Add(multipleChestOption);
      numberOfChest.options.Add(defaultChestOption);

      // The caption is overwritten so the closed dropdown shows a prompt instead of the first
      // option.
      numberOfChest.captionText.text = "Choose an Option";
    }

    private void FillDropDownReportList()
    {
      Dropdown.OptionData option1 = new Dropdown.OptionData();
      option1.text = "Dangerous Location";

      Dropdown.OptionData option2 = new Dropdown.OptionData();
      option2.text = "Private Property";

      Dropdown.OptionData option3 = new Dropdown.OptionData();
      option3.text = "Unreachable";

      Dropdown.OptionData option4 = new Dropdown.OptionData();
      option4.text = "Uneven Chest Cluster";
    
      Dropdown.OptionData defaultOption = new Dropdown.OptionData();
      defaultOption.text = string.Empty;

      reasonForReport.options.Add(option1);
      reasonForReport.options.Add(option2);
      reasonForReport.options.Add(option3);
      reasonForReport.options.Add(option4);
      reasonForReport.options.Add(defaultOption);
      
      reasonForReport.captionText.text = "Choose an Option";
    }
    
    /// <summary>
    /// Builds the report from the dropdown entries selected by index and from the free-text field,
    /// stores it in chestInfoScreen and closes the report panel.
    /// </summary>
    public void InfoReportButton()
    {
      chestInfoScreen =
        new ChestInfoScreen(numberOfChest.options[numberOfChest.value].text.ToString(),   
          reasonForReport.options[reasonForReport.value].text.ToString(), reason.text.ToString());
      
      InfoScreen(false);
    }
    
    public void InfoScreen(bool state)
    {
      informationScreen.SetActive(state);
    }

    public void ChestScreen(bool state)
    {
      this.gameObject.SetActive(state);
    }

    public void Boost()
    {
      _option = ChestButtonOption.Boost;
      // Hiding here is why ShowChestDetails skips its own close for Boost.
      this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Capture does not hide the screen; ShowChestDetails closes it once its wait loop sees the new
    /// option.
    /// </summary>
    public void Capture()
    {
      _option = ChestButtonOption.Capture;
    }

    public void Cancel()
    {
      this.gameObject.SetActive(false);
      _option = ChestButtonOption.Cancel;
    }
    
    /// <summary>
    /// Returns a newline followed by the distance to the current point, or an empty string when the
    /// distance is NaN. For example, 850.4 m gives 850m and 1250 m gives 1.25km.
    /// </summary>
    private string UpdateDistanceText()
    {
      double fromMe = ArPointHandler.MetersAway(_arPoint, playerGameObject);

      if (double.IsNaN(fromMe))
      {
        return string.Empty;
      }
      return fromMe <= 1000.0 ? "\n" + Math.Round(fromMe) + "m" : "\n" + Math.Round((fromMe / 1000.0), 2) + "km";
    }

    private void InstantiateData(List<LootType> arPointContents)
    {
      // Destroy all children under 'chestScrollParent' 
      DestroyChildView(chestScrollParent);

      for (int i = 0; i < arPointContents.Count; i++)
      {
        // Loot types that share an internal_name produce only one cell; the first occurrence wins.
        if (!instantiatedItems.Contains(arPointContents[i].internal_name))
        {
          GameObject chestInflatedObject = Instantiate(chestItemCellView);

          // Each copy is switched on if it came out inactive, so its cell shows once parented.
          if (!chestInflatedObject.activeSelf || !chestInflatedObject.activeInHierarchy)
          {
            chestInflatedObject.SetActive(true);
          }

          chestInflatedObject.transform.SetParent(chestScrollParent.transform);
          // SetParent keeps the world scale by default, so the local scale is reset to one to
          // match the layout.
          chestInflatedObject.transform.localScale = Vector3.one;

          chestInflatedObject.GetComponent<ChestItemView>().ChestScreenLootType = arPointContents[i];
          chestInflatedObject.GetComponent<ChestItemView>().ShowData();

          // Copied into a local so the click listener captures this item's description rather than
          // the shared loop index.
          var description = arPointContents[i].description;
          chestInflatedObject.GetComponent<Button>().onClick.AddListener(
            delegate { ChestDetailInfo("  ", description); });


          instantiatedItems.Add(arPointContents[i].internal_name);
          instantiatedItemsObjects.Add(chestInflatedObject);
        }
      }
    }

    private void ChestDetailInfo(string titleText = "", string description = "")
    {
      StartCoroutine(ChestItemDetailInfo(titleText, description));
    }

    private IEnumerator ChestItemDetailInfo(string titleText = "", string description = "")
    {
      CustomUI.DialogResolution resolution = new CustomUI.DialogResolution();
      yield return CustomUI.Dialog.Show(resolution, titleText, description, string.Empty, string.Empty, string.Empty, string.Empty, String.Empty, String.Empty, String.Empty, false, false, false, false); 
    }

    public void ChestDetailsInfo(bool state)
    {
      chestDetailsInfo.SetActive(state);
    }

    public override void PullToRefresh()
    {
    }

    private void DestroyChildView(GameObject parent)
    {
      StaticMethodsSeek.ClearListObjects(parent);
    }
  }
}
