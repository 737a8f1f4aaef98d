using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.Schema;

namespace VelreBex.UnifiedView
{
    /// <summary>
    /// Class providing static methods to handle string operations
    /// </summary>
    public static class StringUtils
    {
        /// <summary>
        /// Constant Windows new line, \r\n.
        /// </summary>
        public const string ConstWindowsNewline = "\r\n";
        private const string ConstEscapeDouble = "\"\"";
        private const string ConstNormalDouble = "\"";

        /// <summary>
        /// Get substring of level n (n being the startlevel) from MDR path
        /// </summary>
        /// <param name="path">the MDR path</param>
        /// <param name="pathMode">the MDR path mode, either "[/a/b/c]" or "a\b\c" are supported</param>
        /// <returns></returns>
        public static string GetLastPath(string path, int pathMode)
        {
            string lastPath;
            if (pathMode == 2)
            {
                // Quote-aware split, so a backslash inside a quoted segment does not start a new
                // level.
                string[] split = Split(path, '\\');
                // An empty path still yields one empty segment from Split, so the last index is
                // never negative.
                lastPath = split[split.Length - 1];
            }
            else
            {
                // If no '/' is present LastIndexOf returns -1 and Substring throws; the result
                // keeps the leading '/', e.g. "[/a/b/c]" gives "/c]".
                int start = path.LastIndexOf('/');
                lastPath = path.Substring(start);
            }

            return lastPath;
        }

        /// <summary>
        /// Get all substrings from a MDR path beyond a certain level
        /// </summary>
        /// <param name="path">path the MDR path</param>
        /// <param name="startLevel">startLevel the start from which level to get substring, minimum is 0</param>
        /// <param name="pathMode">pathMode the MDR path mode, either "[/a/b/c]" or "a\b\c" are supported</param>
        /// <param name="selfInclusive">selfInclusive whether the actual level will be included</param>
        /// <returns></returns>
        public static List<string> GetAllPaths(string path, int startLevel, int pathMode,
            bool selfInclusive = false)
        {
            List<string> paths = new List<string>();
            // Each collected mode 1 path is rebuilt as "[" + levels + "]", e.g. "[/a/b/c]" with
            // startLevel 0 yields "[/a]" and "[/a/b]".
            StringBuilder curpath = new StringBuilder("[");

            int check = 0;
            if (pathMode == 1)
            {
                foreach (char curchar in path)
                {
                    // Brackets are dropped from the input and re-added around each result.
                    if (curchar == '['
                        || curchar == ']')
                    {
                        continue;
                    }
                    if (curchar == '/')
                    {
                        check++;
                        // Length > 2 skips the first '/', where the builder holds only "[" and no
                        // level name yet.
                        if (curpath.Length > 2 && check > startLevel)
                        {
                            paths.Add(curpath + "]");
                        }
                        curpath.Append(curchar);
                    }
                    else
                    {
                        curpath.Append(curchar);
                    }
                }
                // The full path is added only on request and only if it is deeper than startLevel.
                if (selfInclusive && check > startLevel)
                {
                    paths.Add(curpath + "]");
                }
            }
            else
            {
                // Mode 2 results carry no brackets, so the builder starts empty.
                curpath.Clear();
                string[] split = Split(path, '\\');
                if (split.Any())
                {
                    // Check starts at 1 so the first segment counts as level 2, e.g. "a\b\c" with
                    // startLevel 2 yields "a" and "a\b".
                    check = 1;
                    for (int i = 0; i < (split.Count() - 1); i++)
                    {
                        check++;
                        curpath.Append(split[i]);
                        if (check > startLevel)
                        {
                            paths.Add(curpath.ToString());
                        }

                        curpath.Append('\\');
                    }

                    if (selfInclusive)
                    {
                        // The original path is added as given, without rebuilding it from the
                        // split segments.
                        paths.Add(path);
                    }
                }
            }

            return paths;
        }

        /// <summary>
        /// Gets the root path of given MDR path.
        /// </summary>
        /// <param name="path">MDR path from which root is to be extracted.</param>
        /// <param name="pathMode">Supports classic and new path format.</param>
        /// <returns>Returns path consisting until the first element delimiter.</returns>
        public static string GetRootPath(string path, int pathMode)
        {
            StringBuilder curpath = new StringBuilder();
            if (pathMode == 1)
            {
                int check = 0;
                foreach (char curchar in path)
                {
                    if (curchar == '/')
                    {
                        check++;
                    }

                    // Characters are copied until the second '/', which closes the root, e.g.
                    // "[/a/b]" gives "[/a]"; a path with one '/' is returned unchanged.
                    if (check < 2)
                    {
                        curpath.Append(curchar);
                    }
                    else
                    {
                        curpath.Append(']');
                        break;
                    }
                }

                return curpath.ToString();
            }
            else
            {
                string[] split = Split(path,'\\');
                if (split.Any())
                {
                    return split[0];
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the same input if not a valid string has been passed. Otherwise will remove the double quotes at the 
        /// beginning and end of the string. 
        /// </summary>
        /// <param name="input">input string</param>
        /// <returns></returns>
        public static string RemoveQuoteAtBeginAndEnd(string input)
        {
            int len =input.Length;
            // A length of 2 or less is returned as is, so a bare "\"\"" keeps both quotes.
            if(len > 2 && input[0] == '\"' && input[len-1] == '\"')
            {
                input = input.Substring(1,len-2);
            }
            return input;
        }

        /// <summary>
        /// Adds double quote around a string if input has a single double quote. Prefixes double quote to every 
        /// double quote present in the input.
        /// </summary>
        /// <param name="input">input string</param>
        /// <returns></returns>
        public static string EscapeDoubleQuote(string input)
        {
            // Every quote is doubled, with no quotes added around the result, e.g. a"b becomes
            // a""b.
            return input.Replace(ConstNormalDouble, ConstEscapeDouble);
        }

        /// <summary>
        /// Removes one instance of escaped double quote. 
        /// </summary>
        /// <param name="input">input string</param>
        /// <returns>Will output a single double quote if it has been input as a escaped double quote else the same 
        /// string is output</returns>
        public static string RemoveEscapeDoubleQuote(string input)
        {

            return input.Replace(ConstEscapeDouble, ConstNormalDouble);

        }

        /// <summary>
        /// To add double quotes around the string and check also for any associated double quotes to escape
        /// the double quote.
        /// </summary>
        /// <param name="sb">StringBuilder object.</param>
        /// <param name="toAdd">String value to add within double quotes.</param>
        public static void AddDoubleQuotesAndAppend(this StringBuilder sb, string toAdd)
        {
            // The value is appended without escaping; callers escape inner quotes first if needed.
            sb.Append('\"');
            sb.Append(toAdd);
            sb.Append('\"');
        }

        /// <summary>
        /// To splt a specific structural filter into its individual components.
        /// </summary>
        /// <param name="filter">A structural filter.</param>
        /// <returns>Array containing components ordered in same way as given in the filter. Default array length is 10,
        /// with rest of the elements of array having no values.</returns>
        public static string[] SplitStructuralFilter(string filter)
        {
            string[] filterElements = new string[10];
            char filterDelimiter = ';';
            char individualCharacter;
            // Fields are filled from the end, so the last ten delimited parts land in slots 9 down
            // to 0.
            int arrayBack = filterElements.Length - 1;
            int inputBack = filter.Length - 1;
            StringBuilder curString = new StringBuilder();

            //Following loop will traverse the filter from back till arrayBack becomes negative.
            while (arrayBack > -1)
            {
                //Exception handling in case the filter has less than 10 fields
                if (arrayBack == 0)
                {
                    if (inputBack > -1)
                    {
                        // Whatever is left in front of the ninth delimiter from the end,
                        // delimiters included, becomes the first field.
                        filterElements[0] = filter.Substring(0, inputBack + 1);
                    }
                    else
                    {
                        // With fewer than ten fields the leading slots get an empty string here or
                        // stay null, and the loop leaves through this branch.
                        filterElements[0] = string.Empty;
                    }

                    break;
                } 

                // Once the filter is used up the end is treated as a delimiter, so the remaining
                // slots are filled until the slot 0 branch is reached.
                individualCharacter = inputBack > -1 ? filter[inputBack] : filterDelimiter;
                if (individualCharacter == filterDelimiter)
                {
                    filterElements[arrayBack] = curString.ToString();
                    curString.Clear();
                    arrayBack--;
                }
                else
                {
                    // Characters are prepended because the filter is read backwards.
                    curString.Insert(0,individualCharacter);
                }
                inputBack--;
            }

            return filterElements;
        }

        /// <summary>
        /// Splits a string based on the separator configured.
        /// </summary>
        /// <param name="orig">The original string to split.</param>
        /// <param name="separator">The separator with which the parts have to be separated.</param>
        /// <param name="replace">If double quotes have to be replaced by single quotes if found between two separators.</param>
        /// <returns></returns>
        public static string[] Split(string orig, char separator, bool replace = false)
        {
            List<string> strings = new List<string>();

            bool within = false;
            char quote = '"';

            StringBuilder curString = new StringBuilder();

            for (int index = 0; index < orig.Length; index++)
            {
                char chr = orig[index];
                // A quote at the start of a part opens a quoted section in which separators are
                // kept.
                if (chr == quote)
                {
                    if (curString.Length == 0)
                    {
                        within = true;
                    }
                    else
                    {
                        int next = index + 1;
                        if (next < orig.Length)
                        {
                            // A doubled quote inside a part stays doubled in the output; replace
                            // collapses it later.
                            if (orig[next] == quote)
                            {
                                curString.Append(chr);
                                index++;
                                // The second quote of the pair is appended by the shared append
                                // below.
                                chr = orig[index];
                            }
                            else
                            {
                                within = false;
                            }
                        }
                        else
                        {
                            within = false;
                        }

                    }
                }


                // Opening and closing quotes stay in the part, e.g. "\"a,b\",c" on ',' gives
                // "\"a,b\"" and "c".
                if (!within && chr == separator)
                {
                    SplitHelper(ref strings, curString.ToString(), replace);
                    curString.Clear();
                }
                else
                {
                    curString.Append(chr);
                }
            }

            // The last part is always added, so an empty input yields one empty string and a
            // trailing separator yields a trailing empty part.
            SplitHelper(ref strings, curString.ToString(), replace);

            return strings.ToArray();
        }

        /// <summary>
        /// Checks whether a string is valid xml and validates it against the passed xsd. 
        /// </summary>
        /// <param name="targetnamespace">Target namespace of the schema.</param>
        /// <param name="xmlData">XML data to validate.</param>
        /// <param name="xsdData">XSD againts which to validate.</param>
        /// <param name="valhandler">Validation event handler.</param>
        /// <returns>XDocument.</returns>
        public static XDocument ValidateXml(string targetnamespace, string xmlData,
                    string xsdData, ValidationEventHandler valhandler)
        {
            XDocument xDocument = XDocument.Parse(xmlData, LoadOptions.SetLineInfo);
            // The final true adds schema info to the validated nodes; errors go to valhandler
            // instead of being thrown when it is set.
            xDocument.Validate(GetSchemaSet(targetnamespace, xsdData), valhandler, true);
            return xDocument;
        }

        /// <summary>
        /// Converts a string from utf16 encoding to utf8
        /// </summary>
        /// <param name="utf16String">utf16 encoded string to convert</param>
        /// <returns>utf8 encoded string</returns>
        public static string Utf16ToUtf8(string utf16String)
        {
            // already utf8 encoded?
            byte[] utf16Bytes = Encoding.Unicode.GetBytes(utf16String);
            // A leading '<' in the UTF-16 bytes means the text is returned unchanged; otherwise
            // the bytes are reinterpreted as UTF-8.
            if ((utf16Bytes.Length > 2) && (utf16Bytes[0] == 0x3C && utf16Bytes[1] == 0x00))
                return utf16String;

            // Convert the byte[] into a string.
            return Encoding.UTF8.GetString(utf16Bytes);
        }

        /// <summary>
        /// Converts a string from utf8 encoding to utf16
        /// </summary>
        /// <param name="utf8String">utf8 encoded string to convert</param>
        /// <returns>utf16 encoded string</returns>
        public static string Utf8ToUtf16(string utf8String)
        {
            byte[] utf8Bytes = Encoding.UTF8.GetBytes(utf8String);

            // Encoding.Unicode needs byte pairs, so an odd count gets one padding byte of 0x20
            // before decoding.
            if (utf8Bytes.Length % 2 != 0)
            {
                // Create array with room for the padding byte
                byte[] paddedBytes = new byte[utf8Bytes.Length + 1];

                // Copy bytes into new array
                utf8Bytes.CopyTo(paddedBytes, 0);

                // Final byte in string is an orphan so pad with a space
                paddedBytes[utf8Bytes.Length] = (byte)0x20;

                return Encoding.Unicode.GetString(paddedBytes, 0, paddedBytes.Length);
            }

            // Convert the byte[] into unicode
            // characters and then into a string.
            return Encoding.Unicode.GetString(utf8Bytes, 0, utf8Bytes.Length);

        }

        private static void SplitHelper(ref List<string> arr, string curstring, bool replace)
        {
            // curstring is always a ToString result here, so every part is added.
            if (curstring != null)
            {
                arr.Add(replace
                    ? RemoveEscapeDoubleQuote(curstring)
                    : curstring);
            }
        }

        private static XmlSchemaSet GetSchemaSet(string targetnamespace,
                    string xsdData)
        {
            XmlSchemaSet schemaSet = new XmlSchemaSet();

            // The schema is read straight from the string; XmlSchemaSet.Add throws if the XSD is
            // not well formed.
            schemaSet.Add(targetnamespace, System.Xml.XmlReader.Create(new System.IO.StringReader(xsdData)));

            return schemaSet;
        }
    }
}
