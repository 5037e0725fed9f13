/*
 * Pulls console-session text out of a process's string dump. A block starts at a line that looks
 * like a drive-letter prompt or matches the fixed literal, or at a qualifying line that holds the
 * license phrase. The block takes that line, a qualifying line on each side and every qualifying
 * line right after it. A line qualifies through IsPositive: it is longer than 186 characters, not
 * on IsFalsePositive's fixed list and not flagged as repetitive by IsSimilarString. Long
 * whitespace runs in each block are collapsed, blocks with an XML schema header are dropped, and
 * null input returns null.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis.ProcessStrings
{
    public class FilterShellContentConhost : IFilterShellContent
    {
        /// <summary>
        /// Matches a drive letter, a colon and a backslash, then word characters, commas or
        /// backslashes, ending in '&gt;' as a command prompt does; the other alternative is a fixed
        /// literal.
        /// </summary>
        static Regex s_regex = new Regex(@"\w:\\[\w,\\,\d]*>|mimikatz #");

        public List<string> GetContentFiltered(string[] shellContent)
        {
            if (shellContent == null)
            {
                return null;
            }
            var filteredOutput = new List<string>();

            var windowsLicense = " All rights reserved.";

            for (int i = 0; i < shellContent.Length; i++)
            {
                var previousLine = i - 1;
                var nextLine = i + 1;
                var line = shellContent[i];
                string tempSetShellContent;

                if (!string.IsNullOrEmpty(line))
                {
                    // && binds tighter than ||, so a prompt match alone starts a block, while the
                    // license phrase only counts on a line that also passes IsPositive.
                    if (s_regex.IsMatch(line) || IsPositive(line) && line.Contains(windowsLicense))
                    {
                        // A neighbour that fails IsPositive becomes an empty string, so a block
                        // can begin or end with a bare newline.
                        var backwardLine = previousLine >= 0 && IsPositive(shellContent[previousLine]) ?
                            shellContent[previousLine] : string.Empty;
                        var forwardLine = nextLine < shellContent.Length && IsPositive(shellContent[nextLine]) ?
                            shellContent[nextLine] : string.Empty;

                        tempSetShellContent = $"{backwardLine}\n{line}\n{forwardLine}";

                        // Skips the forward line if it was added, then keeps appending consecutive
                        // positive lines.
                        if (IsPositive(forwardLine))
                        {
                            nextLine++;
                        }
                        // Example: for lines [short, prompt, long, long, short] at i = 1, the
                        // block is "\nprompt\nlong\nlong", nextLine stops at 4 and i is set to 3,
                        // so the next pass starts at index 4.
                        forwardLine = nextLine < shellContent.Length ? shellContent[nextLine] : string.Empty;
                        // A long line that fails IsPositive can enter this loop but hits the break
                        // at once, so in effect only consecutive positive lines are appended.
                        while (((!string.IsNullOrEmpty(forwardLine)) && forwardLine.Length >= line.Length || IsPositive(forwardLine)) &&
                            nextLine < shellContent.Length)
                        {
                            if (!IsPositive(forwardLine))
                            {
                                break;
                            }
                            tempSetShellContent = $"{tempSetShellContent}\n{forwardLine}";
                            nextLine++;

                            forwardLine = nextLine < shellContent.Length ? shellContent[nextLine] : string.Empty;
                        }

                        // The loop's i++ resumes at nextLine, the first line not taken into the block.
                        i = nextLine - 1;

                        // \s also matches newlines, so any run of 14 or more whitespace
                        // characters, including the joins between lines, becomes a single newline.
                        var newValue = Regex.Replace(tempSetShellContent, @"\s{14,}", "\n");

                        if (!newValue.Contains("<schema schemaVersion=\"1.0\""))
                        {
                            filteredOutput.Add(newValue);
                        }
                    }
                }
            }
            return filteredOutput;
        }

        /// <summary>
        /// The length test runs before IsSimilarString, which keeps that method's index reads in
        /// bounds.
        /// </summary>
        public bool IsPositive(string s)
        {
            return !string.IsNullOrEmpty(s) && s.Length > 186 && !FilterShellContentConhost.IsFalsePositive(s) &&
                !IsSimilarString(s);
        }

        /// <summary>
        /// Plain case-sensitive prefix and substring checks against fixed fragments; the first hit
        /// returns true.
        /// </summary>
        public static bool IsFalsePositive(string line)
        {
            if (line.StartsWith("5WFP Built-in IPsec Inbound Transport v4 Layer"))
            {
                return true;
            }

            if (line.StartsWith("> pMicrosoft (R)"))
            {
                return true;
            }

            if (line.StartsWith(" Microsoft Corporation"))
            {
                return true;
            }

            if (line.Contains("<?xml version"))
            {
                return true;
            }

            if (line.Contains("XPADDINGPADDINGXXPADDING"))
            {
                return true;
            }

            if (line.Contains("buyticket9.asp"))
            {
                return true;
            }

            if (line.Contains("2005 Dolby Laboratories"))
            {
                return true;
            }

            if (line.StartsWith("> Microsoft Corporation/(C)"))
            {
                return true;
            }

            if (line.StartsWith("<!Copyright (c) Microsoft Corporation. All rights reserved.>"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Samples the characters at indexes 0, 1 and 2 and those at a half, a quarter and a third
        /// of the length. It returns true only when character 0 equals character 2 and character 1
        /// equals all three sampled ones, as in a line of one repeated character. The line needs at
        /// least three characters, or line[2] throws.
        /// </summary>
        public static bool IsSimilarString(string line)
        {
            var middleChar = line[line.Length / 2];
            var quarterChar = line[line.Length / 4];
            var thirdChar = line[line.Length / 3];

            if (line[0].Equals(line[2]))
            {
                if (line[1].Equals(middleChar))
                {
                    if (line[1].Equals(quarterChar))
                    {
                        if (line[1].Equals(thirdChar))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
