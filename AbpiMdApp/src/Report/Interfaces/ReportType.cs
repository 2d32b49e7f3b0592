using ProtoBuf;

namespace AbpiMdApp.Report.Interfaces
{
    /// <summary>
    /// Value 0 is the standard report (one page), 1 the advanced report (two pages) and 2 the
    /// blood pressure report of a brachial-only measurement. Two instances with the same Value are
    /// equal, so a saved or default type matches its entry in ReportTypes.
    /// </summary>
    [ProtoContract]
    public class ReportType
    {
        private static readonly string[] names = { "ReportType_Standard", "ReportType_Advanced", "ReportType_BP" };

        [ProtoMember(1)]
        public int Value { get; set; }

        public override bool Equals(object obj) => (obj as ReportType)?.Value == Value;
        public override int GetHashCode() => Value;
        public override string ToString() => Value >= 0 && Value < names.Length ? Localization.Reports.Get(names[Value]) : Value.ToString();
    }
}
