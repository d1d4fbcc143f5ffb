using HDProtocol;

namespace SSMHDCommunication
{
    /// <summary>
    /// A structure for SealingSystemManager's virtual file's GUI properties
    /// </summary>
    public struct VirtualFileProperties
    {
        /// <summary>
        /// The index of the GUI's graphic style
        /// </summary>
        public int _style;
        /// <summary>
        /// The index of the G.U.I.'s flow display object
        /// </summary>
        public int _flow;
        /// <summary>
        /// The index of the G.U.I.'s average speed display object
        /// </summary>
        public int _aveSpeed;
        /// <summary>
        /// The index of the units for the average speed display object
        /// </summary>
        public int _aveSpeedUnits;
    }
}
