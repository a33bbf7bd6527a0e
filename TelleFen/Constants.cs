namespace TelleFen
{
    /// <summary>
    /// The phone's screen, held upright.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Portrait size in pixels; the width is the shorter side.
        /// </summary>
        public const int ScreenWidth = 480;
        public const int ScreenHeight = 800;
    }
}
