/*
 * Mirrors a fixed 100-byte register block exchanged with a chamber peer. Setters stage outgoing
 * values in _outBuffer, which Write sends whole, while getters report values taken from the last
 * packet received. Read copies each packet into _inBuffer, compares selected bytes with the
 * previous packet, and raises a per-field event and then OnChanged for what changed.
 * BeforeNextSend and OkToSend form a handshake: a counter goes out in byte 7, and sending waits
 * until the peer echoes it back or a retry count runs out. HandleDisconnect resets the received
 * state to not communicating with the lid open.
 */
namespace DRADANIX.Common.UDPComms
{
    using System;
    using System.IO;

    public class ChamberHandOffRegisters : UDPRegisters
    {
        private const int BufferSize = 100;

        /// <summary>
        /// Starts with the lid closed, so the first packet raises LidStateChanged only if it
        /// reports the lid open; byte 1 is NotCommunicating to match _rslt.
        /// </summary>
        private byte[] _inBuffer = NotCommunicatingBuffer(false);

        private readonly byte[] _outBuffer = new byte[BufferSize];

        /// <summary>
        /// Counts OkToSend calls that found no echo since the last true result.
        /// </summary>
        private int _timeout = 0;
        /// <summary>
        /// Starts at 0, matching byte 7 of the initial received buffer, so OkToSend returns true
        /// before any packet arrives.
        /// </summary>
        private byte _counter;

        private HandOffCommands _cmd;

        private CommandResults _rslt = CommandResults.NotCommunicating;

        private TransferState _tfrMode;

        private bool _transferReady;

        public override void Write(BinaryWriter writer)
        {
            // Sends all 100 outgoing bytes every time; bytes never set stay 0.
            writer.Write(_outBuffer);
        }

        public override void Read(byte[] data)
        {
            // Packets shorter than 100 bytes are dropped, leaving all received state unchanged and
            // raising no events; longer packets contribute only their first 100 bytes.
            if (data.Length < BufferSize) return;

            // The previous packet is kept so that each field's byte can be compared and an event
            // raised only on a change.
            byte[] savedBuffer = this._inBuffer;

            using (MemoryStream stream = new MemoryStream(data))
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    this._inBuffer = reader.ReadBytes(this._inBuffer.Length);
                }
            }
            // Bytes are cast straight to the enums, so a byte with no named member gives an
            // unnamed enum value rather than an error.
            this._cmd = (HandOffCommands)this._inBuffer[0];
			bool changedCmd = (_inBuffer[0] != savedBuffer[0]);
            this._rslt = (CommandResults)this._inBuffer[1];
			bool changedRslt = (_inBuffer[1] != savedBuffer[1]);
            this._tfrMode = (TransferState)this._inBuffer[2];
			bool changedTfrMode = (_inBuffer[2] != savedBuffer[2]);
            this._transferReady = (this._inBuffer[3] == 1);
			bool changedTfrReady = (_inBuffer[3] != savedBuffer[3]);
            this.InEmulationMode = this._inBuffer[5] == 1;
			bool changedEmulation = (_inBuffer[5] != savedBuffer[5]);
			// Byte 6 has no event of its own; its change is folded into changedEmulation so it
			// still raises OnChanged.
			this.ServiceModeLoadHardwareChanged = this._inBuffer[6] == 1;
			changedEmulation = changedEmulation | (_inBuffer[6] != savedBuffer[6]);
            this.LidOpen = this._inBuffer[8] == 1;
            bool changedLid = (_inBuffer[8] != savedBuffer[8]);

			// Events fire only after every field has been updated, so handlers read one consistent
			// packet. Bytes 4, 7 and 9 onward are never compared.
			if (changedCmd && this.CommandChanged != null)
            {
                this.CommandChanged(this, new DataItemChangedEventArgs<HandOffCommands>(this._cmd));
            }
            if (changedRslt && this.CommandResultChanged != null)
            {
                this.CommandResultChanged(this, new DataItemChangedEventArgs<CommandResults>(this._rslt));
            }
            if (changedTfrMode && this.TransferModeChanged != null)
            {
                this.TransferModeChanged(this, new DataItemChangedEventArgs<TransferState>(this._tfrMode));
            }
			
			if (changedTfrReady && this.TransferReadyChanged != null)
            {
                this.TransferReadyChanged(this, new DataItemChangedEventArgs<bool>(this._transferReady));
            }
            
			if (changedLid && this.LidStateChanged != null)
			{
				this.LidStateChanged(this, new DataItemChangedEventArgs<bool>(this.LidOpen));
			}
			if ((changedCmd || changedRslt || changedTfrMode || changedTfrReady || changedEmulation || changedLid) && this.OnChanged != null)
            {
                this.OnChanged(this, System.EventArgs.Empty);
            }
        }

        public override void HandleDisconnect()
        {
            this._cmd = HandOffCommands.DoNothing;
            this._rslt = CommandResults.NotCommunicating;
            this._tfrMode = TransferState.NotOkForTransfer;
            this._transferReady = false;
            this.InEmulationMode = false;
            this.ServiceModeLoadHardwareChanged = false;
            this.LidOpen = true;
            // The next packet is compared with this reset state, so what it changes raises events.
            this._inBuffer = NotCommunicatingBuffer(true);
        }

        /// <summary>
        /// The received bytes that match the state before the first packet (lid closed) or after a
        /// disconnect (lid open): result NotCommunicating, everything else zero.
        /// </summary>
        private static byte[] NotCommunicatingBuffer(bool lidOpen)
        {
            byte[] buffer = new byte[BufferSize];
            buffer[1] = (byte)CommandResults.NotCommunicating;
            buffer[8] = (byte)(lidOpen ? 1 : 0);
            return buffer;
        }

        /// <summary>
        /// The setter writes outgoing byte 0, but the getter returns the command the peer sent, so
        /// reading back after a set does not show the value just set.
        /// </summary>
        public HandOffCommands Command
        {
            get
            {
                return this._cmd;
            }
            set
            {
                this._outBuffer[0] = (byte)value;
            }
        }

        /// <summary>
        /// Reads received byte 1, the same byte as CommandResult: 1 means closed and any other
        /// value means open. The setter writes outgoing byte 1 (0 open, 1 closed), which the
        /// CommandResult setter also writes, so whichever is set last is sent.
        /// </summary>
        public bool SlitValveOpen
        {
            get
            {
                return this._inBuffer[1] == 1 ? false : true;
            }
            set
            {
                this._outBuffer[1] = (byte)(value ? 0 : 1);
            }
        }

        /// <summary>
        /// Returns true if the other side finish processing last message
        /// </summary>
        /// <returns></returns>
        public override bool OkToSend()
        {
            bool result = false;

            // The peer has echoed the counter from the last BeforeNextSend.
            if (this._inBuffer[7] == this._counter)
            {
                result = true;
            }
            else
            {
                // The post-increment compares the old count, so from 0 the first 21 mismatched
                // calls return false and the 22nd returns true.
                if (this._timeout++ > 20) result = true;
            }
            // The count resets on any true result, whether from an echo or from running out of
            // retries.
            if (result) this._timeout = 0;
            return result;
        }

        /// <summary>
        /// Allows registers to do some finish work after took it from buffer to send
        /// and before this packet is assigned a buffer for writing
        /// </summary>
        public override void BeforeNextSend()
        {
            // The counter cycles 0 to 199 and then wraps to 0. It goes out in byte 7 for the peer
            // to echo.
            this._counter = (byte)((this._counter + 1) % 200);
            // Until the peer echoes this value in received byte 7, OkToSend returns false for up
            // to 21 calls.
            this._outBuffer[7] = this._counter;
        }

        public CommandResults CommandResult
        {
            get
            {
                return this._rslt;
            }
            set
            {
                this._outBuffer[1] = (byte)value;
            }
        }

        public TransferState TransferMode
        {
            get
            {
                return this._tfrMode;
            }
            set
            {
                this._outBuffer[2] = (byte)value;
            }
        }

        public bool TransferReady
        {
            get
            {
                return this._transferReady;
            }
            set
            {
                this._outBuffer[3] = (byte)(value ? 1 : 0);
            }
        }

        /// <summary>
        /// Write-only: true sends 2 and false sends 1; byte 4 stays 0 until first set.
        /// </summary>
        public bool SubstrateLoaded
        {
            set
            {
                this._outBuffer[4] = (byte)(value ? 2 : 1);
            }
        }

        /// <summary>
        /// Taken from received byte 5 (1 means true) and cleared by HandleDisconnect.
        /// </summary>
        public bool InEmulationMode { get; private set; }

        /// <summary>
        /// Taken from received byte 6 (1 means true); it has no dedicated event.
        /// </summary>
        public bool ServiceModeLoadHardwareChanged { get; private set; }

        /// <summary>
        /// Taken from received byte 8 (1 means open); HandleDisconnect sets it to true.
        /// </summary>
        public bool LidOpen { get; private set; }

		public event EventHandler<DataItemChangedEventArgs<HandOffCommands>> CommandChanged;
        public event EventHandler<DataItemChangedEventArgs<CommandResults>> CommandResultChanged;
        public event EventHandler<DataItemChangedEventArgs<TransferState>> TransferModeChanged;
        public event EventHandler<DataItemChangedEventArgs<bool>> TransferReadyChanged;
        public event EventHandler<DataItemChangedEventArgs<bool>> LidStateChanged;
        /// <summary>
        /// Raised once, after the field events, when any compared byte changed, including bytes 5
        /// and 6, which have no event of their own.
        /// </summary>
        public event EventHandler OnChanged;

        public enum CommandResults
        {
            Nothing,
            Pending,
            Success,
            FailureClampTimeout,
            FailureLiftDownTimeout,
            FailureUnclampTimeout,
            FailureLiftUpTimeout,
            FailureHeliumNotLow,
            FailureMovingMotors,
            NotCommunicating
        }

        /// <summary>
        /// Cast from received byte 0; Reset is 99, outside the run 0 to 4.
        /// </summary>
        public enum HandOffCommands
        {
            DoNothing = 0,
            Reset = 99,
            Unclamp = 1,
            UnclampLiftSubstrate = 2,
            LowerSubstrate = 3,
            LowerSubstrateClamp = 4
        }
    }
}
