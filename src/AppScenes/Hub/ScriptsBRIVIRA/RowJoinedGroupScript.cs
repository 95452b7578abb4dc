using System;
using Objects;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace AppScenes.Hub.ScriptsBRIVIRA {
    /// <summary>
    /// Row for a joined group. It keeps the group in MyBRIVIRAGroup so other code can read it.
    /// </summary>
    public class RowJoinedGroupScript : MonoBehaviour {
        [NonSerialized] public BRIVIRAGroup MyBRIVIRAGroup;
		
        [SerializeField] private Image _imageGroup;

        [SerializeField] private Text _tRank;

        [SerializeField] private Text _tNumPoints;

        public void SetRowUi(BRIVIRAGroup briviRaGroup)
        {
            StaticMethodsSeek.SLog(this, "SetRowUi in RowJoinedGroupScript");

            MyBRIVIRAGroup = briviRaGroup;

            StartCoroutine(StaticMethodsSeek.LoadImageFromUrl(_imageGroup, MyBRIVIRAGroup.image_url));

            // Shows whatever rank was last written to the group, such as the page position set by
            // the search list.
            _tRank.text = MyBRIVIRAGroup.rank.ToString();

            _tNumPoints.text = MyBRIVIRAGroup.points.ToString();
        }
    }
}
