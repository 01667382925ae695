/*
 * Layout values for arranging wallet prints in rows and columns with gaps and offsets.
 */
namespace OMInterfaces;

public class WalletParams
{
	public double ProdWidth;
	public double ProdHeight;
	public int Columns;
	public int Rows;
	public bool WalletIsPortrait;
	public double GapY;
	public double GapX;
	public double Margin;
	public double OffsetX;
	public double OffsetY;
}
