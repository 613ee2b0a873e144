/*
 * Keeps one reminder notification, identified by LOCAL_NOTIFICATION, scheduled while the app is
 * paused. Start and each pause or resume clear the pending reminder and the badge. Pausing then
 * schedules a new reminder four days out, so returning sooner cancels it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class NotificationScheduler : MonoBehaviour {
    public NotificationScheduler() {
    }

    void Start() {
        // Register to receive OS notifications
        EMLocalNotificationService.instance.EnableOSNotificationsOfType(EMLocalNotificationService.EMLocalNotificationServiceType.SYSTEM);
        EMLocalNotificationService.instance.UnscheduleNotificationWithUID("LOCAL_NOTIFICATION");
        EMGenericPluginInterface.ResetBadge();
    }

    void OnApplicationPause(bool pause) {
        PlayerProgression playerProgression = EMGame.mainGame.GetComponent<GameData>().playerProgression;
        

        // Until progression and both robot names exist, pending notifications and the badge are
        // left untouched.
        if(playerProgression == null || playerProgression.robot1Name == null || playerProgression.robot2Name == null)
            return;

        EMGenericPluginInterface.ResetBadge();
        EMLocalNotificationService.instance.UnscheduleNotificationWithUID("LOCAL_NOTIFICATION");

                
        if (pause == false) {
            return;
        }

        String scheduleMessage = Localization.Get("[LOCAL_NOTIFICATION]");
        scheduleMessage = RobotTextScrubber.ScrubText(scheduleMessage);

        // The delay is four days in seconds. Reusing the same UID lets the unschedule calls above
        // cancel this reminder.
        EMLocalNotificationService.instance.ScheduleBasicNotification("LOCAL_NOTIFICATION", scheduleMessage, EMTimeHelper.DaysToSeconds(4f), new Dictionary<string, object>(), 0);
    }

    void OnApplicationFocus(bool focus){
        if(focus){
            EMGenericPluginInterface.ResetBadge();

        }
    }




}
