// Stand-in for the Extensibility interface through which an Office host loads a COM add-in:
// IDTExtensibility2 and its two enums, with the members GarsaNix.Connect implements and the
// example host passes. Not the host's own assembly.
using System;

namespace Extensibility
{
    public enum ext_ConnectMode
    {
        ext_cm_Startup
    }

    public enum ext_DisconnectMode
    {
        ext_dm_HostShutdown
    }

    public interface IDTExtensibility2
    {
        void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom);
        void OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom);
        void OnAddInsUpdate(ref Array custom);
        void OnStartupComplete(ref Array custom);
        void OnBeginShutdown(ref Array custom);
    }
}
