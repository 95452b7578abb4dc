/*
 * Acts as a press-and-hold tooltip: the linked object is shown while the pointer is down and
 * hidden again when it is released.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace AppScenes.Stash.Scripts
{
    public class ButtonToolTip : MonoBehaviour
    {
        [SerializeField]
        private GameObject _url;

        public void OnPointerDown()
        {
            _url.SetActive(true);
        }

        public void OnPointerUp()
        {
            _url.SetActive(false);
        }
    }
}
