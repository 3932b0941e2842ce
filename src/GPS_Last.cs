/*
 * Entity Framework entity for the GPS_Last table; Program watches this table through
 * SqlTableDependency, which fills one instance per changed row, and serializes the whole instance
 * to JSON, so every property below appears in the published message.
 */
namespace ComponenteBroker
{
    using System;

    public partial class GPS_Last
    {
        public int gps_info_last_auto_id { get; set; }
        /// <summary>
        /// IMEI text used as the key into Program.listaVU and in the Redis list names.
        /// </summary>
        public string sn_imei_id { get; set; }
        /// <summary>
        /// Non-nullable int that ChangedGPS compares against the event codes parseEvent maps.
        /// </summary>
        public int alarm_id { get; set; }
        public System.DateTime l_datetime { get; set; }
        public System.DateTime r_datetime { get; set; }
        public double latitude { get; set; }
        public double longitude { get; set; }
        /// <summary>
        /// Nullable; ChangedGPS rounds it to an int, and a null speed becomes 0.
        /// </summary>
        public Nullable<double> speed { get; set; }
        public Nullable<int> altitude { get; set; }
        public Nullable<int> azimuth { get; set; }
        public Nullable<bool> gps_valid { get; set; }
        public Nullable<double> hdop { get; set; }
        public string address { get; set; }
        public Nullable<bool> completed { get; set; }
        public string gsm_station_id { get; set; }
        public Nullable<int> journey { get; set; }
        public Nullable<int> run_time { get; set; }
        public string tracker_state { get; set; }
        public Nullable<int> satellite_number { get; set; }
        public Nullable<int> gsm_signal { get; set; }
        public Nullable<double> ad1 { get; set; }
        public Nullable<double> ad2 { get; set; }
        public Nullable<double> ad3 { get; set; }
        public Nullable<double> ad4 { get; set; }
        public Nullable<double> ad5 { get; set; }
        public Nullable<double> ad6 { get; set; }
        public Nullable<double> ad7 { get; set; }
        public Nullable<double> ad8 { get; set; }
        public Nullable<int> extend_alarm_id { get; set; }
        public string extend_alarm_info { get; set; }
        public Nullable<int> extend_data_ver { get; set; }
        /// <summary>
        /// Newtonsoft.Json writes byte arrays as base64 strings in the published JSON.
        /// </summary>
        public byte[] extend_data { get; set; }
        public byte[] obd_stream { get; set; }
        public string extend_state { get; set; }
        public string extend_str { get; set; }
    }
}
