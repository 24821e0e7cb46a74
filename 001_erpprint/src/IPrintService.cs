/*
 * Contract for sending a document stream, with its file name, to printing.
 */
using System.IO;

namespace PDFPrintingSample
{
    interface IPrintService
    {
        void Print(Stream inputStream, string fileName);
    }
}
