/*
 * Event arguments that carry a single string in Data.
 */
using System;

namespace AbpiMdApp
{
    public class StringData : EventArgs
    {
        public string Data { get; set; }
    }
}
