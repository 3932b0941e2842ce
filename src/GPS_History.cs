/*
 * Entity Framework entity for rows of the GPS_History table, exposed by ms03Entities; each
 * property maps to one column by name, and the Nullable properties map to columns that may hold
 * NULL.
 */
namespace ComponenteBroker
{
    using System;

    public partial class GPS_History
    {
        /// <summary>
        /// Key held as a long, whereas GPS_Last uses an int for its own key.
        /// </summary>
        public long gps_info_history_auto_id { get; set; }
        public string sn_imei_id { get; set; }
        /// <summary>
        /// Nullable here, unlike alarm_id in GPS_Last, so a row can carry no alarm code.
        /// </summary>
        public Nullable<int> alarm_id { get; set; }
        /// <summary>
        /// Both timestamps are non-nullable, so an unset value is DateTime.MinValue.
        /// </summary>
        public System.DateTime l_datetime { get; set; }
        public System.DateTime r_datetime { get; set; }
        public double latitude { get; set; }
        public double longitude { get; set; }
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
        /// Binary columns come through as byte arrays and are null when the column is NULL.
        /// </summary>
        public byte[] extend_data { get; set; }
        public byte[] obd_stream { get; set; }
        public string extend_state { get; set; }
        public string extend_str { get; set; }
    }
}
