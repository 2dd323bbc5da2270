/*
 * Defines the transfer PLC register map as a static table of descriptors. Each field pairs a UDP
 * register type (Int, Short or Byte) with a numeric index, and each flag field adds a bit position
 * within a byte register. Callers can name a PLC location by field instead of by raw number. An
 * index only has meaning together with its register type, and the same type and index appear in
 * several groups, so a field cannot be found by its number alone. The fields are built once by the
 * static initializer and cannot be reassigned. Nothing here sends, checks or orders any traffic.
 */
using System;
using DRADANIX.Common.UDPComms;

namespace DRADANIX.Common.Constants
{
    /// <summary>
    /// This class contains all the register addresses used by the Transfer PLC ICD
    /// </summary>
    public static class TransferPLCRegisters
    {
        #region Transfer pressures

        /// <summary>
        /// Pressure readings fill Int registers 0 to 5 in one run: transfer and foreline first,
        /// then a reading and a differential reading for each loadport (loadport 1 at 2 and 3,
        /// loadport 2 at 4 and 5). Index 0 here is paired with Int, while the slit-valve flags
        /// below pair index 0 with Byte, so the type is what tells them apart.
        /// </summary>
        public static readonly RegisterData TransferPressureReg = new RegisterData(StandardUDPRegisters.UDPRegisterType.Int, 0u);
        public static readonly RegisterData ForelinePressureReg = new RegisterData(StandardUDPRegisters.UDPRegisterType.Int, 1u);
        public static readonly RegisterData Loadport1PressureReg = new RegisterData(StandardUDPRegisters.UDPRegisterType.Int, 2u);
        public static readonly RegisterData Loadport1DiffPressureReg = new RegisterData(StandardUDPRegisters.UDPRegisterType.Int, 3u);
        public static readonly RegisterData Loadport2PressureReg = new RegisterData(StandardUDPRegisters.UDPRegisterType.Int, 4u);
        public static readonly RegisterData Loadport2DiffPressureReg = new RegisterData(StandardUDPRegisters.UDPRegisterType.Int, 5u);

        #endregion

        #region Error codes

        /// <summary>
        /// Error codes take Int registers 11 to 22. One overall code comes first, then one per
        /// module: the robot, two loadlocks, two aligners and six PMCs. Int 11 is also the type and
        /// index given to CoolStnProcessTime further down.
        /// </summary>
        public static readonly RegisterData OverallErrorCode = new RegisterData(StandardUDPRegisters.UDPRegisterType.Int, 11u);

        public static readonly RegisterData VacuumRobot1ErrorCode = new RegisterData(StandardUDPRegisters.UDPRegisterType.Int, 12u);
        public static readonly RegisterData Loadlock1ErrorCode = new RegisterData(StandardUDPRegisters.UDPRegisterType.Int, 13u);
        public static readonly RegisterData Loadlock2ErrorCode = new RegisterData(StandardUDPRegisters.UDPRegisterType.Int, 14u);
        public static readonly RegisterData Aligner1ErrorCode = new RegisterData(StandardUDPRegisters.UDPRegisterType.Int, 15u);
        public static readonly RegisterData Aligner2ErrorCode = new RegisterData(StandardUDPRegisters.UDPRegisterType.Int, 16u);
        public static readonly RegisterData PMC1ErrorCode = new RegisterData(StandardUDPRegisters.UDPRegisterType.Int, 17u);
        public static readonly RegisterData PMC2ErrorCode = new RegisterData(StandardUDPRegisters.UDPRegisterType.Int, 18u);
        public static readonly RegisterData PMC3ErrorCode = new RegisterData(StandardUDPRegisters.UDPRegisterType.Int, 19u);
        public static readonly RegisterData PMC4ErrorCode = new RegisterData(StandardUDPRegisters.UDPRegisterType.Int, 20u);
        public static readonly RegisterData PMC5ErrorCode = new RegisterData(StandardUDPRegisters.UDPRegisterType.Int, 21u);
        public static readonly RegisterData PMC6ErrorCode = new RegisterData(StandardUDPRegisters.UDPRegisterType.Int, 22u);

        #endregion

        #region Robot Info

        /// <summary>
        /// Vacuum robot 1 uses three consecutive Int registers: 24 rotation, 25 extension and 26 Z.
        /// Robot 2 sits at Int 47 and 48 with only rotation and extension. The two robots share no
        /// offset pattern, so adding a constant to a robot 1 index does not give the robot 2 value.
        /// </summary>
        public static readonly RegisterData VacuumRobot1Rotation = new RegisterData(StandardUDPRegisters.UDPRegisterType.Int, 24u);
        public static readonly RegisterData VacuumRobot1Extension = new RegisterData(StandardUDPRegisters.UDPRegisterType.Int, 25u);
        public static readonly RegisterData VacuumRobot1Z = new RegisterData(StandardUDPRegisters.UDPRegisterType.Int, 26u);
        public static readonly RegisterData VacuumRobot2Rotation = new RegisterData(StandardUDPRegisters.UDPRegisterType.Int, 47u);
        public static readonly RegisterData VacuumRobot2Extension = new RegisterData(StandardUDPRegisters.UDPRegisterType.Int, 48u);
        #endregion

        #region Diff pressure

        /// <summary>
        /// The transfer differential pressure is Int 27, directly after the robot 1 axes rather
        /// than beside the other pressures at Int 0 to 5.
        /// </summary>
        public static readonly RegisterData TransferDiffPressureReg = new RegisterData(StandardUDPRegisters.UDPRegisterType.Int, 27u);

        #endregion

        #region Wafer Maps

        /// <summary>
        /// Wafer maps are Short registers, one per location, running without gaps from 320 for the
        /// first vacuum robot to 331 for loadport 1.
        /// </summary>
        public static readonly RegisterData VacuumRobotWaferMap = new RegisterData(StandardUDPRegisters.UDPRegisterType.Short, 320u);
        public static readonly RegisterData VacuumRobot2WaferMap = new RegisterData(StandardUDPRegisters.UDPRegisterType.Short, 321u);
        public static readonly RegisterData Aligner1WaferMap = new RegisterData(StandardUDPRegisters.UDPRegisterType.Short, 322u);
        public static readonly RegisterData Aligner2WaferMap = new RegisterData(StandardUDPRegisters.UDPRegisterType.Short, 323u);
        public static readonly RegisterData CoolStnWaferMap = new RegisterData(StandardUDPRegisters.UDPRegisterType.Short, 324u);

        public static readonly RegisterData Chamber1WaferMap = new RegisterData(StandardUDPRegisters.UDPRegisterType.Short, 325u);
        public static readonly RegisterData Chamber2WaferMap = new RegisterData(StandardUDPRegisters.UDPRegisterType.Short, 326u);
        public static readonly RegisterData Chamber3WaferMap = new RegisterData(StandardUDPRegisters.UDPRegisterType.Short, 327u);
        public static readonly RegisterData Chamber4WaferMap = new RegisterData(StandardUDPRegisters.UDPRegisterType.Short, 328u);
        public static readonly RegisterData Chamber5WaferMap = new RegisterData(StandardUDPRegisters.UDPRegisterType.Short, 329u);
        public static readonly RegisterData Chamber6WaferMap = new RegisterData(StandardUDPRegisters.UDPRegisterType.Short, 330u);

        public static readonly RegisterData Loadport1WaferMap = new RegisterData(StandardUDPRegisters.UDPRegisterType.Short, 331u);
        /// <summary>
        /// Loadport 2 is Short 357, not 332, so the map block is not one contiguous run. Stepping
        /// one per location from 320 reaches 331, and the next step gives 332 rather than this
        /// register.
        /// </summary>
        public static readonly RegisterData Loadport2WaferMap = new RegisterData(StandardUDPRegisters.UDPRegisterType.Short, 357u);
        #endregion

        #region Timers

        /// <summary>
        /// Timers are Int registers 30 to 33, in the order transfer, loadport 1, loadport 2, cool
        /// station. Int 33 appears again as CoolStnTimeDisplay in the Cool Station group.
        /// </summary>
        public static readonly RegisterData TransferTime = new RegisterData(StandardUDPRegisters.UDPRegisterType.Int, 30u);
        public static readonly RegisterData Loadport1Time = new RegisterData(StandardUDPRegisters.UDPRegisterType.Int, 31u);
        public static readonly RegisterData Loadport2Time = new RegisterData(StandardUDPRegisters.UDPRegisterType.Int, 32u);
        public static readonly RegisterData CoolStationTime = new RegisterData(StandardUDPRegisters.UDPRegisterType.Int, 33u);

        #endregion

        #region Valve Open/Close Status Bits

        /// <summary>
        /// Slit valve state is packed two bits per valve across Byte registers 0 and 1. The closed
        /// flag is on an even bit and the opened flag on the odd bit above it. So LL1 uses bits 0
        /// and 1 of byte 0, Ch1 bits 2 and 3, Ch2 bits 4 and 5, and Ch3 bits 6 and 7.
        /// </summary>
        public static readonly BooleanFlagRegisterData SlitValveClosedLL1 = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 0u, 0);
        public static readonly BooleanFlagRegisterData SlitValveClosedCh1 = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 0u, 2);
        public static readonly BooleanFlagRegisterData SlitValveClosedCh2 = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 0u, 4);
        public static readonly BooleanFlagRegisterData SlitValveClosedCh3 = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 0u, 6);
        /// <summary>
        /// Ch4 starts byte 1 because Ch3 used the last pair of byte 0. Ch4 to Ch6 then take bits 0
        /// to 5 of byte 1, and LL2 takes bits 6 and 7.
        /// </summary>
        public static readonly BooleanFlagRegisterData SlitValveClosedCh4 = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 1u, 0);
        public static readonly BooleanFlagRegisterData SlitValveClosedCh5 = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 1u, 2);
        public static readonly BooleanFlagRegisterData SlitValveClosedCh6 = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 1u, 4);
        public static readonly BooleanFlagRegisterData SlitValveClosedLL2 = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 1u, 6);

        /// <summary>
        /// Each opened flag sits one bit above its matching closed flag. For example, Ch2 closed is
        /// byte 0 bit 4 and Ch2 opened is byte 0 bit 5; LL2 closed is byte 1 bit 6 and LL2 opened
        /// is byte 1 bit 7.
        /// </summary>
        public static readonly BooleanFlagRegisterData SlitValveOpenedLL1 = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 0u, 1);
        public static readonly BooleanFlagRegisterData SlitValveOpenedCh1 = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 0u, 3);
        public static readonly BooleanFlagRegisterData SlitValveOpenedCh2 = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 0u, 5);
        public static readonly BooleanFlagRegisterData SlitValveOpenedCh3 = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 0u, 7);
        public static readonly BooleanFlagRegisterData SlitValveOpenedCh4 = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 1u, 1);
        public static readonly BooleanFlagRegisterData SlitValveOpenedCh5 = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 1u, 3);
        public static readonly BooleanFlagRegisterData SlitValveOpenedCh6 = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 1u, 5);
        public static readonly BooleanFlagRegisterData SlitValveOpenedLL2 = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 1u, 7);

        /// <summary>
        /// Clear flags use only the odd bits of Byte registers 5 and 7, four valves per byte. LL1,
        /// LL2, Ch1 and Ch2 are bits 1, 3, 5 and 7 of byte 5, and Ch3 to Ch6 are the same bits of
        /// byte 7. Unlike the status flags above, LL2 comes right after LL1. Byte 5 is also given
        /// to TransferProcessReg and MacroHubStatusReg4 as whole-byte fields.
        /// </summary>
        public static readonly BooleanFlagRegisterData SlitValveClearLL1 = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 5u, 1);
        public static readonly BooleanFlagRegisterData SlitValveClearLL2 = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 5u, 3);
        public static readonly BooleanFlagRegisterData SlitValveClearCh1 = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 5u, 5);
        public static readonly BooleanFlagRegisterData SlitValveClearCh2 = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 5u, 7);
        public static readonly BooleanFlagRegisterData SlitValveClearCh3 = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 7u, 1);
        public static readonly BooleanFlagRegisterData SlitValveClearCh4 = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 7u, 3);
        public static readonly BooleanFlagRegisterData SlitValveClearCh5 = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 7u, 5);
        public static readonly BooleanFlagRegisterData SlitValveClearCh6 = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 7u, 7);


        #endregion

        #region HIVAC valves

        /// <summary>
        /// Each loadport HIVAC valve has an opened flag on bit 4 and a closed flag on bit 5 of its
        /// own byte: 10 for loadport 1 and 11 for loadport 2. Bytes 10 and 11 are also given to
        /// TransferSourceCmd, TransferDestinationCmd and two MacroHub status fields.
        /// </summary>
        public static readonly BooleanFlagRegisterData Loadport1HIVACValveOpened = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 10u, 4);
        public static readonly BooleanFlagRegisterData Loadport1HIVACValveClosed = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 10u, 5);
        public static readonly BooleanFlagRegisterData Loadport2HIVACValveOpened = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 11u, 4);
        public static readonly BooleanFlagRegisterData Loadport2HIVACValveClosed = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 11u, 5);
        #endregion

        #region Doors

        /// <summary>
        /// The transfer lid is bit 1 of byte 19, while both loadport lids share byte 17 on bits 1
        /// and 3. Byte 17 is also the index of ServiceCmd, and bytes 17 and 19 are MacroHub
        /// diagnostic indexes.
        /// </summary>
        public static readonly BooleanFlagRegisterData TransferLidReg = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 19u, 1);
        public static readonly BooleanFlagRegisterData Loadport1LidReg = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 17u, 1);
        public static readonly BooleanFlagRegisterData Loadport2LidReg = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 17u, 3);
        #endregion

        #region Pump

        /// <summary>
        /// Three pumps are packed into Byte 23 as pairs, the running flag on an even bit and the
        /// failed flag on the bit above it: transfer bits 0 and 1, loadport 1 bits 2 and 3,
        /// loadport 2 bits 4 and 5. Bits 6 and 7 are not named.
        /// </summary>
        public static readonly BooleanFlagRegisterData TransferPumpReg = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 23u, 0);
        public static readonly BooleanFlagRegisterData TransferPumpFailed = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 23u, 1);
        public static readonly BooleanFlagRegisterData Loadport1PumpReg = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 23u, 2);
        public static readonly BooleanFlagRegisterData Loadport1PumpFailed = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 23u, 3);
        public static readonly BooleanFlagRegisterData Loadport2PumpReg = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 23u, 4);
        public static readonly BooleanFlagRegisterData Loadport2PumpFailed = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 23u, 5);
        #endregion
    
        #region Poppet Opened/Closed

        /// <summary>
        /// The cool station poppet has its opened flag on bit 0 and its closed flag on bit 1 of
        /// Byte 38.
        /// </summary>
        public static readonly BooleanFlagRegisterData CoolStnPoppetOpened = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 38u, 0);
        public static readonly BooleanFlagRegisterData CoolStnPoppetClosed = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 38u, 1);

        #endregion
    
        #region Pressure Status bits

        /// <summary>
        /// Each base-pressure flag is bit 0 of its own byte (40, 41 and 42) rather than a bit of
        /// one shared byte. Byte 41 is also the index of AbortCommand.
        /// </summary>
        public static readonly BooleanFlagRegisterData TransferAtBasePressure = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 40u, 0);
        public static readonly BooleanFlagRegisterData Loadport1BasePressure = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 41u, 0);
        public static readonly BooleanFlagRegisterData Loadport2BasePressure = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 42u, 0);

        #endregion

        #region Process State Reads

        /// <summary>
        /// Ready and process-set values are whole bytes at 43 to 48: three readies, then three set
        /// commands, each in transfer, loadport 1, loadport 2 order. Bytes 43 and 44 are also the
        /// indexes of the two substrate-size fields.
        /// </summary>
        public static readonly RegisterData TransferReady = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 43u);
        public static readonly RegisterData Loadport1Ready = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 44u);
        public static readonly RegisterData Loadport2Ready = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 45u);
        public static readonly RegisterData TransferProcessSetCmd = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 46u);
        public static readonly RegisterData Loadport1ProcessSetCmd = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 47u);
        public static readonly RegisterData Loadport2ProcessSetCmd = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 48u);
        
        /*  HOST REQUEST GATE VALVE COMMAND STATUS Bit 0 = Gate Valve Done(Transfer status) Bit 1 = Gate Valve Busy(Transfer status) Bit 2 = Gate Valve Home(Transfer status) Bit 3 = Gate Valve Open(Transfer status) Bit 4 = Gate Valve Close(Transfer status) Bit 5 =  Gate Valve Fast Close (Transfer status) Bit 6 = Gate Valve Purge Open (Transfer status) Bit 7 = Gate Valve Slow Rate (Transfer status) */
        public static readonly RegisterData TransferGateCmdStatus = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 49u);
        #endregion

        #region Process State Writes (Vent/Rough)

        /// <summary>
        /// Byte 55 holds loadport 1 soft pump, roughing, full vent and soft vent on bits 0 to 3 and
        /// turbo backing on bit 5. Transfer full vent and soft vent take bits 6 and 7, and bit 4 is
        /// not named.
        /// </summary>
        public static readonly BooleanFlagRegisterData Loadport1SoftPumpValveReg = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 55u, 0);
        public static readonly BooleanFlagRegisterData Loadport1RoughingValveReg = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 55u, 1);
        public static readonly BooleanFlagRegisterData Loadport1FullVentValveReg = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 55u, 2);
        public static readonly BooleanFlagRegisterData Loadport1SoftVentValveReg = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 55u, 3);
        public static readonly BooleanFlagRegisterData Loadport1TurboBackingValveReg = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 55u, 5);
        public static readonly BooleanFlagRegisterData TransferFullVentReg = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 55u, 6);
        public static readonly BooleanFlagRegisterData TransferSoftVentReg = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 55u, 7);
        /// <summary>
        /// Byte 57 repeats the byte 55 layout for loadport 2 on bits 0 to 3 and 5. Its bits 6 and 7
        /// hold transfer roughing and turbo backing, so the transfer valves are split across bytes
        /// 55 and 57.
        /// </summary>
        public static readonly BooleanFlagRegisterData Loadport2SoftPumpValveReg = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 57u, 0);
        public static readonly BooleanFlagRegisterData Loadport2RoughingValveReg = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 57u, 1);
        public static readonly BooleanFlagRegisterData Loadport2FullVentValveReg = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 57u, 2);
        public static readonly BooleanFlagRegisterData Loadport2SoftVentValveReg = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 57u, 3);
        public static readonly BooleanFlagRegisterData Loadport2TurboBackingValveReg = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 57u, 5);
        public static readonly BooleanFlagRegisterData TransferRoughingReg = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 57u, 6);
        public static readonly BooleanFlagRegisterData TransferTurboBackingValveReg = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 57u, 7);
        #endregion

        #region Robot Status

        /// <summary>
        /// Only bit 0 of Byte 68 is named, for robot 1 homed.
        /// </summary>
        public static readonly BooleanFlagRegisterData VacuumRobot1Homed = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 68u, 0);
        #endregion

        #region Robot Arm Load Status
        /// <summary>
        /// Arm load status is the whole Byte 69, with no named bits.
        /// </summary>
        public static readonly RegisterData ArmLoadStatus = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 69u);
        #endregion

        #region Process Cmd Offset (Legacy Read-Only)
        /// <summary>
        /// These whole-byte fields use Bytes 5 to 9, the same indexes as the slit valve clear flags
        /// at 5 and 7 and MacroHub status registers 4 to 8.
        /// </summary>
        public static readonly RegisterData TransferProcessReg = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 5u);
        public static readonly RegisterData Loadport1ProcessReg = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 6u);
        public static readonly RegisterData Loadport2ProcessReg = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 7u);
        public static readonly RegisterData CoolStnProcessReg = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 8u);
        public static readonly RegisterData TransferGateSetCmdReg = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 9u);

        #endregion

        #region Cool Station
        /// <summary>
        /// CoolStnProcessTime has the same type and index as OverallErrorCode (Int 11), and
        /// CoolStnTimeDisplay the same as CoolStationTime (Int 33). Each pair therefore describes
        /// one register under two names.
        /// </summary>
        public static readonly RegisterData CoolStnProcessTime = new RegisterData(StandardUDPRegisters.UDPRegisterType.Int, 11u);
        public static readonly RegisterData CoolStnWriteProc = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 95u);
        public static readonly RegisterData CoolStnTimeDisplay = new RegisterData(StandardUDPRegisters.UDPRegisterType.Int, 33u);
        #endregion

        #region MacroHub Status values
        /// <summary>
        /// Status register n is Byte n + 1. For example, MacroHubStatusReg1 is 2 and
        /// MacroHubStatusReg11 is 12, giving eleven consecutive bytes.
        /// </summary>
        public static readonly RegisterData MacroHubStatusReg1 = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 2u);
        public static readonly RegisterData MacroHubStatusReg2 = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 3u);
        public static readonly RegisterData MacroHubStatusReg3 = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 4u);
        public static readonly RegisterData MacroHubStatusReg4 = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 5u);
        public static readonly RegisterData MacroHubStatusReg5 = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 6u);
        public static readonly RegisterData MacroHubStatusReg6 = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 7u);
        public static readonly RegisterData MacroHubStatusReg7 = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 8u);
        public static readonly RegisterData MacroHubStatusReg8 = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 9u);
        public static readonly RegisterData MacroHubStatusReg9 = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 10u);
        public static readonly RegisterData MacroHubStatusReg10 = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 11u);
        public static readonly RegisterData MacroHubStatusReg11 = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 12u);

        /// <summary>
        /// Diagnostic registers continue at Bytes 13 to 22. There is no DiagReg2 field, so DiagReg3
        /// takes 14 right after DiagReg1. From DiagReg3 on, diagnostic register n is Byte n + 11;
        /// for example, DiagReg11 is 22.
        /// </summary>
        public static readonly RegisterData MacroHubStatusDiagReg1 = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 13u);
        public static readonly RegisterData MacroHubStatusDiagReg3 = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 14u);
        public static readonly RegisterData MacroHubStatusDiagReg4 = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 15u);
        public static readonly RegisterData MacroHubStatusDiagReg5 = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 16u);
        public static readonly RegisterData MacroHubStatusDiagReg6 = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 17u);
        public static readonly RegisterData MacroHubStatusDiagReg7 = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 18u);
        public static readonly RegisterData MacroHubStatusDiagReg8 = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 19u);
        public static readonly RegisterData MacroHubStatusDiagReg9 = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 20u);
        public static readonly RegisterData MacroHubStatusDiagReg10 = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 21u);
        public static readonly RegisterData MacroHubStatusDiagReg11 = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 22u);

        #endregion

        #region Fault Status
        /// <summary>
        /// Fault status is one whole byte per unit, 70 to 73, apart from the single failed bits in
        /// Byte 23.
        /// </summary>
        public static readonly RegisterData TransferPumpFaultReg = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 70u);
        public static readonly RegisterData Loadport1PumpFaultReg = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 71u);
        public static readonly RegisterData Loadport2PumpFaultReg = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 72u);
        public static readonly RegisterData CoolStationFaultReg = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 73u);
        #endregion

        #region Loadport map valid flags
        /// <summary>
        /// Byte 78 interleaves the two loadports with loadport 1 always on the even bit: map valid
        /// on bits 0 and 1, carrier place request on 2 and 3, carrier remove request on 4 and 5,
        /// and platform request on 6 and 7.
        /// </summary>
        public static readonly BooleanFlagRegisterData Loadport1MapValid = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 78u, 0);
        public static readonly BooleanFlagRegisterData Loadport2MapValid = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 78u, 1);

        public static readonly BooleanFlagRegisterData Loadport1CarrierPlaceRq = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 78u, 2);
        public static readonly BooleanFlagRegisterData Loadport2CarrierPlaceRq = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 78u, 3);
        public static readonly BooleanFlagRegisterData Loadport1CarrierRemoveRq = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 78u, 4);
        public static readonly BooleanFlagRegisterData Loadport2CarrierRemoveRq = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 78u, 5);
        public static readonly BooleanFlagRegisterData Loadport1PlatformRq = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 78u, 6);
        public static readonly BooleanFlagRegisterData Loadport2PlatformRq = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 78u, 7);
        #endregion

        #region Loadport door close/open request flags
        /// <summary>
        /// Byte 79 follows the same interleaving, with loadport 1 on even bits: door close request
        /// on bits 0 and 1 and door open request on bits 2 and 3.
        /// </summary>
        public static readonly BooleanFlagRegisterData Loadport1DoorCloseRq = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 79u, 0);
        public static readonly BooleanFlagRegisterData Loadport2DoorCloseRq = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 79u, 1);
        public static readonly BooleanFlagRegisterData Loadport1DoorOpenRq = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 79u, 2);
        public static readonly BooleanFlagRegisterData Loadport2DoorOpenRq = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 79u, 3);

        /// <summary>
        /// The Smif pod place and remove requests fill bits 4 to 7 of byte 79, with Smif1 on even
        /// and Smif2 on odd bits.
        /// </summary>
        public static readonly BooleanFlagRegisterData Smif1PodPlaceRq = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 79u, 4);
        public static readonly BooleanFlagRegisterData Smif2PodPlaceRq = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 79u, 5);
        public static readonly BooleanFlagRegisterData Smif1PodRemoveRq = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 79u, 6);
        public static readonly BooleanFlagRegisterData Smif2PodRemoveRq = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 79u, 7);
        #endregion

        #region Loadport status bits
        /// <summary>
        /// Byte 81 again pairs loadport 1 on even bits with loadport 2 on odd: cassette present 0
        /// and 1, substrate slip 2 and 3, active 4 and 5, and platform in 6 and 7.
        /// </summary>
        public static readonly BooleanFlagRegisterData Loadport1CassettePresent = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 81u, 0);
        public static readonly BooleanFlagRegisterData Loadport2CassettePresent = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 81u, 1);

        public static readonly BooleanFlagRegisterData Loadport1SubstrateSlip = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 81u, 2);
        public static readonly BooleanFlagRegisterData Loadport2SubstrateSlip = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 81u, 3);

        public static readonly BooleanFlagRegisterData Loadport1Active = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 81u, 4);
        public static readonly BooleanFlagRegisterData Loadport2Active = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 81u, 5);

        public static readonly BooleanFlagRegisterData Loadport1PlatformIn = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 81u, 6);
        public static readonly BooleanFlagRegisterData Loadport2PlatformIn = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 81u, 7);

        /// <summary>
        /// The current slot for each loadport is a whole byte, 82 and 83.
        /// </summary>
        public static readonly RegisterData Loadport1Slot = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 82u);
        public static readonly RegisterData Loadport2Slot = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 83u);

        /// <summary>
        /// Bytes 96 to 99 are whole-byte fields whose names match the Active and MapValid bit
        /// flags. They have their own indexes, separate from bytes 78 and 81 where those flags
        /// live.
        /// </summary>
        public static readonly RegisterData Loadport1ActiveBC = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 96u);
        public static readonly RegisterData Loadport2ActiveBC = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 97u);
        public static readonly RegisterData Loadport1MapValidBC = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 98u);
        public static readonly RegisterData Loadport2MapValidBC = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 99u);

        #endregion

        #region Tracking error
        /// <summary>
        /// Tracking error status is the whole Byte 84.
        /// </summary>
        public static readonly RegisterData TrackingErrorStatus = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 84u);
        #endregion

        #region Transfer load status
        /// <summary>
        /// Transfer load status is the whole Byte 85. ResetLoadStatus is a separate byte at 32.
        /// </summary>
        public static readonly RegisterData TransferLoadStatus = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 85u);
        #endregion

        #region Command / Ack values
        /// <summary>
        /// Command bytes run from 10 to 17: source and destination first, then the loadport
        /// positions, robot service, the per-loadport commands and a general service command.
        /// </summary>
        public static readonly RegisterData TransferSourceCmd = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 10u);
        public static readonly RegisterData TransferDestinationCmd = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 11u);
        public static readonly RegisterData Loadport1PositionCmd = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 12u);
        public static readonly RegisterData Loadport2PositionCmd = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 13u);
        public static readonly RegisterData TransferRobotServiceCmd = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 14u);
        public static readonly RegisterData Loadport1Cmd = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 15u);
        public static readonly RegisterData Loadport2Cmd = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 16u);
        public static readonly RegisterData ServiceCmd = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 17u);

        /// <summary>
        /// Acknowledgement bytes run from 86 to 91. A command's ack must be found by name, not by a
        /// fixed offset: TransferSourceCmd is 10 and TransferSourceAck is 89, while EditMap is 31
        /// and EditMapAck is 91.
        /// </summary>
        public static readonly RegisterData TransferRobotResetAck = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 86u);
        public static readonly RegisterData Loadport1ResetAck = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 87u);
        public static readonly RegisterData Loadport2ResetAck = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 88u);
        public static readonly RegisterData TransferSourceAck = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 89u);
        public static readonly RegisterData TransferDestinationAck = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 90u);
        /// <summary>
        /// AlignmentMode, EditMap and ResetLoadStatus are consecutive bytes 30 to 32.
        /// </summary>
        public static readonly RegisterData AlignmentMode = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 30u);
        public static readonly RegisterData EditMap = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 31u);
        public static readonly RegisterData EditMapAck = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 91u);
        public static readonly RegisterData ResetLoadStatus = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 32u);
        public static readonly RegisterData ModulesFitted = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 39u);
        /// <summary>
        /// Substrate sizes are Bytes 43 and 44, the same indexes given to TransferReady and
        /// Loadport1Ready.
        /// </summary>
        public static readonly RegisterData Loadport1SubstrateSize = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 43u);
        public static readonly RegisterData Loadport2SubstrateSize = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 44u);
        #endregion

        #region Command Status
        /// <summary>
        /// Command-active flags use bits 0 to 2 of Byte 102 for transfer, loadport 1 and loadport
        /// 2. The transfer command result is the next byte, 103.
        /// </summary>
        public static readonly BooleanFlagRegisterData TransferCommandActive = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 102u, 0);
        public static readonly BooleanFlagRegisterData Loadport1CommandActive = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 102u, 1);
        public static readonly BooleanFlagRegisterData Loadport2CommandActive = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 102u, 2);
        public static readonly RegisterData TransferCommandResult = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 103u);
        /// <summary>
        /// TransferServiceAck is Byte 250, far outside the 86 to 91 run used by the other acks.
        /// </summary>
        public static readonly RegisterData TransferServiceAck = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 250u);
        #endregion
    
        #region Mimic transfer robot pose

        /// <summary>
        /// The robot pose readback is the whole Byte 105.
        /// </summary>
        public static readonly RegisterData RobotMimicReadback = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 105u);
        #endregion

        #region Aligner algorithm
        /// <summary>
        /// The retry limit and current retry count are adjacent Bytes 108 and 109, just after the
        /// aligner flags in byte 107.
        /// </summary>
        public static readonly RegisterData MaxAlignerRetries = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 108u);
        public static readonly RegisterData CurrentAlignerRetries = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 109u);

        /// <summary>
        /// Aligner results are Int registers 44 to 46, not the Bytes 44 and 45 used for readiness
        /// and substrate size.
        /// </summary>
        public static readonly RegisterData AlignerAngleResult = new RegisterData(StandardUDPRegisters.UDPRegisterType.Int, 44u);
        public static readonly RegisterData AlignerMagnitudeResult = new RegisterData(StandardUDPRegisters.UDPRegisterType.Int, 45u);
        public static readonly RegisterData AlignerAverageCCD = new RegisterData(StandardUDPRegisters.UDPRegisterType.Int, 46u);

        public static readonly BooleanFlagRegisterData AlignerRetryRequired = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 107u, 0);       // 1 = retry required after last algorithm, 0 = retry not required
        public static readonly BooleanFlagRegisterData AlignerActive = new BooleanFlagRegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 107u, 1);           // 1 = active, 0 = not active
        #endregion

        #region Abort commands

        /// <summary>
        /// AbortCommand is Byte 41, the byte that holds the loadport 1 base-pressure flag.
        /// ArmRequest is Byte 49, the index of TransferGateCmdStatus.
        /// </summary>
        public static readonly RegisterData AbortCommand = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 41u);
        public static readonly RegisterData ArmRequest = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 49u);

        #endregion
    
        #region Abort commands

        /// <summary>
        /// The abort acknowledgement is Byte 110, far from the abort command at 41.
        /// </summary>
        public static readonly RegisterData AbortCommandAck = new RegisterData(StandardUDPRegisters.UDPRegisterType.Byte, 110u);

        #endregion
    }
}
