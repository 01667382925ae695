/*
 * Holds one image print entry of a DPOF order: source path, copy count, two backprint lines and
 * adjustments, plus the name it is written under.
 */
using System;
using System.IO;
using ImageInterfaces;

namespace DpofOutput.Dpof;

public record DpofPrintJob(
	string ImageFileName,
	int Quantity,
	string BackprintLine1,
	string BackprintLine2,
	AdjustValuesEventArgs AdjustValues)
{
	private string _destFilename;

	public bool IsIndex { get; set; }

	public string DestFilename
	{
		get
		{
			// A null or empty override falls back to the source file's name.
			if (!string.IsNullOrEmpty(_destFilename))
			{
				return _destFilename;
			}

			return Path.GetFileName(ImageFileName);
		}
		set => _destFilename = value;
	}

	public string Filenameshort
	{
		get
		{
			try
			{
				return Path.GetFileName(ImageFileName);
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
