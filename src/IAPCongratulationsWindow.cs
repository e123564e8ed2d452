/*
 * Shows the purchase reward popup. Init sets the amount text and the currency. Enabling then fires
 * the animator trigger for that currency while back-button handling and other popups are locked,
 * and disabling releases both locks.
 */
using UnityEngine;
using UnityEngine.UI;

public class IAPCongratulationsWindow : MonoBehaviour
{
    public Animator animator;
    public Text textValue;

    private MITGameController.Currency mCurrency;

    private readonly int CURRENCY_GOLD = Animator.StringToHash("Gold");
    private readonly int CURRENCY_SPHERE = Animator.StringToHash("Sphere");
    private readonly int CURRENCY_CRYSTAL = Animator.StringToHash("Crystal");

    /// <summary>
    /// Must run before the object is enabled, because OnEnable reads mCurrency to choose the
    /// animation.
    /// </summary>
    public void Init(MITGameController.Currency currency, string value)
    {
        textValue.text = value;
        mCurrency = currency;
    }

    private void OnEnable()
    {
        OptionsWindow.ignoreBackButton = true;

        MITUI.LockPopups();

        // The other two triggers are reset so that a trigger left pending from an earlier show
        // cannot also fire. Any currency other than Crystal or Sphere plays the gold animation.
        if (mCurrency == MITGameController.Currency.Crystal)
        {
            animator.ResetTrigger(CURRENCY_GOLD);
            animator.ResetTrigger(CURRENCY_SPHERE);
            animator.SetTrigger(CURRENCY_CRYSTAL);
        }
        else if (mCurrency == MITGameController.Currency.Sphere)
        {
            animator.ResetTrigger(CURRENCY_GOLD);
            animator.SetTrigger(CURRENCY_SPHERE);
            animator.ResetTrigger(CURRENCY_CRYSTAL);
        }
        else
        {
            animator.SetTrigger(CURRENCY_GOLD);
            animator.ResetTrigger(CURRENCY_SPHERE);
            animator.ResetTrigger(CURRENCY_CRYSTAL);
        }
    }

    private void OnDisable()
    {
        OptionsWindow.ignoreBackButton = false;
        MITUI.UnlockPopups();
    }

    public void OnHideAnimationFinished()
    {
        // Deactivating runs OnDisable, which restores the back button and unlocks popups.
        gameObject.SetActive(false);
    }
}
