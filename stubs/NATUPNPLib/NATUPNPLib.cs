// Stand-in for NATUPNPLib, the interop library of Windows' NAT UPnP COM object (the router's port
// mappings). That COM object exists only on Windows, so here it cannot be created and the
// program reports UPnP as not available. Only the members the program calls (Utils/Upnp.cs).

using System.Collections;

namespace NATUPNPLib
{
    internal interface UPnPNAT
    {
        IStaticPortMappingCollection StaticPortMappingCollection { get; }
    }

    internal interface IStaticPortMappingCollection : IEnumerable
    {
        IStaticPortMapping Add(int externalPort, string protocol, int internalPort, string internalClient, bool enabled, string description);

        void Remove(int externalPort, string protocol);
    }

    internal interface IStaticPortMapping
    {
        int ExternalPort { get; }

        string Protocol { get; }

        string Description { get; }
    }
}
