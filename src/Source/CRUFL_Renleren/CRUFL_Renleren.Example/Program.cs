namespace CRUFL_Renleren.Example
{
    using System;

    /// <summary>
    /// Stand-in for Crystal Reports, the host of the UFL: creates the class and calls one function.
    /// Usage: Int2of5 DATA HEIGHT SCALE, or QRCode DATA SIZE MARGIN
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            IBarCode barCode = new BarCode();

            try
            {
                // Both numbers are parsed before the function name is checked, so too few
                // arguments or a non-number throws here and ends with exit code 1.
                int first = int.Parse(args[2]);
                int second = int.Parse(args[3]);

                Console.WriteLine(
                    args[0] == "Int2of5" ? barCode.Int2of5(args[1], first, second)
                    : args[0] == "QRCode" ? barCode.QRCode(args[1], first, second)
                    : throw new ArgumentException("Unknown function: " + args[0]));

                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
