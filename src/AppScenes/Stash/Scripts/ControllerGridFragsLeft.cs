/*
 * Shows the fragments of one loot type's group as a grid of cells, with collected and missing ones
 * together in fragment order, and lets the player combine a complete set. SetGroupAndUI stores the
 * loot type and its group, then rebuilds the grid. CombineFragments checks the counts saved by
 * that rebuild, so it relies on one having run. A successful combine reloads the stash list and
 * hides the panel, while an incomplete set or a failed call shows a dialog.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Network;
using Newtonsoft.Json;
using Objects;
using Objects.stash;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace AppScenes.Stash.Scripts
{
    public class ControllerGridFragsLeft : MonoBehaviour
    {

        [SerializeField]
        private GameObject _holderFragment;
        [SerializeField]
        private Text _textFragsLeftTitle;
        [SerializeField]
        private StashDataListView _stashDataListView;
        [SerializeField]
        private Transform _transformFragsLeft;

        private Group _group;
        private LootType _lootType;

        /// <summary>
        /// Saved by SetUpUi from the group's lists and read later by CombineFragments.
        /// </summary>
        private int _missingCount;
        private int _wonCount;
        /// <summary>
        /// Cells from the last rebuild, destroyed at the start of the next one.
        /// </summary>
        private List<GameObject> _instantiatedItems = new List<GameObject>();
        /// <summary>
        /// Enables this panel and shows the collected and missing fragments of a loot type's group
        /// in it.
        /// </summary>
        public void SetGroupAndUI(LootType lootType)
        {
            _lootType = lootType;
            _group = lootType.group;
            SetUpUi();
        }

        private void SetUpUi()
        {
            // Shown first: a cell placed under a hidden panel would stop its icon download.
            gameObject.SetActive(true);
            _missingCount = _group.missing.Count;
            _wonCount = _group.won.Count;
            StaticMethodsSeek.SLog(this, "frag id: " + _group.id);

            int fragsSum = _missingCount + _wonCount;

            foreach (GameObject instantiatedItem in _instantiatedItems)
            {
                Destroy(instantiatedItem);
            }

            // The title is the group name, a blank line, then won over total, such as "2/5" for 2
            // won and 3 missing.
            _textFragsLeftTitle.text = _group.name + "\n\n" + _group.won.Count + "/" + fragsSum;

            // Copies, so placed items can be removed without touching the group's own lists.
            List<Missing> missingsItems = new List<Missing>(_group.missing);
            List<Won> wonsItems = new List<Won>(_group.won);

            // For each order value from 0 to the total inclusive, at most one missing and then at
            // most one won fragment with that order is placed. With missing order 2 and won orders
            // 0 and 1, the cells come out as won 0, won 1, missing 2.
            for (int i = 0; i <= fragsSum; i++)
            {
                for (int g = missingsItems.Count - 1; g >= 0; g--)
                {
                    Missing missingItem = missingsItems[g];
                    if (missingItem.fragment_order != i) continue;
                    InstantiateAndAdd(missingItem);
                    missingsItems.RemoveAt(g);
                    break;
                }

                for (int h = wonsItems.Count - 1; h >= 0; h--)
                {
                    LootTypeFragment wonItem = wonsItems[h].loot_type;
                    if (wonItem.fragment_order != i) continue;
                    InstantiateAndAdd(wonsItems[h]);
                    wonsItems.RemoveAt(h);
                    break;
                }
            }

            // Items whose order fell outside that range, or repeated an order already used, are
            // appended afterwards, missing ones first.
            if (missingsItems.Count > 0)
            {
                missingsItems.ForEach(InstantiateAndAdd);
            }

            if (wonsItems.Count > 0)
            {
                wonsItems.ForEach(InstantiateAndAdd);
            }
        }

        private void InstantiateAndAdd(Missing missing)
        {
            GameObject gob = Instantiate(_holderFragment);
            // An empty icon falls back to the loot type's icon, which is written into the fragment
            // data itself.
            if (StaticMethodsSeek.ThisStringIsNullOrWhiteSpace(missing.icon_url))
                missing.icon_url = _lootType.icon_url;
            // The missing cell's view is also searched for in children, while the won cell's view
            // must sit on the root object.
            gob.GetComponentInChildren<ViewHolderFragment>().SetUi(missing);
            gob.transform.SetParent(_transformFragsLeft, false);
            _instantiatedItems.Add(gob);
        }

        private void InstantiateAndAdd(Won won)
        {
            GameObject gob = Instantiate(_holderFragment);
            if (StaticMethodsSeek.ThisStringIsNullOrWhiteSpace(won.loot_type.icon_url))
                won.loot_type.icon_url = _lootType.icon_url;
            gob.GetComponent<ViewHolderFragment>().SetUi(won);
            gob.transform.SetParent(_transformFragsLeft, false);
            _instantiatedItems.Add(gob);
        }

        public void CombineFragments()
        {
            // Returns when no group was set, or when both of its lists are null.
            if (_group == null || _group.missing == null && _group.won == null)
                return;

            // Refused unless at least one fragment is won and none are missing, so 3 won and 1
            // missing shows the dialog.
            if (_wonCount <= 0 || _missingCount > 0)
            {
                StartCoroutine(CustomUI.Dialog.Show(null, "Oops!", "Looks like you don't have all the framgments. Try combining again when you have collected them all.", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false, false, false, false, true, false, false, TouchScreenKeyboardType.Default));
            }
            else
                StartCoroutine(CombineFragmentsApiCall());
        }

        private IEnumerator CombineFragmentsApiCall()
        {
            BoolWrapper successChecker = new BoolWrapper();
            yield return API.AssembleFragmentGroup(successChecker, _group.id);
            if (successChecker.WasSuccessful)
            {
                // The stash list is reloaded before the panel is hidden.
                yield return _stashDataListView.DataContainer();

                gameObject.SetActive(false);
            }
            else
            {
                yield return CustomUI.Dialog.Show(null, "Oops!", "We were unable to comine your fragments at this time.", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false, false, false, false, true, false, false, TouchScreenKeyboardType.Default);
            }
        }
    }
}
