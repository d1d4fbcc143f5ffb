/*
 * Value type that holds a snapshot of view settings: two integer sidebar values, a set of display
 * toggles and a vehicle character. The constructor copies each argument into its matching field.
 */
namespace SSMHDJobs
{
    public struct LastCfgView
    {
        public int _leftSidebar;
        public int _rightSidebar;
        public bool _showCompass;
        public bool _drawInLanes;
        public char _vehChar;
        public bool _autoLanesHidden;
        public bool _showNames;
        public bool _showDirection;
        public bool _showAlignment;


        /// <summary>
        /// A struct constructor must assign all nine fields; the default struct instead has zeros,
        /// false flags and '\0' for _vehChar.
        /// </summary>
        public LastCfgView(int leftSidebar, int rightSidebar, bool showCompass, bool drawInLanes, char vehChar, bool autoLanesHidden, bool showNames, bool showDirection, bool showAlignment)
        {
            _leftSidebar = leftSidebar;
            _rightSidebar = rightSidebar;
            _showCompass = showCompass;
            _drawInLanes = drawInLanes;
            _vehChar = vehChar;
            _autoLanesHidden = autoLanesHidden;
            _showNames = showNames;
            _showDirection = showDirection;
            _showAlignment = showAlignment;
        }
    }
}
