/*
 * Reads and writes the ScreenBrightness of the current activity's window, and is registered with
 * DependencyService by the assembly Dependency attribute.
 */
using Xamarin.Forms;

[assembly: Dependency(typeof(dalvolia.Droid.BrightnessService))]
namespace dalvolia.Droid
{
    /// <summary>
    /// 螢幕亮度：0 到 1，-1 為系統設定
    /// </summary>
    public class BrightnessService : Services.IBrightnessService
    {
        public void SetBrightness(float factor)
        {
            var window = Xamarin.Essentials.Platform.CurrentActivity.Window;
            var attributes = window.Attributes;
            attributes.ScreenBrightness = factor;
            // The window applies changed layout parameters only when they are assigned back to it.
            window.Attributes = attributes;
        }

        public float GetBrightness()
        {
            return Xamarin.Essentials.Platform.CurrentActivity.Window.Attributes.ScreenBrightness;
        }
    }
}
