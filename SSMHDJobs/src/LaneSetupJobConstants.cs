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
        /// <summary>
        /// Highest range bin drawn by the sidebars (bins 0..249, as on the roadway); the tracks
        /// array has 250 entries.
        /// </summary>
        public static int MAX_FAR_RANGE_BIN = 249;
        /// <summary>
        /// Peaks reported by GetHistogramDataMsg (its arrays hold 32).
        /// </summary>
        public static int MAX_PEAKS_REPORTED = 32;
        /// <summary>
        /// Size of the click mark icon, loaded at 13 by 13.
        /// </summary>
        public static int ICON_SIZE = 13;
        /// <summary>
        /// Centroid offsets up to these are drawn as aligned and as a warning, as the roadway's
        /// green (10) and yellow (30) alignment arrows.
        /// </summary>
        public static int UNALIGNED_THRESHOLD = 10;
        public static int WARN_THRESHOLD = 30;
        public static double FEET_TO_METERS_FACTOR = 0.3048;
    }
}
