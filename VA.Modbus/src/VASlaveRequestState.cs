/*
 * Five request states with fixed values, None (0) through Completed (4).
 */
namespace PRINENOR.Modbus
{
    public enum VASlaveRequestState
    {
        None = 0,
        Ready = 1,
        Send = 2,
        Receive = 3,
        Completed = 4

    }
}
