/*
 * Holds one tweening clip for a UI element. Play is called once per frame while the clip is
 * active. When the clip is not yet running, Play snaps the element to its start scale or color. It
 * then blends scale and color toward the end values by the clip's time percent and advances that
 * time by unscaled frame time. Reset and Init restart the clock at zero with duration as its
 * limit, and IsDone tells the owning list when to drop the clip.
 */
using System;
using UnityEngine;

[Serializable]
public class MITGUIAnimation
{
    public String name = "new_animation";

    public float duration = 1.0f;

    public MITGUIAnimationType[] actions;

    [Header ("For animator")]
    public string animState = "";

    public MITUIElement element;

    public MITClampedValue time = new MITClampedValue(1.0f);

    /// <summary>
    /// True only while time has left its minimum and has not yet peaked, so a freshly reset clip
    /// reports false until its first Play advances the clock.
    /// </summary>
    public bool IsPlaying
    {
        get { return !time.minimum && !time.peaked; }
    }

    public bool IsDone
    {
        get { return this.time.peaked; }
    }

    /// <summary>
    /// Seconds of the owning list's playing time after which this clip may join the active set.
    /// </summary>
    public float startTime;

    [Header("Scale")]
    public Vector3 startScale = Vector3.zero;
    public Vector3 endScale = Vector3.zero;

    [Header("Position")]
    public Vector2 startPosition = Vector2.zero;
    public Vector2 endPosition = Vector2.zero;

    [Header("Rotation")]
    public Vector2 startRotation = Vector2.zero;
    public Vector2 endRotation = Vector2.zero;

    [Header("Colors")]
    public Color startColor;
    public Color endColor;

    public float testPercent = -1.0f;

    public void Init(MITUIWidjet _widjet)
    {
        this.time = new MITClampedValue(0.0f, 0.0f, this.duration);

        this.Reset();
    }

    public void Play()
    {
        // Copies the current percent out for inspection; nothing in this class reads it back.
        this.testPercent = this.time.percent;

        // A reset clip sits at its minimum, so its first Play calls Start to set the start values
        // before blending.
        if (!this.IsPlaying)
        {
            this.Start();
        }

        if (this.element != null)
        {
            for (int i = 0; i < this.actions.Length; ++i)
            {
                switch (this.actions[i])
                {
                    case MITGUIAnimationType.Scale:
                        // Each frame blends from the element's current scale, not from startScale,
                        // so at percent 0.5 the element closes half of the remaining gap on that
                        // frame.
                        this.element.rectTransform().localScale = Vector3.Lerp(this.element.rect.localScale, this.endScale, this.time.percent);
                        break;
                    case MITGUIAnimationType.Color:
                        switch (this.element.type)
                        {
                            case MITUIElementType.Image:
                                this.element.image.color = Color.Lerp(this.element.image.color, this.endColor, this.time.percent);
                                break;
                            case MITUIElementType.Text:
                                this.element.text.color = Color.Lerp(this.element.text.color, this.endColor, this.time.percent);
                                break;
                        }
                        break;
                }
            }
        }

        // Once peaked, the clock stops advancing, and IsDone stays true until Reset.
        if (!this.IsDone)
        {
            this.time.current += Time.unscaledDeltaTime;
        }
    }

    public void Start()
    {
        for (int i = 0; i < this.actions.Length; ++i)
        {
            switch (this.actions[i])
            {
                case MITGUIAnimationType.Scale:
                    this.element.rect.localScale = startScale;
                    break;
                case MITGUIAnimationType.Color:
                    switch (this.element.type)
                    {
                        case MITUIElementType.Image:
                            this.element.image.color = startColor;
                            break;
                        case MITUIElementType.Text:
                            this.element.text.color = startColor;
                            break;
                    }
                    break;
            }
        }
    }

    public void Reset()
    {
        this.time = new MITClampedValue(0.0f, 0.0f, this.duration);
    }
}
