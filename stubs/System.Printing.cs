// Stand-in for the System.Printing assembly, which Mono lacks: Mono refuses to load
// ReceiptPrinter because of its PrintServer field. Built by stubs/start with mcs into the
// program's folder, for runs here only; the build keeps the real reference.
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Printing
{
    public class PrintServer
    {
    }
}
