/*
 * Bridges a SQL Server GPS table to RabbitMQ and Redis. Main connects to a local RabbitMQ broker
 * and declares the fanout exchange "logs", loads the tracked vehicles into listaVU through DAL,
 * and opens a local Redis client. Only then does it start a SqlTableDependency on GPS_Last,
 * because ChangedGPS reads channel, listaVU and csredis. Each change is published whole; rows
 * whose IMEI is in listaVU and whose alarm code is one of eight also go to two three-entry Redis
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RabbitMQ.Client;
using System.Data.SqlClient;
using System.Configuration;
using System.Data.Odbc;
using System.Data;
using System.Data.Common;
using TableDependency;
using TableDependency.Delegates;
using TableDependency.Enums;
using TableDependency.EventArgs;
using TableDependency.SqlClient;
using CSRedis;
using Newtonsoft.Json;


namespace ComponenteBroker
{
    class Program
    {

        /// <summary>
        /// Static so the static change handler can publish through the same channel that Main
        /// opens.
        /// </summary>
        public static ConnectionFactory factory;
        public static IConnection connection;
        public static IModel channel;

        public static DAL dal;
        public OdbcConnection cn;

        /// <summary>
        /// Keyed by sn_imei_id; filled once in Main before change notifications start and only read
        /// afterwards.
        /// </summary>
        public static Dictionary<string, vw_vehiculosXUsuario> listaVU = new Dictionary<string, vw_vehiculosXUsuario>();

        static IRedisClient csredis;

        static string _con_ = ConfigurationManager.ConnectionStrings["conn2"].ConnectionString;
        static void Main(string[] args)
        {

            factory = new ConnectionFactory() { HostName = "localhost" };
            factory.UserName = "guest";
            factory.Password = "guest";
            factory.Port = 5672;
            factory.VirtualHost = "/";
            connection = factory.CreateConnection();
            channel = connection.CreateModel();
            // The changes are published with an empty routing key: "logs" fans them out.
            channel.ExchangeDeclare("logs", ExchangeType.Fanout);

            Console.WriteLine();

            // Llenar la lista de Vehiculos
            dal = new DAL();
            // Returns the vehicles of every account listed as a child of one parent account in
            // User_Relation, plus the parent's own vehicles. UNION drops duplicate rows, and the
            // column order matters because the loop reads the columns by index 0 to 3.
            string sql = @"select plate, alias, sn_imei_id, user_account from [dbo].[vw_vehiculosXUsuario]
where user_account in (
	SELECT        dbo.User_Info.user_account
FROM            dbo.User_Info INNER JOIN
                         dbo.User_Relation ON dbo.User_Info.user_account = dbo.User_Relation.user_child
WHERE        (dbo.User_Relation.user_father LIKE 'Peldelor')
)

union 
select plate, alias, sn_imei_id, user_account from ms03.[dbo].[vw_vehiculosXUsuario] 
                where user_account like 'Peldelor'";
            dal.sentenciaSQL = sql;
            Console.WriteLine("");
            DataTable dt = dal.ejecutaConsulta();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                vw_vehiculosXUsuario vehiculosXUsuario = new vw_vehiculosXUsuario();
                vehiculosXUsuario.plate = dt.Rows[i][0].ToString();
                vehiculosXUsuario.alias = dt.Rows[i][1].ToString();
                vehiculosXUsuario.sn_imei_id = dt.Rows[i][2].ToString();
                vehiculosXUsuario.user_account = dt.Rows[i][3].ToString();
                Console.WriteLine(dt.Rows[i][0].ToString());
                Console.WriteLine(dt.Rows[i][1].ToString());
                Console.WriteLine(dt.Rows[i][2].ToString());
                Console.WriteLine(dt.Rows[i][3].ToString());
                // An IMEI listed under two accounts keeps only its first row; Add would throw on
                // the duplicate.
                if (!listaVU.ContainsKey(dt.Rows[i][2].ToString()))
                    listaVU.Add(dt.Rows[i][2].ToString(), vehiculosXUsuario);
            }


            string conn = ConfigurationManager.ConnectionStrings["conn"].ConnectionString;
            csredis = new CSRedis.RedisClient("localhost");
            using (var dependency = new SqlTableDependency<GPS_Last>(conn, "GPS_Last"))
            {
                dependency.OnChanged += new ChangedEventHandler<GPS_Last>(ChangedGPS);
                dependency.OnError += Error;

                dependency.Start(120, 180);

                // Keeps the process alive while notifications are handled; pressing Enter stops
                // them.
                Console.ReadLine();

                dependency.Stop();
            }


        }
        public void loadDatMysql()
        {
            cn = new OdbcConnection();
            cn.ConnectionString = ConfigurationManager.ConnectionStrings["wamp"].ConnectionString;
            cn.Open();
        }
        /// <summary>
        /// Maps raw alarm codes to event numbers: 1 to 1, 41 to 2, 3 to 3, 19 to 4, 32, 33 or 42 to
        /// 5, and 11 to 6; any other code passes through unchanged, so 33 gives 5 and 7 gives 7.
        /// </summary>
        private static int parseEvent(int n)
        {
            if (n == 1)
                return 1;
            else if (n == 41)
                return 2;
            else if (n == 3)
                return 3;
            else if (n == 19)
                return 4;
            else if (n == 32 || n == 33 || n == 42)
                return 5;
            else if (n == 11)
                return 6;
            else 
                return n;
        }
        private static void ChangedGPS(object sender, RecordChangedEventArgs<GPS_Last> e)
        {
            GPS_Last dat = e.Entity;
            Console.WriteLine("DML operation: " + e.ChangeType);

            Console.WriteLine("IMEI: " + dat.sn_imei_id);
            Console.WriteLine("EventType: " + dat.alarm_id);
            Console.WriteLine("DTime: " + dat.l_datetime);
            Console.WriteLine("Lat: " + dat.latitude);
            Console.WriteLine("Lon: " + dat.longitude);
            Console.WriteLine("Speed: " + dat.speed);
            Console.WriteLine("Address: " + dat.address);
            Console.WriteLine("Plate: ");
            Console.WriteLine("Alias: ");

            // The full row is published for every change, before and regardless of the listaVU and
            // alarm checks below.
            string json = JsonConvert.SerializeObject(e.Entity);
            Console.WriteLine(json);
            var body = Encoding.UTF8.GetBytes(json);
            if (channel != null)
            {
                // A fanout exchange ignores the empty routing key and copies the message to every
                // bound queue; with no queue bound, the message is dropped.
                channel.BasicPublish(exchange: "logs",
                                     routingKey: "",
                                     basicProperties: null,
                                     body: body);

            }
            else
                Console.WriteLine("Null");

            // Se guarda solo si es un evento y si la Patente del IMEI del vehiculo coincide con la patente enviada desde MS03
            if (listaVU.ContainsKey(dat.sn_imei_id))
            {
                // The same eight codes that parseEvent maps; other alarm codes are published above
                // but not stored in Redis.
                if (dat.alarm_id == 1 ||
                    dat.alarm_id == 3 ||
                    dat.alarm_id == 41 ||
                    dat.alarm_id == 19 ||
                    dat.alarm_id == 32 ||
                    dat.alarm_id == 33 ||
                    dat.alarm_id == 42 ||
                    dat.alarm_id == 11)
                {
                    Console.WriteLine("Entro: ");
                    // Se busca el vehiculo y se convierte el Evento a JSON, formato de solicitud de servicio de la API

                    vw_vehiculosXUsuario vehiculosXUsuario = listaVU[dat.sn_imei_id];
                    EventTer ter = new EventTer();
                    ter.imei = dat.sn_imei_id;
                    ter.eventType = parseEvent(dat.alarm_id);
                    ter.dTime = dat.l_datetime + "";
                    ter.lat = dat.latitude;
                    ter.lon = dat.longitude;
                    // Convert.ToInt32 rounds half to even, so 12.5 gives 12 and 13.5 gives 14; a
                    // null speed is boxed as null and gives 0.
                    ter.speed = Convert.ToInt32(dat.speed);
                    string address = csredis.Get("addres:" + ter.lat + "," + ter.lon);
                    Console.WriteLine("--->" + address + "<---");
                    Console.WriteLine("--- La ---> " + ter.lat);
                    Console.WriteLine("--- Lo ---> " + ter.lon);
                    ter.address = "";
                    ter.plate = vehiculosXUsuario.plate;
                    ter.alias = vehiculosXUsuario.alias;

                    string jsonTer = JsonConvert.SerializeObject(ter);
                    Console.WriteLine(jsonTer);
                    // LPush puts the newest event at the head and LTrim keeps indexes 0 to 2, so
                    // each IMEI list holds its three latest events; a fourth push drops the
                    // oldest.
                    csredis.LPush("List" + dat.sn_imei_id, jsonTer);
                    csredis.LTrim("List" + dat.sn_imei_id, 0, 2);
                    // The same three-entry list, keyed by the plate from listaVU, so two IMEIs
                    // sharing a plate share one list.
                    csredis.LPush("Plate" + ter.plate, jsonTer);
                    csredis.LTrim("Plate" + ter.plate, 0, 2);

                    Console.WriteLine();
                    Console.WriteLine();
                    Console.WriteLine();
                }

            }
        }
        /// <summary>
        /// Prints the change type and the row as JSON, without publishing or storing anything.
        /// </summary>
        private static void Changed(object sender, RecordChangedEventArgs<GPS_Last> e)
        {
            Console.WriteLine("DML operation: " + e.ChangeType);

            string json = JsonConvert.SerializeObject(e.Entity);
            Console.WriteLine(json);


        }

        /// <summary>
        /// Prints the error, then rethrows the library's exception so it is not swallowed here.
        /// </summary>
        private static void Error(object sender, TableDependency.EventArgs.ErrorEventArgs e)
        {
            Console.WriteLine("Error " + e.Error.Message);
            throw e.Error;
        }
    }

}
