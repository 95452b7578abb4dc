using UnityEngine;

namespace CustomUI
{
    /// <summary>
    /// Slides a panel in and out from the side set in animationDirection.
    /// </summary>
    public class SlideContentController : MonoBehaviour
    {
        public AnimationDirection animationDirection;

        public static AnimationDirection GetOppositeDirection(AnimationDirection d)
        {
            return default;
        }

        public void SetCanvas(Canvas canvas)
        {
        }

        public void Show(bool animate = true)
        {
        }

        public void ShowInstant()
        {
        }

        public void Hide(bool animate)
        {
        }

        public void HideInstant()
        {
        }

        public void HideTransition(AnimationDirection direction)
        {
        }
    }
}
