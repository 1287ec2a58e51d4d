using System;
using System.IO;
using System.Linq;

namespace Nortaza.Gateway.IO
{
    /// <summary>
    /// Sends Modbus PDUs (function code and data, no address or checksum) through IDevice.WriteRead,
    /// one request per exchange, and splits long reads and writes so that neither the request nor
    /// the response passes the device's 64 bytes.
    /// </summary>
    public class DeviceModbusMaster : IModbusMaster
    {
        private const int MaxPacket = 64;
        /// <summary>Response: function code, byte count and two bytes per register.</summary>
        private const int MaxReadCount = (MaxPacket - 2) / 2;
        /// <summary>Request: function code, address, quantity, byte count and two bytes per register.</summary>
        private const int MaxWriteCount = (MaxPacket - 6) / 2;

        private readonly IDevice device;

        public DeviceModbusMaster(IDevice device)
        {
            this.device = device ?? throw new ArgumentNullException(nameof(device));
        }

        public ushort[] Send03(ushort startAddress, ushort numberOfPoints)
        {
            var result = new ushort[numberOfPoints];
            for (int done = 0; done < numberOfPoints; done += MaxReadCount)
            {
                int count = Math.Min(MaxReadCount, numberOfPoints - done);
                byte[] response = Exchange(Request(3, startAddress + done, count), 2 + 2 * count);
                if (response[1] != 2 * count)
                    throw new IOException($"The gateway answered {response[1]} bytes instead of {2 * count}.");
                for (int i = 0; i < count; i++)
                    result[done + i] = (ushort)(response[2 + 2 * i] << 8 | response[3 + 2 * i]);
            }
            return result;
        }

        public void Send06(ushort registerAddress, ushort data)
        {
            Exchange(Request(6, registerAddress, data), 5);
        }

        public void Send16(ushort startAddress, ushort[] data)
        {
            for (int done = 0; done < data.Length; done += MaxWriteCount)
            {
                int count = Math.Min(MaxWriteCount, data.Length - done);
                var values = data.Skip(done).Take(count).SelectMany(v => new[] { (byte)(v >> 8), (byte)v });
                byte[] request = Request(16, startAddress + done, count).Concat(new[] { (byte)(2 * count) }).Concat(values).ToArray();
                Exchange(request, 5);
            }
        }

        private static byte[] Request(byte function, int address, int value)
        {
            return new[] { function, (byte)(address >> 8), (byte)address, (byte)(value >> 8), (byte)value };
        }

        /// <summary>
        /// Checks that the response echoes the function code and is long enough; an exception
        /// response (function code + 0x80) throws with its exception code.
        /// </summary>
        private byte[] Exchange(byte[] request, int minLength)
        {
            byte[] response = device.WriteRead(request) ?? new byte[0];
            if (response.Length >= 2 && response[0] == (request[0] | 0x80))
                throw new IOException($"The gateway refused function {request[0]} with exception code {response[1]}.");
            if (response.Length < minLength || response[0] != request[0])
                throw new IOException($"The gateway gave no valid answer to function {request[0]}.");
            return response;
        }
    }
}
