/*
 * Keeps the program-wide state and small helpers. AGPVars.PROJ holds the one project that
 * Program.Main loads and that AGP, the conditions and the tests all read, so assigning it replaces
 * the project for every later call. common converts names to Pascal or camel case, maps either
 * slash to the local separator before combining paths, turns a setting's text into a typed value,
 * and finds folders named in the program's configuration file relative to the executable.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

// Namespaces that AGP.cs imports and nothing in this program uses.
namespace AspNetMaker2020
{
    namespace Properties { }
    namespace ThirdParty { }
}

namespace EW
{
    public static class AGPVars
    {
        public static AGPProject PROJ { get; set; }
        public static bool IsDirty { get; set; }
        public static string ProductName
        {
            get { return typeof(AGPVars).Assembly.GetCustomAttribute<AssemblyProductAttribute>().Product; }
        }
        public static string p_sOverwriteAll = string.Empty;
        public static string LanguageFolder = string.Empty;

        public static string doublequote(string s)
        {
            return s.Replace("\"", "\"\"");
        }
    }

    public static class common
    {
        public static string ToPascalCase(string s)
        {
            // Runs of characters other than ASCII letters and digits split words and are dropped;
            // only first letters are raised: "order_details 2" gives "OrderDetails2".
            return string.Concat(Regex.Split(s, "[^A-Za-z0-9]+").Where(w => w.Length > 0).Select(w => char.ToUpperInvariant(w[0]) + w.Substring(1)));
        }

        public static string ToCamelCase(string s)
        {
            string p = ToPascalCase(s);
            return p.Length == 0 ? p : char.ToLowerInvariant(p[0]) + p.Substring(1);
        }

        // The default caption of a table is its name
        public static string caption(string name)
        {
            return name;
        }

        // Both separators are taken, so paths written for Windows are found here too
        internal static string LocalPath(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        }

        public static string CombinePath(string path1, string path2)
        {
            // The leading separator is trimmed from the second part because Path.Combine would
            // otherwise drop the first: ("out", "/css") gives "out/css".
            return Path.Combine(LocalPath(path1), LocalPath(path2).TrimStart(Path.DirectorySeparatorChar));
        }

        public static string IncludeTrailingDelimiter(string path)
        {
            return path.EndsWith("/") || path.EndsWith("\\") ? path : path + Path.DirectorySeparatorChar;
        }

        public static string GetFileName(string path)
        {
            return Path.GetFileName(LocalPath(path));
        }

        public static void ForceFolder(string folder)
        {
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(LocalPath(folder));
        }

        /// <summary>
        /// "1" or "true" in any case is the only true Boolean; empty Integer or Float gives 0;
        /// "2.5" as Integer throws FormatException; an unknown or null type returns the text.
        /// </summary>
        public static object cData(object value, string type, bool forScript = false)
        {
            string s = Convert.ToString(value, CultureInfo.InvariantCulture);
            switch (type)
            {
                case "Boolean":
                    return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
                case "Integer":
                    return string.IsNullOrEmpty(s) ? 0 : Convert.ToInt32(s, CultureInfo.InvariantCulture);
                case "Float":
                    return string.IsNullOrEmpty(s) ? 0.0 : Convert.ToDouble(s, CultureInfo.InvariantCulture);
                default:
                    return s;
            }
        }

        public static string GetCurrentTemplateFolder(string name)
        {
            return CombinePath(LoadRegDefault("TemplateFolder"), name);
        }

        // Reads a setting from the program's own AGP.exe.config; the settings are folders, taken
        // relative to the program's folder
        public static string LoadRegDefault(string name)
        {
            string exe = new Uri(typeof(common).Assembly.CodeBase).LocalPath;
            string value = ConfigurationManager.OpenExeConfiguration(exe).AppSettings.Settings[name]?.Value ?? string.Empty;
            // A missing setting is empty text and so resolves to the executable's own folder.
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(exe), LocalPath(value)));
        }
    }

    public class WaitForm { }

    public class Splasher { }
}
