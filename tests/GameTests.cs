using System;
using System.Linq;
using Klondike.Example;
using Xunit;
using Xunit.Abstractions;
using static Klondike.Tests.TestUtil;

namespace Klondike.Tests
{
    public class GameTests
    {
        private readonly ITestOutputHelper log;

        public GameTests(ITestOutputHelper log) => this.log = log;

        [Fact]
        public void Explore()
        {
            var host = NewGame(1);
            log.WriteLine(host.Render());
            host.Command("tap talon");
            log.WriteLine(host.Render());
            host.Command("hint");
            log.WriteLine(host.Render());
            host.Command("rotate");
            log.WriteLine(host.Render());
            host.Command("wait 12");
            log.WriteLine(host.Render());
            log.WriteLine(string.Join(",", State.talon.Select(Name)));
            for (int i = 0; i < 7; i++) log.WriteLine(string.Join(",", State.tableaux[i].Select(Name)));
        }
    }
}
