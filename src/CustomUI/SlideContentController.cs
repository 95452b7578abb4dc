/*
 * Slides a UI panel in from a screen edge and out towards one, running
 * AnimatorExecutive.MovePosition coroutines. Awake records the resting local position. Show places
 * the panel one canvas width or height off to one side and moves it back to rest, while
 * HideTransition moves it that far off towards a given side and then deactivates it. Each show or
 * hide first stops any slide still running, so the latest call wins.
 */
using System.Collections;
using UnityEngine;

namespace CustomUI
{
    /// <summary>
    /// Slides a panel in and out from the side set in animationDirection. The panel's position when it
    /// first wakes is where it rests while shown; it travels one canvas width or height.
    /// </summary>
    public class SlideContentController : MonoBehaviour
    {
        public AnimationDirection animationDirection;
        [SerializeField] private float _duration = 0.25f;

        private Canvas _canvas;
        private Vector3 _shownPosition;

        private void Awake()
        {
            // Captured once. Every Show resets to this point and every slide starts or ends here,
            // so moving the panel after Awake does not change where it rests.
            _shownPosition = transform.localPosition;
        }

        public static AnimationDirection GetOppositeDirection(AnimationDirection d)
        {
            switch (d)
            {
                case AnimationDirection.Left:
                    return AnimationDirection.Right;
                case AnimationDirection.Right:
                    return AnimationDirection.Left;
                case AnimationDirection.Top:
                    return AnimationDirection.Bottom;
                // Bottom maps to Top, and so does any value outside the four named sides.
                default:
                    return AnimationDirection.Top;
            }
        }

        /// <summary>
        /// The canvas whose size the slide travels; without one, the screen's.
        /// </summary>
        public void SetCanvas(Canvas canvas)
        {
            _canvas = canvas;
        }

        /// <summary>
        /// Activates the panel; animated, it comes in from animationDirection.
        /// </summary>
        public void Show(bool animate = true)
        {
            StopAllCoroutines();
            gameObject.SetActive(true);
            transform.localPosition = _shownPosition;
            // An object that is inactive in the hierarchy cannot start coroutines, so a panel
            // under an inactive parent is just placed at rest.
            if (!animate || !gameObject.activeInHierarchy)
            {
                return;
            }
            // Example: Left on a canvas 1080 wide starts the panel 1080 units left of rest, then
            // eases it back.
            transform.localPosition = _shownPosition + Offset(animationDirection);
            StartCoroutine(AnimatorExecutive.MovePosition(transform, _shownPosition, _duration, Ease.EaseOut));
        }

        public void ShowInstant()
        {
            Show(false);
        }

        public void Hide(bool animate)
        {
            if (animate)
            {
                HideTransition(animationDirection);
            }
            else
            {
                HideInstant();
            }
        }

        public void HideInstant()
        {
            StopAllCoroutines();
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Slides the panel out towards direction, then deactivates it.
        /// </summary>
        public void HideTransition(AnimationDirection direction)
        {
            // Same reason as in Show: no coroutine can run here, so the panel is switched off at
            // once.
            if (!gameObject.activeInHierarchy)
            {
                HideInstant();
                return;
            }
            StopAllCoroutines();
            StartCoroutine(SlideOut(direction));
        }

        private IEnumerator SlideOut(AnimationDirection direction)
        {
            yield return AnimatorExecutive.MovePosition(transform, _shownPosition + Offset(direction), _duration, Ease.EaseIn);
            // Reached only if the move finishes; a Show or HideInstant in between stops this
            // coroutine, so the panel stays active.
            gameObject.SetActive(false);
        }

        private Vector3 Offset(AnimationDirection direction)
        {
            var canvasRect = _canvas != null ? _canvas.GetComponent<RectTransform>() : null;
            // Falls back to the screen's pixel size when no canvas was set or the canvas has no
            // RectTransform.
            var size = canvasRect != null ? canvasRect.rect.size : new Vector2(Screen.width, Screen.height);
            switch (direction)
            {
                case AnimationDirection.Left:
                    return new Vector3(-size.x, 0);
                case AnimationDirection.Right:
                    return new Vector3(size.x, 0);
                case AnimationDirection.Top:
                    return new Vector3(0, size.y);
                default:
                    return new Vector3(0, -size.y);
            }
        }
    }
}
