/*
 * Fills one stats row from either rootObject, through ShowData, or chestOpened, through
 * ShowPersonalData; the caller sets the matching field before calling.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Selledor
{
    public class GlobalData : MonoBehaviour
    {
        internal GlobalStats rootObject;
        internal AggChestOpened chestOpened;

        [SerializeField] private Text total;
        [SerializeField] private Text type;


        public void ShowData() 
        {
            total.text = rootObject.total.ToString();
            type.text = rootObject.type.ToString();
        }

        public void ShowPersonalData()
        {
            total.text = chestOpened.count.ToString();
            type.text = chestOpened.type.ToString();
        }
    }

}
