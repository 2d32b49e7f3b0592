using System.Globalization;
using System.Reflection;
using Xunit.Sdk;

namespace PelraDex.Tests;

/// <summary>Runs a test under the named culture, as on a machine set to it, and restores the culture after.</summary>
public class CultureAttribute(string name) : BeforeAfterTestAttribute
{
    private CultureInfo before;

    public override void Before(MethodInfo methodUnderTest)
    {
        before = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo(name);
    }

    public override void After(MethodInfo methodUnderTest) => CultureInfo.CurrentCulture = before;
}
