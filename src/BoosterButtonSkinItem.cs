/*
 * Describes one reversible visual change on a UI target, chosen by type: toggling a GameObject,
 * recoloring an Image, Text or Button, or setting a CanvasGroup alpha. Apply first records the
 * target's current value in the matching default field and then writes the configured value.
 * Revert writes that recorded value back. The Applied flag pairs the two calls, so a repeated
 * Apply or Revert does nothing until the other one runs, and a Revert with no Apply before it
 * changes nothing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class BoosterButtonSkinItem
{
    /// <summary>
    /// Selects which target and value fields are used; the fields for the other kinds are ignored.
    /// </summary>
    public BoosterButtonSkinItemType type;

    public GameObject mSetActiveTarget;
    public Boolean mSetActiveValue;
    private Boolean mSetActiveDefaultValue;

    public Image mImageColorTarget;
    public Color mImageColor;
    private Color mImageDefaultColor;

    public Button mButtonColorTarget;
    public Color mButtonColorNormal;
    public Color mButtonColorHighlighted;
    public Color mButtonColorPressed;
    private Color mButtonColorDefaultNormal;
    private Color mButtonColorDefaultHighlighted;
    private Color mButtonColorDefaultPressed;

    public Text mTextColorTarget;
    public Color mTextColor;
    private Color mTextDefaultColor;

    public CanvasGroup mCanvasGroupAlphaTarget;
    public float mCanvasGroupAlpha;
    public float mCanvasGroupDefaultAlpha;

    public Boolean Applied { get; private set; }

    public BoosterButtonSkinItem()
    {
        this.Applied = false;
    }

    public void Apply()
    {
        // This guard stops a second Apply from overwriting the saved defaults with the values
        // already applied, which would leave Revert with nothing to restore.
        if (this.Applied)
        {
            return;
        }
        // Set even when the target below is null, so a later Revert still runs and simply finds no
        // target.
        this.Applied = true;

        switch (this.type)
        {
            case BoosterButtonSkinItemType.SetActive:
                if (this.mSetActiveTarget != null)
                {
                    this.mSetActiveDefaultValue = this.mSetActiveTarget.activeSelf;
                    this.mSetActiveTarget.SetActive(this.mSetActiveValue);
                }
                break;
            case BoosterButtonSkinItemType.ImageColor:
                if (this.mImageColorTarget != null)
                {
                    this.mImageDefaultColor = this.mImageColorTarget.color;
                    this.mImageColorTarget.color = this.mImageColor;
                }
                break;
            case BoosterButtonSkinItemType.TextColor:
                if (this.mTextColorTarget != null)
                {
                    this.mTextDefaultColor = this.mTextColorTarget.color;
                    this.mTextColorTarget.color = this.mTextColor;
                }
                break;
            case BoosterButtonSkinItemType.ButtonColors:
                if (this.mButtonColorTarget != null)
                {
                    // Only the normal, highlighted and pressed colors are saved and changed; the
                    // block's other entries keep whatever the button already had.
                    this.mButtonColorDefaultNormal = this.mButtonColorTarget.colors.normalColor;
                    this.mButtonColorDefaultHighlighted = this.mButtonColorTarget.colors.highlightedColor;
                    this.mButtonColorDefaultPressed = this.mButtonColorTarget.colors.pressedColor;

                    // Button.colors returns a ColorBlock struct copy, so the block is edited
                    // locally and assigned back for the change to take effect.
                    ColorBlock colorBlock = this.mButtonColorTarget.colors;
                    colorBlock.normalColor = this.mButtonColorNormal;
                    colorBlock.highlightedColor = this.mButtonColorHighlighted;
                    colorBlock.pressedColor = this.mButtonColorPressed;

                    this.mButtonColorTarget.colors = colorBlock;
                }
                break;
            case BoosterButtonSkinItemType.CanvasGroupAlpha:
                if (this.mCanvasGroupAlphaTarget != null)
                {
                    this.mCanvasGroupDefaultAlpha = this.mCanvasGroupAlphaTarget.alpha;
                    this.mCanvasGroupAlphaTarget.alpha = this.mCanvasGroupAlpha;
                }
                break;
        }
    }

    public void Revert()
    {
        // Without a prior Apply the default fields hold nothing recorded, so reverting is skipped.
        if (!this.Applied)
        {
            return;
        }
        this.Applied = false;

        switch (this.type)
        {
            case BoosterButtonSkinItemType.SetActive:
                if (this.mSetActiveTarget != null)
                {
                    this.mSetActiveTarget.SetActive(this.mSetActiveDefaultValue);
                }
                break;
            case BoosterButtonSkinItemType.ImageColor:
                if (this.mImageColorTarget != null)
                {
                    this.mImageColorTarget.color = this.mImageDefaultColor;
                }
                break;
            case BoosterButtonSkinItemType.TextColor:
                if (this.mTextColorTarget != null)
                {
                    this.mTextColorTarget.color = this.mTextDefaultColor;
                }
                break;
            case BoosterButtonSkinItemType.ButtonColors:
                if (this.mButtonColorTarget != null)
                {
                    // Starts from the current block so that entries other than the three saved
                    // colors stay as they are now.
                    ColorBlock colorBlock = this.mButtonColorTarget.colors;
                    colorBlock.normalColor = this.mButtonColorDefaultNormal;
                    colorBlock.highlightedColor = this.mButtonColorDefaultHighlighted;
                    colorBlock.pressedColor = this.mButtonColorDefaultPressed;

                    this.mButtonColorTarget.colors = colorBlock;
                }
                break;
            case BoosterButtonSkinItemType.CanvasGroupAlpha:
                if (this.mCanvasGroupAlphaTarget != null)
                {
                    this.mCanvasGroupAlphaTarget.alpha = this.mCanvasGroupDefaultAlpha;
                }
                break;
        }
    }

}
