using System.Text;

namespace VelmeVik.Utils
{
    public static class CertSubjectUtils
    {
        /// <summary>
        /// The value of one item (e.g. "O") of an X500 subject string such as
        /// C=CZ, O="Firma, a.s.", CN=Jan Novák: items are separated by commas outside double
        /// quotes, and the quotes are removed. Null when the subject is null or has no such item.
        /// </summary>
        public static string GetItemFromSubject(string subject, string item)
        {
            if (subject == null)
            {
                return null;
            }

            StringBuilder part = new StringBuilder();
            bool quoted = false;
            foreach (char c in subject + ",")
            {
                if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (c != ',' || quoted)
                {
                    part.Append(c);
                }
                else
                {
                    string[] pair = part.ToString().Split(new[] { '=' }, 2);
                    if (pair.Length == 2 && pair[0].Trim() == item)
                    {
                        return pair[1].Trim();
                    }
                    part.Clear();
                }
            }
            return null;
        }
    }
}
