using Xunit;
namespace SeltaDex.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Builds() { Assert.Equal(SeltaDex.UnitTypes.MM, SeltaDex.UnitTypes.SI); }
    }
}
