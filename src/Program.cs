/*
 * Exports the text file named in the first argument to the workbook path in the second, if it
 * exists.
 */
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace RcxExport
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length > 1)
            {
                if (System.IO.File.Exists(args[0]))
                    new RcxExcelExport(args[0], args[1]).Export();
            }

        }
    }
}
