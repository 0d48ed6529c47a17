/*
 * Checks serial number strings against one fixed regular expression and records why a string
 * fails. IsMatch sets Error on every call, clearing it on success, so Error always describes the
 * latest call.
 */
using System.Text.RegularExpressions;

namespace TalviTo.SMI.Tools.Common.ServiceAdapters.ChangeSerialNumberAdapter
{
    /// <summary>
    /// YYMMHNNNN: 2-digit year, month 01-12, one upper-case letter, 4 digits.
    /// </summary>
    public class ChangeSerialNumberAdapter : IChangeSerialNumberAdapter
    {
        /// <summary>
        /// Anchored at both ends, so extra characters fail; 2413A0123 fails because 13 is not a
        /// month.
        /// </summary>
        private static readonly Regex serialNumberRule = new Regex("^[0-9]{2}(0[1-9]|1[0-2])[A-Z][0-9]{4}$");

        public string Error { get; set; } = "";

        public bool IsMatch(string serialNumber)
        {
            if (serialNumber != null && serialNumberRule.IsMatch(serialNumber))
            {
                Error = "";
                return true;
            }

            Error = $"Invalid serial number '{serialNumber}'. It must have the form YYMMHNNNN: a 2-digit year, " +
                "a month 01-12, one upper-case letter and 4 digits (for example 2403A0123).";
            return false;
        }
    }
}
