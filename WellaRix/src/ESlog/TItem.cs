/*
 * Carries one line item of a TDocument as public fields: code, title and unit, quantity, paired
 * Nett and plain amounts for original, discount and final values, output tax, and an ItemType that
 * Validate requires to be defined.
 */
namespace ESlog
{
    internal class TItem
    {
        public string Cipher;
        public string Title;
        public string Unit;
        public decimal Amount;
        public decimal OriginalValueNett;
        public decimal OriginalValue;
        public decimal OriginalTotalNett;
        public decimal OriginalTotal;
        public decimal Discount;
        public decimal DiscountTotalNett;
        public decimal DiscountTotal;
        public decimal ValueNett;
        public decimal Value;
        public decimal TotalNett;
        public decimal Total;
        public decimal OutputTaxPercent;
        public decimal OutputTaxTotal;
        public ItemType ItemType;
    }
}
