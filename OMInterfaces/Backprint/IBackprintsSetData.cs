/*
 * Manages backprint settings as a collection: adds one from a name, two line values and four
 * texts, deletes one by Guid, and lists them.
 */
using System;
using System.Collections.Generic;

namespace OMInterfaces.Backprint
{
    public interface IBackprintsSetData
    {
        BackprintSetting AddBackprint(string name, byte line1Value, byte line2Value, 
            string bpLine1AText, string bpLine1BText, string bpLine2AText, 
            string bpLine2BText);

        bool DeleteBackprint(Guid id);

        List<BackprintSetting> GetBackprints();

        List<BackprintList> BackprintListSettings();

    }
}
