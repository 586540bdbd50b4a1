/*
 * Plain data holder for a SKU's id, description, display price and raw price value.
 */
namespace Oblerio
{
    public class SkuInfo
    {
        public string SKU;
        public string Description;
        public string Price;
        public string PriceValue;
    }
}
