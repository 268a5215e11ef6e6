/*
 * Lists the characters a value can name, with None meaning no character.
 */
namespace DoomCottage
{
    public enum CCChar
    {
        Miriam,
        Cuthbert,
        Guy,
        Zombie,
        None,
    }
}
