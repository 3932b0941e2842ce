// Stand-in for the CSRedis client (not served here): the calls the broker makes, handed on to
// StackExchange.Redis against the real Redis server.
using StackExchange.Redis;

namespace CSRedis
{
    public interface IRedisClient
    {
        string Get(string key);
        long LPush(string key, string value);
        void LTrim(string key, long start, long stop);
    }

    public class RedisClient : IRedisClient
    {
        private readonly IDatabase _db;

        public RedisClient(string host)
        {
            _db = ConnectionMultiplexer.Connect(host).GetDatabase();
        }

        public string Get(string key)
        {
            return _db.StringGet(key);
        }

        public long LPush(string key, string value)
        {
            return _db.ListLeftPush(key, value);
        }

        public void LTrim(string key, long start, long stop)
        {
            _db.ListTrim(key, start, stop);
        }
    }
}
