using Xunit;

namespace EnlistedPlayer.Tests
{
    public class StartTests : ProgramTest
    {
        [Fact]
        public void ProgramLoadsTheModuleWhoseBehaviourOffersToEnlist()
        {
            // Talking to lord_1 must list the join line as option 1 in Run's output.
            Assert.Contains("1. " + JoinLine, Run("talk lord_1"));
        }
    }
}
