// Stand-in for the PDF SDK (Patagames.Pdf.*): PDF objects (dictionaries, arrays, numbers, strings,
// streams) over PDFsharp's.
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;

namespace Patagames.Pdf.Net.BasicTypes;

/// <summary>
/// A PDF object. Indirect objects are followed, so each comes as the type it holds.
/// </summary>
public class PdfTypeBase
{
    internal readonly PdfItem Item;

    internal PdfTypeBase(PdfItem item) => Item = item;

    /// <summary>
    /// This object as T; when it is not a T, throws if asked to, else returns null.
    /// </summary>
    public T As<T>(bool throwException) where T : PdfTypeBase
    {
        if (this is T value)
            return value;
        if (throwException)
            throw new InvalidCastException($"{Item.GetType().Name} is not a {typeof(T).Name}.");
        return null!;
    }

    internal static PdfTypeBase Wrap(PdfItem item)
    {
        if (item is PdfReference reference)
            item = reference.Value;
        return item switch
        {
            PdfDictionary { Stream: not null } stream => new PdfTypeStream(stream),
            PdfDictionary dictionary => new PdfTypeDictionary(dictionary),
            PdfArray array => new PdfTypeArray(array, array.Elements.ToList()),
            // PDFsharp keeps a page box it has read as a rectangle rather than an array.
            PdfRectangle rect => new PdfTypeArray(rect, [new PdfReal(rect.X1), new PdfReal(rect.Y1), new PdfReal(rect.X2), new PdfReal(rect.Y2)]),
            PdfInteger or PdfLongInteger or PdfReal => new PdfTypeNumber(item),
            PdfString text => new PdfTypeString(text),
            _ => new PdfTypeBase(item),
        };
    }
}

public class PdfTypeDictionary : PdfTypeBase
{
    private readonly PdfDictionary _dictionary;

    internal PdfTypeDictionary(PdfDictionary dictionary) : base(dictionary) => _dictionary = dictionary;

    public bool ContainsKey(string key) => _dictionary.Elements.ContainsKey("/" + key);

    public PdfTypeBase this[string key] =>
        Wrap(_dictionary.Elements["/" + key] ?? throw new Exceptions.EntryNotFoundException($"No entry {key}."));
}

public class PdfTypeStream : PdfTypeDictionary
{
    private readonly PdfDictionary _stream;

    internal PdfTypeStream(PdfDictionary stream) : base(stream) => _stream = stream;

    /// <summary>
    /// The stream data with its filters undone.
    /// </summary>
    public byte[] DecodedData => _stream.Stream.UnfilteredValue;
}

public class PdfTypeArray : PdfTypeBase
{
    private readonly IList<PdfItem> _items;

    internal PdfTypeArray(PdfItem array, IList<PdfItem> items) : base(array) => _items = items;

    public int Count => _items.Count;

    public PdfTypeBase this[int index] => Wrap(_items[index]);
}

public class PdfTypeNumber : PdfTypeBase
{
    internal PdfTypeNumber(PdfItem number) : base(number)
    {
    }

    public float FloatValue => Item switch
    {
        PdfInteger integer => integer.Value,
        PdfLongInteger integer => integer.Value,
        _ => (float)((PdfReal)Item).Value,
    };
}

public class PdfTypeString : PdfTypeBase
{
    internal PdfTypeString(PdfString text) : base(text)
    {
    }

    /// <summary>
    /// The text, decoded from PDFDocEncoding or UTF-16.
    /// </summary>
    public string UnicodeString => ((PdfString)Item).Value;
}
