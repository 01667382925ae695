/*
 * Exposes read-only text fields for backprints, such as customer, lab, order, image and product
 * names, dates, custom text and a blank.
 */
namespace OMInterfaces.Backprint
{
    public interface IBackprintName
    {
        string Customername { get; }
        string Labname { get; }
        string Ordernumber { get; }
        string Imagename { get; }
        string Productname { get; }
        string Companyname { get; }
        string Businessname { get; }
        string Date { get; }
        string Customtext { get; }

        string PhotoDate { get; }

        string Blank { get; }
    }
}
