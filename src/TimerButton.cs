/*
 * Counts seconds down in scaled time, shows them as mm:ss in timer, and hides the object when the
 * count drops below zero; SetTimer starts it.
 */
using UnityEngine;
using UnityEngine.UI;

public class TimerButton : MonoBehaviour {

    public Text timer;
    public float seconds;

    void Update()
    {
        if (seconds > 0f)
        {
            seconds -= Time.deltaTime;
            if (seconds < 0f)
            {
                seconds = 0f;
                this.gameObject.SetActive(false);
                return;
            }
            UpdateText();
        }
    }

    private void UpdateText()
    {
        // For 125.7 seconds: min is 2 and sec is 5, shown as 02:05.
        int min = (int)(seconds / 60);
        int sec = (int)(seconds % 60);
        string ts = string.Format("{0:D2}:{1:D2}", min, sec);

        if (this.timer != null)
        {
            this.timer.text = ts;
        }
    }

    public void SetTimer(float sec)
    {
        this.seconds = sec;
        // Zero or negative values are stored but leave the object's active state unchanged.
        if (sec > 0)
        {
            UpdateText();
            this.gameObject.SetActive(true);
        }
    }
}
