using System.Drawing;

namespace BellaTro.Ribbon.Core.Extensions
{
    internal static class ColorExtensions
    {
        /// <summary>
        /// The colour the given fraction of the way to another colour, channel by channel: 0 keeps
        /// this colour, 1 gives the other one.
        /// </summary>
        public static Color Lerp(this Color color, Color to, float amount)
        {
            int Channel(byte from, byte target) => (int)(from + (target - from) * amount);

            return Color.FromArgb(
                Channel(color.A, to.A),
                Channel(color.R, to.R),
                Channel(color.G, to.G),
                Channel(color.B, to.B));
        }
    }
}
