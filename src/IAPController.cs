/*
 * Connects the game to Unity IAP. It registers eighteen consumable products, six per currency, and
 * caches their localized prices once the store is ready. It starts purchases and, when one
 * completes, grants currency computed from the stage and the coefficient lists, then shows the
 * reward popup. The store controller, price tables and coefficients are static, so windows read
 * prices and amounts without a reference to this component. Init must finish through OnInitialized
 * before BuyItem or the price dictionaries work; until then BuyItem returns at once and SkuPrices
 * stays null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

public class IAPController : MonoBehaviour, IStoreListener
{
    private static IStoreController mStoreController;
    private static IExtensionProvider mStoreExtensionProvider;

    private Dictionary<string, Product> mProductsToConsume = new Dictionary<string, Product>();

    /// <summary>
    /// Internal SKUs are a prefix plus a 1-based number from 1 to 6, for example
    /// "sku_money_gold_3". ProcessPurchase parses that number back out.
    /// </summary>
    public const string SKU_MONEY_GOLD_PREFIX = "sku_money_gold_";
    public const string SKU_MONEY_SPHERE_PREFIX = "sku_money_sphere_";
    public const string SKU_MONEY_CRYSTAL_PREFIX = "sku_money_crystal_";

    /// <summary>
    /// Store-specific IDs are these prefixes plus the same number, mapped per store in Init.
    /// </summary>
    private const string GOOGLE_STORE_MONEY_GOLD_PREFIX = "gold_";
    private const string GOOGLE_STORE_MONEY_SPHERE_PREFIX = "sphere_";
    private const string GOOGLE_STORE_MONEY_CRYSTAL_PREFIX = "crystal_";

    private const string APPLE_STORE_MONEY_GOLD_PREFIX = "gold_";
    private const string APPLE_STORE_MONEY_SPHERE_PREFIX = "sphere_";
    private const string APPLE_STORE_MONEY_CRYSTAL_PREFIX = "crystal_";

    public static Dictionary<string, string> SkuPrices { get; private set; }
    public static Dictionary<string, double> SkuPriceValues { get; private set; }

    /// <summary>
    /// Exponents applied to K times the stage step in the gold and sphere amount formulas.
    /// </summary>
    public static float CoefGoldPow = 1.2f;
    public static float CoefSpherePow = 0.8f;
    /// <summary>
    /// Stage bucket size: gold and sphere amounts change only once every CoefStairs stages.
    /// </summary>
    public static int CoefStairs = 5;
    /// <summary>
    /// Indexed by 0-based pack position. These lists are not filled here and need an entry for
    /// every position that is queried.
    /// </summary>
    public static List<float> CoefGoldK;
    public static List<float> CoefSphereK;
    public static List<int> CrystalBuyCounts;

    /// <summary>
    /// Both store objects are set together in OnInitialized.
    /// </summary>
    private static bool Initialized
    {
        get
        {
            return (mStoreController != null && mStoreExtensionProvider != null);
        }
    }

    private static bool mProcessingPayment = false;

    /// <summary>
    /// Set when a purchase starts and cleared on success or failure. Here it is only logged; it
    /// does not stop a second purchase.
    /// </summary>
    private static bool mProcessing
    {
        get
        {
            return mProcessingPayment;
        }
        set
        {
            mProcessingPayment = value;
        }
    }

    private void Start()
    {
        Init();
    }

    public void Init()
    {
        // The store controller is static, so a repeated call or a second instance after a
        // successful initialization does nothing.
        if (Initialized) { return; }

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // Uses the same 1..6 bounds as the loop in OnInitialized; changing the number of packs
        // means changing both loops.
        for (int i = 1; i <= 6; i++)
        {
            string si = i.ToString();
            builder.AddProduct(SKU_MONEY_GOLD_PREFIX + si, ProductType.Consumable, new IDs
            {
                { GOOGLE_STORE_MONEY_GOLD_PREFIX + si, GooglePlay.Name },
                { APPLE_STORE_MONEY_GOLD_PREFIX + si, AppleAppStore.Name }
            });

            builder.AddProduct(SKU_MONEY_SPHERE_PREFIX + si, ProductType.Consumable, new IDs
            {
                { GOOGLE_STORE_MONEY_SPHERE_PREFIX + si, GooglePlay.Name },
                { APPLE_STORE_MONEY_SPHERE_PREFIX + si, AppleAppStore.Name }
            });

            builder.AddProduct(SKU_MONEY_CRYSTAL_PREFIX + si, ProductType.Consumable, new IDs
            {
                { GOOGLE_STORE_MONEY_CRYSTAL_PREFIX + si, GooglePlay.Name },
                { APPLE_STORE_MONEY_CRYSTAL_PREFIX + si, AppleAppStore.Name }
            });
        }

        // Runs asynchronously; the result arrives through OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("[IAPController] UnityPurchasing Initialized");
        mStoreController = controller;
        mStoreExtensionProvider = extensions;

        // Products the store did not return are simply left out, so readers must use TryGetValue.
        SkuPrices = new Dictionary<string, string>();
        SkuPriceValues = new Dictionary<string, double>();

        for (int i = 1; i <= 6; i++)
        {
            string si = i.ToString();
            string sku = SKU_MONEY_GOLD_PREFIX + si;
            Product product = mStoreController.products.WithID(sku);
            if (product != null)
            {
                SkuPrices[sku] = product.metadata.localizedPriceString;
                // The numeric price lets the shop windows compute amount per unit of price.
                SkuPriceValues[sku] = Convert.ToSingle(product.metadata.localizedPrice);
            }

            sku = SKU_MONEY_SPHERE_PREFIX + si;
            product = mStoreController.products.WithID(sku);
            if (product != null)
            {
                SkuPrices[sku] = product.metadata.localizedPriceString;
                SkuPriceValues[sku] = Convert.ToSingle(product.metadata.localizedPrice);
            }

            sku = SKU_MONEY_CRYSTAL_PREFIX + si;
            product = mStoreController.products.WithID(sku);
            if (product != null)
            {
                SkuPrices[sku] = product.metadata.localizedPriceString;
                SkuPriceValues[sku] = Convert.ToSingle(product.metadata.localizedPrice);
            }
        }
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // SkuPrices stays null after a failure, and both shop windows then skip filling prices.
        Debug.Log("[IAPController] UnityPurchasing initialization FAILED: " + error);
    }
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        Debug.Log("[IAPController] Purchase succeeded: " + e.purchasedProduct.definition.id
            + " ; receipt: " + e.purchasedProduct.receipt);

        bool receiptIsValid = true;

        try
        {
            Debug.Log("[IAPController] Receipt is valid");
        }
        catch (IAPSecurityException)
        {
            Debug.Log("[IAPController] Invalid receipt");
            receiptIsValid = false;
        }

        if (receiptIsValid)
        {
            string sku = e.purchasedProduct.definition.id;
            Statistics.TrackEvent("IAP bought", sku);

            MITGameController.Currency currency;
            int item_index = 0;

            // Crystal and sphere prefixes are checked first and anything else is treated as gold.
            // For example, "sku_money_sphere_4" becomes "4", so item_index is 4 and position 3 is
            // granted. An ID with no parsable number leaves item_index at 0, so nothing is
            // granted.
            if (sku.StartsWith(SKU_MONEY_CRYSTAL_PREFIX))
            {
                currency = MITGameController.Currency.Crystal;
                int.TryParse(sku.Replace(SKU_MONEY_CRYSTAL_PREFIX, ""), out item_index);
            }
            else if (sku.StartsWith(SKU_MONEY_SPHERE_PREFIX))
            {
                currency = MITGameController.Currency.Sphere;
                int.TryParse(sku.Replace(SKU_MONEY_SPHERE_PREFIX, ""), out item_index);
            }
            else
            {
                currency = MITGameController.Currency.Gold;
                int.TryParse(sku.Replace(SKU_MONEY_GOLD_PREFIX, ""), out item_index);
            }

            if (item_index > 0)
            {
                item_index--;

                MITNumberValue amount = MITNumberValue.Zero;

                if (currency == MITGameController.Currency.Crystal)
                    amount = GetCrystalBuyCount(item_index);
                else if (currency == MITGameController.Currency.Sphere)
                    amount = GetSphereBuyCount(item_index);
                else
                    amount = GetGoldBuyCount(item_index);

                // Grants the currency, refreshes an open shop's balances and shows the reward
                // popup.
                MITGameController.instance.ChangeMoney(amount, currency);

                IAPWindow iapWindow = FindObjectOfType<IAPWindow>();
                if (iapWindow != null)
                {
                    iapWindow.UpdateMoneyValues();
                }

                MITUI.instance.ShowIAPCongratulationsWindow(currency, amount.ToRoundedString());

                CyroNor.Analytics.FBTracker.Instance.TrackPurchase(e.purchasedProduct);
            }
        }

        // Runs on every path and returns Complete, so the store treats the consumable as delivered
        // even when no currency was granted.
        mProcessing = false;

        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        Debug.Log(String.Format("[IAPController] OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, reason));
        mProcessing = false;
    }

    /// <summary>
    /// Static entry point for shop buttons; sku must be a full internal ID. It returns silently
    /// before initialization, and a missing or unavailable product is only logged.
    /// </summary>
    public static void BuyItem(string sku)
    {
        if (!Initialized) { return; }

        Debug.Log("[IAPController] BuyItem " + sku + " ... was processing = " + mProcessing);

        Product product = mStoreController.products.WithID(sku);
        if (product != null && product.availableToPurchase)
        {
            Debug.Log(string.Format("[IAPController] Purchasing product asychronously: '{0}'", product.definition.id));
            mProcessing = true;
            mStoreController.InitiatePurchase(product);

            Statistics.TrackEvent("IAP init purchase", sku);
        }
        else
        {
            Debug.Log("[IAPController] BuyItem: FAIL. Not purchasing product, either is not found or is not available for purchase");
        }
    }

    public static MITNumberValue GetGoldBuyCount(int position_index)
    {
        // Worked example: stored stage 12 gives 11, and 11/5*5+1 = 11. Stages 1 to 5 all give 1,
        // and stages 6 to 10 give 6. With K = 2 at stage 1 the amount is round(2^1.2) = 2.
        int stair_index = (PlayerPrefs.GetInt("com.cyronor.tapodyssey.StageIndex", 1) - 1);
        stair_index = stair_index / CoefStairs * CoefStairs + 1;
        return new MITNumberValue(Mathf.Round(Mathf.Pow(CoefGoldK[position_index] * stair_index, CoefGoldPow)));
    }

    public static MITNumberValue GetSphereBuyCount(int position_index)
    {
        int stair_index = (PlayerPrefs.GetInt("com.cyronor.tapodyssey.StageIndex", 1) - 1);
        stair_index = stair_index / CoefStairs * CoefStairs + 1;
        return new MITNumberValue(Mathf.Round(Mathf.Pow(CoefSphereK[position_index] * stair_index, CoefSpherePow)));
    }

    public static MITNumberValue GetCrystalBuyCount(int position_index)
    {
        // Crystal amounts are fixed per position and do not depend on the stage.
        return new MITNumberValue(CrystalBuyCounts[position_index]);
    }
}
