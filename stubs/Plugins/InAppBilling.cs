// Stand-in for Plugin.InAppBilling (the Google Play billing plugin): a store where this user has
// paid for nothing. ConnectAsync succeeds, GetPurchasesAsync finds no purchase, PurchaseAsync
// answers null (the user did not pay). Only a test may add a purchase, with
// InAppBillingStandIn.AddPurchaseForTest; nothing in the app, the host or a setting calls it.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.InAppBilling.Abstractions;

namespace Plugin.InAppBilling
{
    public static class CrossInAppBilling
    {
        private static readonly IInAppBilling Store = new InAppBillingStandIn();

        public static IInAppBilling Current
        {
            get { return Store; }
        }
    }

    /// <summary>The unpaid store. The purchases a test added stay for the process.</summary>
    public sealed class InAppBillingStandIn : IInAppBilling
    {
        private static readonly List<KeyValuePair<ItemType, InAppBillingPurchase>> Purchases = new List<KeyValuePair<ItemType, InAppBillingPurchase>>();

        internal InAppBillingStandIn() { }

        /// <summary>For tests only: the user owns the product from now on (state Purchased).</summary>
        public static void AddPurchaseForTest(string productId, ItemType itemType)
        {
            lock (Purchases)
            {
                Purchases.Add(new KeyValuePair<ItemType, InAppBillingPurchase>(itemType, new InAppBillingPurchase { ProductId = productId, State = PurchaseState.Purchased }));
            }
        }

        /// <summary>For tests only: the user owns nothing again.</summary>
        public static void ClearPurchasesForTest()
        {
            lock (Purchases)
            {
                Purchases.Clear();
            }
        }

        public Task<bool> ConnectAsync()
        {
            return Task.FromResult(true);
        }

        public Task DisconnectAsync()
        {
            return Task.CompletedTask;
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            lock (Purchases)
            {
                IEnumerable<InAppBillingPurchase> owned = Purchases.Where(p => p.Key == itemType).Select(p => p.Value).ToList();
                return Task.FromResult(owned);
            }
        }

        /// <summary>The user does not pay: no purchase.</summary>
        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload)
        {
            return Task.FromResult<InAppBillingPurchase>(null);
        }
    }
}

namespace Plugin.InAppBilling.Abstractions
{
    public interface IInAppBilling
    {
        Task<bool> ConnectAsync();

        Task DisconnectAsync();

        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);

        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload);
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }

        public PurchaseState State { get; set; }
    }

    public enum ItemType
    {
        InAppPurchase,
        Subscription
    }

    public enum PurchaseState
    {
        Purchased,
        PaymentPending
    }
}
