using UnityEngine;

/// <summary>
/// Fills a feed list with post cells.
/// </summary>
public class FeedScript : MonoBehaviour
{
    public void RefreshFeed()
    {
    }
}
