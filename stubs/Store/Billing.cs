// Stand-in for the app store's billing service: every purchase answers unpaid. Only a test's own
// call (the internal AnswerPaid, visible to the Tests assembly alone) can make it answer paid.
using System;
using UnityEngine;

namespace Store
{
    public static class Billing
    {
        internal static bool AnswerPaid;

        /// <summary>Asks for the product; onResult gets its id and whether it was paid.</summary>
        public static void Purchase(string productId, Action<string, bool> onResult)
        {
            Debug.Log("Store: purchase " + productId + (AnswerPaid ? " paid" : " unpaid"));
            onResult(productId, AnswerPaid);
        }
    }
}
