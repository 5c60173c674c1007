using BelroLia.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelroLia.DataAccess.Comms
{
    /// <summary>
    /// Per-port state is keyed by port number such as "COM3", while GetPortDetail looks up by full
    /// caption.
    /// </summary>
    public interface  ISerialCommsRepository
    {
        Task<List<SerialCommPort>> GetCommPortsAsync();
        /// <summary>
        /// Takes the full caption and returns the matching port, or null if none.
        /// </summary>
        SerialCommPort GetPortDetail(string name);
        void SetConnectionStatus(string portNumber, bool connected);
        bool GetConnectionStatus(string portNumber);
        void SetRepsonse(string portNumber, bool response);
        bool GetResponse(string portNumber);
    }
}
