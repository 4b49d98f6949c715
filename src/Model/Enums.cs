/*
 * Declares the model's enumerations for ticket status, print mode, discount type, payment method,
 * print purpose and VAT handling. None sets explicit values, so each member's value is its
 * position, counting from zero.
 */
using System.Drawing.Printing;

namespace PrintService.Model
{
    internal enum TicketStatus
    {
        Spooling, Printing, Deleted
    }

    public enum Mode
    {
        Summary,
        OneByOne,
        /// <summary>
        /// These combined modes are values of their own, not bit combinations, because the enum has
        /// no Flags attribute and the values simply count up.
        /// </summary>
        Summary_and_OneByOne,
        One_Quantity,
        Summary_and_OneQuantity
    }
    //DiscountType
    public enum DiscountType
    {
        AdditionalDisocunt,
        AmountMoney,
        DiscountWithoutDiscountedItems
    }

    public enum PaymentMethod
    {
        Cash, CreditCard
    }

    public enum PrintMode
    {
        Preview, ToKitchen, Payment, Boardcast, NameValue, Other1, Other2
    }

    public enum VatType
    {
        NoVat, Included,Excluded
    }
}
