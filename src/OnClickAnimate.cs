/*
 * Enables this object's Animator when a pointer presses it, starting its animation.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class OnClickAnimate : MonoBehaviour, IPointerDownHandler
{
    public void OnPointerDown(PointerEventData eventData)
    {
        GetComponent<Animator>().enabled = true;
    }
}
