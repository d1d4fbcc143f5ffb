namespace LorvoRa
{
    /// <summary>
    /// Small checks on text read from files.
    /// </summary>
    public class StringParser
    {
        /// <summary>
        /// True when s is a plain decimal number: an optional sign, digits and at most one
        /// decimal point, with at least one digit ("12", "-3.5", ".5"). Empty text, spaces,
        /// exponents and group separators are not numeric.
        /// </summary>
        public bool IsStringNumeric(string s)
        {
            if (string.IsNullOrEmpty(s))
                return false;
            int i = 0;
            if (s[0] == '-' || s[0] == '+')
                i = 1;
            bool digit = false, point = false;
            for (; i < s.Length; i++)
            {
                char c = s[i];
                if (c >= '0' && c <= '9')
                    digit = true;
                else if (c == '.' && !point)
                    point = true;
                else
                    return false;
            }
            return digit;
        }
    }
}
