using System.Collections;

namespace AppScenes.Profile.Scripts
{
    /// <summary>
    /// What PullToRefresh runs when its panel is pulled down.
    /// </summary>
    public interface IPullToRefreshListener
    {
        IEnumerator PulledNowRefresh();
    }
}
