/*
 * Tests SerialCommsRepository when no WMI port scan runs, so GetCommPortsAsync returns an empty
 * list. The second test adds ports to that returned list. The repository is expected to use that
 * list as its own, since flags set afterwards stick for the listed port numbers. Connection and
 * response flags are kept per port number and read false for any port not in the list.
 */
using BelroLia.DataAccess.Comms;
using BelroLia.Model;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace BelroLia.Tests.DataAccess
{
    public class SerialCommsRepositoryTests
    {
        private readonly SerialCommsRepository _repository = new SerialCommsRepository();

        [Fact]
        public async Task WithoutWmiNoPortIsListedAndEveryFlagReadsFalse()
        {
            List<SerialCommPort> ports = await _repository.GetCommPortsAsync();

            Assert.Empty(ports);
            // With no port listed, both setters find nothing to mark, so every getter reads false.
            // A null port number also reads false.
            _repository.SetConnectionStatus("COM3", true);
            _repository.SetRepsonse("COM3", true);
            Assert.False(_repository.GetConnectionStatus("COM3") || _repository.GetResponse("COM3") || _repository.GetConnectionStatus(null));
            // GetPortDetail looks a port up by its display name, not by its number.
            Assert.Null(_repository.GetPortDetail("USB Serial Port (COM3)"));
        }

        [Fact]
        public async Task FlagsAreKeptPerPortNumber()
        {
            List<SerialCommPort> ports = await _repository.GetCommPortsAsync();
            // Stands in for two ports a WMI scan would have listed.
            ports.Add(new SerialCommPort { PortName = "USB Serial Port (COM3)", PortNumber = "COM3" });
            ports.Add(new SerialCommPort { PortName = "USB Serial Port (COM4)", PortNumber = "COM4" });

            // One flag is set on COM3 and the other on COM4, which shows that both the two flags
            // and the two ports are kept apart.
            _repository.SetConnectionStatus("COM3", true);
            _repository.SetRepsonse("COM4", true);

            Assert.Equal((true, false), (_repository.GetConnectionStatus("COM3"), _repository.GetResponse("COM3")));
            Assert.Equal((false, true), (_repository.GetConnectionStatus("COM4"), _repository.GetResponse("COM4")));
            Assert.Equal("COM4", _repository.GetPortDetail("USB Serial Port (COM4)").PortNumber);
            // A port the scan no longer lists, such as one unplugged since, takes no flag and reads
            // false.
            _repository.SetConnectionStatus("COM9", true);
            _repository.SetRepsonse("COM9", true);
            Assert.False(_repository.GetConnectionStatus("COM9") || _repository.GetResponse("COM9"));
        }
    }
}
