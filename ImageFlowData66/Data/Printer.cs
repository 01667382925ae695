/*
 * No [Key] attribute, so Id is the key by naming convention; OutputId ties each printer to its
 * Output, and Sld3000Page rows point back through PrinterId.
 */
using System.ComponentModel.DataAnnotations;
using System;
using System.ComponentModel.DataAnnotations.Schema;


namespace ImageFlowData66.Data;

public class Printer
{
		

    [Column(TypeName ="UNIQUEIDENTIFIER")]
	public Guid Id { get; set; }

	[Column(TypeName = "UNIQUEIDENTIFIER")]
	public Guid OutputId { get; set; }

	[ForeignKey("OutputId")]
	public Output? Output { get; set; }
	public string? PrinterName { get; set; }

	public string? PrinterModel { get; set; }

}
