using System;

namespace ComponenteBroker
{
    class Conf
    {
        /// <summary>
        /// Holds a server name only; connection strings elsewhere are written inline.
        /// </summary>
        public String serverSQL;
    }
}
