/*
 * Enum of console, remote, session and power-source change messages with explicit values: 1 to 9
 * for the session group, 101 and 102 for switches between AC and DC power.
 */
namespace IEWebSiteLogon
{
    public enum WindowsSessionChangeMessages
    {
        MSG_WTS_CONSOLE_CONNECT = 1,

        MSG_WTS_CONSOLE_DISCONNECT = 2,

        MSG_WTS_REMOTE_CONNECT = 3,

        MSG_WTS_REMOTE_DISCONNECT = 4,

        MSG_WTS_SESSION_LOGON = 5,

        MSG_WTS_SESSION_LOGOFF = 6,

        MSG_WTS_SESSION_LOCK = 7,

        MSG_WTS_SESSION_UNLOCK = 8,

        MSG_WTS_SESSION_REMOTE_CONTROL = 9,

        MSG_WTS_POWER_AC_TO_DC = 101,

        MSG_WTS_POWER_DC_TO_AC = 102
    }
}
