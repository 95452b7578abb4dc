using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AppScenes.Feed.Scripts;
using Assets.Scripts.Network;
using Objects.feed;
using UnityEngine;
using Utils;

/// <summary>
/// Fills a feed list with post cells: the whole feed, or on a profile only the shown user's posts.
/// The cells become this object's children, so a cell finds its feed as its parent. Posts the user
/// dismissed (PlayerPrefsSeek.SavePostToDoNotShow) are left out.
/// </summary>
public class FeedScript : MonoBehaviour
{
    /// <summary>The cell to copy for each post; Resources' Prefabs/FeedCell when the scene sets none.</summary>
    public GameObject cellPrefab;

    /// <summary>Only the posts of the profile shown (StaticMethodsSeek.UserForProfile, else the signed-in user).</summary>
    public bool profileUserPostsOnly;

    private void Start()
    {
        RefreshFeed();
    }

    public void RefreshFeed()
    {
        StartCoroutine(LoadFeed());
    }

    private IEnumerator LoadFeed()
    {
        var posts = new List<Post>();
        var success = new BoolWrapper();
        var user = profileUserPostsOnly ? StaticMethodsSeek.UserForProfile ?? CurrentUser.GetUser() : null;
        yield return API.FetchPosts(posts, user?.id, success);
        // A failed fetch keeps the cells shown; the API has told the user.
        if (!success.WasSuccessful) yield break;

        StaticMethodsSeek.ClearListObjects(gameObject);
        var hidden = PlayerPrefsSeek.getHiddenPostList();
        var prefab = cellPrefab != null ? cellPrefab : Resources.Load<GameObject>("Prefabs/FeedCell");
        foreach (var post in posts.Where(post => !hidden.Contains(post.id)))
        {
            var cell = Instantiate(prefab);
            cell.GetComponent<FeedCellPrefabScript>().SetupRow(post, cell, Screen.width, gameObject);
        }
    }
}
