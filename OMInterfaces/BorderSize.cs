/*
 * Border thicknesses in whole units, plus page size and DPI for scaling. Width and Height give the
 * combined horizontal and vertical border, not a box size.
 */
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;

namespace OMInterfaces;

/// <summary>Support classes
/// </summary>
public class BorderSize
{
	public readonly int Top;
	public readonly int Left;
	public readonly int Right;
	public readonly int Bottom;

	public int Width => Left + Right;

	public int Height => Top + Bottom;

	/// <summary>
	/// The arguments come in the order top, bottom, left, right, not clockwise.
	/// </summary>
	public BorderSize(int top, int bottom, int left, int right)
	{
		Top = top;
		Bottom = bottom;
		Left = left;
		Right = right;
	}

	public BorderSize(int all)
	{
		Top = all;
		Bottom = all;
		Left = all;
		Right = all;
	}

	/// <summary>
	/// Converts millimetres to pixels. For example, 5 mm at 300 dpi is 5 / 25.4 × 300 ≈ 59.06,
	/// which rounds to 59 on all four sides.
	/// </summary>
	public BorderSize(int borderMm, double dpi)
	{
		var border = (int)Math.Round(borderMm / 25.4 * dpi);
		Top = border;
		Bottom = border;
		Left = border;
		Right = border;
	}
}

public struct ScalePage
{
	public Size? PageSize;
	public short? Dpi;

	/// <summary>
	/// False when PageSize is unset, and a square page counts as portrait.
	/// </summary>
	public bool IsLandscape => PageSize.HasValue && PageSize.Value.Height < PageSize.Value.Width;
}
