/*
 * Checks the generated protobuf code for the WeChat schema: the descriptor's counts of messages
 * and rpc methods, the binding of each message to its class, and that a filled UserInfoMsg comes
 * back equal after binary and JSON round trips.
 */
using System;
using Google.Protobuf;
using Google.Protobuf.Reflection;
using Google.Protobuf.WellKnownTypes;
using Tellalio.App.Protobuf;
using Xunit;

namespace Tellalio.App.Tests
{
    public class WechatContractTests
    {
        [Fact]
        public void EveryMessageIsBoundToTheClassOfItsName()
        {
            var file = WechatReflection.Descriptor;
            // The counts are fixed, so adding or removing a message or rpc in the schema fails
            // this test until they are updated.
            Assert.Equal(62, file.MessageTypes.Count);
            Assert.All(file.MessageTypes, m =>
            {
                Assert.Equal(m.Name, m.ClrType.Name);
                // Each class's static Descriptor must return the very same descriptor object, not
                // an equal copy.
                Assert.Same(m, m.ClrType.GetProperty("Descriptor").GetValue(null));
            });
            Assert.Equal(32, file.Services[0].Methods.Count);
            Assert.Same(file.Services[0], WechatRpcService.Descriptor);
        }

        [Fact]
        public void UserInfoSurvivesBytesAndJson()
        {
            var user = new UserInfoMsg
            {
                Appid = "wx1",
                Openid = "o1",
                Privilege = { "p1", "p2" },
                TagidList = { 3, 5 },
                TagList = { [3] = "vip", [5] = "new" },
                UpdateAt = Timestamp.FromDateTime(new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc)),
            };
            // Message equality compares every field, repeated and map fields included, so a lost
            // tag or privilege fails here.
            Assert.Equal(user, UserInfoMsg.Parser.ParseFrom(user.ToByteArray()));
            Assert.Equal(user, JsonParser.Default.Parse<UserInfoMsg>(JsonFormatter.Default.Format(user)));
        }
    }
}
