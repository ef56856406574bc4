/*
 * Contract for a surface sampled at a point (x, y) that returns one float value.
 */
namespace Utils.InterpolatedSurface
{
    public interface INormalizedSurface
    {
        float Evaluate(float x, float y);
    }
}
