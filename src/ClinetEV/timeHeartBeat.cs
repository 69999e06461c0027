using System;
using System.Threading;
using System.Timers;
using System.Net.NetworkInformation;

namespace ClinetEV
{
    class timeHeartBeat : IDisposable
    {
        System.Timers.Timer ti;
        /// <summary>
        /// Only disposes ti when it is not null.
        /// </summary>
        public void Dispose()
        {
            if (ti != null)
            {
                ti.Dispose();
            }
        }
        
    }
}
