/*
 * Event arguments that carry one string in Data.
 */
using System;

namespace AbpiMdApp
{
    public class RawSampleData : EventArgs
    {
        public string Data { get; set; }
    }
}
