/*
 * Wraps one value of any type as an event payload, set only at construction.
 */
using System;

namespace DRADANIX.Common.UDPComms
{
    public class DataItemChangedEventArgs<T> : EventArgs
    {
        public T Data { get; private set; }

        public DataItemChangedEventArgs(T data)
        {
            Data = data;
        }
    }
}
