/*
 * Compares strings in natural order by splitting both into alternating runs of digits and
 * non-digits and comparing them run by run, numbers by value and text as strings.
 */
using System;
using System.Collections.Generic;

namespace Logistik.Common.Helpers
{
    /// <summary>
    /// Alfanumerisk sortering available to obnjects
    /// </summary>
    public class AlfanumericalSorting : IComparer<object>
    {
        public int Compare(object x, object y)
        {
            var xStr = x as string;

            // Any argument that is not a string, including null, makes the pair compare as equal.
            if (xStr == null)
            {
                return 0;
            }

            var yStr = y as string;

            if (yStr == null)
            {
                return 0;
            }

            int len1 = xStr.Length;
            int len2 = yStr.Length;
            int marker1 = 0;
            int marker2 = 0;

            // Each pass takes one run from each string, and the markers only move forward, so the
            // loop ends when either string is used up.
            while (marker1 < len1 && marker2 < len2)
            {
                char ch1 = xStr[marker1];
                char ch2 = yStr[marker2];
                char[] space1 = new char[len1];
                int loc1 = 0;
                char[] space2 = new char[len2];
                int loc2 = 0;

                // Collects characters as long as they stay on the same side of digit or non-digit
                // as the run's first character.
                do
                {
                    space1[loc1++] = ch1;
                    marker1++;

                    if (marker1 >= len1)
                    {
                        break;
                    }

                    ch1 = xStr[marker1];
                }
                while (Char.IsDigit(ch1) == Char.IsDigit(space1[0]));

                do
                {
                    space2[loc2++] = ch2;
                    marker2++;

                    if (marker2 >= len2)
                    {
                        break;
                    }

                    ch2 = yStr[marker2];
                }
                while (Char.IsDigit(ch2) == Char.IsDigit(space2[0]));

                var str1 = new String(space1);
                var str2 = new String(space2);

                int result;

                if (Char.IsDigit(space1[0]) && Char.IsDigit(space2[0]))
                {
                    long thisNumericChunk = 0, thatNumericChunk = 0;

                    // Digit runs compare by value, so a run of 9 sorts before a run of 10; a run
                    // too long to fit in a long is compared as a string instead.
                    if (Int64.TryParse(str1, out thisNumericChunk) &&
                        Int64.TryParse(str2, out thatNumericChunk))
                    {
                        // Compare numeric chunk in numeric way

                        result = thisNumericChunk.CompareTo(thatNumericChunk);
                    }
                    else
                    {
                        // Compare numeric chunk in string way

                        result = str1.CompareTo(str2);
                    }
                }
                else
                {
                    // Compare non-numeric chunk in string way

                    result = str1.CompareTo(str2);
                }

                if (result != 0)
                {
                    return result;
                }
            }

            // When every compared run matched, the shorter string sorts first; for example,
            // lengths 2 and 3 give -1.
            return len1 - len2;
        }
    }
}
