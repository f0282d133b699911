/*
 * Extension that registers a typed gRPC client for the service in the DI container, aimed at the
 * given or default base address.
 */
using System;
using Tellalio.App.Protobuf;
using static Tellalio.App.Protobuf.WechatRpcService;
using Microsoft.Extensions.DependencyInjection;

namespace Tellalio.App.WeChat.gRpc
{
    public static class WechatGrpcExtensions
    {
        public static IServiceCollection AddWechatRpcService(this IServiceCollection svc, string uri = "http://wechat-svc:8080")
        {

            // The switch is process-wide and lets the client speak HTTP/2 over plain http, which
            // the default address uses.
            AppContext.SetSwitch("System.Net.Http.SocketsHttpHandler.Http2UnencryptedSupport", true);
            svc.AddGrpcClient<WechatRpcServiceClient>(cfg => cfg.Address = new Uri(uri));

            return svc;
        }
    }
}
