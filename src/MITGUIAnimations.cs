/*
 * Schedules a list of clips for one widget. Each Play call, made every frame while isPlaying is
 * set, moves clips whose startTime has been reached into the active set, drops finished ones, runs
 * the active ones and advances a shared clock. Start resets the clips and turns playback on. Stop
 * turns it off and clears the clock and the active set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class MITGUIAnimations
{
    public bool IsEmpty
    {
        get { return this.clips.Count == 0; }
    }

    public bool playOnAwake = false;

    [HideInInspector]
    public bool isPlaying = false;

    private float playingTime = 0.0f;

    public bool disableWidjetOnEnd = false;

    public List<MITGUIAnimation> clips = new List<MITGUIAnimation>();
    public List<MITGUIAnimation> activeAnimations = new List<MITGUIAnimation>();

    private MITUIWidjet widjet;

    public void Init(MITUIWidjet widjet)
    {
        this.widjet = widjet;

        for (int i = 0; i < this.clips.Count; ++i)
        {
            this.clips[i].Init(widjet);
        }
    }

    public void Play()
    {
        for (int i = 0; i < this.clips.Count; ++i)
        {
            MITGUIAnimation clip = this.clips[i];

            // A clip joins only from its reset state. For example, with startTime 0.5 it is added
            // on the first frame where playingTime has reached 0.5. Its Play then advances it that
            // same frame, so the next frame does not add it again.
            if (!clip.IsPlaying && !clip.IsDone && clip.startTime <= this.playingTime)
            {
                clip.Reset();
                activeAnimations.Add(clip);
            }

            if (clip.IsDone)
            {
                activeAnimations.Remove(clip);
            }
        }

        // When every clip has finished and disableWidjetOnEnd is set, deactivates the widget, which
        // in turn triggers Stop.
        if (activeAnimations.Count == 0 && this.disableWidjetOnEnd && this.clips.TrueForAll(clip => clip.IsDone))
        {
            this.widjet.gameObject.SetActive(false);
            return;
        }

        for (int i = 0; i < activeAnimations.Count; ++i)
        {
            activeAnimations[i].Play();
        }

        // Unscaled time, so slow motion and a pause do not slow or stop the UI.
        this.playingTime += Time.unscaledDeltaTime;
    }

    public void Start()
    {
        for (int i = 0; i < this.clips.Count; ++i)
        {
            this.clips[i].Reset();
        }

        this.isPlaying = true;
    }

    public void Stop()
    {
        this.isPlaying = false;
        this.Reset();
    }

    public void Reset()
    {
        for (int i = 0; i < this.clips.Count; ++i)
        {
            this.clips[i].Reset();
        }

        this.activeAnimations.Clear();
        this.playingTime = 0.0f;
    }
}
