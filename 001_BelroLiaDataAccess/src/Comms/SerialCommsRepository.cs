/*
 * Keeps a shared list of USB serial ports found through a WMI query of Plug and Play entities, and
 * tracks connection and response flags for each port. GetCommPortsAsync rescans on a worker
 * thread, adding newly seen ports and dropping vanished ones, while existing entries keep their
 * flags. The flag methods match on the short port number, such as COM3, taken from the caption,
 * but GetPortDetail matches on the full caption. The list is created only inside LoadCommPorts, so
 * GetCommPortsAsync has to run before the lookup and flag methods.
 */
using BelroLia.Model;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Threading.Tasks;

namespace BelroLia.DataAccess.Comms
{
    public class SerialCommsRepository : ISerialCommsRepository
    {
        /// <summary>
        /// Static, so every repository instance reads and updates the same list and the same flags.
        /// </summary>
        private static List<SerialCommPort> commports;

        public SerialCommsRepository()
        {

        }

        /// <summary>
        /// Returns the shared list itself rather than a copy, so later rescans change what earlier
        /// callers hold.
        /// </summary>
        public async Task<List<SerialCommPort>> GetCommPortsAsync()
        {
            await Task.Run(() => LoadCommPorts());

            return commports;

        }

        /// <summary>
        /// Needs the exact caption, for example "USB Serial Device (COM3)"; a missing name gives
        /// null.
        /// </summary>
        public SerialCommPort GetPortDetail(string name)
        {
            if (commports.Count> 0)
            {
                return commports.Where(c => c.PortName == name).FirstOrDefault();
            }
            else
            {
                return null;
            }
        }

        public void SetConnectionStatus(string portNumber, bool connected)
        {
            if (commports.Count> 0 && portNumber != null)
            {
                // FirstOrDefault returns null for an unknown port number, which is then ignored.
                var commPort = commports.Where(c=>c.PortNumber == portNumber).FirstOrDefault();
                if (commPort != null) commPort.Connected = connected;
            }
        }

        public bool GetConnectionStatus(string portNumber)
        {
            if (portNumber != null)
            {
                if(commports.Count > 0)
                {
                    // An unknown port number gives null here and returns false.
                    return commports.Where(c => c.PortNumber == portNumber).FirstOrDefault()?.Connected ?? false;
                }
            }
            return false;
        }

        public void SetRepsonse(string portNumber, bool response)
        {
            if (commports.Count> 0 && portNumber != null)
            {
                var commPort = commports.Where(c=>c.PortNumber == portNumber).FirstOrDefault();
                if (commPort != null) commPort.ResponseOk = response;
            }
        }

        public bool GetResponse(string portNumber)
        {
            if(portNumber != null)
            {
                if (commports.Count > 0)
                {
                    return commports.Where(c => c.PortNumber == portNumber).FirstOrDefault()?.ResponseOk ?? false;
                }
            }
            return false;
           
        }

        /// <summary>
        /// When the list starts empty, every matching port is appended. Otherwise each matching
        /// port goes into a temporary list, unknown ones are also appended, and afterwards entries
        /// missing from the scan are removed.
        /// </summary>
        private void LoadCommPorts()
        {
            var isFirstLoad = false;
            var foundPort = false;
            var ports = new List<SerialCommPort>();
            
            if (commports == null)
            {
                commports = new List<SerialCommPort>();
            }

            foreach (var port in FindPorts())
            {
                try
                {
                    // Only entities whose caption holds both "(COM" and "USB" count as ports;
                    // other devices are skipped.
                    if (port["Caption"] != null && port["Caption"].ToString().Contains("(COM") && port["Caption"].ToString().Contains("USB"))
                    {
                        // Once the first port is added to an empty list, isFirstLoad stays true,
                        // so the rest of this scan skips the duplicate check.
                        if (commports.Count == 0 || isFirstLoad)
                        {
                            isFirstLoad = true;

                            commports.Add(new SerialCommPort
                            {
                                PortName = port["Caption"].ToString(),
                                PortNumber = ParsePortName(port["Caption"].ToString())
                            });

                        }
                        else
                        {
                            foundPort = false;
                            foreach (var com in commports)
                            {
                                if (com.PortNumber == ParsePortName(port["Caption"].ToString()))
                                {
                                    foundPort = true;

                                    // Records that this port is still present, while the existing
                                    // entry and its Connected and ResponseOk flags stay in the
                                    // shared list.
                                    ports.Add(new SerialCommPort
                                    {
                                        PortName = port["Caption"].ToString(),
                                        PortNumber = ParsePortName(port["Caption"].ToString())
                                    });
                                    break;
                                }

                            }

                            if (!foundPort)
                            {

                                // A port that is new since the last scan goes into both lists, so
                                // it is not removed in the cleanup below.
                                ports.Add(new SerialCommPort
                                {
                                    PortName = port["Caption"].ToString(),
                                    PortNumber = ParsePortName(port["Caption"].ToString())
                                });

                                commports.Add(new SerialCommPort
                                {
                                    PortName = port["Caption"].ToString(),
                                    PortNumber = ParsePortName(port["Caption"].ToString())
                                });
                            }
                        }


                    }



                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }

            // Example: the list holds COM3 and COM4, and the scan finds only COM3. The temporary
            // list then holds one entry against two, and COM4 is removed. If the scan finds
            // nothing, every entry is removed; the next scan then counts as a first load.
            if (!isFirstLoad)
            {
                if (ports.Count != commports.Count)
                {
                    // Entries are collected first and removed after the loop, because changing
                    // commports while looping over it with foreach would throw.
                    var removeCommPorts = new List<SerialCommPort>();

                    foreach (var comm in commports)
                    {
                        foundPort = false;
                        foreach (var com in ports)
                        {
                            if (com.PortNumber == comm.PortNumber)
                            {
                                foundPort = true;
                                break;
                            }
                        }
                        if (!foundPort)
                        {
                            removeCommPorts.Add(comm);
                        }
                    }

                    if (removeCommPorts.Count > 0)
                    {
                        foreach (var removeComm in removeCommPorts)
                        {

                            commports.Remove(removeComm);


                        }
                    }

                }
            }
        }

        private ManagementObject[] FindPorts()
        {
            try
            {
                // Asks WMI for every Plug and Play entity; the caption filter in LoadCommPorts
                // narrows this down to serial ports.
                ManagementObjectSearcher search = new ManagementObjectSearcher("root\\CIMV2",
               "SELECT * FROM Win32_PnPEntity");

                var entities = new List<ManagementObject>();
                foreach (ManagementObject mo in search.Get())
                {
                    entities.Add(mo);
                }

                return entities.ToArray();
            }
            catch (Exception ex)
            { 
                Console.WriteLine(ex);
                // On a query failure the scan sees no ports, so LoadCommPorts clears a list that
                // already has entries.
                return new ManagementObject[0];
            }
            
        }

        private string ParsePortName(string portName) //parses the last numbers within the brackets of a port name string
        {
            int lastOpenBracket = portName.LastIndexOf("(");
            int lastClosedBracket = portName.LastIndexOf(")");
            if (lastOpenBracket != -1 && lastClosedBracket != -1)
            {
                // Example: in "USB Serial Device (COM3)" the text between the last "(" and the
                // last ")" is "COM3". Without either bracket the result is null.
                return portName.Substring(lastOpenBracket + 1, lastClosedBracket - lastOpenBracket - 1);
            }
            return null;
        }
    }
}
