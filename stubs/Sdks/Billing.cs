// Stands in for the phone store's in-app billing service: no store account exists here, so every
// purchase answers "not paid" with an error, unless a test itself sets Paid.
using System;

namespace Billing
{
    public static class Store
    {
        public static bool Paid = false;

        // done(paid, the receipt when paid, else the error)
        public static void Buy(string productId, Action<bool, string> done)
        {
            if (Paid)
                done(true, productId + ":" + Guid.NewGuid().ToString("N"));
            else
                done(false, "billing unavailable: no store account signed in");
        }
    }
}
