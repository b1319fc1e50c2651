// Stand-in for the maker's Ixvera.IFace.Printqualitysettings types: only what src/ uses.
namespace Ixvera.IFace.Printqualitysettings
{
    public enum RenderingIntent
    {
        PERCEPTUAL,
        RELATIVE_COLORIMETRIC,
        SATURATION,
        ABSOLUTE_COLORIMETRIC
    }

    public enum BlackpointCompensation
    {
        Off,
        Colors,
        Images
    }

    public enum ImageMoireReduction
    {
        NONE,
        STANDARD,
        ADVANCED_CONT_SCREEN_40LPI_OR_HIGHER,
        ADVANCED_RAND_SCREEN_10LPI_OR_HIGHER
    }

    public enum OverruleEmbeddedProfileIntent
    {
        PATH,
        DONT_USE,
        GRAPHICS_INTENT
    }
}
