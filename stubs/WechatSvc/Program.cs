// Stand-in for the WeChat RPC service: serves the followers of followers.json over gRPC,
// HTTP/2 on plain http. Start: dotnet run --project stubs/WechatSvc -- --urls http://127.0.0.1:5080
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using WechatSvc;

var json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "followers.json"));
var followers = JsonSerializer.Deserialize<Dictionary<string, List<Follower>>>(json,
    new JsonSerializerOptions(JsonSerializerDefaults.Web) { ReadCommentHandling = JsonCommentHandling.Skip });

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.ConfigureKestrel(k => k.ConfigureEndpointDefaults(o => o.Protocols = HttpProtocols.Http2));
builder.Services.AddGrpc();
builder.Services.AddSingleton(followers);

var app = builder.Build();
app.MapGrpcService<WechatSvcService>();
app.Run();
