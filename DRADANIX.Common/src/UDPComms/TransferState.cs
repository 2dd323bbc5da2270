namespace DRADANIX.Common.UDPComms
{
    /// <summary>
    /// The hand-off peer's transfer mode, byte 2 of its packet. The values are the bytes on the
    /// wire. NotOkForTransfer is 0, the state before the first packet and after a disconnect.
    /// </summary>
    public enum TransferState
    {
        NotOkForTransfer = 0,
        OkForTransfer = 1
    }
}
