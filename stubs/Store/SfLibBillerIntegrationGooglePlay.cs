// Stand-in for Sparrow's Google Play billing integration: the store answers every purchase unpaid (failed); only a
// test's own call (Paid) makes it answer paid. Its catalogue is the scene's SfPurchase objects.
using System.Collections.Generic;
using System.Globalization;

public class SfLibBillerIntegrationGooglePlay : SfLibBillerIntegration
{
    /// <summary>Tests only: purchases are paid. No start command or setting reaches it.</summary>
    public static bool Paid;

    private readonly Dictionary<string, int> purchaseCounts = new Dictionary<string, int>();

    public override bool DoInitialise()
    {
        OnBillerReady(enSfBillerResult.SUCCESS);
        return true;
    }

    private static SfPurchase Find(string purchaseId)
    {
        return SfLibBillerManager._purchases == null ? null : SfLibBillerManager._purchases.Find(p => p != null && p._id == purchaseId);
    }

    public override string GetPurchasePrice(string purchaseId)
    {
        SfPurchase p = Find(purchaseId);
        return p == null ? string.Empty : "$" + p.trackingPrice.ToString("0.00", CultureInfo.InvariantCulture);
    }

    public override string GetPurchaseTitle(string purchaseId)
    {
        SfPurchase p = Find(purchaseId);
        return p == null ? string.Empty : p.name;
    }

    public override bool DoInitiatePurchase(SfPurchase purchasable) { return DoInitiatePurchase(purchasable._id); }

    public override bool DoInitiatePurchase(string purchasableId)
    {
        if (!Paid || Find(purchasableId) == null)
        {
            OnPurchaseFailed(purchasableId);
            return true;
        }
        purchaseCounts[purchasableId] = GetPurchaseCount(purchasableId) + 1;
        OnPurchaseComplete(purchasableId, string.Empty);
        return true;
    }

    public override int GetPurchaseCount(SfPurchase item) { return GetPurchaseCount(item._id); }

    public override int GetPurchaseCount(string purchasableId)
    {
        int count;
        purchaseCounts.TryGetValue(purchasableId, out count);
        return count;
    }

    public override bool DoRestoreTransactions()
    {
        OnTransactionsRestored(true);
        return true;
    }
}
