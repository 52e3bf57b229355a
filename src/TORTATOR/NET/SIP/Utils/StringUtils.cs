using System;
using System.Collections.Generic;
using System.Text;

namespace TORTATOR.NET.SIP.Utils
{
    internal class StringUtils
    {
        /// <summary>
        /// Splits on token outside "..." and &lt;...&gt;. The token is dropped, and quote and
        /// bracket characters are kept. For example, "\"a, b\" &lt;sip:x&gt;,y" split on ',' gives
        /// ["\"a, b\" &lt;sip:x&gt;", "y"].
        /// </summary>
        public static string[] SplitQuotedString(string stringToSplit, char token)
        {
            List<string> result = new List<string>();

            StringBuilder tempSplit = new StringBuilder();
            bool inStringVal = false;
            char lastChar = Char.MinValue;
            char previousChar = Char.MinValue;

            // Make split
            foreach (char c in stringToSplit)
            {
                // If Quote or lower than start inside
                if (!inStringVal && (c == '\"' || c == '<'))
                {
                    // lastChar records the opener, so a '>' only ends a section begun with '<',
                    // and a quote only one begun with a quote.
                    inStringVal = true;
                    lastChar = c;
                }
                // End tag or closing quote, which a backslash escapes
                else if (inStringVal && ((c == '>' && lastChar == '<') || (c == '\"' && lastChar == '\"' && previousChar != '\\')))
                {
                    inStringVal = false;
                }

                if (!inStringVal && c == token)
                {
                    result.Add(tempSplit.ToString());
                    tempSplit = new StringBuilder();
                }
                else
                {
                    tempSplit.Append(c);
                }

                previousChar = c;
            }

            // Empty pieces between tokens are kept, but a trailing one is dropped. For example,
            // "a,,b," gives ["a", "", "b"].
            if (tempSplit.Length > 0)
            {
                result.Add(tempSplit.ToString());
            }

            return result.ToArray();
        }
    }
}
