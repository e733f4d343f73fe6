/*
 * Collects static helpers for paths, file names and number strings. FixPath turns backslash paths,
 * such as those built from Home, into paths for this platform and finds files whose letter case on
 * disk differs. GetVariables reads its file through FixPath, and ToFloat filters a string with
 * RemoveNonNumeric before parsing it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.IO;
using System.Globalization;


namespace Rennovia
{
    public class StringHelper
    {
        /// <summary>
        /// Root prefix for game asset paths, taken from RennoviaSettings.
        /// </summary>
        public static string Home
        {
            get { return RennoviaSettings.PathPrefix; }
        }

        /// <summary>
        /// Gets a List of values in the given type
        /// (T must be an Enum)
        /// </summary>
        /// <typeparam name="T">Must be an enum</typeparam>
        /// <returns>List<T></returns>
        public static List<T> GetValues<T>()
        {
            Type type = typeof(T);
            List<T> values = new List<T>();

            // A non-enum type yields an empty list; for an enum, its public static fields are its
            // named members, and each boxed value is cast back to T.
            if (type.IsEnum)
            {
                FieldInfo[] fields = type.GetFields(BindingFlags.Static | BindingFlags.Public);
                foreach (FieldInfo info in fields)
                {
                    values.Add((T)info.GetValue(null));
                }
            }

            return values;
        }

        /// <summary>
        /// Removes everything from the last '.' onward: "a.b.png" gives "a.b", and a name with no
        /// dot comes back unchanged. The scan doesn't stop at '/' or '\', so a dot in a folder name
        /// counts when the file name has none.
        /// </summary>
        public static string RemoveExtensionFromName(string name)
        {
            int extStart = name.Length - 1;
            for (; extStart > -1; extStart--)
            {
                if (name[extStart] == '.')
                {
                    break;
                }
            }

            if (extStart <= -1)
                return name;

            int rlength = name.Length - extStart;

            return name.Remove(extStart, rlength);
        }

        /// <summary>
        /// Returns what follows the last '/' or '\': "maps/level1.xml" gives "level1.xml". A path
        /// with no separator is returned unchanged, and a trailing separator gives "".
        /// </summary>
        public static string NameFromPath(string path)
        {
            if (path == null)
                return "";

            int nameStart = -1;
            for (int i = path.Length - 1; i > -1; i--)
            {
                if (path[i] == '\\' || path[i] == '/')
                {
                    nameStart = i;
                    break;
                }
            }

            if (nameStart == -1)
                return path;

            return path.Remove(0, nameStart + 1);
        }

        /// <summary>
        /// Returns what follows the last '.': "a.tar.gz" gives "gz". With no dot, the whole name is
        /// returned rather than "".
        /// </summary>
        public static string ExtensionFromName(string name)
        {
            if (name == null)
                return "";

            int nameEnd = -1;
            for (int i = name.Length - 1; i > -1; i--)
            {
                if (name[i] == '.')
                {
                    nameEnd = i;
                    break;
                }
            }

            if (nameEnd == -1)
                return name;

            return name.Remove(0, nameEnd + 1);
        }

        /// <summary>
        /// Strips trailing zeros after the decimal point but keeps at least one digit after it.
        /// Example: in "12.500" the scan stops at '5' (index 3) and removes from index 4, giving
        /// "12.5"; in "12.000" it reaches the '.' at index 2, steps to 3 and removes from 4, giving
        /// "12.0".
        /// </summary>
        public static string TrimDecPlaces(string numberString)
        {
            if (numberString == null)
                return "";

            if (numberString.IndexOf('.') < 0)
                return numberString;

            int removeStart = numberString.Length - 1;

            int i;
            for (i = removeStart; i > 0; i--)
            {
                if (numberString[i] == '.')
                {
                    i++;
                    break;
                }
                if (numberString[i] != '0')
                    break;
            }

            removeStart = i + 1;


            return numberString.Remove(removeStart, numberString.Length - removeStart);
        }

        public static string RemoveCharacter(string sourceString, char removeChar)
        {
            // Builds the result by string concatenation, one character at a time.
            string output = "";
            char c;

            foreach (char s in sourceString)
            {
                c = s;
                if (c != removeChar)
                    output += c;
            }
            return output;
        }

        public static string DirectoryFromFile(string file)
        {
            FileInfo info = new FileInfo(file);
            return info.DirectoryName;
        }

        /// <summary>
        /// Turns a path built with backslashes into one for this platform, resolved against the
        /// executable's directory, matching each part case-insensitively if the exact file is missing
        /// </summary>
        public static string FixPath(string path)
        {
            path = path.Replace('\\', '/');
            if (!Path.IsPathRooted(path))
                path = Path.Combine(AppContext.BaseDirectory, path);
            if (File.Exists(path) || Directory.Exists(path))
                return path;

            // Walks the path one segment at a time from the root. A segment missing on disk is
            // replaced by a case-insensitive match in its existing parent; if nothing matches it
            // is kept as written, so the result may still not exist. Empty segments from doubled
            // separators are dropped by the split.
            string root = Path.GetPathRoot(path);
            string fixedPath = root;
            foreach (string part in path.Substring(root.Length).Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string next = Path.Combine(fixedPath, part);
                if (!File.Exists(next) && !Directory.Exists(next) && Directory.Exists(fixedPath))
                {
                    foreach (string entry in Directory.GetFileSystemEntries(fixedPath))
                    {
                        if (Path.GetFileName(entry).Equals(part, StringComparison.OrdinalIgnoreCase))
                        {
                            next = entry;
                            break;
                        }
                    }
                }
                fixedPath = next;
            }
            return fixedPath;
        }

        /// <summary>
        /// Reads the whole file and returns, for each line, the text after the first ':' up to any
        /// second ':', skipping lines without ':'. Example: "speed:4.5" gives "4.5". Lines are
        /// split on '\n' only, so a '\r' from Windows line endings stays at the end of a value.
        /// </summary>
        public static List<string> GetVariables(string varPath)
        {
            TextReader strRead = new StreamReader(FixPath(varPath));

            string str = strRead.ReadToEnd();

            string[] vars = str.Split('\n');

            List<string> varList = new List<string>();

            foreach (string var in vars)
            {
                string[] ext = var.Split(':');
                if (ext.Length < 2)
                    continue;

                varList.Add(ext[1]);
            }

            return varList;
        }

        /// <summary>
        /// Keeps digits as Char.IsNumber sees them, plus '.', '-' and uppercase 'E', so "x=-1.5E3f"
        /// gives "-1.5E3"; a lowercase 'e' is dropped.
        /// </summary>
        public static string RemoveNonNumeric(string sourceString)
        {
            StringBuilder numberString = new StringBuilder("", sourceString.Length);
            char c;

            foreach (char s in sourceString)
            {
                c = s;
                if (Char.IsNumber(c) || c == '.' || c == '-' || c == 'E')
                {
                    numberString.Append(c);
                }
            }

            return numberString.ToString();
        }

        /// <summary>
        /// Parses with the invariant culture, so '.' is always the decimal point: "-1.5E3" gives
        /// -1500. A string left empty after filtering makes float.Parse throw FormatException.
        /// </summary>
        public static float ToFloat(string sourceString)
        {
            string strValue = RemoveNonNumeric(sourceString);

            return float.Parse(strValue, CultureInfo.InvariantCulture.NumberFormat);
        }
    }
}
