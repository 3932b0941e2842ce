/*
 * Event record that ChangedGPS fills, serializes to JSON and pushes onto Redis lists.
 */
namespace ComponenteBroker
{
    class EventTer
    {
        public string imei;
        public int eventType;
        public string dTime;
        public double lat;
        public double lon;
        public int speed;
        public string address;
        public string plate;
        public string alias;
    }
}
