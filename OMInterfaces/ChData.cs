/*
 * An immutable record for a channel, with optional dimensions and check options.
 */
namespace OMInterfaces;

public record ChData(
    string Channel,
    string Description,
    double? Width,
    double? Height,
    CheckOption? Options);
