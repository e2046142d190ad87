using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Asks the store for a product and, only when the store reports it paid, grants what the
/// product id names.
/// </summary>
public class InAppPurchase
{
    static readonly Dictionary<string, UserData.Currency> Products = new Dictionary<string, UserData.Currency>()
    {
        { "p2r16000coins", new UserData.Currency(UserData.CurrencyTypes.Gold, 16000) },
        { "p2r125gems", new UserData.Currency(UserData.CurrencyTypes.Diamond, 125) },
    };

    public static void BuyProductID(string productId)
    {
        Store.Billing.Purchase(productId, (id, paid) =>
        {
            if (paid && Products.ContainsKey(id))
                UserData.User.AddCurrency(Products[id].Type, Products[id].Amount);
        });
    }
}
