/*
 * Groups one DPOF order's print jobs with its print size in inches, order number, channel, index
 * option and customer details.
 */
using System;
using System.Collections.Generic;
using OMInterfaces;
using OMInterfaces.Interfaces;

namespace DpofOutput.Dpof;

public record DpofPrintOrder(
	Guid Id,
	IList<DpofPrintJob> DpofPrintJobs,
	double WidthIn,
	double HeightIn,
	string OrderNumber,
	string Channel,
	OrderIndexEnum IndexEnum
)
{
	private string _email;

	public string KioskOrderId { get; set; }

	public string Comment { get; set; }

	public string CustomerName { get; set; }

	public int? DuplexQty { get; set; }

	public string Email
	{
		get
		{
			// An empty address reads back as null.
			if (!string.IsNullOrEmpty(_email))
			{
				return _email;
			}

			return null;
		}
		set => _email = value;
	}

	public string Printsize
	{
		get
		{
			// Width 4 and height 6 give "4x6"; a zero or negative width gives an empty string.
			if (WidthIn > 0)
			{
				return $"{WidthIn}x{HeightIn}";
			}

			return string.Empty;
		}
	}
}
