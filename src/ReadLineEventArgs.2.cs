/*
 * Event data holding a Server and one text line, set only by a constructor internal to the
 * assembly.
 */
using System;

using ZensaLix.ServerControl;

public class ReadLineEventArgs : EventArgs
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

    internal ReadLineEventArgs(Server server, string line)
    {
        _Line = line;
        _Server = server;
    }
}
