using System;
using Everywhere2;
using Xunit;

namespace Tests {
    public class SmallCallsTests {
        [Fact]
        public void ChannelTextFormRoundTripsAndRejectsBadText() {
            Channel channel = new Channel("7/News/3/http:link/img");
            Assert.Equal(("7", "News", 3, "http:link", "img"), (channel.Id, channel.Name, channel.Index, channel.Link, channel.Image));
            Assert.Equal("7/News/3/http:link/img", channel.ToString());
            Assert.Throws<IndexOutOfRangeException>(() => new Channel("7/News/3"));
            Assert.Throws<FormatException>(() => new Channel("7/News/x/link/img"));
        }
    }
}
