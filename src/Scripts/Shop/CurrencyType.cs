/*
 * The currencies of the shop: dollars and VC.
 */
namespace RenviRel.Shop
{
    public enum CurrencyType
    {
        Dollars,
        VC
    }
}
