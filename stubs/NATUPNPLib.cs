// Stand-in for NATUPNPLib, the Windows NAT UPnP COM type library that fronts the router's
// port-mapping table. There is no router here: the table is kept in memory, one for the whole
// process as one router would be, and each mapping added or removed is printed to the console.
using System;
using System.Collections;

namespace NATUPNPLib
{
    /// <summary>
    /// Always gives the one process-wide table; the real NATUPNPLib gives null when no UPnP router
    /// answers.
    /// </summary>
    public interface UPnPNAT
    {
        IStaticPortMappingCollection StaticPortMappingCollection { get; }
    }

    public interface IStaticPortMappingCollection : IEnumerable
    {
        int Count { get; }
        IStaticPortMapping Add(int externalPort, string protocol, int internalPort, string internalClient, bool enabled, string description);
        void Remove(int externalPort, string protocol);
    }

    public interface IStaticPortMapping
    {
        int ExternalPort { get; }
        string Protocol { get; }
        string InternalClient { get; }
        string ExternalIPAddress { get; }
    }

    public class UPnPNATClass : UPnPNAT
    {
        static readonly StaticPortMappingTable myTable = new StaticPortMappingTable();

        public IStaticPortMappingCollection StaticPortMappingCollection
        {
            get { return myTable; }
        }
    }

    class StaticPortMapping : IStaticPortMapping
    {
        public int ExternalPort { get; set; }
        public string Protocol { get; set; }
        public int InternalPort;
        public string InternalClient { get; set; }
        public bool Enabled;
        public string Description;

        // The router reports no outside address.
        public string ExternalIPAddress
        {
            // A fixed text, where the real mapping reports the address the router has outside.
            get { return "(null)"; }
        }

        public override string ToString()
        {
            return ExternalPort + " " + Protocol + " -> " + InternalClient + ":" + InternalPort + " enabled=" + Enabled + " (" + Description + ")";
        }
    }

    class StaticPortMappingTable : IStaticPortMappingCollection
    {
        ArrayList myMappings = new ArrayList();

        public int Count
        {
            get { lock (myMappings) return myMappings.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            lock (myMappings) return myMappings.ToArray().GetEnumerator();
        }

        public IStaticPortMapping Add(int externalPort, string protocol, int internalPort, string internalClient, bool enabled, string description)
        {
            StaticPortMapping map = new StaticPortMapping();
            map.ExternalPort = externalPort;
            map.Protocol = protocol;
            map.InternalPort = internalPort;
            map.InternalClient = internalClient;
            map.Enabled = enabled;
            map.Description = description;
            lock (myMappings)
            {
                // A router keys its table by external port and protocol, so a second add replaces.
                StaticPortMapping old = find(externalPort, protocol);
                if (old != null)
                    myMappings.Remove(old);
                myMappings.Add(map);
            }
            // Each change is printed to the console, which the real COM library does not do.
            Console.WriteLine("UPnP port mapping added: " + map);
            return map;
        }

        public void Remove(int externalPort, string protocol)
        {
            StaticPortMapping map;
            lock (myMappings)
            {
                map = find(externalPort, protocol);
                if (map == null)
                    throw new ArgumentException("No such port mapping: " + externalPort + " " + protocol);
                myMappings.Remove(map);
            }
            Console.WriteLine("UPnP port mapping removed: " + map);
        }

        StaticPortMapping find(int externalPort, string protocol)
        {
            foreach (StaticPortMapping map in myMappings)
            {
                if (map.ExternalPort == externalPort && string.Equals(map.Protocol, protocol, StringComparison.OrdinalIgnoreCase))
                    return map;
            }
            return null;
        }
    }
}
