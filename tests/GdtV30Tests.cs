using System;
using System.Collections.Generic;
using System.Linq;
using GDTParser.V30;
using GDTParser.V30.GARRIDOR;
using Xunit;

namespace PelraDex.Tests;

public class GdtV30Tests
{
    private static string Line(int code, string content) => $"{content.Length + 9:D3}{code:D4}{content}\r\n";

    // A block: opening 8299 with its type, the fields, closing 8201 with the block's field count.
    private static string Block(string type, params string[] lines) => Line(8299, type) + string.Concat(lines) + Line(8201, (lines.Length + 2).ToString());

    // A 6310 record around body: 8000 first, 8100 total length second, 8202 field count last.
    private static string Record(string body, int countOffset = 0)
    {
        string head = Line(8000, "6310");
        // The + 3 counts the 8000, 8100 and 8202 lines. countOffset shifts the count away from the
        // true one.
        string end = Line(8202, (body.Split("\r\n", StringSplitOptions.RemoveEmptyEntries).Length + 3 + countOffset).ToString());
        // The 8100 line has 4 digits of content, so it is 13 characters long. Its value includes
        // itself and the 8202 line.
        return head + Line(8100, (head.Length + 13 + body.Length + end.Length).ToString("D4")) + body + end;
    }

    // Fields in the order the objects' ToGDTObject write them.
    private static readonly string Body =
        Block("Obj_Kopfdaten", Line(8315, "PRAXIS"), Line(8316, "SN123"), Line(9103, "01022024"), Line(9206, "3"), Line(9218, "3.0"),
            Line(102, "Maker"), Line(103, "PelraDex"), Line(132, "1.0"))
        + Block("Obj_Anforderung", Line(8310, "REQ42"), Line(8402, "ABI"), Line(6200, "01022024"), Line(6201, "143005"))
        + Block("Obj_Patient", Line(3000, "4711"), Line(3101, "Müller"), Line(3102, "Jürgen"), Line(3103, "24121980"), Line(3108, "3"), Line(3110, "1"))
        + Block("Obj_Laborergebnis", Line(8418, "Final"), Line(8420, "1.12"), Line(8421, "ratio"))
        + Block("Obj_Anhang", Line(6303, "PDF"), Line(6305, @"C:\GDT\result.pdf"), Line(6329, "JVBERi0="));

    [Fact]
    [Culture("th-TH")]   // Buddhist calendar: dates are still written in the Gregorian one
    public void RecordWithFiveBlocksParsesReadsAndWritesBack()
    {
        string input = Record(Body);
        Assert.True(GDTRecord.TryParse(input, out GDTRecord record));
        // Each block's fields are written once, from its object.
        Assert.Equal(input, record.ToMessage());
        Assert.Equal(GDTRecordType.TransmissionOfExaminationData, record.RecordType);
        Assert.Equal(new[] { GDTObjectType.Header, GDTObjectType.Request, GDTObjectType.Patient, GDTObjectType.LabResults, GDTObjectType.Annex },
            record.DiscoveredObjects.Select(o => o.ObjectType));

        var header = new HeaderObject();
        var request = new RequestObject();
        var patient = new PatientObject();
        var lab = new LabResultObject();
        var annex = new AnnexObject();
        var o = record.DiscoveredObjects;
        Assert.True(header.FromGDTObject(o[0]) && request.FromGDTObject(o[1]) && patient.FromGDTObject(o[2]) && lab.FromGDTObject(o[3]) && annex.FromGDTObject(o[4]));
        // A block of another type is refused; here the patient block is given to a header.
        Assert.False(header.FromGDTObject(o[2]));

        Assert.Equal(("PRAXIS", "SN123", new DateTime(2024, 2, 1), 3, "PelraDex"), (header.ReceiverId, header.SenderId, header.DateOfCreation, header.CharacterSetUsed, header.Software));
        Assert.Equal(("REQ42", "ABI", new DateTime(2024, 2, 1), new TimeSpan(14, 30, 5)),
            (request.DataRequestIdentifier, request.DataDeviceAndProcessMap, request.DataDayOfStorage, request.DataTimeOfTreatmentElicitation?.TimeOfDay));
        Assert.Equal(("4711", "Müller", "Jürgen", new DateTime(1980, 12, 24), InsuranceType.FamilyInsurance, Gender.Male),
            (patient.ID, patient.Name, patient.FirstName, patient.DateOfBirth, patient.InsuranceType, patient.Gender));
        Assert.Equal(("Final", "1.12", "ratio"), (lab.TestStatus, lab.ResultValue, lab.Unit));
        Assert.Equal(("PDF", @"C:\GDT\result.pdf", "JVBERi0="), (annex.AnnexFileFormat, annex.AnnexFilePath, annex.AnnexFileContentBase64));

        // There are no loose fields, so every line of the output comes from the five objects.
        string output = new GDTRecord(new List<GDTField>(),
            new List<GDTObject> { header.ToGDTObject(), request.ToGDTObject(), patient.ToGDTObject(), lab.ToGDTObject(), annex.ToGDTObject() },
            record.RecordType).ToMessage();
        string[] lines = output.Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
        // 8100 holds the record's length in characters, its own line included.
        Assert.Equal(output.Length, int.Parse(lines[1].Substring(7)));
        // The closing 8202 counts every line of the record, itself included.
        Assert.Equal(lines.Length, int.Parse(lines.Last().Substring(7)));
        Assert.Equal(input, output);
    }

    [Fact]
    public void BPResultRecordWrites6310WithItsFiveBlocks()
    {
        var message = new BPResultRecord(new PatientObject { Name = "Müller", Gender = Gender.Female }, new HeaderObject { SenderId = "SN123" },
            new LabResultObject { ResultValue = "0.95" }, new RequestObject { DataRequestIdentifier = "REQ42" }, new AnnexObject { AnnexFileFormat = "PDF" }).ToGDTMessage();

        // 8000 with 6310 comes first, 4 + 9 = 13 characters.
        Assert.StartsWith("01380006310\r\n", message);
        Assert.True(GDTRecord.TryParse(message, out GDTRecord record));
        Assert.Equal(new[] { GDTObjectType.Header, GDTObjectType.Request, GDTObjectType.Patient, GDTObjectType.LabResults, GDTObjectType.Annex },
            record.DiscoveredObjects.Select(o => o.ObjectType));
        var patient = new PatientObject();
        // The patient block is third, after the header and the request.
        Assert.True(patient.FromGDTObject(record.DiscoveredObjects[2]));
        Assert.Equal(("Müller", Gender.Female), (patient.Name, patient.Gender));
    }

    [Theory]
    [InlineData(1, false, false)]    // 8202 count one too high
    [InlineData(1, true, true)]      // accepted when the standard is ignored
    public void WrongFieldCountRefusedUnlessIgnoreStandard(int countOffset, bool ignoreStandard, bool parsed)
    {
        Assert.Equal(parsed, GDTRecord.TryParse(Record(Body, countOffset), out GDTRecord record, ignoreStandard));
        Assert.Equal(parsed ? 5 : 0, record?.DiscoveredObjects.Count ?? 0);
    }

    [Fact]
    public void MalformedLineRefusesRecord() =>
        Assert.False(GDTRecord.TryParse(Record(Body).Replace("0148421ratio", "0998421ratio"), out _));
}
