using BelroLia.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelroLia.UI.DataServices
{
    /// <summary>
    /// Connection and response flags are tracked separately per port, keyed by port number, so a port
    /// can be marked connected while its response flag is false.
    /// </summary>
    public interface ISerialCommsDataService
    {
        /// <summary>
        /// Only port enumeration is asynchronous. The flag getters and setters return immediately.
        /// </summary>
        Task<List<SerialCommPort>> GetAllCommPortsAsync();
        SerialCommPort GetPortDetail(string name);
        bool GetResponse(string portNumber);
        bool IsConnected(string portNumber);
        void SetConnected(string portNumber, bool connected);
        void SetResponse(string portNumber, bool response);
    }
}
