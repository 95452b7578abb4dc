using UnityEngine;

namespace AppScenes.Hub.Scripts.UI.SteekHub.CompitionScreen
{
    /// <summary>
    /// One row of the competition list.
    /// </summary>
    public class CompetetionCellView : MonoBehaviour
    {
        public void UpdateData(Competition competition)
        {
        }
    }
}
