/*
 * StoreManager subclass that destroys its own component in Awake, so it leaves its GameObject
 * before Start and plays no part in billing readiness.
 */
using System;

namespace Oblerio
{
    public class StoreManagerOculus : StoreManager
    {
        void Awake()
        {
            Destroy(this);
        }

        public override SkuInfo GetSkuInfo(string sku)
        {
            throw new NotImplementedException();
        }

        public override bool IsBuyed(string sku)
        {
            throw new NotImplementedException();
        }

        public override void Purchase(string sku, string payload, Action<bool, string> callback)
        {
            throw new NotImplementedException();
        }
    }
}
