/*
 * Schedules, cancels and clears Android local notifications through static calls on a Java
 * notification manager class. Every SendNotification overload ends in the millisecond one. That
 * overload tracks the highest id used, so auto-numbered notifications continue after it.
 * ClearNotifications cancels everything and restarts that numbering at zero.
 */
using UnityEngine;
using System;

public class LocalNotificationFromPlugin {
	/// <summary>
	/// Highest id handed to the plugin so far; the TimeSpan overload without an id takes the next
	/// one through ++mPrevID.
	/// </summary>
	private static int mPrevID = 0;
	private static string fullClassName = "net.agasper.unitynotification.UnityNotificationManager";
	
	public static int SendNotification(int id, long seconds, string title, string message)
	{
		return SendNotification(id, seconds * 1000, title, message, Color.white, true, true, true, "");
	}
	public static int SendNotification(TimeSpan delay, string title, string message, Color32 bgColor, bool sound = true, bool vibrate = true, bool lights = true, string bigIcon = "")
	{
		// The cast applies before the multiplication, so fractional seconds are dropped: 90.7 s
		// becomes 90 and then 90000 ms.
		return SendNotification(++mPrevID, (int)delay.TotalSeconds * 1000, title, message, bgColor, sound, vibrate, lights, bigIcon);
	}
	public static int SendNotification(int id, TimeSpan delay, string title, string message, Color32 bgColor, bool sound = true, bool vibrate = true, bool lights = true,string bigIcon = "")
	{
		return SendNotification(id, (int)delay.TotalSeconds * 1000, title, message, bgColor, sound, vibrate, lights, bigIcon);
	}
	public static int SendNotification(int id, long delayMs, string title, string message, Color32 bgColor, bool sound = true, bool vibrate = true, bool lights = true,string bigIcon = "")
	{
		Debug.LogError("Call SendNotification:"+message);
		if (id > mPrevID)
		{
			mPrevID = id;
		}
		AndroidJavaClass jc = new AndroidJavaClass(fullClassName);
		if (jc != null)
		{
			// The colour is packed as 0xRRGGBB, so white (255,255,255) gives 16777215, and each
			// flag goes as 1 or 0.
			jc.CallStatic("SetNotification", id, delayMs, title, message, message, (sound)?1:0, (vibrate)?1:0, (lights)?1:0, bigIcon, "notify_icon_small", bgColor.r*65536 + bgColor.g*256 + bgColor.b, Application.buildGUID);
		}
		return id;
	}

	public static void CancelNotification(int id)
	{
		Debug.LogError("Call CancelNotification(int id) "+id.ToString());
		AndroidJavaClass jc = new AndroidJavaClass(fullClassName);
		if (jc != null)
		{
			jc.CallStatic("CancelNotification", id);
		}
	}

	public static void ClearNotifications()
	{
		mPrevID = 0;
		
		Debug.LogError("Call ClearNotifications()");
		AndroidJavaClass jc = new AndroidJavaClass(fullClassName);
		if (jc != null)
		{
			jc.CallStatic("CancelAllNotifications");
		}
	}
}
