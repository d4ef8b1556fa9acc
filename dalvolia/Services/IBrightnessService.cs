/*
 * Declares reading and setting a brightness level as a float factor.
 */
namespace dalvolia.Services
{
    public interface IBrightnessService
    {
        void SetBrightness(float factor);

        float GetBrightness();
    }
}
