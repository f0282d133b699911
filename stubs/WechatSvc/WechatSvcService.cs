// Stand-in for the WeChat RPC service: the calls that examples/WechatClient makes, done on the
// in-memory followers. Every other rpc keeps the base's UNIMPLEMENTED answer.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Tellalio.App.Protobuf;

namespace WechatSvc
{
    public class Follower
    {
        public string Openid { get; set; }

        public string Unionid { get; set; }

        public string Nickname { get; set; }

        public List<int> TagIds { get; set; }
    }

    public class WechatSvcService : WechatRpcService.WechatRpcServiceBase
    {
        private readonly Dictionary<string, List<Follower>> followers;

        public WechatSvcService(Dictionary<string, List<Follower>> followers) => this.followers = followers;

        public override Task<Empty> BatchTagUser(BatchTagUserRequest request, ServerCallContext context)
        {
            lock (followers)
            {
                foreach (var user in Among(request.Appid, request.Openids))
                {
                    user.TagIds = user.TagIds.Union(request.TagIds).ToList();
                }
            }
            return Task.FromResult(new Empty());
        }

        public override Task<UserInfosMsg> GetUserInfos(AppidOpenidsMsg request, ServerCallContext context)
        {
            var reply = new UserInfosMsg();
            lock (followers)
            {
                reply.UserInfos.Add(Among(request.Appid, request.Openids).Select(u => new UserInfoMsg
                {
                    Appid = request.Appid, Openid = u.Openid, Unionid = u.Unionid, Nickname = u.Nickname, TagidList = { u.TagIds },
                }));
            }
            return Task.FromResult(reply);
        }

        public override async Task SyncUserInfos(SyncUserInfoRequest request, IServerStreamWriter<SyncUserInfosResponse> responseStream, ServerCallContext context)
        {
            List<SyncUserInfosResponse> rows;
            lock (followers)
            {
                rows = Of(request.Appid).Select(u => new SyncUserInfosResponse { Appid = request.Appid, Openid = u.Openid, Unionid = u.Unionid }).ToList();
            }
            foreach (var row in rows)
            {
                await responseStream.WriteAsync(row);
            }
        }

        private IEnumerable<Follower> Of(string appid) => followers.TryGetValue(appid, out var users) ? users : Enumerable.Empty<Follower>();

        private IEnumerable<Follower> Among(string appid, ICollection<string> openids) => Of(appid).Where(u => openids.Contains(u.Openid));
    }
}
