/*
 * Drives NotificationsSeek through the engine host and checks what it does to the device manager
 * and to a signed-in server. Starting it clears the badge and any scheduled notifications, and
 * registers a push token that arrives afterwards for the signed-in user. A push received while the
 * app runs shows its texts in a dialog, regaining focus clears the badge, and the bonus-chest
 * reminder is scheduled. Each test makes the component with Stage.Make and steps the engine so its
 * start-up code has run before the assertions.
 */
using System.Collections.Generic;
using System.Linq;
using Firebase.Messaging;
using NotificationsLibrary.UTNotifications.Src;
using Seek.Tests.Support;
using UnityEngine;
using Utils;
using Xunit;

namespace Seek.Tests
{
    /// <summary>Notifications (M1–M4): NotificationsSeek on the device-notification and push stand-ins.</summary>
    public class NotificationTests : EngineTest
    {
        /// <summary>
        /// Kept as a string because it is fed in as push data in M2; M4 checks that the scheduled
        /// reminder's integer Id has the same digits.
        /// </summary>
        const string BonusId = "222333444";

        /// <summary>
        /// Casts the shared Manager instance to the local manager so tests can set and read Badge
        /// and inspect Scheduled; the cast throws if Manager.Instance is of another type.
        /// </summary>
        static LocalNotificationsManager Device => (LocalNotificationsManager)Manager.Instance;

        /// <summary>
        /// The single Step is what makes the component count as started; the focus tests rely on it
        /// to tell a started manager from one that has not started yet.
        /// </summary>
        static NotificationsSeek Started()
        {
            var notifications = Stage.Make<NotificationsSeek>();
            EngineHost.Step();
            return notifications;
        }

        /// <summary>What the canvas shows after a push arrives while the app runs.</summary>
        static string[] Push(IDictionary<string, string> data, bool opened = false)
        {
            // The canvas is created before the message is raised, and its texts are read only
            // after one more step, so any dialog shown in response is captured.
            var canvas = Stage.Canvas();
            Started();
            // The notification always carries the same title and body, so which texts appear
            // depends only on the data and the opened flag.
            FirebaseMessaging.RaiseMessageReceived(new FirebaseMessage(data, new FirebaseNotification("Ben follows you", "Say hi"), opened));
            EngineHost.Step();
            return Stage.Texts(canvas.gameObject);
        }

        [Fact] // M1
        public void StartClearsTheDeviceAndRegistersAnArrivingTokenForTheSignedInUser()
        {
            using var host = new ServerHost();
            // Signing in comes before the component starts, so the token that arrives later is
            // registered for ben.
            host.SignIn("ben@seek.test", "ben-pass");
            // One reminder is scheduled and the badge is made non-zero beforehand, so the
            // assertions show that starting removes both.
            NotificationsSeek.CreateScheduledNotificationsForBonusChest(60);
            Device.Badge = 4;
            Started();
            Assert.True(Device.IsInitialized());
            Assert.Equal(0, Device.Badge);
            Assert.Empty(Device.Scheduled);

            FirebaseMessaging.RaiseTokenReceived("token-of-bens-phone");
            // Two steps give the registration request time to reach the server before its devices
            // list is read.
            EngineHost.Step(2);
            var device = Assert.Single(host.Server.Data["devices"]);
            Assert.Equal(("user-ben", "token-of-bens-phone"), ((string)device["user"], (string)device["registration_id"]));
        }

        [Theory] // M2: a plain push, one with empty data, one tagged with the bonus-chest id, one with another id, one that opened the app
        [InlineData(null, false, "Ben follows you", "Say hi")]
        [InlineData("", false, "Ben follows you", "Say hi")]
        [InlineData(BonusId, false, "Bonus Chest Available!", "Your Bonus Chest is available to Open!")]
        [InlineData("7", false, "Ben follows you", "Say hi")]
        [InlineData(BonusId, true, null, null)]
        public void APushWhileTheAppRunsShowsItsTextsInADialog(string id, bool opened, string title, string body)
        {
            // Maps the theory's id to three data shapes: null means no dictionary, "" means an
            // empty dictionary, and any other value becomes a single "id" entry.
            var texts = Push(id == null ? null : id == "" ? new Dictionary<string, string>() : new Dictionary<string, string> { ["id"] = id }, opened);
            if (title == null) Assert.Empty(texts);
            else Assert.Subset(texts.ToHashSet(), new HashSet<string> { title, body });
        }

        [Fact] // M3
        public void RegainingFocusClearsTheBadge()
        {
            var notifications = Started();
            Device.Badge = 3;
            EngineHost.Send(notifications.gameObject, "OnApplicationFocus", true);
            Assert.Equal(0, Device.Badge);
        }

        [Fact]
        public void TheBadgeStaysWhenFocusIsLostOrTheManagerIsNotStartedYet()
        {
            // Not stepped yet, so the component has not started and gaining focus must leave the
            // badge at 3.
            var notifications = Stage.Make<NotificationsSeek>();
            Device.Badge = 3;
            EngineHost.Send(notifications.gameObject, "OnApplicationFocus", true);
            Assert.Equal(3, Device.Badge);

            EngineHost.Step();
            Device.Badge = 3;
            EngineHost.Send(notifications.gameObject, "OnApplicationFocus", false);
            Assert.Equal(3, Device.Badge);
        }

        [Fact] // M4
        public void TheBonusChestReminderIsScheduledWithItsIdAndDelay()
        {
            // Called statically with no component started; exactly one entry must be scheduled,
            // carrying the id, the delay passed in and the title.
            NotificationsSeek.CreateScheduledNotificationsForBonusChest(28800);
            var reminder = Assert.Single(Device.Scheduled);
            Assert.Equal((222333444, 28800, "Bonus Chest Available!"), (reminder.Id, reminder.TriggerInSeconds, reminder.Title));
        }
    }
}
