//Управляет короткими сообщениями (успешная покупка, ошибка и тд.)
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Show and Hide are static and reach the component through mInstance. If several are constructed,
/// the last one is used; if none is, they throw.
/// </summary>
public class CommonNotify : MonoBehaviour 
{
    /// <summary>
    /// The instance of this class.
    /// </summary>
    private static CommonNotify mInstance;

    public Text txtHeader;
    public Text txtMessage;

    //references
    public Animator animator;

    //parameters
    private IconType mIcon = IconType.None;

    /// <summary>
    /// Constructor initializes the static reference of this class.
    /// </summary>
    public CommonNotify()
    {
        // Set in the constructor, which runs when the component loads even on an inactive
        // GameObject, while Awake would wait for the first activation.
        mInstance = this;
    }

    private void OnEnable()
    {
        // Show stores mIcon before calling SetActive(true), so this call sees the new icon. Each
        // reactivation therefore plays the animation for the latest notification.
        SetIcon(mIcon);
    }

    /// <summary>
    /// Показываем уведомление
    /// </summary>
    /// <param name="header_text"></param>
    /// <param name="message_text"></param>
    /// <param name="icon"></param>
    public static void Show(string header_text, string message_text, IconType icon = IconType.None)
    {
        mInstance.txtHeader.text = header_text;
        mInstance.txtMessage.text = message_text;
        mInstance.mIcon = icon;

        mInstance.gameObject.SetActive(true);

        // A Process notification stays open until Hide is called. Any other icon closes itself
        // after 3 seconds, through Invoke by method name.
        if(icon != IconType.Process)
        {
            mInstance.Invoke("HideNotification", 3f);
        }
    }

    #region setting

    private readonly int ANIMATION_POSITIVE = Animator.StringToHash("Positive");
    private readonly int ANIMATION_NEGATIVE = Animator.StringToHash("Negative");
    private readonly int ANIMATION_CLOSE = Animator.StringToHash("PanelClose");

    public enum IconType
    {
        None,
        Positive,
        Negative,
        Attention,
        Process
    }

    private void SetIcon(IconType icon)
    {
        if (animator == null)
        {
            return;
        }

        // All three triggers are reset first, so one left pending from an earlier showing cannot
        // fire now. None, Attention and Process set no trigger.
        animator.ResetTrigger(ANIMATION_POSITIVE);
        animator.ResetTrigger(ANIMATION_NEGATIVE);
        animator.ResetTrigger(ANIMATION_CLOSE);

        switch (icon)
        {
            case IconType.Positive:
                animator.SetTrigger(ANIMATION_POSITIVE);
                break;
            case IconType.Negative:
                animator.SetTrigger(ANIMATION_NEGATIVE);
                break;
        }
    }


    public static void Hide()
    {
        mInstance.HideNotification();
    }

    public void HideNotification()
    {
        // Only starts the close animation. The object is deactivated later, in
        // OnHideAnimationFinished.
        animator.SetTrigger(ANIMATION_CLOSE);
    }

    public void OnHideAnimationFinished()
    {
        gameObject.SetActive(false);
    }

    #endregion
}
