using System;
using System.Linq;
using System.Text;
using GDTParser.V21;
using GDTParser.V21.Enums;
using Xunit;

namespace PelraDex.Tests;

public class GdtV21Tests
{
    static GdtV21Tests() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

    // One GDT line: 3-digit length of the whole line (CRLF included), 4-digit field code, content.
    private static string Line(int code, string content) => $"{content.Length + 9:D3}{code:D4}{content}\r\n";

    [Fact]
    [Culture("de-DE")]   // a comma-decimal culture: the weight's point is still the decimal point
    public void Request6302AsPracticeSystemWritesItParses()
    {
        string body = Line(8315, "PELRA") + Line(8316, "PRAXIS") + Line(9206, "3") + Line(9218, "02.10")
            + Line(3000, "4711") + Line(3101, "Müller") + Line(3102, "Jürgen") + Line(3103, "24121980")
            + Line(3110, "1") + Line(3622, "178") + Line(3623, "81.5") + Line(8410, "ABPI");
        string text = Line(8000, "6302") + Line(8100, (body.Length + 13 + 14).ToString("D5")) + body;
        // The practice system writes Windows-1252 bytes; the program reads them back with the same code page.
        byte[] file = Encoding.GetEncoding("Windows-1252").GetBytes(text);

        var request = new NewTestRequestObject();
        Assert.True(request.TryParse(Encoding.GetEncoding("Windows-1252").GetString(file)));

        Assert.Equal("4711", request.PatientNumberOrLabel);
        Assert.Equal("Müller", request.PatientName);
        Assert.Equal("Jürgen", request.PatientFirstName);
        Assert.Equal(new DateTime(1980, 12, 24), request.PatientDateOfBirth);
        Assert.Equal(Gender.Male, request.PatientSex);
        Assert.Equal(178f, request.PatientHeightIncm);
        Assert.Equal(81.5f, request.PatientWeightInKg);
        Assert.Equal("ABPI", request.TestId);
        Assert.Equal(SetType.ISO8859_1_CP_1252, request.SetTypeUsed);
        // An absent enum field reads as -1, the unset value.
        Assert.Equal(InsuranceType.Unknown, request.PatientInsuranceStatus);
    }

    [Fact]
    [Culture("th-TH")]   // Buddhist calendar: dates are still written in the Gregorian one
    public void TestData6310ToMessageHasRightLengthsAndParsesBack()
    {
        var start = new DateTime(2024, 2, 1, 14, 30, 5);
        var transfer = new TestDataTransferObject
        {
            GDTSender = "SN123", GDTReceiver = "PRAXIS", SetTypeUsed = SetType.ISO8859_1_CP_1252,
            PatientName = "Müller", ReadingDate = start, ReadingTime = start, TestName = "ABPI",
            TestStatus = "Final", FileFormat = "PDF", FileReference = @"C:\GDT\tmp4A2B.pdf"
        };
        transfer.FileAttributeList.Add("a");
        transfer.FileAttributeList.Add("b");

        string message = transfer.ToMessage();
        string[] lines = message.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

        Assert.StartsWith("01380006310\r\n", message);
        Assert.All(lines, l => Assert.Equal(l.Length + 2, int.Parse(l.Substring(0, 3))));
        Assert.Equal("0148100", lines[1].Substring(0, 7));
        Assert.Equal(message.Length, int.Parse(lines[1].Substring(7)));

        var back = new TestDataTransferObject();
        Assert.True(back.TryParse(message));
        Assert.Equal(("SN123", "PRAXIS", "2.1", "Müller", "ABPI", @"C:\GDT\tmp4A2B.pdf"),
            (back.GDTSender, back.GDTReceiver, back.GDTVersion, back.PatientName, back.TestName, back.FileReference));
        Assert.Equal(SetType.ISO8859_1_CP_1252, back.SetTypeUsed);
        Assert.Equal(start.Date, back.ReadingDate);
        Assert.Equal(start.TimeOfDay, back.ReadingTime?.TimeOfDay);
        Assert.Equal(new[] { "a", "b" }, back.FileAttributeList);
        // The parsed record type is not written a second time.
        Assert.Equal(message, back.ToMessage());
    }

    [Theory]
    [InlineData("01380006310", "0153101Müller", false, null)]   // another record type
    [InlineData("01480006302", "0153101Müller", false, null)]   // malformed first line: 8000 is dropped, so the first field is wrong
    [InlineData("01380006302", "0993101Müller", true, null)]    // malformed later line is dropped silently
    [InlineData("01380006302", "0103110M", true, null)]         // a sex that is not a number is left unset
    public void RequestOfOtherTypeOrWithMalformedLine(string first, string nameLine, bool parsed, string name)
    {
        var request = new NewTestRequestObject();
        Assert.Equal(parsed, request.TryParse(first + "\r\n" + nameLine + "\r\n" + Line(3000, "4711")));
        Assert.Equal(name, request.PatientName);
        Assert.Equal(parsed ? "4711" : null, request.PatientNumberOrLabel);
    }
}
