// The host's part, as Outlook plays it: it creates the Outlook stand-in and the add-in, loads it,
// shows the explorer until it is closed, then unloads the add-in. An exception thrown by the
// add-in is written to the console, and the host goes on.
using System;
using Extensibility;

static class Program
{
    [STAThread]
    static void Main()
    {
        Outlook.Application application = new Outlook.Application();
        GarsaNix.Connect addIn = new GarsaNix.Connect();
        Array custom = new object[0];
        Call(() => addIn.OnConnection(application, ext_ConnectMode.ext_cm_Startup, addIn, ref custom));
        Call(() => addIn.OnStartupComplete(ref custom));
        application.Run();
        Call(() => addIn.OnBeginShutdown(ref custom));
        Call(() => addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom));
    }

    static void Call(Action step)
    {
        try
        {
            step();
        }
        catch (Exception e)
        {
            Console.WriteLine("The add-in failed: " + e);
        }
    }
}
