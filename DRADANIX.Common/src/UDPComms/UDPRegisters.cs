/*
 * Base for register banks exchanged with a machine over UDP. Derived classes decode incoming data
 * in Read, serialise their registers in Write and react to a lost link in HandleDisconnect.
 * Initialise stores the local and remote addresses and builds the send and receive end points on
 * one address with two ports. Get and Set give bounds-checked access to register arrays under a
 * lock on the instance, so all accessors share one lock; Set calls the RegisterOverride hook when
 * forwarding is on.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;

// ReSharper disable CheckNamespace
namespace DRADANIX.Common.UDPComms
//ReSharper restore CheckNamespace
{
    public abstract class UDPRegisters
    {
        // ReSharper disable InconsistentNaming
        private IPAddress _uiClientAddress; // The local address to the UI client.
        private IPAddress _machineAddress; // The address to the machine we are speaking to.
        private IPEndPoint _destination; // The UDP destination part of the end-point tuple.
        private IPEndPoint _source; // The UDP source address for receiving data.
        // ReSharper restore InconsistentNaming

        // Some derived classes may require different byte swapping.
        private bool _changeByteOrder;

        // The comms register class can be asked to forward requests onto another machine on.

        private bool _isForwardedOn;

        public abstract void Read(byte[] data);
        public abstract void Write(BinaryWriter writer);
        public abstract void HandleDisconnect();

        public IPAddress LocalAddress
        {
            get { return _uiClientAddress; }
            private set { _uiClientAddress = value; }
        }

        public IPAddress RemoteAddress
        {
            get { return _machineAddress; }
            private set { _machineAddress = value; }
        }

        public IPEndPoint SendDestination
        {
            get { return _destination; }
            private set { _destination = value; }
        }

        public IPEndPoint ReceiveSource
        {
            get { return _source; }
            private set { _source = value; }
        }

        public bool ChangeByteOrder
        {
            get { return _changeByteOrder; }
            set { _changeByteOrder = value; }
        }

        protected UDPRegisters()
        {
            ChangeByteOrder = false;
        }

        public bool IsForwardedOn
        {
            get { return _isForwardedOn; }
            set { _isForwardedOn = value; }
        }

        public void Initialise(IPAddress local, IPAddress remote, IPAddress address, 
            int remoteSend, int remoteReceive)
        {
            LocalAddress = local;
            RemoteAddress = remote;
            // Both end points use the address argument, not remote; remote is only stored in
            // RemoteAddress.
            SendDestination = new IPEndPoint(address, remoteSend);
            ReceiveSource = new IPEndPoint(address, remoteReceive);
        }

        /// <summary>
        /// OkToSend and BeforeNextSend are hooks: by default every send is allowed and nothing runs
        /// before it.
        /// </summary>
        public virtual bool OkToSend()
        {
            return true;
        }

        public virtual void BeforeNextSend()
        {
        }

        protected T Get<T>(uint address, T[] items)
        {
            // An out-of-range address returns default(T), for example 0 for a numeric array,
            // instead of throwing; this check is made outside the lock.
            if (address >= items.Length) return default(T);

            bool lockAcquired = false;

            try
            {
                // The ref overload sets lockAcquired only once the lock is held, so finally
                // releases only a lock this call took.
                Monitor.Enter(this, ref lockAcquired);
                return items[address];
            }
            finally
            {
                if (lockAcquired) Monitor.Exit(this);
            }
        }

        protected void Set<T>(uint address, T[] items, T value)
        {
            // Out-of-range writes are ignored without error.
            if (address >= items.Length) return;

            bool lockAcquired = false;

            try
            {
                Monitor.Enter(this, ref lockAcquired);
                // The hook runs before the new value is stored, so it still sees the old value at
                // items[address].
                if (IsForwardedOn) RegisterOverride(address, items);
                items[address] = value;
            }
            finally
            {
                if (lockAcquired) Monitor.Exit(this);
            }
        }

        protected virtual void RegisterOverride<T>(UInt32 address, T[] items)
        {
        }

        protected void WriteShorts(BinaryWriter w, short[] data)
        {
            Byte[] tmp = new Byte[data.Length * 2];
            // BlockCopy copies the values' bytes in the host's native order, so three shorts
            // become six bytes; ChangeByteOrder is not applied here.
            Buffer.BlockCopy(data, 0, tmp, 0, tmp.Length);
            w.Write(tmp);
        }

        protected void ReadShorts(BinaryReader r, short[] data)
        {
            Byte[] tmp = r.ReadBytes(data.Length * 2);
            // Copying tmp.Length bytes means that if the stream ends early, only the bytes read
            // are filled and the rest of data keeps its old values.
            Buffer.BlockCopy(tmp, 0, data, 0, tmp.Length);
        }

        protected void WriteInts(BinaryWriter w, Int32[] data)
        {
            Byte[] tmp = new Byte[data.Length * 4];
            Buffer.BlockCopy(data, 0, tmp, 0, tmp.Length);
            w.Write(tmp);
        }

        protected void ReadInts(BinaryReader r, Int32[] data)
        {
            Byte[] tmp = r.ReadBytes(data.Length * 4);
            Buffer.BlockCopy(tmp, 0, data, 0, tmp.Length);
        }
    }
}
