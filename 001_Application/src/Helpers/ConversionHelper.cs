/*
 * Pads a Base64 string with '=' until its length is a multiple of four; for example, length 10
 * gets two.
 */
namespace Application.Helpers
{
    public static class ConversionHelper
    {
        public static string FixBase64StringIfBroken(string value)
        {
            int mod = 4; 
            int remainMod = value.Length % mod;
            if (remainMod <= 0) return value;
            return value + new string('=', mod - remainMod);
        }
    }
}
