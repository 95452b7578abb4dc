/*
 * Makes a map chest react to taps and decides whether the player may open it. Start gives each
 * chest a random spin and turns on particle emission when the point already has a boost expiry.
 * Update keeps the chest spinning while the player preference allows it. A press starts MouseDown,
 * which opens a 0.5 second window; the release starts MouseUp, which counts as a tap only inside
 * that window and with little pointer movement. A tap waits for the chest screen's choice, then
 * either boosts through the API and captures, or captures directly. CaptureChest either loads the
 * reward scene or shows an out-of-range dialog.
 */
using System;
using System.Collections;
using AppScenes.ScanCodeScreen.Scripts.Seek.ScanCodeScreen.Scripts;
using Objects;
using Seek.Telemetry;
using UnityEngine;
using UnityEngine.EventSystems;
using Utils;
using PlayerPrefsSeek = Utils.PlayerPrefsSeek;

namespace AppScenes.Map.Scripts
{
  public class ArPointHandler : MonoBehaviour, IPointerUpHandler, IPointerDownHandler
  {
    public ArPoint ArPoint;
    public ParticleSystem Ps;
    public ChestScreenController MyChestScreenController;
    private static readonly System.Random Rand = new System.Random();
    /// <summary>
    /// Screen position at press time, compared with the release position to reject drags.
    /// </summary>
    private Vector3 _tapStartPosition = Vector3.zero;

    private const float MaxTapDuration = 0.5f;
    /// <summary>
    /// Set by MouseDown on press and cleared by the same coroutine after MaxTapDuration; MouseUp
    /// accepts a release as a tap only while it is still true.
    /// </summary>
    private bool _isTapInTime;
    public GameObject VisibleGameObject;
    public GameObject BoostedGameObject;


    private void Start()
    {
      transform.Rotate(Vector3.up, 360 * (float) Rand.NextDouble());
      StartBoostEffect(!ArPoint.boost_expires.ThisStringIsNullOrWhiteSpace());
    }


    private IEnumerator hideBonusChest()
    {
      yield return new WaitForSeconds(.35f);

      if (ArPoint.shouldShow())
      {
        VisibleGameObject.SetActive(true);
        GetComponent<BoxCollider>().gameObject.SetActive(true);
      }
      else
      {
        VisibleGameObject.SetActive(false);
        GetComponent<BoxCollider>().gameObject.SetActive(false);
      }
    }

    private void StartBoostEffect(bool shouldStart = true)
    {
      var emission = Ps.emission;
      // Particles show only when the caller asks for them and the player's chest-boost preference
      // is on, so StartBoostEffect() with its default argument still defers to the preference.
      emission.enabled = shouldStart && PlayerPrefsSeek.GetShouldShowChestBoost();
    }

    private void Update()
    {
      if (PlayerPrefsSeek.GetShouldAnimateMapModels())
      {
        transform.Rotate(Vector3.up, 20 * Time.deltaTime);
      }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
      StartCoroutine(MouseUp());
    }

    public void OnPointerDown(PointerEventData eventData)
    {
      StartCoroutine(MouseDown());
    }

    private IEnumerator MouseDown()
    {
      _isTapInTime = true;
      _tapStartPosition = Input.mousePosition;

      yield return new WaitForSeconds(MaxTapDuration);
      _isTapInTime = false;
    }

    /// <summary>
    /// Returns the whole meters the player must still walk to get inside the retrieval radius plus
    /// any radius booster. For example, radius 40 plus booster 10 at a distance of 73.2 m gives
    /// 23.2, rounded up to 24; any distance inside the radius gives 0.
    /// </summary>
    public int MetersAwayFromAbleToOpen()
    {
      float radius = ArPoint.type.retrieval_radius;
      radius += PlayerPrefsSeek.getRadiusBoosterAmount();
      Location player = LocationManager.GetInstance().Location;
      double meters = ArPoint.location.DistanceTo(player, Location.UnitOfLength.Meters);

      return (int) Mathf.Ceil(Mathf.Max((float) (meters - radius), 0));
    }

    public static double MetersAway(ArPoint point, GameObject player)
    {
      Location playerPosition = LocationManager.GetInstance().Location;
      return point.location.DistanceTo(playerPosition, Location.UnitOfLength.Meters);
    }

    private IEnumerator CaptureChest()
    {
      // On staging the distance is forced to 0, so every chest can be captured from anywhere.
      int distance = Seek.Network.NetworkManager.isStaging() ? 0 : MetersAwayFromAbleToOpen();
      if (distance <= 0)
      {
        ArExperience experience = new ArExperience
        {
          ArPoint = ArPoint, ExperienceUrl = string.Empty, SceneName = "ChestOpenAr"
        };

        // The chosen point is handed to the experience manager before the reward scene loads, so
        // that scene can read which chest is being opened.
        ARExperienceManager.GetInstance().ArExperience = experience;
        NavigationBar.GetInstance().LoadSceneAsync("scene_brivira_reward");
      }
      else
      {
        CustomUI.DialogResolution resolution = new CustomUI.DialogResolution();
        // Up to 1000 m the message uses whole meters; beyond that it uses kilometers with two
        // decimals, so 1500 becomes 1.5km.
        string distanceString = distance <= 1000 
          ? "You need to move " + distance + "m closer to capture this chest" 
          : "You need to move " + Math.Round(distance / 1000f, 2)  + "km closer to capture this chest";
        yield return CustomUI.Dialog.Show(resolution, "Out of Range", distanceString, "", "", "", "", "Done", "");
      }
    }

    private IEnumerator BoostChestAndCapture()
    {
      BoolWrapper successChecker = new BoolWrapper();

      yield return Assets.Scripts.Network.API.BoostARPoint(successChecker, ArPoint); 
      if (!successChecker.WasSuccessful)
      {
        yield break; // It failed ; do not continue
      }
      // After a successful boost the particles start and the manager's cached entry gets a boost
      // expiry, then capture runs as if it had been chosen directly.
      StartBoostEffect();

      ArPointManager.MarkChestAsBoosted(ArPoint.id);
      StartCoroutine(CaptureChest());
    }

    private IEnumerator MouseUp()
    {
      // A release counts as a tap only if it came within MaxTapDuration of the press and the
      // pointer moved at most 10 pixels; anything else is treated as a drag and ignored.
      float dist = (Input.mousePosition - _tapStartPosition).magnitude;

      if (!_isTapInTime || dist > 10)
      {
        yield break;
      }

      ChestScreenController.ChestResolution chestResolution = new ChestScreenController.ChestResolution();
      yield return MyChestScreenController.ShowChestDetails(chestResolution, ArPoint, ArPoint.location);

      switch (chestResolution.Option)
      {
        case ChestScreenController.ChestButtonOption.Boost:
          // Boost is awaited inside this coroutine, while Capture is started as its own coroutine;
          // Cancel and NotSet do nothing.
          yield return BoostChestAndCapture();
          break;
        case ChestScreenController.ChestButtonOption.Capture:
          StartCoroutine(CaptureChest());
          break;
        case ChestScreenController.ChestButtonOption.Cancel:
          break;
        case ChestScreenController.ChestButtonOption.NotSet:
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }
  }
}
