using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace AbpiMdApp
{
    public static class Extensions
    {
        public static class EntityHelper<TSource, TTarget>
        {
            /// <summary>
            /// Copies every public property of TSource onto the TTarget property of the same name
            /// that has a public setter and takes the value's type. Other target properties keep
            /// their values.
            /// </summary>
            public static void Copy(TSource source, TTarget target)
            {
                foreach (PropertyInfo sourceProperty in typeof(TSource).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
                {
                    PropertyInfo targetProperty = typeof(TTarget).GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => p.Name == sourceProperty.Name);
                    if (targetProperty?.GetSetMethod() != null && targetProperty.PropertyType.IsAssignableFrom(sourceProperty.PropertyType))
                    {
                        targetProperty.SetValue(target, sourceProperty.GetValue(source, null), null);
                    }
                }
            }
        }

        public class RegexUtilities
        {
            /// <summary>
            /// One "@" with a non-empty local part and a domain holding a dot, no white space.
            /// </summary>
            public bool IsValidEmail(string email)
            {
                return !string.IsNullOrEmpty(email) && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
            }
        }
    }
}
