using CustomUI;
using UnityEngine;

namespace AppScenes.Hub.Scripts.UI.SteekHub.TabBar
{
    /// <summary>
    /// One screen of the hub's tab bar, shown and hidden through its slide controller.
    /// </summary>
    public class TabScreens : MonoBehaviour
    {
        public SlideContentController sliderContent;
    }
}
