// Stands in for the XamarinFastEntry namespace of the entry-mask package (the app imports it): the
// formatting that fits typed text into a mask, where '#' stands for a digit and every other mask
// character is put in as it is.
using System.Text;

namespace XamarinFastEntry
{
    static class MaskFormatter
    {
        public static string Format(string text, string mask)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(mask))
                return text;
            var digits = new StringBuilder();
            foreach (char c in text)
                if (char.IsDigit(c))
                    digits.Append(c);
            var result = new StringBuilder();
            int next = 0;
            foreach (char m in mask)
            {
                if (next == digits.Length)
                    break;
                result.Append(m == '#' ? digits[next++] : m);
            }
            return result.ToString();
        }
    }
}
