/*
 * Starts a refresh when a scroll panel is pulled down. A small pull arms it, and if the pull still
 * reaches past 50 units after 0.3 seconds, a loader is shown while the listener refreshes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace AppScenes.Profile.Scripts
{
public class PullToRefresh : MonoBehaviour {
    [SerializeField]
    RectTransform movingPanel;
    [SerializeField]
    GameObject loader;
    [SerializeField]
    public IPullToRefreshListener Listener;
    /// <summary>
    /// False while a refresh is pending; OnEnable and the end of Refresh set it back to true.
    /// </summary>
    bool readyToRefresh;
    void OnEnable() {
        readyToRefresh = true;
    }
    public void OnValueChanged() {
        if (readyToRefresh) {
            // Fires once when the panel top is between 0 and -80. readyToRefresh blocks repeat
            // triggers while a refresh is pending.
            if (movingPanel.offsetMax.y < 0) {
                if (movingPanel.offsetMax.y > -80) {
                    readyToRefresh = false;
                    StartCoroutine("Refresh");
                }
            }
        }
    }

    IEnumerator Refresh() {
        yield return new WaitForSeconds(.3f);
        if (!readyToRefresh) {
            // For example, a panel top at -60 after the wait shows the loader, while at -30
            // nothing loads and the trigger is just re-armed.
            if (movingPanel.offsetMax.y < -50) {
                GameObject loaderItem = Instantiate(loader);
                loaderItem.transform.SetParent(movingPanel.transform);
                loaderItem.transform.localScale = Vector3.one;
                loaderItem.transform.SetAsFirstSibling();

                yield return Listener.PulledNowRefresh();
            
                Destroy(loaderItem);
                // Keeps the trigger off for two more seconds after the loader is removed.
                yield return new WaitForSeconds(2f);
            }
        }
        readyToRefresh = true;
        yield break;
    }

}
}
