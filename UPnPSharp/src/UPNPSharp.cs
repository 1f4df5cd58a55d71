using System;
using System.Net;
using System.IO;
using NATUPNPLib;

namespace UPnPSharp
{
    public class UPnPSharpMap
    {
        string pName; // port map name
        string proto;  // communication protocol
        string iIP; // internal IP (private ex. 192.168.1.3)
        string eIP; // external IP (actualy your public ip, or NATs ip)
        bool state; // enabled or not
        int iport; // internal port number
        int eport; // external port number

        public UPnPSharpMap(string internalIP, int internalPort, string externalIP, int externalPort, string protocol, bool enabled, string programName)
        {
            iIP = internalIP;
            iport = internalPort;
            eIP = externalIP;
            eport = externalPort;
            proto = protocol;
            state = enabled;
            pName = programName;
        }

        public string getinternalIP()
        {
            return iIP;
        }

        public int getInternalPort()
        {
            return iport;
        }

        public string getExternalIP()
        {
            return eIP;
        }

        public int getExternalPort()
        {
            return eport;
        }

        public string getProtocol()
        {
            return proto;
        }

        public bool getState()
        {
            return state;
        }

        public string programName()
        {
            return pName;
        }

    }

    public class UPnPSharp
    {
        UPnPNAT uNat;
        UPnPSharpMap cMap = null;
        UPnPSharpMap[] rangeMap = null;

        public UPnPSharp(int internalPort, int externalPort, string protocol, bool enabled, string programName)
        {
            try
            {
                // create new UPnPNATClass coclass to explore UPnP network
                uNat = new UPnPNATClass();
                //check to see if the StaticPortMappingCollection isn't empty 
                if (uNat.StaticPortMappingCollection == null)
                {
                    Console.WriteLine("No UPNP device found");
                    // Setting uNat to null makes every Add/Remove call print a message instead of
                    // touching the router.
                    uNat = null;
                }
                else
                {
                    // The address lookups run after uNat is set, so they can read existing router
                    // entries before falling back to the host and web lookups.
                    cMap = new UPnPSharpMap(UpnpGetInternalIP(), internalPort, UpnpGetExternalIP(), externalPort, protocol, enabled, programName);
                }
            }
            catch
            {
                // Treated as no router, as above.
                uNat = null;
            }
        }

        public UPnPSharp(string protocol, int startPort, int endPort, bool enabled, string programName)
        {
            try
            {
                // create new UPnPNATClass coclass to explore UPnP network
                uNat = new UPnPNATClass();
                //check to see if the StaticPortMappingCollection isn't empty 
                if (uNat.StaticPortMappingCollection == null)
                {
                    Console.WriteLine("No UPNP device found");
                    uNat = null;
                }
                else
                {
                    // sort port range low to high.
                    int[] port = new int[] { startPort, endPort };
                    // Swapping lets callers pass the ends in either order; with 5000 and 4990 the
                    // range becomes 4990..5000.
                    if (port[0] > port[1])
                    {
                        int temp = port[0];
                        port[0] = port[1];
                        port[1] = temp;
                    }
                    // determine the length of the port range.
                    int length = port[1] - port[0];
                    // grab external and internal ip's
                    string iip = UpnpGetInternalIP();
                    // The addresses are looked up once and shared by every entry in the range
                    // instead of once per port.
                    string eip = UpnpGetExternalIP();
                    // create rangeMap array and populate it with UPnPSharpMap entries
                    rangeMap = new UPnPSharpMap[length + 1];
                    for (int i = 0; i < length + 1; i++)
                    {
                        // Each entry uses the same port number inside and outside the router.
                        rangeMap[i] = new UPnPSharpMap(iip, port[0] + i, eip, port[0] + i, protocol, enabled, programName);
                    }
                }
            }
            catch
            {
                uNat = null;
            }
        }

        // grab internal ip from first non "(null)" entry in upnp collection that is an address of this host
        // if fail grab internal ip from method
        private string UpnpGetInternalIP()
        {
            IStaticPortMappingCollection coll;
            try
            {
                // check to see if instance is not "null"
                if (uNat != null)
                {
                    // grab static port mapping collection
                    coll = uNat.StaticPortMappingCollection;
                    // check to see if collection has entries
                    if (coll.Count > 0)
                    {
                        // this host's addresses, looked up once for all entries
                        IPAddress[] mine = Dns.GetHostAddresses(Dns.GetHostName());
                        // step through collection entries
                        foreach (IStaticPortMapping port_map in coll)
                        {
                            // check for non "(null)" value
                            // strange but (null) has spaces
                            // another machine's entry holds that machine's address, so it is passed over
                            if (port_map.InternalClient.Trim() != "(null)" && Array.Exists(mine, a => a.ToString() == port_map.InternalClient.Trim()))
                            {
                                return port_map.InternalClient;
                            }
                        
                        }
                    }
                }
            }
            catch {}
            // Reached when there is no router, the collection is empty, every entry is "(null)" or
            // another machine's, or reading the collection throws.
            return getInternalIP();
        }

        // grab external ip from first non "(null)" entry in upnp collection
        // if fail grab external ip from method
        private string UpnpGetExternalIP()
        {
            IStaticPortMappingCollection coll;

            try
            {
                // check to see if instance is not "null"
                if (uNat != null)
                {
                    // grab static port mapping collection
                    coll = uNat.StaticPortMappingCollection;
                    // check to see if collection has entries
                    if (coll.Count > 0)
                    {
                        // step through collection entries
                        foreach (IStaticPortMapping port_map in coll)
                        {
                            // check for non "(null)" value
                            if (port_map.ExternalIPAddress != "(null)")
                            {
                                return port_map.ExternalIPAddress;
                            }
                        }
                    }
                }
            }
            catch { }
            return getExternalIP("http://www.whatismyip.com");
        }

        // grab local ip from computer
        private string getInternalIP()
        {
            try
            {
                string strHostName = Dns.GetHostName();
                // Only the first address of the host is used; on a machine with several adapters
                // it may not be the one the router sees.
                return Dns.GetHostByName(strHostName).AddressList[0].ToString();
            }
            catch {}
            // An empty string means no address was found; callers still build mappings with it.
            return ""; // unable to find ip.
        }

        // grab external ip from the page title of the given url
        private string getExternalIP(string  url)
        {
            try
            {
                // The reply is never disposed directly; only its stream is closed by the using
                // block.
                HttpWebRequest wReq = (HttpWebRequest)WebRequest.Create(url);
                HttpWebResponse wResp = (HttpWebResponse)wReq.GetResponse();
                using (StreamReader sr = new StreamReader(wResp.GetResponseStream()))
                {
                    string strSource = sr.ReadToEnd();
                    string[] sArray = strSource.Split('\n');
                    foreach (string s in sArray)
                    {
                        if (s.Trim().StartsWith("<TITLE>"))
                        {
                            string[] tarr = s.Trim().Split(' ');
                            foreach (string t in tarr)
                            {
                                if (t.Trim().EndsWith("</TITLE>"))
                                {
                                    string[] ip = t.Split('<');
                                    return ip[0].Trim();
                                }
                            }
                        }
                    }
                }
            }
            catch {}
            // Returned for any network error or page without a matching title line.
            return ""; // unable to find ip.
        }

        /// <summary>
        /// Errors from the router reach the caller.
        /// </summary>
        public void UpnpAddEntry()
        {
            try
            {
                if (uNat != null)
                {
                    // Argument order follows the collection's Add: external port, protocol,
                    // internal port, internal client, enabled, description.
                    uNat.StaticPortMappingCollection.Add(
                       cMap.getExternalPort(),
                       cMap.getProtocol(),
                       cMap.getInternalPort(),
                       cMap.getinternalIP(),
                       cMap.getState(),
                       cMap.programName()
                       );
                }
                else
                {
                    Console.WriteLine("No UPNP device found");
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Entries are found by external port and protocol alone, so this removes any mapping on
        /// that port, whoever made it.
        /// </summary>
        public void UpnpRemoveEntry()
        {
            try
            {
                if (uNat != null)
                {
                    uNat.StaticPortMappingCollection.Remove(cMap.getExternalPort(), cMap.getProtocol());
                }
                else
                {
                    Console.WriteLine("No UPNP device found");
                }
            }
            catch
            {
            }
        }

        public void UpnpAddRange()
        {
            try
            {
                if (uNat != null)
                {
                    int i = 0;
                    // Throws to the caller if this instance was built for a single port, since
                    // rangeMap is then null.
                    foreach (UPnPSharpMap map in rangeMap)
                    {
                        // An exception on one port stops the loop and reaches the caller, leaving
                        // earlier ports mapped and later ones not.
                        uNat.StaticPortMappingCollection.Add(
                        map.getExternalPort(),
                        map.getProtocol(),
                        map.getInternalPort(),
                        map.getinternalIP(),
                        map.getState(),
                        map.programName() + i.ToString()
                        );
                        i++;
                    }
                }
                else
                {
                    Console.WriteLine("No UPNP device found");
                }
            }
            catch
            {
                throw;
            }
        }

        public void UpnpRemoveRange()
        {
            try
            {
                if (uNat != null)
                {
                    foreach (UPnPSharpMap map in rangeMap)
                    {
                        // As with adding, a failure on one port abandons the rest of the range and
                        // reaches the caller.
                        uNat.StaticPortMappingCollection.Remove(map.getExternalPort(),map.getProtocol());
                    }
                }
                else
                {
                    Console.WriteLine("No UPNP device found");
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
