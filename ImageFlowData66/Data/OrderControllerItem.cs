/*
 * Plain mutable data holder with two Guid keys, two byte-coded modes, a delay and a preset string.
 */
using System;

namespace ImageFlowData66.Data
{
    public class OrderControllerItem
    {
        public Guid Id;
        public Guid OutputId;
        public byte FilenameMode;
        public byte OrderIdMode;
        public int Delay = 10;
        public string IdPreset = "";
    }
}
