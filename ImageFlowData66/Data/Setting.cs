/*
 * Stored setting row: Id is the key by naming convention, with nullable Setting1 and Value
 * strings.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace ImageFlowData66.Data;

public class Setting
{
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid Id { get; set; }

    public string? Setting1 { get; set; }

    public string? Value { get; set; }
}
