/*
 * Dual COM interface through which COM clients call the barcode generator; each method returns the
 * path of the generated image file.
 */
namespace CRUFL_Renleren
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// IBarCode interface for BarCode class
    /// </summary>
    [ComVisible(true)]
    [Guid("9512186A-47B5-4F82-8A6E-A5473F14C3E9")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IBarCode
    {
        string Int2of5(string data, int height, int scale);
        string QRCode(string data, int size, int margin);
    }
}
