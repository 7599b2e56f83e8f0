/*
 * Plain struct of license fields that is copied by value, and whose strings are null in
 * default(SkuKey).
 */
namespace SOLNOTEC.License
{
    public struct SkuKey
    {
        public string sku;
        public string key;
        public string id;
        public string version;
        public string bundle;
        public bool isEntry;
    }
}
