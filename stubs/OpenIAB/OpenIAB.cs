// Stand-in for the OpenIAB billing SDK (OnePF): billing supported, nothing owned, every purchase fails as not paid; only a test's own call marks a SKU bought.
// Every answer is an event queued by the call and raised at the start of the next frame (UnityEngine.Engine.before_update),
// as the real SDK's callbacks arrive later. OpenIAB.MarkBought and OpenIAB.Reset are internal, for the test assembly only.
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace OnePF
{
	public enum OptionsVerifyMode
	{
		VERIFY_ONLY_KNOWN
	}

	public enum SearchStrategy
	{
		INSTALLER_THEN_BEST_FIT
	}

	public class Options
	{
		public bool checkInventory = true;
		public int checkInventoryTimeoutMs = 10000;
		public int discoveryTimeoutMs = 5000;
		public OptionsVerifyMode verifyMode = OptionsVerifyMode.VERIFY_ONLY_KNOWN;
		public string[] prefferedStoreNames = new string[0];
		public SearchStrategy storeSearchStrategy = SearchStrategy.INSTALLER_THEN_BEST_FIT;
		public Dictionary<string, string> storeKeys = new Dictionary<string, string>();

		public Options()
		{
		}
	}

	public static class OpenIAB_Android
	{
		public const string STORE_GOOGLE = "com.google.play";
		public const string STORE_AMAZON = "com.amazon.apps";
		public const string STORE_SAMSUNG = "com.samsung.apps";
	}

	public static class OpenIAB_iOS
	{
		public const string STORE = "appstore";
	}

	public static class OpenIAB_WP8
	{
		public const string STORE = "wp8";
	}

	public class SkuDetails
	{
		public string Sku { get; internal set; }
		public string Title { get; internal set; }
		public string Description { get; internal set; }
		public string Price { get; internal set; }
		public string PriceValue { get; internal set; }
		public string CurrencyCode { get; internal set; }
		public string ItemType { get; internal set; }
		public string Type { get; internal set; }
		public string Json { get; internal set; }

		internal SkuDetails()
		{
		}
	}

	public class Purchase
	{
		public string ItemType { get; internal set; }
		public string OrderId { get; internal set; }
		public string PackageName { get; internal set; }
		public string Sku { get; internal set; }
		public long PurchaseTime { get; internal set; }
		public int PurchaseState { get; internal set; }
		public string DeveloperPayload { get; internal set; }
		public string Token { get; internal set; }
		public string OriginalJson { get; internal set; }
		public string Signature { get; internal set; }
		public string AppstoreName { get; internal set; }
		public string Receipt { get; internal set; }

		internal Purchase()
		{
		}
	}

	public class Inventory
	{
		readonly List<Purchase> purchases;
		readonly List<SkuDetails> details;

		internal Inventory(List<Purchase> purchases, List<SkuDetails> details)
		{
			this.purchases = purchases;
			this.details = details;
		}

		public List<Purchase> GetAllPurchases()
		{
			return new List<Purchase>(purchases);
		}

		public List<SkuDetails> GetAllAvailableSkus()
		{
			return new List<SkuDetails>(details);
		}

		public List<string> GetAllOwnedSkus()
		{
			var skus = new List<string>();
			foreach (var p in purchases) skus.Add(p.Sku);
			return skus;
		}

		public Purchase GetPurchase(string sku)
		{
			foreach (var p in purchases)
			{
				if (p.Sku == sku) return p;
			}
			return null;
		}

		public SkuDetails GetSkuDetails(string sku)
		{
			foreach (var d in details)
			{
				if (d.Sku == sku) return d;
			}
			return null;
		}
	}
}

public static class OpenIABEventManager
{
	public static event Action billingSupportedEvent;
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<OnePF.Inventory> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<OnePF.Purchase> purchaseSucceededEvent;
	public static event Action<int, string> purchaseFailedEvent;
	public static event Action<OnePF.Purchase> consumePurchaseSucceededEvent;
	public static event Action<string> consumePurchaseFailedEvent;

	internal static void BillingSupported() { billingSupportedEvent?.Invoke(); }
	internal static void BillingNotSupported(string error) { billingNotSupportedEvent?.Invoke(error); }
	internal static void QueryInventorySucceeded(OnePF.Inventory inventory) { queryInventorySucceededEvent?.Invoke(inventory); }
	internal static void PurchaseSucceeded(OnePF.Purchase purchase) { purchaseSucceededEvent?.Invoke(purchase); }
	internal static void PurchaseFailed(int code, string message) { purchaseFailedEvent?.Invoke(code, message); }
	internal static void ConsumeSucceeded(OnePF.Purchase purchase) { consumePurchaseSucceededEvent?.Invoke(purchase); }
	internal static void ConsumeFailed(string error) { consumePurchaseFailedEvent?.Invoke(error); }

	/// <summary>Drops every handler: the objects that subscribed are gone after a world reset.</summary>
	internal static void ClearHandlers()
	{
		billingSupportedEvent = null;
		billingNotSupportedEvent = null;
		queryInventorySucceededEvent = null;
		queryInventoryFailedEvent = null;
		purchaseSucceededEvent = null;
		purchaseFailedEvent = null;
		consumePurchaseSucceededEvent = null;
		consumePurchaseFailedEvent = null;
	}
}

public static class OpenIAB
{
	/// <summary>Code of purchaseFailedEvent when a purchase was not paid.</summary>
	internal const int NotPaidCode = 1;
	internal const string Price = "$0.99";
	internal const string PriceValue = "0.99";
	internal const string CurrencyCode = "USD";
	internal const string ItemType = "inapp";

	/// <summary>mapSku calls: store name, then game SKU to store SKU.</summary>
	internal static readonly Dictionary<string, Dictionary<string, string>> mapped = new Dictionary<string, Dictionary<string, string>>();
	/// <summary>SKUs a test marked bought, with their purchase; owned until consumed.</summary>
	static readonly Dictionary<string, OnePF.Purchase> bought = new Dictionary<string, OnePF.Purchase>();
	static List<Action> queue = new List<Action>();
	static bool subscribed;
	internal static OnePF.Options options;
	internal static string store = OnePF.OpenIAB_Android.STORE_GOOGLE;

	public static void mapSku(string sku, string storeName, string storeSku)
	{
		if (!mapped.TryGetValue(storeName ?? "", out var skus))
		{
			skus = new Dictionary<string, string>();
			mapped[storeName ?? ""] = skus;
		}
		skus[sku ?? ""] = storeSku;
	}

	public static void init(OnePF.Options o)
	{
		if (o == null)
		{
			Later(() => OpenIABEventManager.BillingNotSupported("init needs options"));
			return;
		}
		options = o;
		// Once options are given, the first preferred store name is the only one of them that
		// changes what this stub does, and billing is always reported supported. The real SDK
		// connects to a store and reports billing unsupported when that fails.
		store = o.prefferedStoreNames != null && o.prefferedStoreNames.Length > 0 && !string.IsNullOrEmpty(o.prefferedStoreNames[0])
			? o.prefferedStoreNames[0]
			: OnePF.OpenIAB_Android.STORE_GOOGLE;
		Later(OpenIABEventManager.BillingSupported);
	}

	public static void queryInventory(string[] skus)
	{
		var purchases = new List<OnePF.Purchase>(bought.Values);
		var details = new List<OnePF.SkuDetails>();
		var seen = new HashSet<string>();
		foreach (var sku in skus ?? new string[0])
		{
			if (sku == null || !seen.Add(sku)) continue;
			details.Add(Details(sku));
		}
		var inventory = new OnePF.Inventory(purchases, details);
		Later(() => OpenIABEventManager.QueryInventorySucceeded(inventory));
	}

	public static void purchaseProduct(string sku, string payload)
	{
		if (sku == null || !bought.TryGetValue(sku, out var marked))
		{
			string message = "Purchase of " + sku + " failed: not paid";
			Later(() => OpenIABEventManager.PurchaseFailed(NotPaidCode, message));
			return;
		}
		var purchase = NewPurchase(sku, marked.OrderId, payload);
		bought[sku] = purchase;
		Later(() => OpenIABEventManager.PurchaseSucceeded(purchase));
	}

	public static void consumeProduct(OnePF.Purchase p)
	{
		if (p == null || p.Sku == null || !bought.TryGetValue(p.Sku, out var owned) || owned.Token != p.Token)
		{
			string error = "Consume of " + (p == null ? "null" : p.Sku) + " failed: not owned";
			Later(() => OpenIABEventManager.ConsumeFailed(error));
			return;
		}
		bought.Remove(p.Sku);
		Later(() => OpenIABEventManager.ConsumeSucceeded(p));
	}

	/// <summary>For tests only: the player has bought the SKU (owned, and purchaseProduct of it succeeds) until it is consumed.</summary>
	internal static void MarkBought(string sku, string orderId)
	{
		if (sku == null) throw new ArgumentNullException(nameof(sku));
		bought[sku] = NewPurchase(sku, orderId, "");
	}

	/// <summary>For the test host: forgets the marks, the queued events, the mappings, the options and the event handlers.</summary>
	internal static void Reset()
	{
		bought.Clear();
		queue.Clear();
		mapped.Clear();
		options = null;
		store = OnePF.OpenIAB_Android.STORE_GOOGLE;
		OpenIABEventManager.ClearHandlers();
	}

	static void Later(Action raise)
	{
		if (!subscribed)
		{
			subscribed = true;
			Engine.before_update += Deliver;
		}
		queue.Add(raise);
	}

	// Raises what was queued before this frame; what the handlers queue waits for the next one.
	static void Deliver()
	{
		if (queue.Count == 0) return;
		var now = queue;
		queue = new List<Action>();
		foreach (var raise in now)
		{
			try
			{
				raise();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
	}

	static string StoreSku(string sku)
	{
		if (mapped.TryGetValue(store, out var skus) && skus.TryGetValue(sku, out var storeSku) && storeSku != null) return storeSku;
		return sku;
	}

	/// <summary>
	/// Every requested SKU gets details here, with one fixed price, currency and type and the SKU
	/// as its title and description. The real SDK returns only the SKUs the store lists, with the
	/// store's own prices and texts.
	/// </summary>
	static OnePF.SkuDetails Details(string sku)
	{
		var json = new Dictionary<string, string>
		{
			["productId"] = StoreSku(sku),
			["type"] = ItemType,
			["price"] = Price,
			["price_currency_code"] = CurrencyCode,
			["title"] = sku,
			["description"] = sku,
		};
		return new OnePF.SkuDetails
		{
			Sku = sku,
			Title = sku,
			Description = sku,
			Price = Price,
			PriceValue = PriceValue,
			CurrencyCode = CurrencyCode,
			ItemType = ItemType,
			Type = ItemType,
			Json = JsonSerializer.Serialize(json),
		};
	}

	static OnePF.Purchase NewPurchase(string sku, string orderId, string payload)
	{
		// Here the purchase time counts milliseconds since startup and the signature is empty,
		// unlike a Google Play purchase, which carries epoch milliseconds and the store's
		// signature.
		long time = (long)(Time.realtimeSinceStartup * 1000);
		string token = "token." + sku + "." + (orderId ?? "");
		string json = "{\"orderId\":" + JsonSerializer.Serialize(orderId ?? "")
			+ ",\"packageName\":" + JsonSerializer.Serialize(Application.bundleIdentifier)
			+ ",\"productId\":" + JsonSerializer.Serialize(StoreSku(sku))
			+ ",\"purchaseTime\":" + time
			+ ",\"purchaseState\":0"
			+ ",\"developerPayload\":" + JsonSerializer.Serialize(payload ?? "")
			+ ",\"purchaseToken\":" + JsonSerializer.Serialize(token) + "}";
		return new OnePF.Purchase
		{
			ItemType = ItemType,
			OrderId = orderId,
			PackageName = Application.bundleIdentifier,
			Sku = sku,
			PurchaseTime = time,
			PurchaseState = 0,
			DeveloperPayload = payload,
			Token = token,
			OriginalJson = json,
			Signature = "",
			AppstoreName = store,
			Receipt = json,
		};
	}
}
