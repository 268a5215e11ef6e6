/*
 * Names the two pickup kinds, with Shot fixed at zero.
 */
namespace DoomCottage
{
    public enum PickupType
    {
        Shot = 0,
        Plank,
    }
}
