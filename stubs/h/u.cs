// Stand-in for the protected build's hidden string table. The program takes every string
// (file name, switches, notice text, hex format, separator, fixed start, WMI queries and
// property names) from eq(offset); the strings stay hidden, so this stand-in decodes nothing
// and returns an empty string for every offset.
namespace h
{
    internal static class u
    {
        internal static string eq(int offset)
        {
            return string.Empty;
        }
    }
}
