namespace AbpiMdApp
{
    /// <summary>
    /// Global values, imported by mRECORDSExtensions. It holds none: a BaseAddress here would make
    /// that file's BaseAddress (mRECORDSLoginViewModel's) ambiguous.
    /// </summary>
    public static class GV
    {
    }
}
