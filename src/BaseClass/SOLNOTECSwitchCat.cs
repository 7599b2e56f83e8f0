/*
 * Switch categories unknown = 0, switched = 1 and outlet = 2.
 */
namespace SOLNOTEC.BaseClass
{
    public enum SOLNOTECSwitchCat
    {
        unknown,
        switched,
        outlet,
    }
}
