/*
 * Connects push messaging and local notifications to in-app dialogs. Start initializes the local
 * notification manager, subscribes to Firebase Messaging token and message events, then cancels
 * every pending notification and clears the badge. A new registration token is sent to the server
 * in a coroutine. An incoming push the user did not open is shown as a dialog, with fixed bonus
 * chest wording when its data id matches. The protected helpers wrap manager calls under fixed
 * ids.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Utils
{
	public class NotificationsSeek : MonoBehaviour
	{
		/// <summary>
		/// Fixed ids let later calls hide or cancel the same notification; the bonus chest id is
		/// also compared as text against incoming push data.
		/// </summary>
		protected const int LocalNotificationId = 1;
        protected const int ScheduledNotificationId = 2;
        protected const int ScheduledNotificationIdBonusChest = 222333444;
        protected const int RepeatingNotificationId = 3;

        private bool _mNotificationsEnabled;
		private List<NotificationsLibrary.UTNotifications.Src.ReceivedNotification> _mReceivedNotifications = new List<NotificationsLibrary.UTNotifications.Src.ReceivedNotification>();
		private NotificationsLibrary.UTNotifications.Src.ReceivedNotification _mClickedNotification;

        /// <summary>
        /// Shared by the scheduled bonus chest notification and the dialog shown for a matching
        /// push, so both show the same text.
        /// </summary>
        private const string BonusChestTitle = "Bonus Chest Available!";
        private const string BonusChestMessage = "Your Bonus Chest is available to Open!";

        // Use this for initialization
        private void Start ()
		{
			// The manager is initialized before CancelAll calls into it.
			Initialize();
            Firebase.Messaging.FirebaseMessaging.TokenReceived += OnTokenReceived;
            Firebase.Messaging.FirebaseMessaging.MessageReceived += OnMessageReceived;
            CancelAll();
		}

        private void OnApplicationFocus(bool hasFocus)
        {
            if(hasFocus == false)
            {
                return;
            }

            // Skips the badge reset until the manager reports it is initialized.
            if(NotificationsLibrary.UTNotifications.Src.Manager.Instance.IsInitialized())
            {
                NotificationsLibrary.UTNotifications.Src.Manager.Instance.SetBadge(0);
            }
        }

        public void OnTokenReceived(object sender, Firebase.Messaging.TokenReceivedEventArgs token)
        {
            StaticMethodsSeek.SLog(this, "---------------------------------------------------> Received Registration Token");
            StartCoroutine(SendRegistrationId(token.Token));
        }

        public void OnMessageReceived(object sender, Firebase.Messaging.MessageReceivedEventArgs receivedPush)
        {
            // A push that opened the app when tapped is ignored, so only pushes arriving while the
            // app runs raise a dialog.
            if (receivedPush.Message.NotificationOpened)
            {
                return;
            }
            
            // Bonus chest pushes are recognized by a data entry "id" equal to the bonus chest id
            // written as decimal text, and they use the fixed wording instead of the push's own
            // title and body.
            if (receivedPush.Message.Data != null && receivedPush.Message.Data.ContainsKey("id") && (receivedPush.Message.Data["id"].Equals(ScheduledNotificationIdBonusChest.ToString())))
            {
                StartCoroutine(CustomUI.Dialog.Show(null, BonusChestTitle, BonusChestMessage));
                return;
            }

            if (receivedPush.Message.Notification != null)
            {
                string title = receivedPush.Message.Notification.Title;
                StartCoroutine(CustomUI.Dialog.Show(null, title, receivedPush.Message.Notification.Body));
            }
        }

        protected void Initialize()
		{
			NotificationsLibrary.UTNotifications.Src.Manager notificationManager = NotificationsLibrary.UTNotifications.Src.Manager.Instance;

			notificationManager.Initialize(true, 0, false);

			_mNotificationsEnabled = notificationManager.NotificationsEnabled();

            notificationManager.SetBadge(0);
		}

        /// <summary>
        /// Waits for the network API call, which fills in the BoolWrapper; the outcome is only
        /// logged, so a failed registration is not retried here.
        /// </summary>
        protected IEnumerator SendRegistrationId(string registrationId)
        {
            StaticMethodsSeek.SLog(this, "---------------------------------------------------> about to send registrationId");
            var successChecker = new BoolWrapper();
            yield return Assets.Scripts.Network.API.PostDeviceRegistrationForNotifications(registrationId, successChecker, false);
            StaticMethodsSeek.SLog(this, "---------------------------------------------------> done sending registration id");

            if (!successChecker.WasSuccessful)
            {
                StaticMethodsSeek.SLog(this, "---------------------------------------------------> we did not successfully register");
            }
            else
            {
                StaticMethodsSeek.SLog(this, "---------------------------------------------------> Registeeeeerrrrred");
            }
        }

        protected void CreateLocalNotification(string title, string body, Dictionary<string, string> data = null)
		{
			NotificationsLibrary.UTNotifications.Src.Manager.Instance.PostLocalNotification(title, body, LocalNotificationId, data, null, -1);
		}
        
		protected void CreateScheduledNotifications()
		{
            // The one-off and repeating notifications use separate ids, so
            // CancelRepeatingScheduledNotification stops only the repeating one; the repeating
            // series starts five seconds after this call.
            NotificationsLibrary.UTNotifications.Src.Manager.Instance.ScheduleNotification(15, "Scheduled", "Notification", ScheduledNotificationId, null, "demo_notification_profile", 1);

			var data = new Dictionary<string, string> ();
            NotificationsLibrary.UTNotifications.Src.Manager.Instance.ScheduleNotificationRepeating(DateTime.Now.AddSeconds(5), 25, "Scheduled Repeating", "Notification", RepeatingNotificationId, data, "demo_notification_profile", 1);
		}

        public static void CreateScheduledNotificationsForBonusChest(int coolDownSeconds)
        {
            // Static, so callers need no instance; it uses the same bonus chest id and text that
            // OnMessageReceived checks for.
            NotificationsLibrary.UTNotifications.Src.Manager.Instance.ScheduleNotification(coolDownSeconds, BonusChestTitle, BonusChestMessage, ScheduledNotificationIdBonusChest, null, null, 1);
        }

        protected void CancelRepeatingScheduledNotification()
		{
			NotificationsLibrary.UTNotifications.Src.Manager.Instance.CancelNotification(RepeatingNotificationId);
		}

		protected void IncrementBadge()
		{
			NotificationsLibrary.UTNotifications.Src.Manager.Instance.SetBadge(NotificationsLibrary.UTNotifications.Src.Manager.Instance.GetBadge() + 1);
		}

		protected void CancelAll()
		{
			NotificationsLibrary.UTNotifications.Src.Manager.Instance.CancelAllNotifications();
			NotificationsLibrary.UTNotifications.Src.Manager.Instance.SetBadge(0);

            _mReceivedNotifications.Clear();
		}

		protected void SetNotificationsEnabled(bool enabled)
		{
			NotificationsLibrary.UTNotifications.Src.Manager.Instance.SetNotificationsEnabled(enabled);
			// The state is read back from the manager instead of copying the argument, so the
			// cached flag matches what the manager applied.
			_mNotificationsEnabled = NotificationsLibrary.UTNotifications.Src.Manager.Instance.NotificationsEnabled();
		}

        protected void HideNotification(int id)
        {
            NotificationsLibrary.UTNotifications.Src.Manager.Instance.HideNotification(id);
        }

        protected void HideAll()
        {
            NotificationsLibrary.UTNotifications.Src.Manager.Instance.HideAllNotifications();
            _mReceivedNotifications.Clear();
        }
    }
}
