/*
 * Ethernet duplex modes Half = 0 and Full = 1.
 */
namespace SOLNOTEC.BaseClass.EntityModel
{
    [SOLNOTECApi("networkPort:EthernetDuplexMode")]
    public enum SOLNOTECNetworkPortEthernetDuplexMode
    {
        Half,
        Full,
    }
}
