/*
 * Content suitability levels from Unsuitable = 0 to Priority = 5, so numeric order matches
 * declaration order.
 */
namespace SOLNOTEC.BaseClass.EntityModel
{
    [SOLNOTECApi("mediaContentContext:Suitability")]
    public enum SOLNOTECMediaContentContextSuitability
    {
        Unsuitable,
        Unlikely,
        Unknown,
        Secondary,
        Primary,
        Priority,
    }
}
