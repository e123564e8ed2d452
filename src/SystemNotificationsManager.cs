/*
 * Schedules local reminder notifications whenever the app loses focus, and clears them on every
 * focus change. GetNotifies builds the list from three sources: the warp charge timer, special
 * weapons still charging, and weapons the player cannot yet afford, all with delays in seconds. It
 * then sorts them and keeps pushing delays that would land outside the 10 to 22 hour window or
 * within an hour of the previous one. OnApplicationFocus hands the result to
 * LocalNotificationFromPlugin with ids 1 to n.
 */
using System;
using System.Collections.Generic;
using CyroNor.Utils;
using UnityEngine;

public class SystemNotificationsManager : MonoBehaviour
{
  public static List<string> oneSignalUserId;

  internal class NotificationData
  {
    internal long timeout;
    internal string title;
    internal string text;

    internal NotificationData(long timeout, string title, string text)
    {
      this.timeout = timeout;
      this.title = title;
      this.text = text;
    }

    internal string ToShortString()
    {
      return timeout.ToString() + " : " + title;
    }
  }

  private const int MIN_TIMEOUT = 60;
  private const int MIN_INTERVAL = 10;

  private void RequestOneSignalId()
  {
    // Each report replaces the list with a new one holding only the latest id.
    OneSignal.IdsAvailable((id, token) => { oneSignalUserId = new List<string>() {id}; });
  }

  private void Start()
  {
    RequestOneSignalId();
  }

  void OnApplicationFocus(bool hasFocus)
  {
    Debug.LogError("++++++ OnApplicationFocus(bool hasFocus) with hasFocus: " + hasFocus);
    // clear all local notification in any case
    LocalNotificationFromPlugin.ClearNotifications();

    if (!hasFocus)
    {
      Debug.LogError("Add new notifications");

      // A stored value other than 1 turns scheduling off; with no stored value it is on.
      if (PlayerPrefs.GetInt("com.cyronor.tapodyssey.NotificationsEnabled", 1) != 1)
        return;

      List<NotificationData> allNotifies = GetNotifies();

      for (int i = 0; i < allNotifies.Count; i++)
      {
        NotificationData data = allNotifies[i];
        LocalNotificationFromPlugin.SendNotification(i + 1, data.timeout, data.title, data.text);
      }
    }
  }

  private List<NotificationData> GetNotifies()
  {
    List<NotificationData> allNotifies = new List<NotificationData>();

    int warpTimeout = (int) MITGameController.instance.GetWarpChargeTimeLeft();

    // A warp timeout of 0 becomes one day (86400 s), and any other value under 60 is raised to 60.
    if (warpTimeout == 0)
      warpTimeout = 1 * 24 * 60 * 60;
    else if (warpTimeout < MIN_TIMEOUT)
      warpTimeout = MIN_TIMEOUT;

    if (MITGameController.instance.WarpAllowed)
      allNotifies.Add(new NotificationData(warpTimeout, LocaleManager.GetString("SYSTEM_NOTIFICATION_WARP_TITLE"), LocaleManager.GetString("SYSTEM_NOTIFICATION_WARP_TEXT")));

    //charge for shot timer
    List<int> timeIntervals = new List<int>();

    foreach (var weapon in MITPlayer.instance.weapons)
    {
      // Only owned weapons that are neither Primary nor Secondary get a charge reminder, and only
      // if 60 s or more remain.
      if ((weapon.type == MITUpgradeType.Primary) || (weapon.type == MITUpgradeType.Secondary) || (weapon.unitLevel < 1))
        continue;

      int chargeTimeLeft = (int)(weapon.gun.ChargeTime.max - weapon.gun.ChargeTime.current);
      if(chargeTimeLeft < MIN_TIMEOUT)
        continue;

      if (timeIntervals.Count > 0)
      {
        bool breakNotify = false;
        // проверим уже добавленные тайминги и разные таймауты, чтобы уложиться в интервалы
        foreach (int interval in timeIntervals)
        {
          // Charge timers within 10 s of one already added are dropped: with 300 listed, 305 is
          // skipped and 312 is kept.
          if (Math.Abs(interval - chargeTimeLeft) < MIN_INTERVAL)
          {
            breakNotify = true;
            break;
          }
        }

        if (breakNotify)
          continue;
      }

      timeIntervals.Add(chargeTimeLeft);
      allNotifies.Add(new NotificationData(chargeTimeLeft, LocaleManager.GetString("SYSTEM_NOTIFICATION_SUPERABILITY_TITLE"), LocaleManager.GetString("SYSTEM_NOTIFICATION_SUPERABILITY_TEXT").Replace("%name%", LocaleManager.GetString(weapon.stringID))));
    }



    //notification for idle earning
    double damage = MITGameController.instance.OverallDamagePerSecond(true, false).Value;

    double enemyHealth = 0;
    double enemyGold = 0;
    MITGameController.instance.CalculateIdleEnemyParams(out enemyHealth, out enemyGold);

    foreach (var enhancement in MITGameController.instance.ActiveEnhancementEffects)
    {
      // Only the first idle gold multiplier effect scales the gold.
      if (enhancement.type == EnhancementType.IdleGoldMultiplyer)
      {
        enemyGold *= enhancement.value;
        break;
      }
    }

    foreach (var weapon in MITPlayer.instance.weapons)
    {
      if (weapon.needBodyLevel > MITPlayer.instance.curBodyLevel)
        continue;

      MITNumberValue price = weapon.GetPrice();

      if (MITGameController.HaveMoney(price))
        continue;

      // Estimated idle seconds to earn the price: price 1000, damage 10, kill rate 1, health 50
      // and gold 5 give 1000/10/1*50/5 = 1000 s.
      long seconds = (long) (price.Value / damage / MITGameController.instance.idleKillRate * enemyHealth / enemyGold);

      // Estimates over ten minutes are used as they are, those from 61 to 600 s are raised to 600,
      // and those of 60 or less are dropped.
      if (seconds > 10 * 60)
      {
        if ((seconds > MIN_TIMEOUT) && (seconds < long.MaxValue))
          allNotifies.Add(new NotificationData(seconds, LocaleManager.GetString("SYSTEM_NOTIFICATION_WEAPON_TITLE"),
            LocaleManager.GetString("SYSTEM_NOTIFICATION_WEAPON_TEXT").Replace("%name%", LocaleManager.GetString(weapon.stringID))));
      }
      else if ((seconds > MIN_TIMEOUT) && (seconds < long.MaxValue))
      {
        allNotifies.Add(new NotificationData(10 * 60, LocaleManager.GetString("SYSTEM_NOTIFICATION_WEAPON_TITLE"),
          LocaleManager.GetString("SYSTEM_NOTIFICATION_WEAPON_TEXT").Replace("%name%", LocaleManager.GetString(weapon.stringID))));
      }
    }

    // Немного подредактируем список для использования ночного времени
    TimeSpan nightMinTime = TimeSpan.Parse("10:00");
    TimeSpan nightMaxTime = TimeSpan.Parse("22:00");

    TimeSpan timeSessionStart = DateTime.Now.TimeOfDay;
    long dayMaxShift = 3600;
    int max = allNotifies.Count - 1;

    // отсортируем уведомления по возрастанию, чтобы избежать случайных ошибок при ночных смещениях
    allNotifies.Sort(delegate(NotificationData first, NotificationData second)
    {
      if (first.timeout == second.timeout) return 0;
      return first.timeout > second.timeout ? 1 : -1;
    });

    // доступные для нас таймауты
    int minInterval = MIN_INTERVAL;

    int round = 0;

    while (true)
    {
      bool wasShifted = false;

      // Переводим не наши таймауты в ночные
      for (int i = 0; i <= max; i++)
      {
        NotificationData noti = allNotifies[i];

        // Only the part of the delay within one day is placed on the clock; TimeSpan.Hours then
        // gives the hour of day even past midnight.
        long noonTimeout = noti.timeout % (24 * 60 * 60);
        TimeSpan time = timeSessionStart.Add(TimeSpan.FromSeconds(noonTimeout));

        // not in our interval (night)
        if ((time.Hours < nightMinTime.Hours) || (time.Hours > nightMaxTime.Hours))
        {
          // An hour before 10 or after 22 is pushed on. At 20:00 a 3 h delay lands at 23:00, adds
          // 13*3600 = 46800 s and ends at 12:00 the next day.
          int ticksSumm = Math.Abs(nightMinTime.Hours - time.Hours) * 60 * 60 + time.Minutes * 60 + time.Seconds;

          noti.timeout += ticksSumm;

          wasShifted = true;
        }
      }

      // доводим до суток, если одно из них ниже одного условного часа
      if (allNotifies.Count > 1)
      {
        for (int i = 0; i < max; i++)
        {
          NotificationData noti = allNotifies[i];
          NotificationData nextNoti = allNotifies[i + 1];

          long time = System.Math.Abs(noti.timeout - nextNoti.timeout);

          // Neighbours closer than an hour are spread out: delays 1000 and 1500 move the second to
          // 2000, and the next pass checks again.
          if (time < dayMaxShift)
          {
            nextNoti.timeout += time;
            wasShifted = true;
          }
        }
      }

      // Stops once a pass changes nothing, or after the pass where round reaches 10, so at most 11
      // passes run.
      if (!wasShifted || round == minInterval)
      {
        Debug.LogWarning("Rounds: " + round);
        Debug.LogWarning("Changed on last round: " + wasShifted);
        break;
      }

      ++round;
    }

    return allNotifies;
  }
}
