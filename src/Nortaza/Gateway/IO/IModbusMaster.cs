namespace Nortaza.Gateway.IO
{
    /// <summary>
    /// Reads and writes the holding registers of a Modbus slave.
    /// </summary>
    public interface IModbusMaster
    {
        /// <summary>Function 3: reads numberOfPoints holding registers from startAddress on.</summary>
        ushort[] Send03(ushort startAddress, ushort numberOfPoints);

        /// <summary>Function 6: writes one holding register.</summary>
        void Send06(ushort registerAddress, ushort data);

        /// <summary>Function 16: writes consecutive holding registers from startAddress on.</summary>
        void Send16(ushort startAddress, ushort[] data);
    }
}
