/*
 * Keeps an ordered set of radar lane definitions (HDLane), sorted by near range, and merges
 * overlapping lanes when new ones are added. It derives per-bin type maps and label and icon
 * rectangles for drawing, and it reads and writes the set as a text record stream. Lanes enter
 * through the constructors, AddLane (copy, default naming, overlap resolution, sort) or StreamIn,
 * which feeds each parsed lane through AddLane. SaveList first rewrites the stored lanes in place:
 * AUTO becomes ACTIVE, default names become numbered, and undefined directions become INCOMING. It
 * then sends them to the sensor, either as one message per lane or as the legacy sequence of
 * configuration, names, tuning and approach messages, and ends with a save-to-flash message.
 * GetLane returns copies, while GetLaneReference and the in-place methods work on the stored
 * objects.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

using HDProtocol;
using LorvoRa;
using SSMHDLanguage;

namespace SSMHDJobs
{
    /// <summary>
    /// Wraps an untyped ArrayList whose elements are cast to HDLane on every access, so anything
    /// else stored in it fails at the first cast.
    /// </summary>
    public class LaneList
    {
        #region data

        /// <summary>
        /// Kept in ascending NearRange order by SortLanes after adds and removals, so the lookups
        /// that scan from index 0 return the nearest matching lane first.
        /// </summary>
        private System.Collections.ArrayList _lanes;

        /// <summary>
        /// Public and writable. AddLane without resolve adds a lane only while Count is below this
        /// value, and StreamIn reads at most this many records. The constructors set it to 32,
        /// except the copy constructor, which takes the source's value.
        /// </summary>
        public int MAXLANES;

        #endregion

        #region ctors

        public LaneList()
        {
            MAXLANES = 32;
            _lanes = new System.Collections.ArrayList();
        }

        /// <summary>
        /// The lanes come from rhs.GetLane, so this list gets new HDLane objects built from rhs's
        /// lanes rather than rhs's stored instances.
        /// </summary>
        public LaneList(LaneList rhs)
        {
            MAXLANES = rhs.MAXLANES;
            _lanes = new System.Collections.ArrayList();
            CopyList(rhs);
        }

        /// <summary>
        /// Builds one AUTO lane per message entry, up to 32; a null LanesArr gives an empty list.
        /// Each lane gets the auto default name, a new RadarTuningParams and four approach flags,
        /// all false. No sorting or overlap resolution is done, so the lanes keep the message's
        /// order.
        /// </summary>
        public LaneList(AutoCfgMsg cfgMsg)
        {
            MAXLANES = 32;
            _lanes = new System.Collections.ArrayList();
            for (var i = 0; i < MAXLANES; i++)
            {
                if (cfgMsg.LanesArr != null && i < cfgMsg.LanesArr.Length)
                {
                    HDLane newLane;
                    bool[] approaches;

                    approaches = new bool[4];
                    var autoLaneName = "D" + SSMHDStrings.STR("DEFAULT");

                    var tmp = cfgMsg.LanesArr[i];
                    // The state is forced to AUTO whatever the message reported, so every lane
                    // built here counts in NumAutoLanes and becomes ACTIVE on CaptureAutoLanes.
                    tmp._state = LaneState.AUTO;

                    newLane = new HDLane(autoLaneName, tmp._state,
                        tmp._direction, tmp._nearRange, tmp._farRange,
                        new RadarTuningParams(), approaches);

                    _lanes.Add(newLane);
                }
            }
        }

        //  method to create LaneList from the SavedLaneMsg for GenericSensor
        public LaneList(SavedLaneMsg laneMsg)
        {
            // Holds exactly the one lane carried by the message, added without overlap resolution
            // or sorting.
            MAXLANES = 32;
            _lanes = new System.Collections.ArrayList();
            _lanes.Add(laneMsg.Lane);
        }

        #endregion


        #region properties
        /// <summary>
        /// Same value as NumLanes.
        /// </summary>
        public int Count { get { return _lanes.Count; } }

        /// <summary>
        /// Counts only ACTIVE lanes. AUTO and INACTIVE are counted by their own properties, and
        /// callers add the three together, as the drawing methods do.
        /// </summary>
        public int NumActiveLanes
        {
            get
            {
                var count = 0;
                for (var i = 0; i < Count; i++)
                {
                    if (((HDLane)_lanes[i]).State == LaneState.ACTIVE)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        public int NumAutoLanes
        {
            get
            {
                var count = 0;
                for (var i = 0; i < Count; i++)
                {
                    if (((HDLane)_lanes[i]).State == LaneState.AUTO)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// Returns a fixed factor when metric or UK measurement is selected, and 1 otherwise;
        /// nothing else in this class reads it.
        /// </summary>
        public double OneRangeBin
        {
            get
            {
                if (HDDriver.IsMetric || HDDriver.UseUKMeasurement)
                {
                    return 0.30480000376701355;
                }
                else
                {
                    return 1;
                }
            }
        }

        /// <summary>
        /// EXCLUDED and UNDEFINED lanes are counted by none of the three state counters, so the sum
        /// of the three can be below Count.
        /// </summary>
        public int NumInactiveLanes
        {
            get
            {
                var count = 0;
                for (var i = 0; i < Count; i++)
                {
                    if (((HDLane)_lanes[i]).State == LaneState.INACTIVE)
                    {
                        count++;
                    }
                }
                return count;
            }
        }
        #endregion

        #region methods

        /// <summary>
        /// Stores a copy of lane, so later edits to the caller's object do not reach the list. With
        /// resolve, the copy is merged through ResolveIntersectionOrContainment, which may remove,
        /// truncate or split stored lanes and never checks MAXLANES. Without resolve, the copy is
        /// appended only when fewer than MAXLANES lanes are stored. Returns false only for a null
        /// lane or a full list in the non-resolve path.
        /// </summary>
        public bool AddLane(HDLane lane, bool resolve)
        {
            if (lane == null)
            {
                // A null lane leaves the list untouched, without sorting.
                return false;
            }
            var addedLane = new HDLane(lane);

            // setting the default names
            if (addedLane.State == LaneState.EXCLUDED)
            {
                // EXCLUDED lanes always get the excluded name, even when they had a custom one;
                // default-named AUTO lanes get the same auto name the AutoCfgMsg constructor uses.
                addedLane.Description = SSMHDStrings.STR("EXCLUDED");
            }
            else if (addedLane.IsDefaultName == true && addedLane.State == LaneState.AUTO)
            {
                addedLane.Description = "D" + SSMHDStrings.STR("DEFAULT");
            }

            // resolving lane overlap/containment
            if (resolve)
            {
                // This path always reports success, even when Count has already reached MAXLANES.
                ResolveIntersectionOrContainment(addedLane);
            }
            else
            {
                if (_lanes.Count < MAXLANES)
                {
                    _lanes.Add(addedLane);
                }
                else
                {
                    return false;
                }
            }

            // The non-resolve path appends at the end and the resolve path can leave the new lane
            // out of order, so the list is re-sorted before returning.
            SortLanes();

            return true;
        }

        /// <summary>
        /// Changes stored AUTO lanes to ACTIVE in place. SaveList calls this first so the sensor
        /// and the approach grouping treat these lanes as ACTIVE, and afterwards GetBinTypeArr
        /// reports them as ACTIVE bins.
        /// </summary>
        public void CaptureAutoLanes()
        {
            for (int index = 0; index < Count; index++)
            {
                if (((HDLane)_lanes[index]).State == LaneState.AUTO)
                {
                    ((HDLane)_lanes[index]).State = LaneState.ACTIVE;
                }
            }
        }

        /// <summary>
        /// Replaces the contents with copies taken through source.GetLane; a null source leaves the
        /// list unchanged. MAXLANES is not copied here, and the source's count is not checked
        /// against it. Passing this same list as source empties it, because the clear runs before
        /// source.Count is read.
        /// </summary>
        public void CopyList(LaneList source)
        {
            if (source != null)
            {
                _lanes.Clear();
                for (int i = 0; i < source.Count; i++)
                {
                    var newLaneRef = source.GetLane(i);
                    _lanes.Add(newLaneRef);
                }
            }
        }

        public void EmptyList()
        {
            _lanes.Clear();
        }

        /// <summary>
        /// Maps each bin from 0 to 249 to the type of the lane covering it, or UNDEFINED where no
        /// lane does. Lanes are painted from the last (farthest) to the first, so where ranges
        /// overlap the earlier lane in sorted order wins. Expects every lane's NearBin and FarBin
        /// within 0 to 249, since they index the array directly.
        /// </summary>
        public BinType[] GetBinTypeArr()
        {
            // sv2203
            // This array is of size 250 because the legacy products
            // worked up to 210 bins, and the new products work up
            // to 220 bins (Speed x4, Volume x1 results).
            // The HD Workspace still supports the 210 legacy
            // products, so this method still supports 250 bins.

            // should be the max bin
            var newBins = new BinType[250];

            for (int i = 0; i < 250; i++)
            {
                newBins[i] = BinType.UNDEFINED;
            }
            for (int i = Count - 1; i >= 0; i--)
            {
                var curLane = new HDLane(((HDLane)_lanes[i]));
                int nearBin = curLane.NearBin;
                int farBin = curLane.FarBin;
                var newType = BinType.UNDEFINED;
                switch (curLane.State)
                {
                    case LaneState.ACTIVE:
                        newType = BinType.ACTIVE;
                        break;
                    case LaneState.AUTO:
                        newType = BinType.AUTO;
                        break;
                    case LaneState.EXCLUDED:
                        newType = BinType.EXCLUDED;
                        break;
                    case LaneState.INACTIVE:
                        newType = BinType.INACTIVE;
                        break;
                    // A lane in any other state keeps UNDEFINED here, so its bins are painted back
                    // to UNDEFINED, over anything a later lane wrote there.
                    default:
                        break;
                }
                // The fill includes both end bins; when FarBin is below NearBin nothing is filled,
                // yet the boundary marking below still applies.
                for (int j = nearBin; j <= farBin; j++)
                {
                    newBins[j] = newType;
                }
                if (newType == BinType.ACTIVE || newType == BinType.AUTO || newType == BinType.INACTIVE)
                {
                    // The two end bins are overwritten with BOUNDARY after the fill, leaving the
                    // interior typed. Example: an ACTIVE lane over bins 10 to 20 gives BOUNDARY at
                    // 10 and 20 and ACTIVE at 11 to 19. EXCLUDED lanes keep their type up to their
                    // ends.
                    newBins[nearBin] = newBins[farBin] = BinType.BOUNDARY;
                }
            }
            return newBins;
        }

        /// <summary>
        /// Builds one icon rectangle per drawable lane for a 250-pixel-high lane display. The array
        /// is sized by the ACTIVE, AUTO and INACTIVE counts, but only lanes wider than 7 bins get
        /// an entry, so the trailing slots stay at their default value when narrower lanes exist.
        /// </summary>
        public ListDirectionStruct[] GetDirectionStructArr()
        {
            // The control, graphics context and font are created and disposed here but not used
            // in this method.
            var controlRef = new Control();
            Graphics graphics = controlRef.CreateGraphics();
            Font font = new Font("Tahoma", 7, FontStyle.Bold);
            ListDirectionStruct[] newStructArr = new ListDirectionStruct[0];
            var totalLanes = NumActiveLanes + NumAutoLanes + NumInactiveLanes;
            if (totalLanes > 0)
            {
                newStructArr = new ListDirectionStruct[totalLanes];
                var ptr = 0;
                for (var index = 0; index < Count; index++)
                {
                    var lane = GetLane(index);
                    if (
                        lane.State != LaneState.EXCLUDED &&
                        lane.State != LaneState.UNDEFINED &&
                        ((lane.FarBin - lane.NearBin) > 7))
                    // 7 - number of 'digits' to display beside icon (e.g. "-9999")
                    {
                        var newDir = lane.Direction;
                        // Flips the axis so that bin 249 is at y 0 and bin 0 at y 249. Example: a
                        // lane over bins 100 to 140 gives canvasFarBin 109 and canvasNearBin 149.
                        int canvasFarBin = 249 - lane.FarBin, canvasNearBin = 249 - lane.NearBin;
                        // Adding 0.5 before the int cast rounds the half-span to nearest; for the
                        // lane above, 109 + (int)(40 / 2 + 0.5) = 129 is the lane's vertical
                        // midpoint.
                        var desiredYpos = canvasFarBin + (int)(((float)canvasNearBin - (float)canvasFarBin) / 2F + 0.5F);

                        int imageHeight = 9;
                        int imageWidth = 20;

                        // The icon's x position depends only on direction: 100 for BOTH, 119 for
                        // OUTGOING, and 105 for INCOMING or UNDEFINED.
                        var newXpos = 105;
                        if (lane.Direction == LaneDirection.BOTH)
                        {
                            newXpos = 100;
                        }
                        else if (lane.Direction == LaneDirection.OUTGOING)
                        {
                            newXpos = 119;
                        }

                        // Centres the 9-pixel icon on the midpoint; integer division gives 4, so
                        // the midpoint 129 becomes top y 125.
                        var newYpos = desiredYpos - imageHeight / 2;

                        newStructArr[ptr++] = new ListDirectionStruct(
                                              newDir,
                                              new System.Drawing.Rectangle(newXpos, newYpos, imageWidth, imageHeight));
                    }
                }
            }
            // These objects are disposed only when the method returns normally.
            graphics.Dispose();
            controlRef.Dispose();
            font.Dispose();
            return newStructArr;
        }

        // returns the first bin after the active lane of interest and before any other lane
        // (active lane or autolane).  Returns 249 if not defined.
        //
        // Note:  This doesn't include shoulders in the Extended Range products
        int GetFarRangeShoulderBoundary(int binSelected)
        {
            //  HD/PAS/VCC max bin is 249
            int maxBin = 249;

            // Finds the smallest NearBin that is strictly greater than binSelected, starting from
            // a cap of 249. Example: lanes starting at bins 30, 80 and 120 give 120 for
            // binSelected 90, and 249 for binSelected 130. A lane starting exactly at 249 never
            // lowers the result.
            for (int i = 0; i < Count; i++)
            {
                int boundary = new HDLane((HDLane)_lanes[i]).NearBin;
                if (boundary > binSelected && boundary < maxBin)
                {
                    maxBin = boundary;
                }
            }
            return maxBin;
        }

        /// <summary>
        /// Returns the stored object itself, so edits through it change the list directly. Changing
        /// NearRange this way leaves the sort order stale until something calls SortLanes. Indexes
        /// at or past Count give null.
        /// </summary>
        public HDLane GetLaneReference(int index)
        {
            if (index < _lanes.Count)
            {
                return (HDLane)_lanes[index];
            }
            return null;
        }

        public int NumLanes => _lanes.Count;

        /// <summary>
        /// Returns a new HDLane built from the stored one, so edits to the result do not reach the
        /// list; indexes at or past Count give null.
        /// </summary>
        public HDLane GetLane(int index)
        {
            if (index < _lanes.Count)
            {
                return new HDLane((HDLane)_lanes[index]);
            }
            return null;
        }

        /// <summary>
        /// Matches by exact floating-point equality on NearRange and returns a copy of the first
        /// match in sorted order, or null if none matches.
        /// </summary>
        public HDLane GetLane(double near)
        {
            for (var i = 0; i < Count; i++)
            {
                if (((HDLane)_lanes[i]).NearRange == near)
                {
                    return new HDLane((HDLane)_lanes[i]);
                }
            }
            return null;
        }

        /// <summary>
        /// Compares the stored NearRange and FarRange with the two arguments, whereas GetLaneIndex
        /// and RemoveLane with the same parameter names compare NearBin and FarBin.
        /// </summary>
        public HDLane GetLane(int nearBin, int farBin)
        {
            for (var i = 0; i < Count; i++)
            {
                if (((HDLane)_lanes[i]).NearRange == nearBin &&
                   ((HDLane)_lanes[i]).FarRange == farBin)
                {
                    return new HDLane((HDLane)_lanes[i]);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a copy of the first lane whose bins cover bin, both ends included. In a gap it
        /// returns a new, unlisted lane spanning the gap instead. Example: with lanes over bins 10
        /// to 40 and 60 to 90, bin 50 gives a lane whose near value is 40 and far value is 60.
        /// </summary>
        public HDLane GetLaneAtBin(int bin)
        {
            var lane = new HDLane();
            for (var i = 0; i < Count; i++)
            {
                if (((HDLane)_lanes[i]).NearBin <= bin &&
                   ((HDLane)_lanes[i]).FarBin >= bin)
                {
                    return new HDLane((HDLane)_lanes[i]);
                }
            }
            // The shoulder methods return bin numbers, and these are stored through the feet-based
            // setters as they are; the near side falls back to 0 and the far side to 249 when no
            // neighbour exists.
            lane.NearRangeInFeet = GetNearRangeShoulderBoundary(bin);
            lane.FarRangeInFeet = GetFarRangeShoulderBoundary(bin);
            return lane;
        }

        /// <summary>
        /// Returns the index of the first lane covering bin inclusively, or -1. The double
        /// parameter is compared directly with the integer bin bounds.
        /// </summary>
        public int GetLaneIndex(double bin)
        {
            for (var i = 0; i < Count; i++)
            {
                if (((HDLane)_lanes[i]).NearBin <= bin &&
                   ((HDLane)_lanes[i]).FarBin >= bin)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Requires both bins to match exactly, so a lane that merely contains the range is not
        /// found; -1 otherwise.
        /// </summary>
        public int GetLaneIndex(int nearBin, int farBin)
        {
            for (var i = 0; i < _lanes.Count; i++)
            {
                if (((HDLane)_lanes[i]).NearBin == nearBin &&
                   ((HDLane)_lanes[i]).FarBin == farBin)
                {
                    return i;
                }
            }
            return -1;
        }

        //  v4.4 added method
        public LaneState GetLaneType(int index)
        {
            // Both bounds are checked here, so a negative or too-large index gives UNDEFINED
            // rather than null or an exception.
            if (index >= 0 && index < _lanes.Count)
            {
                return new HDLane((HDLane)_lanes[index]).State;
            }
            return LaneState.UNDEFINED;
        }

        /// <summary>
        /// Gives the state of the first lane covering bin. A gap gives UNDEFINED, the same value a
        /// stored UNDEFINED lane gives, so the two cases look alike to callers.
        /// </summary>
        public LaneState GetLaneTypeAtBin(int bin)
        {
            for (var i = 0; i < _lanes.Count; i++)
            {
                if (bin >= ((HDLane)_lanes[i]).NearBin && bin <= ((HDLane)_lanes[i]).FarBin)
                {
                    return new HDLane((HDLane)_lanes[i]).State;
                }
            }
            return LaneState.UNDEFINED;
        }

        /// <summary>
        /// Builds one label rectangle per drawable lane, using the same filter and vertical flip as
        /// the direction icons. Text size is measured with a Tahoma 7 bold font on a graphics
        /// object from a new Control. As with the icons, slots stay unassigned for counted lanes
        /// that are 7 bins wide or narrower.
        /// </summary>
        public ListNamesStruct[] GetNamesStructArr()
        {
            var controlRef = new Control();
            Graphics graphics = controlRef.CreateGraphics();
            Font font = new Font("Tahoma", 7, FontStyle.Bold);
            ListNamesStruct[] newStructArr = new ListNamesStruct[0];
            var totalLanes = NumActiveLanes + NumAutoLanes + NumInactiveLanes;
            if (totalLanes > 0)
            {
                newStructArr = new ListNamesStruct[totalLanes];
                var ptr = 0;
                SizeF size;
                for (var index = 0; index < Count; index++)
                {
                    var lane = GetLane(index);
                    if (
                        lane.State != LaneState.EXCLUDED &&
                        lane.State != LaneState.UNDEFINED &&
                        (lane.FarBin - lane.NearBin) > 7
                        ) // 7 - number of 'digits' to display beside icon (e.g. "-9999")
                    {
                        // new char[1] holds a single NUL character, so this strips the NUL padding
                        // that StreamIn adds to short names. The size below is measured on the
                        // untrimmed Description.
                        var text = lane.Description.Trim(new char[1]);
                        int canvasFarBin = 249 - lane.FarBin, canvasNearBin = 249 - lane.NearBin;
                        var desiredYpos = canvasFarBin + (int)(((float)canvasNearBin - (float)canvasFarBin) / 2F + 0.5F);
                        size = graphics.MeasureString(lane.Description, font);
                        // Subtracts half the rounded text height so the label is vertically
                        // centred on the lane midpoint; a height of 11.3 gives an offset of 6.
                        var newYpos = (int)(size.Height / 2F + 0.5F);
                        newYpos = desiredYpos - newYpos;
                        // sv2252 - HD Name label to the left of the lane
                        // to avoid direction icon overlap
                        var newXpos = 26;
                        // OUTGOING labels are right-aligned to x 197 while all others start at x
                        // 26; for example, a measured width of 40.7 puts the label at 197 - 40 =
                        // 157.
                        if (lane.Direction == LaneDirection.OUTGOING)
                        { // incoming left side, outgoing right side
                            newXpos = 197 - (int)size.Width;
                        }

                        // The width is the truncated measured width plus 2 pixels; the height is
                        // the truncated measured height.
                        newStructArr[ptr++] = new ListNamesStruct(text,
                                              new System.Drawing.Rectangle(
                                              newXpos, newYpos, (int)size.Width + 2, (int)size.Height));
                    }
                }
            }
            graphics.Dispose();
            controlRef.Dispose();
            font.Dispose();
            return newStructArr;
        }

        // returns the first bin after a lane with no other lanes between.
        // Returns 0 if not defined.

        public int GetNearRangeShoulderBoundary(int binSelected)
        {
            // Finds the largest FarBin that is strictly below binSelected, or 0 if none. Example:
            // lanes ending at 20, 60 and 100 give 60 for binSelected 75. A lane ending at bin 0
            // cannot raise the result above the starting 0.
            int leastRight = 0;
            for (int i = 0; i < Count; i++)
            {
                var boundary = ((HDLane)_lanes[i]).FarBin;
                if (boundary < binSelected && boundary > leastRight)
                {
                    leastRight = boundary;
                }
            }
            return leastRight;
        }

        public void RemoveAutoLanes()
        {
            for (int i = 0; i < Count; i++)
            {
                if (((HDLane)_lanes[i]).State == LaneState.AUTO)
                {
                    // The post-decrement makes the loop re-examine slot i, which now holds the
                    // element that shifted down, so adjacent AUTO lanes are all removed.
                    _lanes.RemoveAt(i--);
                }
            }
            SortLanes();
        }

        /// <summary>
        /// Removes by position with no bounds check of its own, so an invalid index reaches
        /// ArrayList.RemoveAt, which throws ArgumentOutOfRangeException.
        /// </summary>
        public void RemoveLane(int index)
        {
            _lanes.RemoveAt(index);
            SortLanes();
        }

        /// <summary>
        /// Removes only the first lane whose bins match exactly; if nothing matches, the list is
        /// unchanged apart from the sort.
        /// </summary>
        public void RemoveLane(int nearBin, int farBin)
        {
            for (var i = 0; i < Count; i++)
            {
                if (((HDLane)_lanes[i]).NearBin == nearBin &&
                   ((HDLane)_lanes[i]).FarBin == farBin)
                {
                    _lanes.RemoveAt(i);
                    break;
                }
            }
            SortLanes();
        }

        /// <summary>
        /// called whenever a LoadWorkspace is called.
        /// 
        /// ChangeLaneArrays checks for:
        /// - if lanes contains only default names : renames the lanes to 'LANE_##'
        /// - when the state excluded : renams the lanes to '-EXCLUDED-'
        /// </summary>
        public void RenameDefaultLaneNames()
        {
            // Sorting first makes the LANE_ numbers follow near-range order from the sensor
            // outward.
            SortLanes();

            int count = 0;
            for (var i = 0; i < _lanes.Count; i++)
            {
                if (((HDLane)_lanes[i]).IsDefaultName == true)
                {
                    if (((HDLane)_lanes[i]).State == LaneState.ACTIVE ||
                        ((HDLane)_lanes[i]).State == LaneState.AUTO ||
                        ((HDLane)_lanes[i]).State == LaneState.INACTIVE)
                    {
                        // Only default-named ACTIVE, AUTO and INACTIVE lanes consume numbers, so
                        // custom-named lanes leave no gaps. Numbers below 10 get a leading zero:
                        // the third renamed lane becomes LANE_03 and the twelfth LANE_12.
                        count++;
                        var laneName = "LANE_";
                        if (count < 10)
                        {
                            laneName += "0";
                        }
                        laneName += count.ToString();
                        ((HDLane)_lanes[i]).Description = laneName;
                        continue;
                    }
                }
                // Reached by custom-named lanes and by default-named EXCLUDED or UNDEFINED lanes;
                // an UNDEFINED lane keeps whatever name it has.
                if (((HDLane)_lanes[i]).State == LaneState.EXCLUDED)
                {
                    ((HDLane)_lanes[i]).Description = SSMHDStrings.STR("EXCLUDED");
                }
            }
        }

        /// <summary>
        /// Sets UNDEFINED directions to INCOMING in place; SaveList runs this before sending, so
        /// saved lanes carry a concrete direction.
        /// </summary>
        public void ChangeUndefinedLaneDirection()
        {
            for (int i = 0; i < _lanes.Count; i++)
            {
                if (((HDLane)_lanes[i]).Direction == LaneDirection.UNDEFINED)
                {
                    ((HDLane)_lanes[i]).Direction = LaneDirection.INCOMING;
                }
            }
        }

        /// <summary>
        /// Merges lane into the sorted list by comparing each stored lane's range relationship with
        /// it, in list order. CONTAINED, ABOVE, OVERLAP_HIGH and BELOW keep the scan going.
        /// SPANNING and OVERLAP_LOW place the lane and return, and otherwise it is appended at the
        /// end. The argument object itself is stored, not a copy, and the BELOW case edits its
        /// NearRange. Nothing here checks MAXLANES.
        /// </summary>
        public void ResolveIntersectionOrContainment(HDLane lane)
        {
            for (int i = 0; i < Count; i++)
            {
                // node is a copy used only for comparison and for reading old values; the changes
                // below go through _lanes[i] so they reach the stored lane.
                var node = new HDLane((HDLane)_lanes[i]);
                var rel = node.GetRangeRelationship(lane);
                if (rel == RangeRelationship.CONTAINED || rel == RangeRelationship.ABOVE)
                {
                    // After the removal, the decrement makes the next iteration look at the lane
                    // that shifted into slot i.
                    _lanes.RemoveAt(i--); // remove the existing lane that links overlap
                    continue;
                }
                else if (rel == RangeRelationship.SPANNING)
                { // the new lane's spanning existing lanes is supported by lane-splitting process.
                    // Each side counts as a real leftover only if it is at least 8 bins wide.
                    // nearSpan means the new lane starts 8 or more bins after the stored one
                    // starts; farSpan means the stored lane ends 8 or more bins after the new one
                    // ends. Example: stored bins 10 to 60 and new bins 30 to 40 give leftovers of
                    // 20 and 20, so both are true.
                    bool nearSpan = true;
                    bool farSpan = true;
                    if ((lane.NearBin - node.NearBin) < 8)
                    {
                        nearSpan = false;
                    }
                    if ((node.FarBin - lane.FarBin) < 8)
                    {
                        farSpan = false;
                    }

                    if (nearSpan == false && farSpan == false)
                    {
                        // When neither leftover reaches 8 bins, the new lane replaces the stored
                        // lane in its slot, taking over its whole former range.
                        _lanes[i] = lane;
                        return;
                    }
                    else if (nearSpan && farSpan) // split current node into two with the new lane in between
                    {
                        // The far remainder is a fresh HDLane with only the ranges and state taken
                        // from the stored lane; its name, direction and tuning are whatever
                        // HDLane's default constructor gives. In the example, the result is stored
                        // 10 to 30, new 30 to 40, and the remainder 40 to 60.
                        HDLane newNode = new HDLane();
                        newNode.NearRange = lane.FarRange;
                        newNode.FarRange = node.FarRange;
                        newNode.State = node.State;
                        ((HDLane)_lanes[i]).FarRange = lane.NearRange;
                        // Both branches put the new lane and then the remainder right after the
                        // truncated stored lane, so the order stays sorted.
                        if (i < Count - 1)
                        {
                            _lanes.Insert((i += 1), lane);
                            _lanes.Insert((i += 1), newNode);
                            return;
                        }
                        else
                        {
                            _lanes.Add(lane);
                            _lanes.Add(newNode);
                            return;
                        }
                    }
                    else if (nearSpan) // truncate current node to end where new lane begins
                    {
                        ((HDLane)_lanes[i]).FarRange = lane.NearRange;
                        // The stored lane now ends where the new lane starts, and the new lane
                        // goes directly after it; its narrow far leftover, under 8 bins, is
                        // absorbed by the new lane.
                        if (i < Count - 1)
                        {
                            _lanes.Insert((i += 1), lane);
                            return;
                        }
                        else
                        {
                            _lanes.Add(lane);
                            return;
                        }
                    }
                    else if (farSpan) // truncate current node to start where new lane ends
                    {
                        ((HDLane)_lanes[i]).NearRange = lane.FarRange;
                        // The stored lane now starts where the new lane ends and the new lane is
                        // placed after it, out of near-range order; AddLane's SortLanes call moves
                        // it ahead.
                        _lanes.Insert((i += 1), lane);
                        return;
                    }
                    return;
                }
                else if (rel == RangeRelationship.OVERLAP_LOW)
                { // move current to the right of new lane & insert new lane in list
                    ((HDLane)_lanes[i]).NearRange = lane.FarRange;
                    // Insert(i++) puts the new lane before the stored lane, and i then points at
                    // the stored lane, whose start was moved to the new lane's far range.
                    _lanes.Insert((i++), lane);
                    // A truncated lane narrower than 8 bins is dropped unless it is EXCLUDED,
                    // which keeps even very narrow excluded ranges.
                    if (((HDLane)_lanes[i]).State != LaneState.EXCLUDED &&
                        ((HDLane)_lanes[i]).WidthAsBins < 8)
                    { // if current becomes a silver lane, delete it
                        _lanes.RemoveAt(i);
                    }
                    // Returns without scanning the remaining lanes, so later stored lanes are not
                    // compared with the new one.
                    return;
                }
                else if (rel == RangeRelationship.OVERLAP_HIGH)
                { // move current to the left of new lane and leave new lane at end
                    ((HDLane)_lanes[i]).FarRange = lane.NearRange;
                    if (((HDLane)_lanes[i]).State != LaneState.EXCLUDED &&
                        ((HDLane)_lanes[i]).WidthAsBins < 8)
                    { // if current becomes a silver lane, delete it
                        // Same width rule as above; the decrement re-examines the slot, and the
                        // scan continues because the new lane may also reach later lanes.
                        _lanes.RemoveAt(i--);
                    }
                    continue;
                }
                else if (rel == RangeRelationship.BELOW) // set new lane's top to current node's bottom
                {
                    // Moves the new lane's start up to the stored lane's far range, changing the
                    // caller's object, and keeps scanning with that narrower lane.
                    lane.NearRange = ((HDLane)_lanes[i]).FarRange;
                    continue;
                }
            }
            // Reached only when no SPANNING or OVERLAP_LOW case placed the lane; the list may
            // exceed MAXLANES here.
            _lanes.Add(lane);
        }

        /// <summary>
        /// The three calls below rewrite states, names and directions in the stored lanes before
        /// any sending, so those changes stay even if communication fails. In non-legacy mode the
        /// sensor's lanes are cleared first, then each lane is written in list order, and the set
        /// is committed to flash.
        /// </summary>
        public bool SaveList()
        {
            CaptureAutoLanes();
            RenameDefaultLaneNames();
            ChangeUndefinedLaneDirection();

            if (HDDriver.IsLegacy)
            {
                return LegacySaveList();
            }
            else
            {
                // MUST CLEAR PAST DEFINED LANES
                ClearLaneConfigMsg clearMsg = new ClearLaneConfigMsg(true, 0, 0);
                // If the clear fails, nothing further is sent and the result is false.
                if (clearMsg.Communicate())
                {
                    for (var i = 0; i < _lanes.Count; i++)
                    {
                        SavedLaneMsg msg = new SavedLaneMsg(0xFF, (HDLane)_lanes[i], HDMsg.AccessType.WRITE);
                        // The first failed lane message returns false at once; the clear and any
                        // lanes already written are not undone.
                        if (msg.Communicate() == false)
                        {
                            return false;
                        }
                    }
                    // Flash is written only after every lane message has succeeded.
                    SaveToFlashMsg savemsg = new SaveToFlashMsg();
                    if (savemsg.Communicate())
                        return true;
                }
                return false;
            }
        }

        public bool LegacySaveList()
        {
            // The && chain stops at the first failing message and skips the flash save; messages
            // that already succeeded are not undone. Order: configuration, names, tuning, second
            // tuning, then approaches.
            if (SaveConfiguration() &&
                SaveNames() &&
                SaveTuningParams() &&
                SaveTuningParams2() &&                 // v2090
                SaveApproachInformation())
            {
                SaveToFlashMsg savemsg = new SaveToFlashMsg();
                if (savemsg.Communicate())
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Saves the lane configuration of a detection profile to the HD system.
        /// </summary>
        /// <returns>True if successful; otherwise false.</returns>
        public bool SaveConfiguration()
        {
            // Sends state, direction and ranges per lane in list order; the other legacy messages
            // use the same order, so entries line up by index.
            LaneStruct[] lanes = new LaneStruct[Count];

            for (int i = 0; i < Count; i++)
            {
                lanes[i]._state = ((HDLane)_lanes[i]).State;
                lanes[i]._direction = ((HDLane)_lanes[i]).Direction;
                lanes[i]._nearRange = ((HDLane)_lanes[i]).NearRange;
                lanes[i]._farRange = ((HDLane)_lanes[i]).FarRange;
            }

            var msg = new SavedCfgMsg(HDMsg.AccessType.WRITE);
            msg.LanesArr = lanes;
            return msg.Communicate();
        }



        /// <summary>
        /// Maps AUTO to ACTIVE and any state outside the four listed to INACTIVE. Directions become
        /// single letters: OUTGOING 'L', BOTH 'B', and INCOMING or UNDEFINED 'R'. These match the
        /// left and right words StreamIn and StreamOut use.
        /// </summary>
        public bool SaveNames()
        {
            var msg = new LaneInformationMsg(HDMsg.AccessType.WRITE);
            var laneInfoArr = new LaneInformation[Count];
            for (int i = 0; i < Count; i++)
            {
                laneInfoArr[i] = new LaneInformation();
                switch (((HDLane)_lanes[i]).State)
                {
                    case LaneState.ACTIVE:
                        laneInfoArr[i].State = (byte)LaneState.ACTIVE;
                        break;
                    case LaneState.AUTO:
                        laneInfoArr[i].State = (byte)LaneState.ACTIVE;
                        break;
                    case LaneState.INACTIVE:
                        laneInfoArr[i].State = (byte)LaneState.INACTIVE;
                        break;
                    case LaneState.EXCLUDED:
                        laneInfoArr[i].State = (byte)LaneState.EXCLUDED;
                        break;
                    default:
                        laneInfoArr[i].State = (byte)LaneState.INACTIVE;
                        break;
                }
                laneInfoArr[i].Description = ((HDLane)_lanes[i]).Description;
                if (((HDLane)_lanes[i]).Direction == LaneDirection.OUTGOING)
                {
                    laneInfoArr[i].Direction = 'L';
                }
                else if (((HDLane)_lanes[i]).Direction == LaneDirection.BOTH)
                {
                    laneInfoArr[i].Direction = 'B';
                }
                else
                {
                    laneInfoArr[i].Direction = 'R';
                }
            }
            msg.Lanes = laneInfoArr;
            msg.ConfiguredLanes = (byte)Count;
            // AUTO lanes count as active to match the state mapping above; after SaveList's
            // CaptureAutoLanes there are none left to add.
            msg.ActiveLanes = (byte)(NumActiveLanes + NumAutoLanes);
            return msg.Communicate();
        }

        /// <summary>
        /// Sends the five per-lane tuning multipliers, in list order, with the lane count.
        /// </summary>
        public bool SaveTuningParams()
        {
            var p = new RadarTuningMsg(HDMsg.AccessType.WRITE);
            var tuningArr = new RadarTuningParams[Count];
            for (var i = 0; i < Count; i++)
            {
                tuningArr[i] = new RadarTuningParams();
                tuningArr[i].ThresholdMultiplier = ((HDLane)_lanes[i]).ThresholdMultiplier;
                tuningArr[i].SpeedMultiplier = ((HDLane)_lanes[i]).SpeedMultiplier;
                tuningArr[i].DefaultLoopSizeFactor = ((HDLane)_lanes[i]).DefaultLoopSizeFactor;
                tuningArr[i].MinGapMultiplier = ((HDLane)_lanes[i]).MinGapMultiplier;
                tuningArr[i].VolumeMultiplier = ((HDLane)_lanes[i]).VolumeMultiplier;
            }

            p.ConfiguredLanes = Count;
            p.TuningParams = tuningArr;
            return p.Communicate();
        }

        //  V2090 added method
        public bool SaveTuningParams2()
        {
            // Carries only the per-lane DirectionProtection flag, indexed like the other legacy
            // messages.
            var p = new RadarTuningMsg2(HDMsg.AccessType.WRITE);
            var tuningArr = new bool[Count];
            for (var i = 0; i < Count; i++)
            {
                tuningArr[i] = ((HDLane)_lanes[i]).DirectionProtection;
            }
            p.ConfiguredLanes = Count;
            p.TuningParams = tuningArr;
            return p.Communicate();
        }


        /// <summary>
        /// Reads the sensor's approach descriptions first and writes them back with rebuilt lane
        /// lists, so the descriptions are kept and only membership changes. At most 4 approaches
        /// are handled. Only ACTIVE lanes join approaches, and they are numbered among ACTIVE lanes
        /// only. Membership is built in two passes: the first counts the lanes per approach to size
        /// the arrays, and the second fills them.
        /// </summary>
        public bool SaveApproachInformation()
        {
            //  v2060 changes - support Config Plus

            ApproachInformationMsg infoMsg = new ApproachInformationMsg(HDMsg.AccessType.READ); // read from sensor first
            // A failed read returns false before anything is written.
            if (infoMsg.Communicate() == false)
                return false;

            int i;
            int j;
            int numApproach = 0;

            // Null or empty descriptions leave numApproach at 0, so an approach message with no
            // approaches is written.
            if (infoMsg.ApproachDescriptions != null && infoMsg.ApproachDescriptions.Length > 0)
            {
                numApproach = infoMsg.ApproachDescriptions.Length;

                //  PAS, HD only support 4
                if (numApproach > 4)
                {
                    numApproach = 4;
                }
            }

            int[] numLanesInGroupArr = new int[numApproach]; // count lanes per group
            for (i = 0; i < Count; i++)
            {
                if (((HDLane)_lanes[i]).State == LaneState.ACTIVE)
                {
                    for (j = 0; j < numApproach; j++)
                    {
                        // Approaches is read at indexes below numApproach, which is at most 4, so
                        // each ACTIVE lane needs at least that many flags.
                        if (((HDLane)_lanes[i]).Approaches[j])
                        {
                            numLanesInGroupArr[j]++;
                        }
                    }
                }
            }


            // These length-4 arrays survive only for groups at or past numApproach, and those
            // groups are never placed in the message.
            int[] group0Lanes = new int[4];
            int[] group1Lanes = new int[4];
            int[] group2Lanes = new int[4];
            int[] group3Lanes = new int[4];

            for (i = 0; i < numApproach; i++)
            {
                switch (i)
                {
                    case 0:
                        group0Lanes = new int[numLanesInGroupArr[0]];
                        // After sizing its array, each counter is reset to 0 so the second pass
                        // can reuse it as the write position.
                        numLanesInGroupArr[0] = 0;
                        break;
                    case 1:
                        group1Lanes = new int[numLanesInGroupArr[1]];
                        numLanesInGroupArr[1] = 0;
                        break;
                    case 2:
                        group2Lanes = new int[numLanesInGroupArr[2]];
                        numLanesInGroupArr[2] = 0;
                        break;
                    case 3:
                        group3Lanes = new int[numLanesInGroupArr[3]];
                        numLanesInGroupArr[3] = 0;
                        break;
                }
            } // count lanes per group

            // The index advances once per ACTIVE lane, whether or not the lane is in any approach.
            // Example: states ACTIVE, EXCLUDED, ACTIVE, with the third lane in approaches 0 and 2,
            // put index 1 into both group0Lanes and group2Lanes.
            int activeLaneIndex = 0; // calculate LaneIndex, only workin with ACTIVE Lanes 
            for (i = 0; i < Count; i++)
            {
                if (((HDLane)_lanes[i]).State == LaneState.ACTIVE)
                {
                    for (j = 0; j < numApproach; j++)
                    {
                        if (((HDLane)_lanes[i]).Approaches[j])
                        {
                            switch (j)
                            {
                                case 0:
                                    group0Lanes[numLanesInGroupArr[0]++] = activeLaneIndex;
                                    break;
                                case 1:
                                    group1Lanes[numLanesInGroupArr[1]++] = activeLaneIndex;
                                    break;
                                case 2:
                                    group2Lanes[numLanesInGroupArr[2]++] = activeLaneIndex;
                                    break;
                                case 3:
                                    group3Lanes[numLanesInGroupArr[3]++] = activeLaneIndex;
                                    break;
                            }
                        }
                    }
                    activeLaneIndex++;
                }
            } // count ACTIVE lanes per group

            ApproachInformation[] infoArr = new ApproachInformation[numApproach];

            for (i = 0; i < numApproach; i++)
            {
                switch (i)
                {
                    case 0:
                        infoArr[0] = new ApproachInformation();
                        infoArr[0].Lanes = group0Lanes;
                        infoArr[0].Description = infoMsg.ApproachDescriptions[0];
                        break;
                    case 1:
                        infoArr[1] = new ApproachInformation();
                        infoArr[1].Lanes = group1Lanes;
                        infoArr[1].Description = infoMsg.ApproachDescriptions[1];
                        break;
                    case 2:
                        infoArr[2] = new ApproachInformation();
                        infoArr[2].Lanes = group2Lanes;
                        infoArr[2].Description = infoMsg.ApproachDescriptions[2];
                        break;
                    case 3:
                        infoArr[3] = new ApproachInformation();
                        infoArr[3].Lanes = group3Lanes;
                        infoArr[3].Description = infoMsg.ApproachDescriptions[3];
                        break;
                }
            } // create infoArr

            // A new write message replaces the read one; the descriptions were already copied into
            // infoArr above.
            infoMsg = new ApproachInformationMsg(HDMsg.AccessType.WRITE); // write to sensor
            infoMsg.NumApproachesInMsg = infoMsg.NumConfiguredApproaches = (byte)numApproach;
            infoMsg.Approaches = infoArr;

            infoMsg.NumApproachesInMsg = (byte)numApproach;       // PAS,HD,VCC always write as many approaches as supported
            infoMsg.NumConfiguredApproaches = (byte)numApproach;  // PAS,HD,VCC always write as many approaches as supported

            // Communicate's return value is not used; success is taken from ValidResponse alone.
            infoMsg.Communicate();

            if (infoMsg.ValidResponse)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sorts in place by ascending NearRange, moving references rather than copies. Scanning
        /// from the end, each lane is moved in front of the first earlier lane with a strictly
        /// larger NearRange. Lanes with equal NearRange keep their relative order. Example: 30, 10,
        /// 20 becomes 20, 30, 10 and then 10, 20, 30.
        /// </summary>
        public void SortLanes()
        {
            // littlest lanes first setup

            if (Count < 2)
            {
                return;
            }
            var lane = new HDLane();
            var sortLane = new HDLane();
            for (int i = Count - 1; i >= 0; i--)
            {
                lane = (HDLane)_lanes[i];
                var destination = i;
                for (int j = 0; j < i; j++)
                {
                    sortLane = (HDLane)_lanes[j];
                    if (lane.NearRange < sortLane.NearRange)
                    {
                        destination = j;
                        break;
                    }
                }
                if (destination != i)
                { // if lane must shift, then erase and re-instert at destination
                    // The post-increment cancels the loop's decrement, so slot i is examined again
                    // with the element that shifted into it.
                    _lanes.RemoveAt(i++);
                    _lanes.Insert(destination, lane);
                }
            }
        }

        /// <summary>
        /// Clears the list, then reads up to MAXLANES fixed-order 12-line records. Each key must
        /// start its line exactly as StreamOut writes it. Any malformed line returns false, leaving
        /// the lanes parsed so far in the list. Each parsed lane goes through AddLane with resolve,
        /// so overlapping saved lanes are merged, and the list can end up with a different count
        /// than the file's records.
        /// </summary>
        public bool StreamIn(ref StreamReader sr)
        {
            EmptyList();
            string line = "";
            // Only CR and LF are trimmed, so spaces stay part of keys and values; the spacing
            // around each "=" must match exactly.
            char[] trimChars = new char[] { '\n', '\r' };
            var p = new StringParser();
            for (var j = 0; j < MAXLANES; j++)
            {
                line = sr.ReadLine();
                if (line != null)
                {
                    line = line.Trim(trimChars);
                }
                // A null line means the end of the stream. After the first record this iteration
                // does nothing, and the remaining iterations find null too.
                if (line != null)
                {
                    HDLane lane = new HDLane();
                    if (line.IndexOf("Name = ") == 0)
                    {
                        // 7 is the length of "Name = "; each later Remove count likewise equals
                        // its key's length.
                        line = line.Remove(0, 7);
                        // Names over 8 characters reject the whole stream; shorter ones are padded
                        // with NUL to exactly 8, which GetNamesStructArr trims off for display.
                        if (line.Length > 8)
                        {
                            return false;
                        }
                        if (line.Length < 8)
                        {
                            line = line.PadRight(8, '\0');
                        }
                        lane.Description = line;
                    }
                    else
                    {
                        return false;
                    }
                    line = sr.ReadLine();
                    line = line.Trim(trimChars);
                    if (line.IndexOf("Near = ") == 0)
                    {
                        line = line.Remove(0, 7);
                        if (p.IsStringNumeric(line))
                        {
                            // The invariant culture matches the point-separated numbers StreamOut
                            // writes, so files read back the same in any locale.
                            lane.NearRangeInFeet = Convert.ToDouble(line, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                    line = sr.ReadLine();
                    line = line.Trim(trimChars);
                    if (line.IndexOf("Far = ") == 0)
                    {
                        line = line.Remove(0, 6);
                        if (p.IsStringNumeric(line))
                        {
                            lane.FarRangeInFeet = Convert.ToDouble(line, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                    line = sr.ReadLine();
                    line = line.Trim(trimChars);
                    if (line.IndexOf("State = ") == 0)
                    {
                        line = line.Remove(0, 8);
                        // These values are compared with the lower-case names StreamOut writes.
                        if (line == "active")
                        {
                            lane.State = LaneState.ACTIVE;
                        }
                        else if (line == "auto")
                        {
                            lane.State = LaneState.AUTO;
                        }
                        else if (line == "excluded")
                        {
                            lane.State = LaneState.EXCLUDED;
                        }
                        else if (line == "inactive")
                        {
                            lane.State = LaneState.INACTIVE;
                        }
                        else if (line == "undefined")
                        {
                            lane.State = LaneState.UNDEFINED;
                        }
                        else { return false; }
                    }
                    else { return false; }
                    line = sr.ReadLine();
                    line = line.Trim(trimChars);
                    if (line.IndexOf("Direction = ") == 0)
                    {
                        line = line.Remove(0, 12);
                        // "left" maps to OUTGOING and "right" to INCOMING, the same pairing
                        // SaveNames uses for its L and R letters.
                        if (line == "left")
                        {
                            lane.Direction = LaneDirection.OUTGOING;
                        }
                        else if (line == "right")
                        {
                            lane.Direction = LaneDirection.INCOMING;
                        }
                        else if (line == "both")
                        {
                            lane.Direction = LaneDirection.BOTH;
                        }
                        else if (line == "undefined")
                        {
                            lane.Direction = LaneDirection.UNDEFINED;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }

                    line = sr.ReadLine();
                    line = line.Trim(trimChars);
                    if (line.IndexOf("DefaultLoopSizeFactor = ") == 0)
                    {
                        line = line.Remove(0, 24);
                        if (p.IsStringNumeric(line))
                        {
                            // The tuning values are parsed as double and narrowed to float, so
                            // text with more precision than float holds is rounded.
                            lane.DefaultLoopSizeFactor = (float)Convert.ToDouble(line, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                    line = sr.ReadLine();
                    line = line.Trim(trimChars);
                    if (line.IndexOf("SpeedMultiplier = ") == 0)
                    {
                        line = line.Remove(0, 18);
                        if (p.IsStringNumeric(line))
                        {
                            lane.SpeedMultiplier = (float)Convert.ToDouble(line, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                    line = sr.ReadLine();
                    line = line.Trim(trimChars);
                    if (line.IndexOf("ThresholdMultiplier = ") == 0)
                    {
                        line = line.Remove(0, 22);
                        if (p.IsStringNumeric(line))
                        {
                            lane.ThresholdMultiplier = (float)Convert.ToDouble(line, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                    line = sr.ReadLine();
                    line = line.Trim(trimChars);
                    if (line.IndexOf("VolumeMultiplier = ") == 0)
                    {
                        line = line.Remove(0, 19);
                        if (p.IsStringNumeric(line))
                        {
                            lane.VolumeMultiplier = (float)Convert.ToDouble(line, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                    line = sr.ReadLine();
                    line = line.Trim(trimChars);
                    if (line.IndexOf("MinGapMultiplier = ") == 0)
                    {
                        line = line.Remove(0, 19);
                        if (p.IsStringNumeric(line))
                        {
                            lane.MinGapMultiplier = (float)Convert.ToDouble(line, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }

                    line = sr.ReadLine();
                    line = line.Trim(trimChars);
                    if (line.IndexOf("DirectionProtection = ") == 0)
                    {
                        line = line.Remove(0, 22);
                        // Accepts both capitalisations; StreamOut writes bool.ToString(), which
                        // gives "True" or "False".
                        if (line == "False" || line == "false")
                        {
                            lane.DirectionProtection = false;
                        }
                        else if (line == "True" || line == "true")
                        {
                            lane.DirectionProtection = true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }

                    line = sr.ReadLine();
                    line = line.Trim(trimChars);
                    if (line.IndexOf("Groups = ") == 0)
                    {
                        line = line.Remove(0, 9);
                        // Requires exactly four characters that pass the numeric check; any
                        // character other than '0' sets that approach. Example: "1010" sets
                        // approaches 0 and 2.
                        if (p.IsStringNumeric(line) && line.Length == 4)
                        {
                            lane.Approaches[0] = false;
                            if (line[0] != '0')
                            {
                                lane.Approaches[0] = true;
                            }
                            lane.Approaches[1] = false;
                            if (line[1] != '0')
                            {
                                lane.Approaches[1] = true;
                            }
                            lane.Approaches[2] = false;
                            if (line[2] != '0')
                            {
                                lane.Approaches[2] = true;
                            }
                            lane.Approaches[3] = false;
                            if (line[3] != '0')
                            {
                                lane.Approaches[3] = true;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                    // The result is not checked; with resolve, AddLane returns false only for
                    // null, which cannot occur here.
                    AddLane(lane, true);
                    lane = null;
                }
                else if (j == 0)
                { // if first read is null, object is corrupted
                    // An empty stream is rejected, while a stream that ends after at least one
                    // full record is accepted.
                    return false;
                }
            }
            // Also true when fewer than MAXLANES records were present.
            return true;
        }

        /// <summary>
        /// Writes the 12-line record that StreamIn expects for each lane. Numbers are written
        /// with a point, as StreamIn reads them in any culture.
        /// </summary>
        public void StreamOut(ref StreamWriter sw)
        {
            // Records are written in list order. StreamIn stops after MAXLANES records, so lanes
            // beyond that count are not read back.
            for (int i = 0; i < Count; i++)
            {
                // Description is written as stored, including any NUL padding. StreamIn rejects
                // names longer than 8 characters, so a longer description makes the whole file
                // unreadable.
                sw.WriteLine("Name = " + ((HDLane)_lanes[i]).Description.ToString());
                sw.WriteLine("Near = " + ((HDLane)_lanes[i]).NearRangeInFeet.ToString(CultureInfo.InvariantCulture));
                sw.WriteLine("Far = " + ((HDLane)_lanes[i]).FarRangeInFeet.ToString(CultureInfo.InvariantCulture));
                // The enums carry several names per value, so ToString() may give any of them;
                // the names StreamIn reads are written by value instead.
                sw.WriteLine("State = " + new string[] { "active", "inactive", "excluded", "auto", "undefined" }[(int)((HDLane)_lanes[i]).State]);
                // Indexes the word table by the enum's numeric value, so Direction must lie within
                // the table's four entries, as State must within its five.
                sw.WriteLine("Direction = " + new string[] { "right", "left", "both", "undefined" }[(int)((HDLane)_lanes[i]).Direction]);
                sw.WriteLine("DefaultLoopSizeFactor = " + ((HDLane)_lanes[i]).DefaultLoopSizeFactor.ToString(CultureInfo.InvariantCulture));
                sw.WriteLine("SpeedMultiplier = " + ((HDLane)_lanes[i]).SpeedMultiplier.ToString(CultureInfo.InvariantCulture));
                sw.WriteLine("ThresholdMultiplier = " + ((HDLane)_lanes[i]).ThresholdMultiplier.ToString(CultureInfo.InvariantCulture));
                sw.WriteLine("VolumeMultiplier = " + ((HDLane)_lanes[i]).VolumeMultiplier.ToString(CultureInfo.InvariantCulture));
                sw.WriteLine("MinGapMultiplier = " + ((HDLane)_lanes[i]).MinGapMultiplier.ToString(CultureInfo.InvariantCulture));
                // bool.ToString() gives "True" or "False", both of which StreamIn accepts.
                sw.WriteLine("DirectionProtection = " + ((HDLane)_lanes[i]).DirectionProtection.ToString());

                string s = "Groups = ";
                // Writes one digit per approach flag; StreamIn needs exactly four digits, so the
                // record reads back only when Approaches has four entries.
                for (int j = 0; j < ((HDLane)_lanes[i]).Approaches.Length; j++)
                {
                    if (((HDLane)_lanes[i]).Approaches[j])
                    {
                        s += "1";
                    }
                    else
                    {
                        s += "0";
                    }
                }
                sw.WriteLine(s);
            }
        }

        #endregion
    }
}
