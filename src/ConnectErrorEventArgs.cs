/*
 * Event data pairing a Server with one text line, both fixed by the internal constructor and
 * exposed read-only.
 */
using System;

using ZensaLix.ServerControl;

public class ConnectErrorEventArgs : System.EventArgs
{
    private string _Line;
    private Server _Server;

    public string Line
    {
        get { return _Line; }
    }
    public Server Server
    {
        get { return _Server; }
    }

    internal ConnectErrorEventArgs(Server server, string line)
    {
        _Line = line;
        _Server = server;
    }

}
