/*
 * Plain record of one controller report: an int id, a string controllerId, and a nullable
 * timestamp, flags, counters and readings. Only id and the reference-typed controllerId lack a
 * Nullable wrapper, so every other value may be absent and needs a HasValue check before use.
 */
using System;

namespace ComponenteBroker
{
    partial class GPS_Ralvorix_Hist
    {
        public int id { get; set; }
        public string controllerId { get; set; }
        public Nullable<System.DateTime> Date_time { get; set; }
        /// <summary>
        /// These five flags are nullable bools, so each has three states: true, false or unknown.
        /// </summary>
        public Nullable<bool> posInfo { get; set; }
        public Nullable<bool> digInputInfo { get; set; }
        public Nullable<bool> digOutInfo { get; set; }
        public Nullable<bool> alarm { get; set; }
        public Nullable<bool> driversIdInfo { get; set; }
        public Nullable<int> code { get; set; }
        public Nullable<int> valid { get; set; }
        public Nullable<int> gsm { get; set; }
        /// <summary>
        /// hdop is a nullable double, the same type used in GPS_Last and GPS_History.
        /// </summary>
        public Nullable<double> hdop { get; set; }
        public Nullable<double> mileage { get; set; }
        public Nullable<double> engine_hours { get; set; }
        public Nullable<int> mcc { get; set; }
        public Nullable<int> mnc { get; set; }
        public Nullable<int> lac { get; set; }
        public Nullable<int> cell_id { get; set; }
        public Nullable<int> ignition { get; set; }
        public Nullable<int> avl_inputs { get; set; }
        public Nullable<int> avl_outputs { get; set; }
        public Nullable<int> adc1 { get; set; }
        public Nullable<int> adc2 { get; set; }
        public Nullable<int> adc3 { get; set; }
        public Nullable<double> battery { get; set; }
        public Nullable<double> pwr_ext { get; set; }
        public Nullable<int> extendet_prot_ver { get; set; }
        /// <summary>
        /// Position is split into separate nullable fields, unlike the non-nullable latitude and
        /// longitude of the GPS tables.
        /// </summary>
        public Nullable<double> posinfo_lon { get; set; }
        public Nullable<double> posinfo_lat { get; set; }
        public Nullable<int> posinfo_height { get; set; }
        public Nullable<int> posinfo_speed { get; set; }
        public Nullable<int> posinfo_course { get; set; }
        public Nullable<int> posinfo_numSat { get; set; }
        public Nullable<int> fuel_percent { get; set; }
    }
}
