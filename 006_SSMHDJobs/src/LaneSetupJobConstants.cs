namespace SSMHDJobs
{
    /// <summary>
    /// This static class is to store the constants and static values which need to be accessed in various places.
    /// </summary>
    public static class LaneSetupJobConstants
    {
        /// <summary>
        /// Zero marks a missing centroid and 51 an out-of-range one. All fields here are writable
        /// statics, shared across the whole process.
        /// </summary>
        public static int MISSING_CENTROID = 0;
        public static int OUT_OF_RANGE_CENTROID = 51;
        public static int MAX_EVENTS_FOR_AVERAGE = 5;
        public static bool DEBUG_ALIGNMENT = false;
        public static bool DRAW_ALIGNMENT_COLOR_ON_VEHICLE = false;
    }
}
