/*
 * A level button that starts its level only after its SKU has been bought. Otherwise it opens the
 * purchase menu, and on a successful purchase it relabels itself as new and clears its price.
 */
using UnityEngine;

namespace Oblerio
{
	public class BuyLevelButton1 : StartGameButton
	{
		protected override void OnStart()
		{
			base.OnStart();
			store = FindObjectOfType<StoreManager>();
		}

	    protected override void OnClick()
	    {
			if (store.IsBuyed(SKU))
			{
				base.OnClick();
			}
			else
			{
				PurchaseMenu.Show(SKU, PurchaseMenuCallback);
			}
		}

		void PurchaseMenuCallback(bool success)
		{
			if (success)
			{
				SetText("Time", "NEW");
				SetText("Price", string.Empty);
			}
		}
	}
}
