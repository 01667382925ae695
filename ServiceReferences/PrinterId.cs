/*
 * Identifies a printer's PC by name, type and IP list, fixed at construction.
 */
using System.Collections;

namespace ServiceReferences;

public class PrinterId(
    string pcName,
    PcType pcType,
    IList<string> pcIps)
{
    public string PcName { get; } = pcName;
    /// <summary>
    /// The property cannot be reassigned, but the list it returns can still be changed.
    /// </summary>
    public IList<string> PcIps { get; } = pcIps;
    public PcType PcType { get; } = pcType;
}
