using System.Text;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Texts of test results.
    /// </summary>
    public static class TestResultUtils
    {
        /// <summary>
        /// The kind of result as words, e.g. "Calibration force peak value".
        /// </summary>
        public static string TestResultType2a(TestResultType type)
        {
            string name = type.ToString();
            var text = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                if (i > 0 && char.IsUpper(name[i]))
                {
                    text.Append(' ').Append(char.ToLowerInvariant(name[i]));
                }
                else
                {
                    text.Append(name[i]);
                }
            }
            return text.ToString();
        }
    }
}
