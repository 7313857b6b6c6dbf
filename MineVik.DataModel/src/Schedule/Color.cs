namespace MineVik.DataModel.Schedule
{
    /// <summary>
    /// Platform-neutral ARGB colour of the schedule, GPS and specialty DTOs; ColorConverter reads
    /// and writes it as "(a,r,g,b)".
    /// </summary>
    public struct Color
    {
        public byte A { get; private set; }
        public byte R { get; private set; }
        public byte G { get; private set; }
        public byte B { get; private set; }

        public static Color FromArgb(byte alpha, byte red, byte green, byte blue)
        {
            return new Color { A = alpha, R = red, G = green, B = blue };
        }

        public string ToJsonString()
        {
            return string.Format("({0},{1},{2},{3})", A, R, G, B);
        }
    }
}
