using UnityEngine;

namespace Utils
{
    /// <summary>
    /// Base of the scrolling list screens of the hub and the map.
    /// </summary>
    public class CommonScrollable : MonoBehaviour
    {
        public virtual void PullToRefresh()
        {
        }
    }
}
