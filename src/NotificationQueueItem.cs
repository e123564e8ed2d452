/*
 * Shows one such window at a time and holds later ones hidden in a static list until the visible
 * one is disabled.
 */
using System.Collections.Generic;
using UnityEngine;

public class NotificationQueueItem : MonoBehaviour {
    private static List<NotificationQueueItem> mQueue = new List<NotificationQueueItem>();
    private void OnEnable()
    {
        if (mQueue.Contains(this)) return;

        if (mQueue.Count > 0)
        {
            Debug.Log("[NotificationQueueItem] hide and queue window: " + gameObject.name);
            gameObject.SetActive(false);
        }

        // Added after the SetActive(false) above, so the OnDisable that call triggers finds the
        // window absent and does not dequeue. When ProcessQueue later re-enables it, the Contains
        // check keeps it visible.
        mQueue.Add(this);
    }
    private void OnDisable()
    {
        if (mQueue.Contains(this))
        {
            mQueue.Remove(this);
            ProcessQueue();
        }
    }

    private static void ProcessQueue()
    {
        if (mQueue.Count > 0)
        {
            Debug.Log("[NotificationQueueItem] dequeue window");
            mQueue[0].gameObject.SetActive(true);
        }
    }

    public static void CleanQueueList() {
        mQueue.Clear();
    }
}
