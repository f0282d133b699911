/*
 * Hosts an in-process gRPC server on a loopback port and checks that the client registered by
 * AddWechatRpcService reaches it. RequestEchoService builds each reply from the request's own
 * fields, so a wrong appid, openid or count sent by the client shows up in the assertions. The
 * first test makes one unary call and one server-streaming call. The second checks that a
 * malformed address fails when the client is resolved, not when it is registered.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Grpc.Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Tellalio.App.Protobuf;
using Tellalio.App.WeChat.gRpc;
using Xunit;

namespace Tellalio.App.Tests
{
    public class WechatClientTests
    {
        // Answers are computed from each request, so the asserts see what crossed the wire.
        private class RequestEchoService : WechatRpcService.WechatRpcServiceBase
        {
            public override Task<UserInfosMsg> GetUserInfos(AppidOpenidsMsg request, ServerCallContext context)
            {
                var reply = new UserInfosMsg();
                // The nickname is the openid upper-cased, so "a" comes back as "wx1/a/A".
                reply.UserInfos.Add(request.Openids.Select(o => new UserInfoMsg { Appid = request.Appid, Openid = o, Nickname = o.ToUpperInvariant() }));
                return Task.FromResult(reply);
            }

            public override async Task SyncUserInfos(SyncUserInfoRequest request, IServerStreamWriter<SyncUserInfosResponse> responseStream, ServerCallContext context)
            {
                // TeamId sets how many rows are streamed and TenantId goes into each unionid, so
                // TeamId 3 and TenantId 7 give u7-0, u7-1 and u7-2.
                for (var i = 0; i < request.TeamId; i++)
                {
                    await responseStream.WriteAsync(new SyncUserInfosResponse { Appid = request.Appid, Openid = $"o{i}", Unionid = $"u{request.TenantId}-{i}" });
                }
            }
        }

        [Fact]
        public async Task RegisteredClientMakesUnaryAndStreamedCalls()
        {
            var builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            // Port 0 lets the OS pick a free port. gRPC runs over HTTP/2, and without TLS Kestrel
            // speaks it only on an endpoint limited to HTTP/2.
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, 0, o => o.Protocols = HttpProtocols.Http2));
            builder.Services.AddGrpc();
            await using var app = builder.Build();
            app.MapGrpcService<RequestEchoService>();
            await app.StartAsync();

            // The URL is read after StartAsync, so it holds the port actually bound. This provider
            // is declared after the app, so it is disposed first, before the server stops.
            using var provider = new ServiceCollection().AddWechatRpcService(app.Urls.Single()).BuildServiceProvider();
            var client = provider.GetRequiredService<WechatRpcService.WechatRpcServiceClient>();

            var infos = await client.GetUserInfosAsync(new AppidOpenidsMsg { Appid = "wx1", Openids = { "a", "b" } });
            Assert.Equal(new[] { "wx1/a/A", "wx1/b/B" }, infos.UserInfos.Select(u => $"{u.Appid}/{u.Openid}/{u.Nickname}"));

            using var call = client.SyncUserInfos(new SyncUserInfoRequest { TenantId = 7, TeamId = 3, Appid = "wx2" });
            // ReadAllAsync yields rows until the server method returns, so the list holds exactly
            // the rows written.
            var rows = await call.ResponseStream.ReadAllAsync().Select(r => $"{r.Appid}/{r.Openid}/{r.Unionid}").ToListAsync();
            Assert.Equal(new[] { "wx2/o0/u7-0", "wx2/o1/u7-1", "wx2/o2/u7-2" }, rows);
        }

        [Fact]
        public void MalformedAddressThrowsWhenTheClientIsResolved()
        {
            // This line sits outside Assert.Throws, so registering and building must not throw;
            // the address lacks the colon after the scheme.
            using var provider = new ServiceCollection().AddWechatRpcService("http//127.0.0.1").BuildServiceProvider();
            Assert.Throws<UriFormatException>(() => provider.GetRequiredService<WechatRpcService.WechatRpcServiceClient>());
        }
    }
}
