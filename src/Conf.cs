using System;

namespace ComponenteBroker
{
    class Conf
    {
        /// <summary>
        /// Holds a server name only; the connection strings are read from App.config.
        /// </summary>
        public String serverSQL;
    }
}
