/*
 * Pulls values out of semicolon-separated strings of "KEY:value" fields, such as a manufacturer
 * and a model. Each extractor takes the text after its key up to the next ';' or the end of the
 * string, trimmed. It returns an empty string when the key is absent or the input fails
 * ValidStringValue.
 */
namespace IXVEVO.Imaging.Wjp.Moab.Resolver
{
    /// <summary>
    ///     A class to handle common logic.
    /// </summary>
    public class ResolverHelper
    {
        /// <summary>
        ///     Helper to extract string data for Model.
        /// </summary>
        /// <param name="sourceString">Source data.</param>
        /// The string.
        public static string ExtractModelString(string sourceString)
        {
            // "MODEL:" wins over "MDL:" whenever both occur, wherever they sit. For "MFG:X;MODEL:
            // Y1 ;", the value starts at index+6 and stops at the next ';', giving "Y1". Key
            // matching is ordinal and case-sensitive.
            var modelNumber = string.Empty;
            if (ValidStringValue(sourceString))
            {
                var index = sourceString.IndexOf("MODEL:", System.StringComparison.Ordinal);
                var index2 = sourceString.IndexOf("MDL:", System.StringComparison.Ordinal);
                if ((index != -1) || (index2 != -1))
                {
                    int endIndex = -1;
                    if (index != -1)
                    {
                        endIndex = sourceString.IndexOf(';', index);
                        if (endIndex == -1)
                        {
                            endIndex = sourceString.Length;
                        }

                        var startIndex = index + 6;
                        modelNumber = sourceString.Substring(startIndex, endIndex - startIndex).Trim();
                    }
                    else
                    {
                        endIndex = sourceString.IndexOf(';', index2);
                        if (endIndex == -1)
                        {
                            endIndex = sourceString.Length;
                        }

                        var startIndex = index2 + 4;
                        modelNumber = sourceString.Substring(startIndex, endIndex - startIndex).Trim();
                    }
                }
            }

            return modelNumber;
        }

        /// <summary>
        ///     Helper to extract manufacturer string data.
        /// </summary>
        /// <param name="sourceString">Source data.</param>
        /// <returns>
        ///     The string.
        /// </returns>
        public static string ExtractMfgString(string sourceString)
        {
            // Prefers "MANUFACTURER:" (13 characters skipped) and falls back to "MFG:" (4
            // skipped). For example, "MFG: Acme;MDL:Z" gives "Acme".
            var index = -1;
            var endIndex = -1;
            string str = string.Empty;
            if (!ValidStringValue(sourceString))
            {
                return str;
            }

            index = sourceString.IndexOf("MANUFACTURER:");
            int startIndex;
            if (index != -1)
            {
                endIndex = sourceString.IndexOf(';', index);
                if (endIndex == -1)
                {
                    endIndex = sourceString.Length;
                }

                startIndex = index + 13;
                str = sourceString.Substring(startIndex, endIndex - startIndex).Trim();
            }
            else
            {
                index = sourceString.IndexOf("MFG:");
                if (index != -1)
                {
                    endIndex = sourceString.IndexOf(';', index);
                    if (endIndex == -1)
                    {
                        endIndex = sourceString.Length;
                    }

                    startIndex = index + 4;
                    str = sourceString.Substring(startIndex, endIndex - startIndex).Trim();
                }
            }

            return str;
        }

        /// <summary>
        ///     Helper to verify the string content for null/empty.
        /// </summary>
        /// <param name="str">Source data.</param>
        /// <returns>
        ///     The bool.
        /// </returns>
        public static bool ValidStringValue(string str)
        {
            // Rejects null, the empty string and the exact text "NULL". Other casings such as
            // "null", and whitespace-only strings, count as valid.
            var flag = false;
            if (((str != "NULL") && (str != null)) && (str != string.Empty))
            {
                flag = true;
            }

            return flag;
        }
    }
}
