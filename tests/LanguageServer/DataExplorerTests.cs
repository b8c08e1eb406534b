using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using ZalraNia.Services.AutonomousDBExplorer;

namespace Tests.LanguageServer
{
    public class DataExplorerTests
    {
        [Fact]
        public async Task GetWalletPswdAnswersWithAPasswordOfTwoUpperSixLowerTwoDigits()
        {
            FramedClient client = new FramedClient();
            new AutonomousDBExplorerService().Initialize(client.Manager);
            await client.Manager.StartAsync();
            await client.SendAsync("{\"jsonrpc\":\"2.0\",\"id\":1,\"method\":\"autonomousDB/getWalletPswd\",\"params\":{\"windowUri\":\"w1\",\"databaseID\":\"db7\"}}");
            JObject result = (JObject)(await client.ReceiveAsync())["result"];
            Assert.Equal("w1", (string)result["windowUri"]);
            Assert.Equal("db7", (string)result["databaseID"]);
            // Ten characters in all: two upper-case letters, six lower-case letters, then two
            // digits. windowUri and databaseID are echoed from the request.
            Assert.Matches(new Regex("^[A-Z]{2}[a-z]{6}[0-9]{2}$"), (string)result["pswd"]);
        }
    }
}
