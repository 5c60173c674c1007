/*
 * Checks that ExpanderStateService keys each expander by both screen name and expander name. Any
 * pair never set reads as closed, even when the same expander name is open on another screen.
 */
using BelroLia.UI.UtilityFunctions;
using Xunit;

namespace BelroLia.Tests.UI
{
    public class ExpanderStateServiceTests
    {
        [Fact]
        public void AnExpanderIsClosedUntilItsOwnScreenOpensIt()
        {
            var service = new ExpanderStateService();

            service.SetState("DW_SetpointsView", "Expander2", true);

            Assert.True(service.GetState("DW_SetpointsView", "Expander2"));
            Assert.False(service.GetState("UV_SetpointsView", "Expander2") || service.GetState("DW_SetpointsView", "Expander1"));
        }
    }
}
