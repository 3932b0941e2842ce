using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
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
        public readonly ManualResetEventSlim Waiting = new ManualResetEventSlim();
        public readonly ManualResetEventSlim Enter = new ManualResetEventSlim();

        public override string ReadLine()
        {
            Waiting.Set();
            Enter.Wait();
            return "";
        }
    }

    public class ProgramTests
    {
        internal static void Sql(string sql)
        {
            new DAL { sentenciaSQL = sql }.ejecutaTransaccion();
        }

        /// <summary>
        /// Peldelor has device 111; its child account Hijo has 222 and 444 on one plate, and 111
        /// again; Otro, unrelated, has 333.
        /// </summary>
        public ProgramTests()
        {
            Sql(@"delete from dbo.GPS_Last; delete from dbo.vw_vehiculosXUsuario;
delete from dbo.User_Relation; delete from dbo.User_Info;
insert into dbo.User_Info values ('Peldelor'), ('Hijo'), ('Otro');
insert into dbo.User_Relation values ('Peldelor', 'Hijo');
insert into dbo.vw_vehiculosXUsuario values ('AB1234', 'Camion 1', '111', 'Peldelor'),
    ('CD5678', 'Camion 2', '222', 'Hijo'), ('CD5678', 'Camion 2b', '444', 'Hijo'),
    ('AB1234', 'Camion 1', '111', 'Hijo'), ('EF9012', 'Camion 3', '333', 'Otro')");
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
            MethodInfo main = typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            Task running = Task.Run(() => main.Invoke(null, new object[] { new string[0] }));
            SpinWait.SpinUntil(() => input.Waiting.IsSet || running.IsCompleted, 60000);
            try
            {
                whileRunning();
            }
            finally
            {
                input.Enter.Set();
                running.Wait();
            }
        }

        [Fact]
        public void Start_KeepsTheDevicesOfPeldelorAndItsChildrenOnceEach()
        {
            RunMain(() => { });

            Assert.Equal(new[] { "111", "222", "444" }, Program.listaVU.Keys.OrderBy(k => k));
            Assert.Equal("AB1234", Program.listaVU["111"].plate);
            Assert.Equal("Camion 2b", Program.listaVU["444"].alias);
        }
    }
}
