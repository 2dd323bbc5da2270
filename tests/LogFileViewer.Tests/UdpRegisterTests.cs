/*
 * Tests for ChamberHandOffRegisters, which decodes a 100-byte incoming packet into handoff fields
 * and encodes staged values into an outgoing packet. Read is expected to raise one change event
 * per field that differs from the last packet, then OnChanged once, and to ignore packets that are
 * too short. The tests also cover the send handshake, where BeforeNextSend bumps a counter and
 * OkToSend waits for the peer to echo it. They also check that HandleDisconnect restores the
 * defaults, so the next packet reports every field again.
 */
using System.Collections.Generic;
using System.IO;
using DRADANIX.Common.UDPComms;
using Xunit;

namespace LogFileViewer.Tests
{
    public class UdpRegisterTests
    {
        /// <summary>
        /// Returns a zero-filled 100-byte buffer with the given bytes at the front, so Packet(1, 2)
        /// gives 1, 2 followed by 98 zeros.
        /// </summary>
        private static byte[] Packet(params byte[] head)
        {
            var data = new byte[100];
            head.CopyTo(data, 0);
            return data;
        }

        /// <summary>
        /// An all-zero packet with one position set, used to show which register a single byte
        /// drives.
        /// </summary>
        private static byte[] PacketWith(int index, byte value)
        {
            var data = Packet();
            data[index] = value;
            return data;
        }

        /// <summary>
        /// Logs each event name as it fires into one shared list, so tests can check both the order
        /// and the count. The handlers stay attached for the life of the registers object.
        /// </summary>
        private static List<string> Record(ChamberHandOffRegisters registers)
        {
            var events = new List<string>();
            registers.CommandChanged += (s, e) => events.Add("Command");
            registers.CommandResultChanged += (s, e) => events.Add("Result");
            registers.TransferModeChanged += (s, e) => events.Add("Mode");
            registers.TransferReadyChanged += (s, e) => events.Add("Ready");
            registers.LidStateChanged += (s, e) => events.Add("Lid");
            registers.OnChanged += (s, e) => events.Add("Changed");
            return events;
        }

        [Fact]
        public void Read_SetsFieldsFromThePacket()
        {
            var registers = new ChamberHandOffRegisters();
            var events = Record(registers);

            // Byte 0 (1) is Unclamp, byte 1 (2) is Success and byte 2 (1) is OkForTransfer. Byte 3
            // sets TransferReady, bytes 5 and 6 set the two mode flags, and byte 8 sets LidOpen.
            // Bytes 4 and 7 stay zero.
            registers.Read(Packet(1, 2, 1, 1, 0, 1, 1, 0, 1));

            Assert.Equal(ChamberHandOffRegisters.HandOffCommands.Unclamp, registers.Command);
            Assert.Equal(ChamberHandOffRegisters.CommandResults.Success, registers.CommandResult);
            Assert.Equal(TransferState.OkForTransfer, registers.TransferMode);
            Assert.True(registers.TransferReady && registers.InEmulationMode && registers.ServiceModeLoadHardwareChanged && registers.LidOpen);
            // Field events fire in byte order, and OnChanged comes last and only once per Read.
            Assert.Equal(new[] { "Command", "Result", "Mode", "Ready", "Lid", "Changed" }, events);
        }

        [Theory]
        [InlineData(0, "Command,Changed")]
        [InlineData(1, "Result,Changed")]
        [InlineData(2, "Mode,Changed")]
        [InlineData(3, "Ready,Changed")]
        [InlineData(5, "Changed")]
        [InlineData(6, "Changed")]
        [InlineData(8, "Lid,Changed")]
        [InlineData(4, "")]
        [InlineData(7, "")]
        public void Read_RaisesEventsOnceForTheChangedByteOnly(int index, string expected)
        {
            var registers = new ChamberHandOffRegisters();
            var events = Record(registers);
            // A zero packet matches every default except CommandResult, so it settles the state
            // before the byte under test is changed.
            registers.Read(Packet());
            // The first packet's result, Nothing, replaces NotCommunicating.
            Assert.Equal("Result,Changed", string.Join(",", events));
            events.Clear();

            // The second identical Read must raise nothing, so each expectation lists a single
            // round of events. Index 7 holds the counter echo and raises no event.
            registers.Read(PacketWith(index, 1));
            registers.Read(PacketWith(index, 1));

            Assert.Equal(expected, string.Join(",", events));
        }

        [Fact]
        public void Read_DropsAShortPacket()
        {
            var registers = new ChamberHandOffRegisters();
            var events = Record(registers);

            // A four-byte packet is rejected whole, and no field is partly updated.
            registers.Read(new byte[] { 1, 2, 1, 1 });

            Assert.Empty(events);
            Assert.Equal(ChamberHandOffRegisters.HandOffCommands.DoNothing, registers.Command);
            Assert.Equal(ChamberHandOffRegisters.CommandResults.NotCommunicating, registers.CommandResult);
        }

        [Fact]
        public void Write_SendsWhatTheSettersStaged()
        {
            // Setters stage outgoing values without touching what the getters report.
            var registers = new ChamberHandOffRegisters
                                {
                                    Command = ChamberHandOffRegisters.HandOffCommands.LowerSubstrate,
                                    CommandResult = ChamberHandOffRegisters.CommandResults.Success,
                                    SlitValveOpen = false,
                                    TransferMode = TransferState.OkForTransfer,
                                    TransferReady = true,
                                    SubstrateLoaded = true
                                };
            var stream = new MemoryStream();

            registers.Write(new BinaryWriter(stream));

            // Success reads as 2 at byte 1 but is written here as 1, so the outgoing layout can't
            // be built by mirroring Read. Byte 7 is 0 because BeforeNextSend was not called.
            Assert.Equal(Packet(3, 1, 1, 1, 2, 0), stream.ToArray());
            // The getter still gives the peer's command, not the staged one.
            Assert.Equal(ChamberHandOffRegisters.HandOffCommands.DoNothing, registers.Command);
        }

        [Fact]
        public void OkToSend_WaitsForTheCounterEchoAndGivesWayOnThe22ndCall()
        {
            var registers = new ChamberHandOffRegisters();
            // One BeforeNextSend makes the counter 1, which Write puts at byte 7.
            registers.BeforeNextSend();
            var stream = new MemoryStream();
            registers.Write(new BinaryWriter(stream));
            Assert.Equal(1, stream.ToArray()[7]);

            // With no echo, OkToSend refuses 21 times and then lets one send through. The wait
            // restarts after each give-way, so the pattern repeats.
            for (int round = 0; round < 2; round++)
            {
                for (int i = 0; i < 21; i++) Assert.False(registers.OkToSend());
                Assert.True(registers.OkToSend());
            }
            // The peer echoing 1 at byte 7 matches the counter, and sending is allowed at once.
            registers.Read(PacketWith(7, 1));
            Assert.True(registers.OkToSend());
        }

        [Theory]
        [InlineData(200, 0, true)]
        [InlineData(201, 1, true)]
        [InlineData(200, 200, false)]
        public void BeforeNextSend_CountsTo199AndWraps(int sends, byte echo, bool ok)
        {
            // The counter runs 1 to 199 and then wraps, so 200 calls give 0 and 201 give 1. An
            // echo of 200 can never match.
            var registers = new ChamberHandOffRegisters();
            for (int i = 0; i < sends; i++) registers.BeforeNextSend();

            registers.Read(PacketWith(7, echo));

            Assert.Equal(ok, registers.OkToSend());
        }

        [Fact]
        public void HandleDisconnect_ResetsToTheSafeState()
        {
            var registers = new ChamberHandOffRegisters();
            // Non-default values are loaded first so that the reset is visible.
            registers.Read(Packet(1, 2, 1, 1, 0, 1, 1, 0, 0));

            registers.HandleDisconnect();

            Assert.Equal(ChamberHandOffRegisters.HandOffCommands.DoNothing, registers.Command);
            Assert.Equal(ChamberHandOffRegisters.CommandResults.NotCommunicating, registers.CommandResult);
            Assert.Equal(TransferState.NotOkForTransfer, registers.TransferMode);
            Assert.False(registers.TransferReady || registers.InEmulationMode || registers.ServiceModeLoadHardwareChanged);
            // After a disconnect the lid counts as open.
            Assert.True(registers.LidOpen);

            // The same packet after a reconnect reports every value again.
            var events = Record(registers);
            // The reset put the defaults back, so every field differs again. Lid fires with byte 8
            // at 0 because the reset left LidOpen true.
            registers.Read(Packet(1, 2, 1, 1, 0, 1, 1, 0, 0));
            Assert.Equal(new[] { "Command", "Result", "Mode", "Ready", "Lid", "Changed" }, events);
        }
    }
}
