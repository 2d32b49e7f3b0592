/*
 * Role option with a display Value and a numeric Enum; Description echoes Value.
 */
namespace AbpiMdApp.mRECORDS
{
    public class UserRole
    {
        public string Description
        {
            get { return Value; }
        }

        public string Value { get; set; }

        public int Enum { get; set; }

        public override bool Equals(object obj)
        {
            // Equality compares Value only, ignoring Enum.
            return obj is UserRole && Value == ((UserRole)obj).Value;
        }

        public override int GetHashCode()
        {
            // Value must be non-null here, or GetHashCode throws.
            return Value.GetHashCode();
        }
    }
}
