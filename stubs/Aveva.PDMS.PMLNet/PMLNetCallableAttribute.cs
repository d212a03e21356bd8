// Stands in for AVEVA's PML.NET assembly, which comes with the CAD system (PDMS/E3D): marks what PML may call.
namespace Aveva.PDMS.PMLNet
{
    public class PMLNetCallableAttribute : System.Attribute
    {
    }
}
