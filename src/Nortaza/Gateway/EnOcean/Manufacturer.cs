namespace Nortaza.Gateway.EnOcean
{
    /// <summary>
    /// EnOcean manufacturer IDs (11 bits). None and NotAvailable lie outside that range: the
    /// gateway reports them for no device and for a telegram without a manufacturer ID.
    /// </summary>
    public enum Manufacturer
    {
        Peha = 0x001,
        Thermokon = 0x002,
        Servodan = 0x003,
        EchoflexSolutions = 0x004,
        Omnio = 0x005,
        Hardmeier = 0x006,
        Regulvar = 0x007,
        AdHocElectronics = 0x008,
        DistechControls = 0x009,
        KiebackPeter = 0x00A,
        EnOcean = 0x00B,
        MultiUser = 0x7FF,
        NotAvailable = 0xFFFE,
        None = 0xFFFF,
    }
}
