// Stand-in for the Identity.Net.Security library (not served by the registries here): only the
// member that BrariRia.Net.WebRTC calls, masking values before they reach the logs.
namespace Identity.Net.Security
{
    public static class Desensitizer
    {
        /// <summary>
        /// With isAddress an IP address or host name keeps its first and last part and each part
        /// between them becomes "*" ("192.168.10.23" gives "192.*.*.23"); otherwise, or when there
        /// is no separator, the text keeps its first and last character and the middle is masked.
        /// </summary>
        public static string GetDesenValue(string value, bool isAddress)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            char separator = value.Contains(':') ? ':' : '.';
            if (isAddress && value.Contains(separator))
            {
                string[] parts = value.Split(separator);
                for (int i = 1; i < parts.Length - 1; i++)
                {
                    parts[i] = "*";
                }
                return string.Join(separator, parts);
            }

            if (value.Length <= 2)
            {
                return value;
            }
            return value[0] + new string('*', value.Length - 2) + value[value.Length - 1];
        }
    }
}
