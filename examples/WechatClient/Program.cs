// The library's example: tags followers through the WeChat RPC service, reads them back, then
// streams every follower of the account.
// Run: dotnet run --project examples/WechatClient -- <address> <appid> <tagId> <openid>...
using System;
using Grpc.Core;
using Microsoft.Extensions.DependencyInjection;
using Tellalio.App.Protobuf;
using Tellalio.App.WeChat.gRpc;

if (args.Length < 4)
{
    Console.Error.WriteLine("usage: WechatClient <address> <appid> <tagId> <openid>...");
    return 2;
}
var (address, appid, tagId, openids) = (args[0], args[1], int.Parse(args[2]), args[3..]);

using var provider = new ServiceCollection().AddWechatRpcService(address).BuildServiceProvider();
var client = provider.GetRequiredService<WechatRpcService.WechatRpcServiceClient>();

await client.BatchTagUserAsync(new BatchTagUserRequest { Appid = appid, TagIds = { tagId }, Openids = { openids } });
var infos = await client.GetUserInfosAsync(new AppidOpenidsMsg { Appid = appid, Openids = { openids } });
foreach (var user in infos.UserInfos)
{
    Console.WriteLine($"{user.Openid} {user.Nickname} tags: {string.Join(",", user.TagidList)}");
}

using var sync = client.SyncUserInfos(new SyncUserInfoRequest { Appid = appid });
await foreach (var row in sync.ResponseStream.ReadAllAsync())
{
    Console.WriteLine($"sync {row.Appid} {row.Openid} {row.Unionid}");
}
return 0;
