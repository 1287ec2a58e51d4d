namespace Nortaza.Gateway.IO
{
    /// <summary>
    /// A link to a gateway that exchanges one request for one response, each of at most 64 bytes.
    /// </summary>
    public interface IDevice
    {
        byte[] WriteRead(byte[] data);
    }
}
