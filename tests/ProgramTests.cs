/*
 * Drives Program.Main end to end against live RabbitMQ, Redis and the database. The constructor
 * reseeds accounts and devices, and RunMain starts Main on a worker task and holds it at its
 * console read. Each test then changes GPS_Last rows while Outputs reads what reaches the "logs"
 * exchange and the Redis lists. The static listaVU and the Redis keys outlive a test, so both are
 * cleared before each run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using RabbitMQ.Client;
using StackExchange.Redis;
using Xunit;

// Program.Main takes the console and static state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ComponenteBroker.Tests
{
    /// <summary>
    /// Console input held open until Enter is sent; tells when the program waits on it.
    /// </summary>
    class HeldInput : TextReader
    {
        /// <summary>
        /// Set on each ReadLine, so RunMain knows Main has reached its console read.
        /// </summary>
        public readonly ManualResetEventSlim Waiting = new ManualResetEventSlim();
        /// <summary>
        /// Once set it stays set, so any later ReadLine also returns at once.
        /// </summary>
        public readonly ManualResetEventSlim Enter = new ManualResetEventSlim();

        public override string ReadLine()
        {
            Waiting.Set();
            Enter.Wait();
            return "";
        }
    }

    /// <summary>
    /// A queue bound to "logs" and the Redis lists, read while Program.Main runs; each read waits
    /// until it has the count asked for, ten seconds at most.
    /// </summary>
    class Outputs : IDisposable
    {
        private readonly IConnection _rabbit = new ConnectionFactory { HostName = "localhost" }.CreateConnection();
        private readonly IModel _channel;
        private readonly string _queue;

        public Outputs()
        {
            _channel = _rabbit.CreateModel();
            // QueueDeclare with no arguments makes a server-named exclusive queue, so it goes away
            // with the connection, and only messages published after the bind are seen.
            _queue = _channel.QueueDeclare().QueueName;
            _channel.QueueBind(_queue, "logs", "");
        }

        public List<JObject> Messages(int count)
        {
            var got = new List<JObject>();
            // One BasicGet per check, acknowledged on receipt, until count messages arrive or ten
            // seconds pass; on timeout fewer come back. With count 0 it tries a single get, so an
            // empty result means nothing was waiting.
            SpinWait.SpinUntil(() =>
            {
                BasicGetResult m = _channel.BasicGet(_queue, true);
                if (m != null)
                    got.Add(JObject.Parse(Encoding.UTF8.GetString(m.Body.ToArray())));
                return got.Count >= count;
            }, 10000);
            return got;
        }

        public List<JObject> List(string key, int count)
        {
            // Waits for at least count entries, then returns the whole list, so extra entries
            // still make Assert.Single fail.
            SpinWait.SpinUntil(() => ProgramTests.Redis.ListLength(key) >= count, 10000);
            return ProgramTests.Redis.ListRange(key).Select(v => JObject.Parse(v)).ToList();
        }

        public void Dispose()
        {
            // Closing the connection also closes the channel and removes the exclusive queue.
            _rabbit.Dispose();
        }
    }

    public class ProgramTests
    {
        internal static readonly IDatabase Redis = ConnectionMultiplexer.Connect("localhost").GetDatabase();

        const string Insert = "insert into dbo.GPS_Last (sn_imei_id, alarm_id, l_datetime, r_datetime, latitude, longitude, speed) values ";

        internal static void Sql(string sql)
        {
            // Test data goes through DAL, the same path as the program's own writes; a refused
            // statement throws.
            new DAL { sentenciaSQL = sql }.ejecutaTransaccion();
        }

        /// <summary>
        /// Peldelor has device 111; its child account Hijo has 222 and 444 on one plate, and 111
        /// again; Otro, unrelated, has 333.
        /// </summary>
        public ProgramTests()
        {
            // xUnit builds a new instance per test, so this runs before every test. The second 111
            // row, under the child account, checks that duplicates are dropped.
            Sql(@"delete from dbo.GPS_Last; delete from dbo.vw_vehiculosXUsuario;
delete from dbo.User_Relation; delete from dbo.User_Info;
insert into dbo.User_Info values ('Peldelor'), ('Hijo'), ('Otro');
insert into dbo.User_Relation values ('Peldelor', 'Hijo');
insert into dbo.vw_vehiculosXUsuario values ('AB1234', 'Camion 1', '111', 'Peldelor'),
    ('CD5678', 'Camion 2', '222', 'Hijo'), ('CD5678', 'Camion 2b', '444', 'Hijo'),
    ('AB1234', 'Camion 1', '111', 'Hijo'), ('EF9012', 'Camion 3', '333', 'Otro')");
            // Clears every list the tests read, the unknown device 999 included, so lengths start
            // at zero.
            Redis.KeyDelete(new RedisKey[] { "List111", "List222", "List444", "List999", "PlateAB1234", "PlateCD5678" });
        }

        /// <summary>
        /// Runs Program.Main as the console starts it, does the work while it waits on its input,
        /// then sends Enter and waits for it to end.
        /// </summary>
        internal static void RunMain(Action whileRunning)
        {
            var input = new HeldInput();
            Console.SetIn(input);
            Program.listaVU.Clear();
            // Main is non-public and static, so it is found by reflection and given an empty args
            // array.
            MethodInfo main = typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            Task running = Task.Run(() => main.Invoke(null, new object[] { new string[0] }));
            // Waits up to a minute. If Main ends first, for example by throwing, the wait stops
            // early, and running.Wait below surfaces the error.
            SpinWait.SpinUntil(() => input.Waiting.IsSet || running.IsCompleted, 60000);
            try
            {
                whileRunning();
            }
            finally
            {
                // This runs even when an assertion fails; otherwise ReadLine would never return
                // and running.Wait would block forever.
                input.Enter.Set();
                running.Wait();
            }
        }

        [Fact]
        public void Start_KeepsTheDevicesOfPeldelorAndItsChildrenOnceEach()
        {
            RunMain(() => { });

            // 333 belongs to the unrelated account and stays out, while 111, listed under both
            // accounts, appears once.
            Assert.Equal(new[] { "111", "222", "444" }, Program.listaVU.Keys.OrderBy(k => k));
            Assert.Equal("AB1234", Program.listaVU["111"].plate);
            Assert.Equal("Camion 2b", Program.listaVU["444"].alias);
        }

        [Fact]
        public void Change_AlarmOfKnownDevice_IsPublishedAndCachedInBothLists()
        {
            RunMain(() =>
            {
                using (var outputs = new Outputs())
                {
                    Sql(Insert + "('111', 41, '2026-12-13 10:00:00', '2026-12-13 10:00:05', -33.45, -70.66, 43.5)");

                    JObject published = Assert.Single(outputs.Messages(1));
                    Assert.Equal("111", (string)published["sn_imei_id"]);
                    Assert.Equal(41, (int)published["alarm_id"]);
                    Assert.Equal(43.5, (double)published["speed"]);
                    // The same event lands in the device's list and in the list of its plate.
                    foreach (string key in new[] { "List111", "PlateAB1234" })
                    {
                        JObject ev = Assert.Single(outputs.List(key, 1));
                        Assert.Equal("111", (string)ev["imei"]);
                        Assert.Equal(2, (int)ev["eventType"]);
                        // The cached event has its own shape: a speed of 43.5 becomes 44, alarm 41
                        // becomes eventType 2, and address is expected empty.
                        Assert.Equal(44, (int)ev["speed"]);
                        Assert.Equal(-33.45, (double)ev["lat"]);
                        Assert.Equal("", (string)ev["address"]);
                        Assert.Equal("AB1234", (string)ev["plate"]);
                        Assert.Equal("Camion 1", (string)ev["alias"]);
                    }
                }
            });
        }

        [Fact]
        public void Change_ListsKeepTheThreeNewest_AndOnePlateListServesItsDevices()
        {
            RunMain(() =>
            {
                using (var outputs = new Outputs())
                {
                    // Four changes for 111 in time order; the test expects three entries back,
                    // newest first.
                    Sql(Insert + @"('111', 1, '2026-12-13 10:00:00', '2026-12-13 10:00:00', 1, 1, 10),
    ('111', 3, '2026-12-13 10:01:00', '2026-12-13 10:01:00', 1, 1, 10),
    ('111', 19, '2026-12-13 10:02:00', '2026-12-13 10:02:00', 1, 1, 10),
    ('111', 11, '2026-12-13 10:03:00', '2026-12-13 10:03:00', 1, 1, 10)");
                    Sql(Insert + "('222', 32, '2026-12-13 10:04:00', '2026-12-13 10:04:00', 2, 2, NULL)");
                    Sql(Insert + "('444', 42, '2026-12-13 10:05:00', '2026-12-13 10:05:00', 3, 3, 20)");

                    // Both devices on plate CD5678 feed one plate list, 444 first because it was
                    // inserted later. The NULL speed of 222 is expected as 0.
                    List<JObject> plate = outputs.List("PlateCD5678", 2);
                    Assert.Equal(new[] { "444", "222" }, plate.Select(e => (string)e["imei"]));
                    Assert.Equal(new[] { 5, 5 }, plate.Select(e => (int)e["eventType"]));
                    Assert.Equal(new[] { "Camion 2b", "Camion 2" }, plate.Select(e => (string)e["alias"]));
                    Assert.Equal(0, (int)plate[1]["speed"]);
                    Assert.Equal(new[] { 6, 4, 3 }, outputs.List("List111", 3).Select(e => (int)e["eventType"]));
                    Assert.Equal(new[] { 6, 4, 3 }, outputs.List("PlateAB1234", 3).Select(e => (int)e["eventType"]));
                    Assert.Single(outputs.List("List222", 1));
                }
            });
        }

        [Fact]
        public void Change_EveryChangeIsPublished_OnlyListedAlarmsOfKnownDevicesCached()
        {
            RunMain(() =>
            {
                using (var outputs = new Outputs())
                {
                    Sql(Insert + "('111', 7, '2026-12-13 10:00:00', '2026-12-13 10:00:00', 1, 1, 10)");
                    Sql(Insert + "('999', 1, '2026-12-13 10:01:00', '2026-12-13 10:01:00', 1, 1, 10)");
                    // The update and the delete are published too. The delete notification carries
                    // the old row, which is why speed 55 appears twice.
                    Sql("update dbo.GPS_Last set speed = 55 where sn_imei_id = '111'");
                    Sql("delete from dbo.GPS_Last where sn_imei_id = '111'");
                    Sql(Insert + "('222', 1, '2026-12-13 10:02:00', '2026-12-13 10:02:00', 1, 1, 10)");

                    List<JObject> published = outputs.Messages(5);
                    Assert.Equal(new[] { "111", "999", "111", "111", "222" }, published.Select(m => (string)m["sn_imei_id"]));
                    Assert.Equal(new double[] { 10, 10, 55, 55, 10 }, published.Select(m => (double)m["speed"]));
                    Assert.Single(outputs.List("List222", 1));
                    // Changes are handled one after another, so once List222 has its entry, the
                    // earlier changes for 111 and 999 have been handled and these zero lengths
                    // mean something.
                    Assert.Equal(0, Redis.ListLength("List111"));
                    Assert.Equal(0, Redis.ListLength("PlateAB1234"));
                    Assert.Equal(0, Redis.ListLength("List999"));
                }
            });
        }

        [Fact]
        public void Change_HandlerFailure_IsPrintedAndRethrown_AndTheWatchEnds()
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                RunMain(() =>
                {
                    using (var outputs = new Outputs())
                    {
                        // A NULL device id is still published, but handling it fails with an
                        // ArgumentNullException for key, and the test expects that error printed.
                        Sql(Insert + "(NULL, 1, '2026-12-13 10:00:00', '2026-12-13 10:00:00', 1, 1, 10)");
                        Assert.Equal(JTokenType.Null, Assert.Single(outputs.Messages(1))["sn_imei_id"].Type);
                        string error = "Error " + new ArgumentNullException("key").Message;
                        Assert.True(SpinWait.SpinUntil(() => output.ToString().Contains(error), 10000));

                        // The watch has ended after the failure, so this valid change should reach
                        // neither the exchange nor Redis. The sleep gives it time to show up if it
                        // did.
                        Sql(Insert + "('111', 1, '2026-12-13 10:01:00', '2026-12-13 10:01:00', 1, 1, 10)");
                        Thread.Sleep(2000);
                        Assert.Empty(outputs.Messages(0));
                        Assert.Equal(0, Redis.ListLength("List111"));
                    }
                });
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        [Fact]
        public void LoadDatMysql_OpensTheOdbcSourceWamp()
        {
            // Works on an instance instead of Main: loadDatMysql is expected to leave cn open, and
            // the test closes it.
            var program = new Program();

            program.loadDatMysql();

            Assert.Equal(System.Data.ConnectionState.Open, program.cn.State);
            program.cn.Close();
        }
    }
}
