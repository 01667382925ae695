/*
 * Data shapes exchanged with the API: the error and event bodies that Errors sends, and the
 * activation result that Activation reads. An event's DateTime defaults to the local time at which
 * the object is created. The DisplayFormat on ExpiryDate affects only formatted display, as a
 * short date.
 */
using System.ComponentModel.DataAnnotations;

namespace ErrorReporter;

public class ImageFlowError
{
    public Guid Id { get; set; }
    public string UserId { get; set; }
    public DateTime DateTime { get; set; }
    public string ErrorType { get; set; }
    public string Error { get; set; }

    public string Version { get; set; }
    public string LabName { get; set; }
    public Guid? LabId { get; set; }
}

public class ImageFlowServiceEvent
{
    public Guid Id { get; set; }
    public string UserName { get; set; }
    public string Message { get; set; }
    public int EventType { get; set; }
    public DateTime DateTime { get; set; } = DateTime.Now;
}


public class RegisterResult
{
    public bool Success { get; set; }
    public string Message { get; set; }
    [DisplayFormat( DataFormatString = "{0:d}")]
    public DateTime? ExpiryDate { get; set; }
}
