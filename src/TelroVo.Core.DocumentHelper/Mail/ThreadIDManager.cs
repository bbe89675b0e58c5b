/*
 * Creates, finds and embeds conversation markers in mail text. CreateThreadID builds a marker from
 * a new guid's 22-character base64 form plus one check character from ChecksumCompute.
 * FindThreadIDs scans text with ThreadIdPattern and keeps only the matches whose check character
 * ChecksumIsValid recomputes. GetThreadID retries on the text with HTML tags removed. SetThreadID
 * either adopts the marker a body already has or appends one, and hands the chosen id back through
 * its ref parameter.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace TelroVo.Core.DocumentHelper.Mail
{
    /// <summary>
    /// Thread ids tie the mails of one conversation together across replies: a marker "[#" + short guid +
    /// check character + "#]" written into the mail body, which survives quoting.
    /// </summary>
    public static class ThreadIDManager
    {
        private const string StartMarker = "[#";
        private const string EndMarker = "#]";
        /// <summary>
        /// The check character is this alphabet's entry at the checksum modulo 36, so it is a digit
        /// or an upper-case letter, the set the pattern's last character class allows.
        /// </summary>
        private const string CheckAlphabet = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private const string Separator = "\r\n\r\n";

        /// <summary>
        /// Matches a whole marker: 22 characters of the URL-safe alphabet ShortGuidEncode produces,
        /// then one check character, making a marker 27 characters long.
        /// </summary>
        private static readonly Regex ThreadIdPattern = new Regex(@"\[#[A-Za-z0-9_\-]{22}[0-9A-Z]#\]", RegexOptions.Compiled);
        private static readonly Regex HtmlTag = new Regex("<[^>]*>", RegexOptions.Compiled);

        public static string CreateThreadID()
        {
            var code = ShortGuidEncode(Guid.NewGuid());
            return StartMarker + code + CheckAlphabet[ChecksumCompute(code) % CheckAlphabet.Length] + EndMarker;
        }

        public static string FindThreadID(string message, int? maxLength = null)
        {
            var ids = FindThreadIDs(message, maxLength);
            return ids.Count > 0 ? ids[0] : null;
        }

        public static List<string> FindThreadIDs(string message, int? maxLength = null)
        {
            var ids = new List<string>();
            if (string.IsNullOrEmpty(message))
            {
                return ids;
            }

            if (maxLength.HasValue && message.Length > maxLength.Value)
            {
                // Only the first maxLength characters are searched, so a marker that starts inside
                // the limit but ends past it is not found.
                message = message.Substring(0, maxLength.Value);
            }

            foreach (Match match in ThreadIdPattern.Matches(message))
            {
                // Matches are kept in order of first appearance, each only once; a match with a
                // wrong check character is dropped.
                if (ChecksumIsValid(match.Value) && !ids.Contains(match.Value))
                {
                    ids.Add(match.Value);
                }
            }

            return ids;
        }

        public static string GetThreadID(string body, int? maxLength = null)
        {
            if (string.IsNullOrEmpty(body))
            {
                return null;
            }

            // Tags inside a marker stop the pattern from matching, so the tag-stripped text is
            // tried second; maxLength then counts characters of the stripped text.
            return FindThreadID(body, maxLength) ?? FindThreadID(HtmlTag.Replace(body, string.Empty), maxLength);
        }

        public static string SetThreadID(ref string threadId, string body, int? maxLength = null)
        {
            var existing = GetThreadID(body, maxLength);
            if (!string.IsNullOrEmpty(existing))
            {
                threadId = existing;
                return body;
            }

            if (string.IsNullOrEmpty(threadId))
            {
                threadId = CreateThreadID();
            }

            return body + Separator + threadId;
        }

        public static string ShortGuidEncode(Guid guid)
        {
            // A guid's 16 bytes encode to 24 base64 characters whose last two are '=' padding; the
            // first 22 carry all the data, and '/' and '+' are swapped for '_' and '-'.
            return Convert.ToBase64String(guid.ToByteArray())
                .Substring(0, 22)
                .Replace('/', '_')
                .Replace('+', '-');
        }

        public static string ShortGuidEncode(string value)
        {
            return ShortGuidEncode(new Guid(value));
        }

        public static Guid ShortGuidDecode(string value)
        {
            // Restores the swapped characters and the two padding characters that ShortGuidEncode
            // dropped.
            var bytes = Convert.FromBase64String(value.Replace('_', '/').Replace('-', '+') + "==");
            return new Guid(bytes);
        }

        public static int ChecksumCompute(string value)
        {
            var sum = 0;
            for (var i = 0; i < value.Length; i++)
            {
                // Each step keeps sum below 1000003, so sum * 31 plus a char stays far under int's
                // maximum. For "AB": 65, then 65 * 31 + 66 = 2081, and 2081 % 36 = 29 gives check
                // character 'T'.
                sum = (sum * 31 + value[i]) % 1000003;
            }

            return sum;
        }

        public static bool ChecksumIsValid(string value)
        {
            // Requires both markers plus at least one code character and the check character, so
            // the Substring below never gets a negative length.
            if (value == null || value.Length < StartMarker.Length + EndMarker.Length + 2
                || !value.StartsWith(StartMarker, StringComparison.Ordinal) || !value.EndsWith(EndMarker, StringComparison.Ordinal))
            {
                return false;
            }

            // The code is everything between the markers except its last character, which is the
            // check character.
            var code = value.Substring(StartMarker.Length, value.Length - StartMarker.Length - EndMarker.Length - 1);
            var check = value[value.Length - EndMarker.Length - 1];
            return CheckAlphabet[ChecksumCompute(code) % CheckAlphabet.Length] == check;
        }
    }
}
