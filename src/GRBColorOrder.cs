/*
 * Names the two channel orders a pixel can be written in: GRB or RGB.
 */
namespace SplashEncoder
{
    public enum GRBColorOrder
    {
        GRB,
        RGB
    }
}
