/*
 * Shared constants: a CRLF line break, comparison tolerances for double and float, a balance
 * threshold and the main language code.
 */
namespace SYDENOR.Common.Utils
{
    public static class Constants
    {
        public  const string LineBreak = "\r\n";


        public const double Tolerance = 0.01;

        public const float ToleranceF = 0.01f;

        public const double BalanceThreshold = 10000000.0;

        public const string MainLanguage = "en";
    }
}
