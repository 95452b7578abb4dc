/*
 * Switches the hub between its competition, stats and achievement tabs and slides the footer under
 * the chosen tab. Each Goto method hides the other two tab screens instantly and shows the chosen
 * one. It then animates the footer's local position using the serialized transactionSpeed and
 * linear easing.
 */
using UnityEngine;

namespace AppScenes.Hub.Scripts.UI.SteekHub.TabBar
{
    public class SeekHubTabBar : MonoBehaviour
    {
        [SerializeField] private TabScreens compitionTabScreen;
        [SerializeField] private TabScreens statsTabScreen;
        [SerializeField] private TabScreens achievementTabScreen;
        [SerializeField] private GameObject footer;
        [SerializeField] private  float transactionSpeed = 0.25f;

        private void Start()
        {
            Canvas canvas = FindObjectOfType<Canvas>();
        }

        public void GotoCompitions()
        {
            Rect footerRect = footer.GetComponent<RectTransform>().rect;
            Vector3 newPos = footer.GetComponent<RectTransform>().localPosition;
            // Competition sits left of centre: with a footer width of 400 the target x is -380,
            // stats uses 0 and achievements +380, and y is fixed at 1 in all three.
            newPos.x = -(footerRect.width - 20);
            newPos.y = 1;

            achievementTabScreen.sliderContent.HideInstant();
            statsTabScreen.sliderContent.HideInstant();
            compitionTabScreen.sliderContent.Show();

            AnimatorExecutive.AnimatePosition(this,footer, newPos, transactionSpeed, Ease.Linear);
        }

        public void GotoStats()
        {            
            Vector3 newPos = footer.GetComponent<RectTransform>().localPosition;
            // Stats is the centre position, so x goes back to 0 whatever the footer width.
            newPos.x = 0;
            newPos.y = 1;
            statsTabScreen.sliderContent.Show();
            achievementTabScreen.sliderContent.HideInstant();
            compitionTabScreen.sliderContent.HideInstant();
            AnimatorExecutive.AnimatePosition(this, footer, newPos, transactionSpeed, Ease.Linear);
        }

        public void GotoAchievement()
        {
            Rect footerRect = footer.GetComponent<RectTransform>().rect;
            Vector3 newPos = footer.GetComponent<RectTransform>().localPosition;
            newPos.x = footerRect.width - 20;
            newPos.y = 1;

            statsTabScreen.sliderContent.HideInstant();
            achievementTabScreen.sliderContent.Show();
            compitionTabScreen.sliderContent.HideInstant();

            AnimatorExecutive.AnimatePosition(this, footer, newPos, transactionSpeed, Ease.Linear);
        }
    }
}
