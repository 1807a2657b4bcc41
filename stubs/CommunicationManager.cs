// Stand-in for the PCComm library's CommunicationManager, which is not to be had here.
// InverterDataReader only declares a field of it, so the class is empty.
namespace PCComm
{
    public class CommunicationManager
    {
    }
}
