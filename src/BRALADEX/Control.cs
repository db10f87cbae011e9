namespace BRALADEX
{
    public static class Control
    {
        /// <summary>
        /// The engraver's settings, held by Device.setting.
        /// </summary>
        public class Setting
        {
        }
    }
}
