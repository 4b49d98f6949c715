/*
 * Shop header details; ShopName always returns a fixed string, and its setter discards any
 * assigned value.
 */
namespace PrintService.Model
{
    public class ShopInfo
    {
        public string ShopName { get { return "Rice shop"; } set { } }
        public string Address { get; set; }
        public string Telephone { get; set; }
        public string TaxId { get; set; }
        public string Footer { get; set; }
    }
}
