/*
 * Button widget that fills its main or additional text and progress images, and reports a click to
 * MITUI as an OnUp event for its widget type.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MITUIButton : MITUIWidjet
{
    public Button button;

    // button back ground
    public Image mainBackGround;

    // additional back ground
    public Image additionalBackGround;

    // main button text
    public Text buttonText;

    // additional text
    public Text additionalText;

    // main progress1
    public Image progress_1;

    // main progress2
    public Image progress_2;

    protected override void Awake()
    {
        button = GetComponent<Button>();
    }


    /// <summary>
    /// Index 0 selects the main text and any other index the additional text; a missing target is
    /// skipped.
    /// </summary>
    public virtual void SetText(int ndx, String val)
    {
        if (ndx == 0)
        {
            if (buttonText != null)
            {
                buttonText.text = val;
            }
        }
        else
        {
            if (additionalText != null)
            {
                additionalText.text = val;
            }
        }
    }

    /**
         *  (0, 1)
         * 
         */

    public virtual void SetProgress(int ndx, float val)
    {
        // Same index rule as SetText: 0 fills progress_1 and any other value fills progress_2.
        if (ndx == 0)
        {
            if (progress_1 != null)
            {
                progress_1.fillAmount = val;
            }
        }
        else
        {
            if (progress_2 != null)
            {
                progress_2.fillAmount = val;
            }
        }
    }

    /// <summary>
    /// Empties both progress fills; the texts are left unchanged.
    /// </summary>
    public virtual void Reset()
    {
        SetProgress(0, 0.0f);
        SetProgress(1, 0.0f);
    }

    public void OnClick()
    {
        MITUI.Event(this, type, MITWidjetState.OnUp);
    }
}
