/*
 * Fills the crystal shop rows with store prices and pack sizes. For every pack after the first, it
 * shows how many percent more crystals per unit of price it gives than the first pack. Buy buttons
 * pass a 1-based pack number.
 */
using UnityEngine;
using UnityEngine.UI;
using CyroNor.Utils;

using Store = UnityEngine.Purchasing;

public class IAPPanel : MonoBehaviour
{
    public Text[] txtCrystalPrice;
    public Text[] txtCrystalCount;
    public LocalizableText[] txtCrystalProfit;

    private void OnEnable()
    {
        if (IAPController.SkuPrices == null)
        {
            Debug.LogError("IAPController.SkuPrices not initialized");
            return;
        }

        string price;
        float firstCrystalRelation = 1;
        for (int i = 0; i < txtCrystalPrice.Length; i++)
        {
            string sku = IAPController.SKU_MONEY_CRYSTAL_PREFIX + (i + 1);
            // Rows whose SKU has no cached price keep their existing texts.
            if (IAPController.SkuPrices.TryGetValue(sku, out price))
            {
                var amount = IAPController.GetCrystalBuyCount(i);
                txtCrystalPrice[i].text = price;
                txtCrystalCount[i].text = amount.ToRoundedString();

                var realPrice = IAPController.SkuPriceValues[sku];
                // Example: the first pack is 100 crystals for 1.00, a relation of 100. A later
                // pack of 600 for 5.00 has a relation of 120, so delta is 0.2 and the text shows
                // 20.
                float crystalRelation = (float)(amount.Value / realPrice);

                if (i == 0)
                {
                    firstCrystalRelation = crystalRelation;
                }
                else
                {
                    float delta = crystalRelation / firstCrystalRelation - 1;
                    txtCrystalProfit[i].SetValue("GOODS_MARKET_BTN_PROFIT", "%value%", Mathf.Round(delta * 100).ToString());
                }
            }
        }
    }

    /// <summary>
    /// shop_item_index is the 1-based pack number appended to the crystal prefix.
    /// </summary>
    public void BuyCrystal(int shop_item_index)
    {
        IAPController.BuyItem(IAPController.SKU_MONEY_CRYSTAL_PREFIX + shop_item_index);
    }
}
