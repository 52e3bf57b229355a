/*
 * Status codes for OnVMWI: off 0, on 1, unknown 2.
 */
namespace TORTATOR.NET.RTP {
    internal enum VMWI_STATUS {
        
        VMWI_OFF=0,
        
        VMWI_ON=1,
        
        VMWI_UNKNOWN=2,
    }
}
