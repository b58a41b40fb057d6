/*
 * Formats numbers with the invariant culture: numberToThreeDecimals(1234.5) gives "1,234.500", the
 * four-decimal form adds one more digit, and numberToString_fixedZeros(42) gives "00042".
 */
namespace MicroStudio.WindowSettings
{
    static class Extensions
    {
        public static string numberToThreeDecimals(this double _value)
        {
            return _value.ToString("#,##0.000", System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string numberToFourDecimals(this double _value)
        {
            return _value.ToString("#,##0.0000", System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string numberToString_fixedZeros(this int _value)
        {
            return _value.ToString("00000", System.Globalization.CultureInfo.InvariantCulture);
        }
    }


}
