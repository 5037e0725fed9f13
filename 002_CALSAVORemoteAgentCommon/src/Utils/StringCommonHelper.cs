namespace CALSAVO.RemoteAgent.Common.Utils
{
    public static class StringCommonHelper
    {
        /// <summary>
        /// The text before the first a; empty when a is not found.
        /// </summary>
        public static string Before(string value, string a)
        {
            int posA = value.IndexOf(a);
            return posA < 0 ? string.Empty : value.Substring(0, posA);
        }

        /// <summary>
        /// The text between the first a and the first b after it; empty when either is not found.
        /// </summary>
        public static string Between(string value, string a, string b)
        {
            int posA = value.IndexOf(a);
            int posB = posA < 0 ? -1 : value.IndexOf(b, posA + a.Length);
            return posB < 0 ? string.Empty : value.Substring(posA + a.Length, posB - posA - a.Length);
        }
    }
}
