/*
 * Full in-game shop for gold, sphere and crystal. On enable it locks popups, shows the player's
 * balances, and fills each row with store price, pack size and a profit percentage relative to the
 * first pack of that currency. Buy buttons forward to IAPController. Nothing is filled until the
 * store has initialized, and Escape closes the window through the same path as the close button.
 */
using UnityEngine;
using CyroNor.Utils;
using UnityEngine.UI;

using Store = UnityEngine.Purchasing;

public class IAPWindow : MonoBehaviour
{
    public Text txtMoneyGold;
    public Text txtMoneySphere;
    public Text txtMoneyCrystal;

    public Text[] txtGoldPrice;
    public Text[] txtGoldCount;
    public Text[] txtGoldProfit;

    public Text[] txtSpherePrice;
    public Text[] txtSphereCount;
    public Text[] txtSphereProfit;

    public Text[] txtCrystalPrice;
    public Text[] txtCrystalCount;
    public Text[] txtCrystalProfit;

    /// <summary>
    /// Each label is optional and null ones are skipped. IAPController also calls this after a
    /// purchase so balances refresh while the window is open.
    /// </summary>
    public void UpdateMoneyValues()
    {
        if (txtMoneyGold != null)
            txtMoneyGold.text = MITGameController.instance.money.ToRoundedString();
        if (txtMoneySphere != null)
            txtMoneySphere.text = MITGameController.instance.moneySphere.ToRoundedString();
        if (txtMoneyCrystal != null)
            txtMoneyCrystal.text = MITGameController.instance.moneyCrystal.ToRoundedString();
    }

    void OnEnable()
    {
        // Locked before the early return, so the unlock in OnDisable stays paired even when prices
        // are not ready.
        MITUI.LockPopups();

        if (IAPController.SkuPrices == null)
        {
            return;
        }

        UpdateMoneyValues();

        string price;
        // Baseline for profit: row 0 of each currency loop sets it when that row has a price, and
        // later rows divide by it.
        float firstRelation = 1;
        for (int i = 0; i < txtGoldPrice.Length; i++)
        {
            string sku = IAPController.SKU_MONEY_GOLD_PREFIX + (i + 1);
            // Rows whose SKU has no cached price keep their previous texts.
            if (IAPController.SkuPrices.TryGetValue(sku, out price))
            {
                var amount = IAPController.GetGoldBuyCount(i);
                txtGoldPrice[i].text = price;
                txtGoldCount[i].text = amount.ToRoundedString();

                var realPrice = IAPController.SkuPriceValues[sku];
                float goldRelation = (float)(amount.Value / realPrice);

                if (i == 0)
                {
                    firstRelation = goldRelation;
                }
                else
                {
                    // Example: a baseline of 50 gold per unit and a row of 65 give delta 0.3,
                    // shown as 30.
                    float delta = goldRelation / firstRelation - 1;
                    txtGoldProfit[i].text = LocaleManager.GetString("GOODS_MARKET_BTN_PROFIT").Replace("%value%", Mathf.Round(delta * 100).ToString());
                }
            }
        }

        for (int i = 0; i < txtSpherePrice.Length; i++)
        {
            string sku = IAPController.SKU_MONEY_SPHERE_PREFIX + (i + 1);
            if (IAPController.SkuPrices.TryGetValue(sku, out price))
            {
                var amount = IAPController.GetSphereBuyCount(i);
                txtSpherePrice[i].text = price;
                txtSphereCount[i].text = amount.ToRoundedString();

                var realPrice = IAPController.SkuPriceValues[sku];
                float sphereRelation = (float)(amount.Value / realPrice);

                if (i == 0)
                {
                    firstRelation = sphereRelation;
                }
                else
                {
                    float delta = sphereRelation / firstRelation - 1;
                    txtSphereProfit[i].text = LocaleManager.GetString("GOODS_MARKET_BTN_PROFIT").Replace("%value%", Mathf.Round(delta * 100).ToString());
                }
            }
        }

        for (int i = 0; i < txtCrystalPrice.Length; i++)
        {
            string sku = IAPController.SKU_MONEY_CRYSTAL_PREFIX + (i + 1);
            if (IAPController.SkuPrices.TryGetValue(sku, out price))
            {
                var amount = IAPController.GetCrystalBuyCount(i);
                txtCrystalPrice[i].text = price;
                txtCrystalCount[i].text = amount.ToRoundedString();

                var realPrice = IAPController.SkuPriceValues[sku];
                float crystalRelation = (float)(amount.Value / realPrice);

                if (i == 0)
                {
                    firstRelation = crystalRelation;
                }
                else
                {
                    float delta = crystalRelation / firstRelation - 1;
                    txtCrystalProfit[i].text = LocaleManager.GetString("GOODS_MARKET_BTN_PROFIT").Replace("%value%", Mathf.Round(delta * 100).ToString());
                }
            }
        }

        // Tracked only when prices were available, since the early return above skips it.
        Statistics.TrackEvent("IAP window open");
    }

    private void OnDisable()
    {
        MITUI.UnlockPopups();
    }

    /// <summary>
    /// shop_item_index is the 1-based pack number appended to the gold prefix.
    /// </summary>
    public void BuyGold(int shop_item_index)
    {
        IAPController.BuyItem(IAPController.SKU_MONEY_GOLD_PREFIX + shop_item_index);
    }

    public void BuySphere(int shop_item_index)
    {
        IAPController.BuyItem(IAPController.SKU_MONEY_SPHERE_PREFIX + shop_item_index);
    }

    public void BuyCrystal(int shop_item_index)
    {
        IAPController.BuyItem(IAPController.SKU_MONEY_CRYSTAL_PREFIX + shop_item_index);
    }

    public void CloseWindow()
    {
        // Restores the upgrade panel and top panel before hiding the shop.
        MITUI.instance.RestoreUpgradePanel();
        MITUI.instance.topPanel.SetActive(true);
        gameObject.SetActive(false);
    }

    void Update()
    {
        // Polled every frame while active; on Android the back key also reports as Escape.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            CloseWindow();
        }
    }
}
