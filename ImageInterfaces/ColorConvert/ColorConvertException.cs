namespace ImageInterfaces.ColorConvert;
/// <summary>
/// Thrown when an image can't be decoded, scaled or colour converted.
/// </summary>
public class ColorConvertException(string message, Exception innerException) : Exception(message, innerException);
