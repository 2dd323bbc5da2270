namespace DRADANIX.Common.UDPComms
{
    /// <summary>
    /// The standard register block's register types. A register is named by its type and its
    /// address together (see TransferPLCRegisters).
    /// </summary>
    public static class StandardUDPRegisters
    {
        public enum UDPRegisterType
        {
            Byte,
            Short,
            Int
        }
    }
}
