/*
 * Declares reads and writes of backprint settings by Guid: async lookups that may return null, a
 * bulk read through out parameters with a bool result, a bulk save that returns a Guid from an
 * optional id, and per-field setters that each report success as a bool.
 */
using System;
using System.Threading.Tasks;

namespace OMInterfaces.Backprint
{
    public interface IBackprintData
    {

        Task<BackprintLineData?> BackprintLineSettings(Guid id);
     
        Task<BackprintSetting?> GetBackprints(Guid id);

        bool BackprintAllSettings(Guid id, out byte? type, 
            out byte line1AValue, out byte line1BValue, 
            out byte line2AValue, out byte line2BValue, 
            out string line1AText, out string line1BText, 
            out string line2AText, out string line2BText, 
            out string dateformat, out string? customtext);

        /// <summary>
        /// Unlike the bulk read, this takes one byte value per line rather than separate A and B
        /// values.
        /// </summary>
        Guid SaveBackprintAllSettings(Guid? id, byte? type,
           byte line1AValue,
           byte line2AValue, string line1AText, string line1BText,
           string line2AText, string line2BText, string dateformat,
           string customtext);

        bool SetBPLine1Value(Guid id, byte value);
        bool SetBPLine2Value(Guid id, byte value);
        bool SetBPLine1aText(Guid id, string value);
        bool SetBPLine1bText(Guid id, string value);
        bool SetBPLine2aText(Guid id, string value);
        bool SetBPLine2bText(Guid id, string value);
        bool SetBPDateFormat(Guid id, string value);
        bool SetCustomText(Guid id, string value);
        bool SetType(Guid id, byte? value);

    }
}
