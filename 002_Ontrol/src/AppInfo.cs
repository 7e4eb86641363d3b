/*
 * Static strings for the app's version label, description text and about line.
 */
namespace Ontrol
{
    public static class AppInfo
    {
        /// <summary>
        /// 应用版本
        /// </summary>
        public static readonly string AppVersion = "Ontrol v1.2.2";

        /// <summary>
        /// 应用介绍
        /// </summary>
        public static string Description = "Default Alt + O will pop up a control window to control the active app.The software can't control the explorer.";

        /// <summary>
        /// 作者
        /// </summary>
        public static readonly string AboutApp = "Make By Privirex.";
    }
}
