/*
 * Holds, for each monitor event, the name of a script function that PcmoverMonitorCallback runs
 * with that event's arguments. A null or blank name runs no script.
 */
namespace Elretra.Pcmover.CSCS.Pcmover
{
    public class PcmoverMonitorCallbacks
    {
        public string PcmoverStatusChanged
        {
            get;
            set;
        }

        /// <summary>
        /// The named function receives the activity info first and the progress info second.
        /// </summary>
        public string ActivityProgress
        {
            get;
            set;
        }

        public string ActivityChanged
        {
            get;
            set;
        }

        public string MachineChanged
        {
            get;
            set;
        }

        public string TaskChanged
        {
            get;
            set;
        }

        public string TransferMethodChanged
        {
            get;
            set;
        }

        public string PublicPropertyChanged
        {
            get;
            set;
        }
    }
}
