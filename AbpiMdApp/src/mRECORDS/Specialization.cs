/*
 * Specialization option whose Description echoes Value; equality and hashing use Value only, so
 * separate instances with the same string count as one.
 */
namespace AbpiMdApp.mRECORDS
{
    public class Specialization
    {
        public string Description
        {
            get { return Value; }
        }

        public string Value { get; set; }

        public override bool Equals(object obj)
        {
            return obj is Specialization && Value == ((Specialization)obj).Value;
        }

        public override int GetHashCode()
        {
            // A null Value hashes to 0.
            return Value?.GetHashCode() ?? 0;
        }
    }
}
