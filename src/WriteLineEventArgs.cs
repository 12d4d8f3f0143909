/*
 * Event data exposing a Server and a text line through getters only, and only the internal
 * constructor sets them.
 */
using System;

using ZensaLix.ServerControl;

public class WriteLineEventArgs : System.EventArgs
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

    internal WriteLineEventArgs(Server server, string line)
    {
        _Line = line;
        _Server = server;
    }
}
