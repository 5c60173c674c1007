/*
 * Forwards serial-port queries and per-port flags to the comms repository. It returns the port
 * list and one port's details, and it stores connected and response flags that callers set and
 * later read back by port number. It keeps no state of its own.
 */
using BelroLia.DataAccess.Comms;
using BelroLia.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelroLia.UI.DataServices
{
    public class SerialCommsDataService : ISerialCommsDataService
    {
        private readonly ISerialCommsRepository _serialCommsRepository;

        public SerialCommsDataService(ISerialCommsRepository serialCommsRepository)
        {
            _serialCommsRepository = serialCommsRepository;
        }

        /// <summary>
        /// The port list comes back as a task, and the caller awaits it.
        /// </summary>
        public Task<List<SerialCommPort>> GetAllCommPortsAsync()
        {
            return _serialCommsRepository.GetCommPortsAsync();
        }

        public SerialCommPort GetPortDetail(string name)
        {
            return _serialCommsRepository.GetPortDetail(name);
        }

        public bool GetResponse(string portNumber)
        {
            return _serialCommsRepository.GetResponse(portNumber);
        }

        /// <summary>
        /// Returns the connection status stored for this port. A2LViewModel checks it before each
        /// read and before restarting its polling.
        /// </summary>
        public bool IsConnected(string portNumber)
        {
            return _serialCommsRepository.GetConnectionStatus(portNumber);
        }

        public void SetConnected(string portNumber, bool connected)
        {
            _serialCommsRepository.SetConnectionStatus(portNumber, connected);
        }

        public void SetResponse(string portNumber, bool response)
        {
            _serialCommsRepository.SetRepsonse(portNumber, response);
        }
    }
}
