/*
 * Names a register by its type and address, both fixed at construction. BooleanFlagRegisterData
 * adds the bit index of a single flag held in that register.
 */
using System;

namespace DRADANIX.Common.UDPComms
{
    public class RegisterData
    {
        public StandardUDPRegisters.UDPRegisterType Type { get; private set; }
        public UInt32 Address { get; private set; }

        public RegisterData(StandardUDPRegisters.UDPRegisterType type, UInt32 addr)
        {
            Type = type;
            Address = addr;
        }
    }

    public class BooleanFlagRegisterData : RegisterData
    {
        public Byte Bit { get; private set; }
        public BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType type, UInt32 addr, byte bit):base(type, addr)
        {
            Bit = bit;
        }
    }
}
