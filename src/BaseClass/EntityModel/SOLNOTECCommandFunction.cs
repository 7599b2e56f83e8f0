/*
 * Command functions Pulse, High and Low, numbered 0 to 2 in declaration order.
 */
namespace SOLNOTEC.BaseClass.EntityModel
{
    [SOLNOTECApi("crestron:CommandFunction")]
    public enum SOLNOTECCommandFunction
    {
        Pulse,
        High,
        Low,
    }
}
