using System;
using System.Text;
using System.Windows.Media.Imaging;

namespace ImageInterfaces;

/// <summary>
/// This class encapsulates all the adjust values for one item.
/// Contains a static method to combine them.
/// </summary>
public class AdjustValuesEventArgs : EventArgs
{
    private const char delim = ',';

    public bool Reset;

    /// <summary>
    /// Indcates whether the user wants to hold values for the next image just for the 
    ///  current convert or printer action.
    /// </summary>
    public bool Hold;

    /// <summary>
    /// Determines the increment and factor designations for the values
    /// of the densitometer in byte format. 3 (triple density) is the default
    /// typical value.
    /// </summary>
    public byte Increment;
    public sbyte Density;
    public sbyte Red;
    public sbyte Green;
    public sbyte Blue;
    public sbyte Contrast;

    /// <summary>
    /// Rotation is an enum described by the controls:
    /// https://learn.microsoft.com/en-us/dotnet/api/system.windows.media.imaging.rotation
    /// </summary>
    public Rotation Rotation;

    public bool IsMonochrome;

    public AdjustValuesEventArgs(byte increment = 3)
    {
        Increment = increment;
    }

    public AdjustValuesEventArgs(string adjustString) : this()
    {
        SetValues(adjustString);
    }

    /// <summary>
    /// Determines whether there are any adjust values set in this instance.
    /// </summary>
    /// <value><see langword="true"/> if this instance is set; otherwise, <see langword="false"/>.</value>
    public bool IsSet
    {
        get
        {
            // Rotation, Hold and Increment are not counted, so a value holding only a rotation
            // reports not set.
            return Density != 0 || Red != 0 || Green != 0 ||
                Blue != 0 || Contrast != 0 || IsMonochrome;
        }
    }

    public AdjustValuesEventArgs Copy()
    {
        return new AdjustValuesEventArgs
        {
            Blue = Blue,
            Density = Density,
            Green = Green,
            Hold = Hold,
            Increment = Increment,
            Red = Red,
            Contrast = Contrast,
            Reset = Reset,
            Rotation = Rotation,
            IsMonochrome = IsMonochrome
        };
    }

    /// <summary>
    /// Sets the values of this instance from the given AdjustValue string.
    /// The string would contain one or more of the values, for example,
    /// 1T,2D,-1C etc.
    /// </summary>
    /// <param name="adjustValuesString">The adjust values string.</param>
    public void SetValues(string adjustValuesString)
    {
        if (string.IsNullOrWhiteSpace(adjustValuesString))
        {
            return;
        }

        // Each token is a signed number followed by a one-letter code, e.g. "3I,-2Y,1D" sets
        // Increment 3, Blue -2, Density 1.
        string[] tokens = adjustValuesString.Split(delim);

        foreach (string token in tokens)
        {
            SetValue(token);
        }
    }

    public string GetAdjustString()
    {
        // When nothing is set the result is empty, so Increment alone is never written out.
        if (!IsSet)
        {
            return string.Empty;
        }

        StringBuilder sb = new();
        // Increment comes first so a parse in order applies it before the other codes; the letters
        // Y, M and C carry Blue, Green and Red.
        sb.Append($"{Increment}I");

        if (Blue != 0)
        {
            sb.Append(delim);
            sb.Append($"{Blue}Y");
        }

        if (Green != 0)
        {
            sb.Append(delim);
            sb.Append($"{Green}M");
        }

        if (Red != 0)
        {
            sb.Append(delim);
            sb.Append($"{Red}C");
        }

        if (Density != 0)
        {
            sb.Append(delim);
            sb.Append($"{Density}D");
        }

        if (Contrast != 0)
        {
            sb.Append(delim);
            sb.Append($"{Contrast}T");
        }

        return sb.ToString();
    }

    private void SetValue(string token)
    {
        // Whitespace around a token is kept in the last-character check, so "1D " is ignored; an
        // empty token would make Substring throw.
        string code = token.Substring(token.Length - 1, 1);
        // Values outside -128..127 or non-numeric prefixes fail to parse and the token is skipped
        // without error.
        if (!sbyte.TryParse(token[..(token.Length - 1)], out sbyte amount))
        {
            return;
        }

        switch (code)
        {
            case "I":
                // A negative parsed value wraps when cast, e.g. -1 becomes 255.
                Increment = (byte)amount;
                break;
            case "Y":
                Blue = amount;
                break;
            case "M":
                Green = amount;
                break;
            case "C":
                Red = amount;
                break;
            case "D":
                Density = amount;
                break;
            case "T":
                Contrast = amount;
                break;
            // Unknown code letters are ignored, so the parse accepts strings with extra codes.
            default:
                break;
        }
    }

    /// <summary>
    /// Sets the values of this instance from the give values in the given
    /// <see cref="AdjustValuesEventArgs"/> object.
    /// <para>No values are added, except for Rotation.</para>
    /// </summary>
    /// <param name="adjustValues">The object with values to set this object's values to.</param>
    public void SetValues(AdjustValuesEventArgs adjustValues)
    {
        // Reset is not copied from the source.
        Red = adjustValues.Red;
        Green = adjustValues.Green;
        Blue = adjustValues.Blue;
        Density = adjustValues.Density;
        Contrast = adjustValues.Contrast;
        Rotation = adjustValues.Rotation;
        IsMonochrome = adjustValues.IsMonochrome;
        Hold = adjustValues.Hold;
        Increment = adjustValues.Increment;
    }

    /// <summary>
    /// Returns a <see cref="System.String"/> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String"/> that represents this instance.
    /// </returns>
    public override string ToString()
    {
        StringBuilder sb = new();

        if (Blue != 0)
        {
            // Integer division truncates toward zero, e.g. Blue 7 with Increment 3 gives 2; an
            // Increment of 0 throws. No delimiter separates the entries here, unlike
            // GetAdjustString.
            sb.Append((Blue / Increment).ToString() + "Y");
        }

        if (Green != 0)
        {
            sb.Append((Green / Increment).ToString() + "M");
        }

        if (Red != 0)
        {
            sb.Append((Red / Increment).ToString() + "C");
        }

        if (Density != 0)
        {
            sb.Append((Density / Increment).ToString() + "D");
        }

        if (Contrast != 0)
        {
            sb.Append((Contrast / Increment).ToString() + "T");
        }

        return sb.ToString();
    }
}
