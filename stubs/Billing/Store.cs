// Stand-in for the app store's billing service. Nothing is bought: isPurchased answers false unless a
// test calls setPurchased itself. No start option, setting or file sets it.
using System.Collections.Generic;

namespace Billing
{
    /// <summary>The store's purchase records (stand-in).</summary>
    public static class Store
    {
        private static readonly HashSet<string> purchased = new HashSet<string>();

        /// <summary>Whether the product has been bought.</summary>
        public static bool isPurchased(string productId)
        {
            return purchased.Contains(productId);
        }

        /// <summary>For tests only: records or removes a purchase.</summary>
        public static void setPurchased(string productId, bool paid)
        {
            if (paid)
                purchased.Add(productId);
            else
                purchased.Remove(productId);
        }
    }
}
