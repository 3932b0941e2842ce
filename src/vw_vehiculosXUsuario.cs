/*
 * View row linking a vehicle's plate and alias to its IMEI and user account.
 */
namespace ComponenteBroker
{
    public partial class vw_vehiculosXUsuario
    {
        public string plate { get; set; }
        public string alias { get; set; }
        public string sn_imei_id { get; set; }
        public string user_account { get; set; }
    }
}
