/*
 * Holds the rows for groups the user has joined, as children of this object. A static instance set
 * in Start lets other code reach it through GetInstance. Bulk loads append rows in list order, a
 * single join inserts its row at the group's rank, and leaving destroys the matching rows by id.
 */
using System.Collections.Generic;
using Objects;
using UnityEngine;

namespace AppScenes.Hub.ScriptsBRIVIRA
{
    public class ControllerListJoinedGroups : MonoBehaviour
    {
        [SerializeField] private GameObject _joinedRowItem;
        private static ControllerListJoinedGroups _controllerListJoinedGroups;

        void Start()
        {
            // A newer controller replaces an older one: the old GameObject is destroyed at once
            // and this instance becomes the one GetInstance returns. GetInstance returns null
            // until some instance has started.
            if (_controllerListJoinedGroups != null && _controllerListJoinedGroups != this)
            {
                DestroyImmediate(_controllerListJoinedGroups.gameObject);
                _controllerListJoinedGroups = this;
            }
            
            if (_controllerListJoinedGroups == null)
            {
                _controllerListJoinedGroups = this;
            }
        }

        public static ControllerListJoinedGroups GetInstance()
        {
            return _controllerListJoinedGroups;
        }

        public void SetJoinedGroups(List<BRIVIRAGroup> listJoinedGroups)
        {
            listJoinedGroups.ForEach(AddJoinedGroupToUi);
        }

        public void AddToJoinedGroups(BRIVIRAGroup joinedGroup)
        {
            AddJoinedGroupToUi(joinedGroup, (joinedGroup.rank - 1));
        }

        public void RemoveFromJoinedGroups(BRIVIRAGroup leftGroup)
        {
            // Every row whose group id matches is destroyed, so duplicates are removed too; rows
            // with no group are skipped.
            foreach (Transform trans in transform)
            {
                Debug.Log("trans.gameObject.GetComponent<RowJoinedGroupScript>().MyBRIVIRAGroup: " + trans.gameObject.GetComponent<RowJoinedGroupScript>().MyBRIVIRAGroup);
                if (trans.gameObject.GetComponent<RowJoinedGroupScript>().MyBRIVIRAGroup != null &&
                    trans.gameObject.GetComponent<RowJoinedGroupScript>().MyBRIVIRAGroup.id == leftGroup.id)
                {
                    Destroy(trans.gameObject);
                }
            }
        }

        private void AddJoinedGroupToUi(BRIVIRAGroup joinedGroup)
        {
            GameObject obj = Instantiate(_joinedRowItem);
            obj.GetComponent<RowJoinedGroupScript>().SetRowUi(joinedGroup);
            obj.transform.SetParent(transform, false);
        }

        private void AddJoinedGroupToUi(BRIVIRAGroup joinedGroup, int index)
        {
            GameObject obj = Instantiate(_joinedRowItem);
            obj.GetComponent<RowJoinedGroupScript>().SetRowUi(joinedGroup);
            obj.transform.SetParent(transform, false);

            // The row is already parented, so childCount includes it. A group of rank 3 among 5
            // rows moves to index 2, while an index past the end leaves the row last.
            if (index < transform.childCount)
            {
                obj.transform.SetSiblingIndex(index);
            }
        }
    }
}
