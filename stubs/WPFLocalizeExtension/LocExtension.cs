// Stand-in for WPFLocalizeExtension (not served): LocExtension, used from code and as {lex:Loc ...} in XAML.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Markup;
using WPFLocalizeExtension.Engine;

namespace WPFLocalizeExtension.Extensions
{
    /// <summary>
    /// Resolves "Assembly:Dictionary:Key" from the assembly's embedded "….Dictionary.resources"
    /// for LocalizeDictionary.Instance.Culture, falling back through the parent cultures to the
    /// neutral resources. "Dictionary:Key" and "Key" look in the entry assembly, "Key" in each
    /// of its dictionaries.
    /// </summary>
    public class LocExtension : MarkupExtension
    {
        // One ResourceManager per embedded .resources, so each resource set is read only once.
        private static readonly Dictionary<string, ResourceManager> managers = new Dictionary<string, ResourceManager>();

        private readonly string key;

        public LocExtension(string key)
        {
            this.key = key;
        }

        public bool ResolveLocalizedValue<TValue>(out TValue resolvedValue)
        {
            string[] parts = key.Split(':');
            string dictionary = parts.Length > 1 ? "." + parts[parts.Length - 2] + ".resources" : ".resources";
            Assembly assembly = parts.Length > 2
                ? AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == parts[0])
                : Assembly.GetEntryAssembly();
            object value = null;
            foreach (string name in assembly?.GetManifestResourceNames().Where(n => n.EndsWith(dictionary)) ?? Enumerable.Empty<string>())
            {
                ResourceManager manager;
                lock (managers)
                {
                    if (!managers.TryGetValue(assembly.FullName + "/" + name, out manager))
                        managers[assembly.FullName + "/" + name] = manager = new ResourceManager(name.Substring(0, name.Length - ".resources".Length), assembly);
                }
                if ((value = manager.GetObject(parts[parts.Length - 1], LocalizeDictionary.Instance.Culture)) != null)
                    break;
            }
            resolvedValue = value is TValue typed ? typed : default(TValue);
            return value is TValue;
        }

        /// <summary>
        /// The text for the current culture, or the key itself when it cannot be resolved.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return ResolveLocalizedValue(out string value) ? value : key;
        }
    }
}
