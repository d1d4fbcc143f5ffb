/*
 * Reads and writes one lane's interval traffic record inside the payload's data array, in one of
 * two layouts chosen per instance by the versionOneDotThree flag. The older layout is a fixed
 * 41-byte block whose fields sit at fixed offsets, with four 3-byte classification counts and a
 * packet count in its last byte. The 1.3 layout keeps fixed fields in data[0..32] and, from offset
 * 33, a run of up to three variable-length bin blocks (length, speed, direction), each a type
 * byte, a count byte and count 3-byte values. Most property accessors branch on the flag to pick
 * an offset. The bin setters record where each block ends in classEndIndex, speedEndIndex and
 * directionEndIndex, so that writing an earlier block can shift the later ones out of its way.
 */
namespace Obdelin.SS125Protocol {
    
    using System;
    
    public class VolatileLaneDataResponsePayload : Z1Payload {
        
        /// <summary>
        /// Builds an empty record for sending: the DSP version string picks the layout, and with it
        /// the data size (117 or 41 bytes), the message id (114 or 107) and the reported buffer
        /// length (121 or 45).
        /// </summary>
        public VolatileLaneDataResponsePayload(string osVersion) {
            // Determine if WX4 or WX5
            versionOneDotThree = IsOneDotThreeOrGreater(osVersion);
            data = new byte[(versionOneDotThree ? 120 - 3 : 41)];
            Header.MessageId = (byte)(versionOneDotThree ? 114 : 107);
            BUFFER_LENGTH = (versionOneDotThree ? 121 : 45);
            // Set message as a response
            Header.ReadWrite = 0;
        }
        
        /// <summary>
        /// Wraps received bytes; the caller states the layout, since nothing in the bytes is
        /// inspected to decide it.
        /// </summary>
        public VolatileLaneDataResponsePayload(byte[] bytes, Boolean isVersionOneDotThree) {
            versionOneDotThree = isVersionOneDotThree;
            
            if (versionOneDotThree) {
                // Set before Buffer is assigned so that GetBufferLength already reports the
                // incoming length, which varies with how many bin blocks were sent; the older
                // layout keeps the field default of 45.
                BUFFER_LENGTH = bytes.Length;
            }
            Buffer = bytes;
        }
        
        protected override int GetBufferLength() {
            // Adopts the actual buffer length only while BUFFER_LENGTH still holds 121 from the
            // string constructor and the buffer is longer than 35 bytes; e.g. a 95-byte buffer
            // makes this return 95 from then on.
            if (versionOneDotThree && (BUFFER_LENGTH == 121) && (Buffer.Length > 35)) {
                BUFFER_LENGTH = Buffer.Length;
            }
            return BUFFER_LENGTH;
        }
        
        protected override void CheckLength(byte[] bytes) {
            if (versionOneDotThree) {
                // For the 1.3 layout any length from 33, the bin start offset, through 121 passes
                // without the base check; the older layout keeps the base class's check.
                if (bytes.Length >= BEGIN_BIN_DATA && bytes.Length <= 121) {
                    return;
                }
            }
            else {
                base.CheckLength(bytes);
            }
        }

        public Boolean IsNonVolatile() {
            Boolean isNonVolatile = false;

            // Sub-id 4 marks a non-volatile record only in the 1.3 layout; the older layout always
            // reports false.
            if (versionOneDotThree && Header.MessageSubId == 4) {
                isNonVolatile = true;
            }

            return isNonVolatile;
        }
        
        // Byte 36: Reference Id
        public Byte LaneNum { 
            // The lane number is not stored in data but in the payload header's sub-id byte, the
            // same byte IsNonVolatile tests.
            get { return Header.MessageSubId; } 
            set { Header.MessageSubId = value; } 
        }
        
        // Byte 37 - 39: Index
        public UInt32 Index {
            get { 
                // Index occupies data[0..2] in both layouts, so this accessor needs no version
                // branch.
                var val = new byte[3]; 
                System.Array.Copy(data, val, 3); 
                return (UInt32)ByteFormat.ByteArrayToLong(val);
            } 
            set { 
                var val = ByteFormat.LongToByteArray(value, 3); 
                System.Array.Copy(val, data, 3); 
            }
        }

        // Byte 40
        public Byte LaneApproachCount {
            get {
                // Only the 1.3 layout has this byte; the older layout reads as 0 and ignores
                // writes, as IntervalDuration, LaneConfiguredCount and ApproachConfiguredCount
                // also do.
                if (versionOneDotThree) {
                    return data[3]; 
                }

                return 0;
            }
            set {
                if (versionOneDotThree) {
                    data[3] = value; 
                }
            }
        }

        // Byte 41 - 48: Timestamp
        public DateTime TimeStamp { 
            get {
                var val = new byte[8];
                // The 1.3 layout inserted the approach count at data[3], so the timestamp starts
                // at 4 instead of 3; later fields have their own per-layout offsets.
                if (versionOneDotThree) {
                    System.Array.Copy(data, 4, val, 0, 8);
                }
                else {
                    System.Array.Copy(data, 3, val, 0, 8);
                }
                return ByteFormat.GetDateTime(val);
            }
            set {
                var val = ByteFormat.DateTimeToByteArray(value);
                if (versionOneDotThree) {
                    System.Array.Copy(val, 0, data, 4, 8);
                }
                else {
                    System.Array.Copy(val, 0, data, 3, 8);
                }
            }
        }

        // Byte 49 - 50: Interval Duration
        public UInt32 IntervalDuration { 
            get { 
                // Two bytes at data[12..13], directly after the 8-byte timestamp at 4..11.
                if (versionOneDotThree) {
                    var val = new byte[2]; 
                    System.Array.Copy(data, 12, val, 0, 2); 
                    return (UInt32)ByteFormat.ByteArrayToLong(val);
                }

                return 0;
            } 
            set {
                if (versionOneDotThree) {
                    var val = ByteFormat.LongToByteArray(value, 2); 
                    System.Array.Copy(val, 0, data, 12, 2);
                }
            } 
        }

        // Byte 51
        public Byte LaneConfiguredCount { 
            get {
                if (versionOneDotThree) {
                    return data[14];
                }

                return 0;
            } 
            set {
                if (versionOneDotThree) {
                    data[14] = value;
                }
            }
        }

        // Byte 52
        public Byte ApproachConfiguredCount { 
            get {
                if (versionOneDotThree) {
                    return data[15]; 
                }

                return 0;
            } 
            set {
                if (versionOneDotThree) {
                    data[15] = value;
                }
            }
        }
        
        // Byte 53 - 55: Average Speed
        public Single AverageSpeed { 
            get { 
                var val = new byte[3];
                if (versionOneDotThree) {
                    System.Array.Copy(data, 16, val, 0, 3);
                }
                else {
                    System.Array.Copy(data, 11, val, 0, 3);  
                }
                // The getter decodes exactly 3 bytes and the setter encodes into a 3-byte array,
                // so both directions use the same field width.
                return ByteFormat.BytesToFloat(val);
            } 
            set { 
                var val = ByteFormat.FloatToBytes(value, new byte[3]); 
                if (versionOneDotThree) {
                    System.Array.Copy(val, 0, data, 16, 3);
                }
                else {
                    System.Array.Copy(val, 0, data, 11, 3);   
                }
            } 
        }
        
        // Byte 56 - 58: Total Volume
        public UInt32 Volume {
            get { 
                var val = new byte[3]; 
                if (versionOneDotThree) {
                    System.Array.Copy(data, 19, val, 0, 3); 
                }
                else {
                    System.Array.Copy(data, 14, val, 0, 3);
                }

                return (UInt32)ByteFormat.ByteArrayToLong(val);
            } 
            set { 
                var val = ByteFormat.LongToByteArray(value, 3); 
                if (versionOneDotThree) {
                    System.Array.Copy(val, 0, data, 19, 3); 
                }
                else {
                    System.Array.Copy(val, 0, data, 14, 3);
                }
            }
        }
        
        // Byte 59 - 60: Average Occupancy
        public Single AverageOccupancy { 
            get { 
                var val = new byte[2];
                if (versionOneDotThree) {
                    System.Array.Copy(data, 22, val, 0, 2);
                }
                else {
                    System.Array.Copy(data, 17, val, 0, 2); 
                }
                return ByteFormat.BytesToFloat(val);
            } 
            set { 
                var val = ByteFormat.FloatToBytes(value, new byte[2]); 
                if (versionOneDotThree) {
                    System.Array.Copy(val, 0, data, 22, 2); 
                }
                else {
                    System.Array.Copy(val, 0, data, 17, 2); 
                }
            } 
        }
        
        
        
        public int[] Classification { 
            get {
                // Starts as four zeros, so a 1.3 record without a length bin block returns four
                // zeros rather than an empty array.
                int[] classification = new int[4];
                Byte[] bytes = new byte[3];
                     
                if (versionOneDotThree) {
                    // GetBinIndex returns 0 when no length block is found, which fails the check
                    // against 33 below.
                    int lengthBinIndex = GetBinIndex(LENGTH_BIN);
                
                    if (lengthBinIndex >= BEGIN_BIN_DATA) {
                        classification = new int[GetLBinCount(lengthBinIndex)];
                        for (int i = 0; i < GetLBinCount(lengthBinIndex); i++) {
                            classification[i] = GetLengthBin(i, lengthBinIndex);
                        }
                    }
                }
                else {
                    classification = new int[4];
                    for (int i = 0; i < 4; i++) {
                        // Older layout: four 3-byte counts at data[19], 22, 25 and 28, ending just
                        // before Speed85 at 31.
                        System.Array.Copy(data, 19 + (i * 3), bytes, 0, 3);
                        classification[i] = (int)ByteFormat.ByteArrayToLong(bytes);
                    }
                }

                return classification; 
            } 

            set {
                if (value == null) {
                    throw new SS125ProtocolException("Classification cannot be null");
                }

                if (versionOneDotThree) {
                    // Block size is a 2-byte header plus 3 bytes per value; e.g. four classes give
                    // 2 + 4*3 = 14 bytes, so classEndIndex becomes 33 + 14 = 47.
                    int bufferSize = (value.Length * BIN_SIZE) + BIN_HEADER_SIZE;
                    var lengthBytes = new byte[bufferSize];

                    lengthBytes[0] = LENGTH_BIN;
                    lengthBytes[1] = (byte)value.Length;
                    for (int i = 0; i < value.Length; i++) {
                        var fouByte = ByteFormat.LongToByteArray((ulong)value[i], BIN_SIZE);
                        System.Array.Copy(fouByte, 0, lengthBytes, BIN_HEADER_SIZE + (BIN_SIZE * i), BIN_SIZE);
                    }

                    // Speed and direction blocks already written are first shifted right by the
                    // new block's size and their end markers moved with them, so writing the
                    // length block at 33 does not overwrite them.
                    MoveData(LENGTH_BIN, bufferSize);
                    if (speedEndIndex != 0) { speedEndIndex += bufferSize; }
                    if (directionEndIndex != 0) { directionEndIndex += bufferSize; }

                    lengthBytes.CopyTo(data, BEGIN_BIN_DATA);

                    classEndIndex = BEGIN_BIN_DATA + bufferSize;
                }
                else {
                    // The older layout has exactly four classification slots, so any other count
                    // is rejected rather than truncated or padded.
                    if (value.Length != 4) {
                        throw new SS125ProtocolException(string.Format("Classification wrong length expected: 4, received {0}", value.Length));
                    }

                    for (int i = 0; i < 4; i++) {
                        var fourBytes = ByteFormat.LongToByteArray((UInt64)value[i], 3);
                        System.Array.Copy(fourBytes, 0, data, 19 + (3 * i), 3);
                    }
                }
            } 
        }
        
        // Byte 75 - 78: Speed 85
        public Single Speed85 { 
            get { 
                var val = new byte[3];
                if (versionOneDotThree) {
                    // In the 1.3 layout Speed85, Headway and Gap fill data[24..32], ending just
                    // before the bin start offset 33; in the older layout they sit at 31, 34 and
                    // 37.
                    System.Array.Copy(data, 24, val, 0, 3);
                }
                else {
                    System.Array.Copy(data, 31, val, 0, 3);
                }
                return ByteFormat.BytesToFloat(val);
            } 
            set { 
                var val = ByteFormat.FloatToBytes(value, new byte[3]); 
                if (versionOneDotThree) {
                    System.Array.Copy(val, 0, data, 24, 3);
                }
                else {
                    System.Array.Copy(val, 0, data, 31, 3);
                }
            } 
        }
        
        // Byte 79 - 81: Average Headway
        public UInt32 Headway { 
            get { 
                var val = new byte[3]; 
                if (versionOneDotThree) {
                    System.Array.Copy(data, 27, val, 0, 3); 
                }
                else {
                    System.Array.Copy(data, 34, val, 0, 3);  
                }
                return (UInt32)ByteFormat.ByteArrayToLong(val); 
            } 
            set { 
                var val = ByteFormat.LongToByteArray(value, 3); 
                if (versionOneDotThree) {
                    System.Array.Copy(val, 0, data, 27, 3); 
                }
                else {
                    System.Array.Copy(val, 0, data, 34, 3);    
                }
            } 
        }

        // Byte 82 - 84: Average Gap
        public UInt32 Gap {
            get { 
                var val = new byte[3]; 
                if (versionOneDotThree) {
                    System.Array.Copy(data, 30, val, 0, 3); 
                }
                else {
                    System.Array.Copy(data, 37, val, 0, 3);  
                }
                return (UInt32)ByteFormat.ByteArrayToLong(val); 
            } 
            set { 
                var val = ByteFormat.LongToByteArray(value, 3); 
                if (versionOneDotThree) {
                    System.Array.Copy(val, 0, data, 30, 3); 
                }
                else {
                    System.Array.Copy(val, 0, data, 37, 3);  
                }
            } 
        }

        public int[] GetSpeedBins() {
            // Returns an empty array for the older layout; for 1.3 without a speed block
            // GetBinIndex yields 0, GetSBinCount then yields 0, and the result is also empty.
            var speedBin = new int[0];
            if (versionOneDotThree) {
                try {
                    speedBin = new int[GetSBinCount(GetBinIndex(SPEED_BIN))];
                    // Each element re-locates the speed block through GetSpeedBin; any failure
                    // from either call is reported as one SS125ProtocolException.
                    for (int i = 0; i < GetSBinCount(GetBinIndex(SPEED_BIN)); i++) {
                        speedBin[i] = GetSpeedBin(i);
                    }
                }
                catch {
                    throw new SS125ProtocolException("Invalid Speed Bin Data.");
                }
            }
            
            return speedBin;
        }

        public int[] GetDirectionBins() {
            var directionBin = new int[0];
            if (versionOneDotThree) {
                try {
                    directionBin = new int[GetDBinCount(GetBinIndex(DIRECTION_BIN))];
                    for (int i = 0; i < GetDBinCount(GetBinIndex(DIRECTION_BIN)); i++) {
                        directionBin[i] = GetDirectionBin(i);
                    }
                }
                catch {
                    throw new SS125ProtocolException("Invalid Direction Bin Data.");
                }
            }

            return directionBin;
        }

        public int GetSpeedBin(int bin) {
            if (!versionOneDotThree) {
                throw new SS125ProtocolException("Accessing Speed bins by protocol that doesn't support them.");
            }

            // The exception thrown below for a missing block is itself caught here, so callers see
            // the format message in every failure case.
            try {
                int index = GetBinIndex(SPEED_BIN);

                if (index >= BEGIN_BIN_DATA) {
                    var fourBytes = new byte[BIN_SIZE];
                    // Value n of a block starts at blockIndex + 2 + 3n; e.g. a speed block at 47
                    // puts value 2 at 47 + 2 + 6 = 55.
                    System.Array.Copy(data, index + BIN_HEADER_SIZE + (bin * BIN_SIZE), fourBytes, 0, BIN_SIZE);
                    return (int)ByteFormat.ByteArrayToLong(fourBytes);
                }

                throw new SS125ProtocolException("No Speed Bins found for this sensor.");
            }
            catch {
                throw new SS125ProtocolException("Speed bins not in proper format.");
            }
        }

        public void SetSpeedBins(Byte[] binData) {
            if (versionOneDotThree) {
                // Any direction block is first shifted right by the new block's length; the speed
                // block is then written directly after the length block, or at 33 if none has been
                // written through this instance.
                MoveData(SPEED_BIN, binData.Length);

                binData.CopyTo(data, Math.Max(BEGIN_BIN_DATA, classEndIndex));

                // Records where the speed block ends, which SetDirectionBins and MoveData use to
                // find where data stops.
                speedEndIndex = Math.Max(BEGIN_BIN_DATA, classEndIndex) + binData.Length;
            }
        }

        public void SetSpeedBins(int[] speed) {
            if (versionOneDotThree) {
                int bufferSize = (speed.Length * BIN_SIZE) + BIN_HEADER_SIZE;
                // This local array is the new speed block, not the payload's data field, which it
                // hides inside this method.
                var data = new byte[bufferSize];

                data[0] = SPEED_BIN;
                data[1] = (byte)speed.Length;
                for (int i = 0; i < speed.Length; i++) {
                    var fourBytes = ByteFormat.LongToByteArray((ulong)speed[i], BIN_SIZE);
                    System.Array.Copy(fourBytes, 0, data, BIN_HEADER_SIZE + (BIN_SIZE * i), BIN_SIZE);
                }

                SetSpeedBins(data);
            }
        }

        public int GetBinIndex(Byte type) {
            // Walks blocks from offset 33, skipping each by its header plus count * 3 bytes; e.g.
            // a length block with count 4 at 33 puts the next block at 47.
            int index = BEGIN_BIN_DATA;
            int i = 0;
            try {
                // At most three blocks are examined, one per bin type; not finding the type in
                // them, or reading past the end of data, yields 0.
                for (i = 0; i < 3; i++) { // Maximum possible bin types
                    if (type == data[index]) {
                        return index;
                    }
                    index += BIN_HEADER_SIZE + (data[index + 1] * BIN_SIZE);
                }
                index = 0;
            }
            catch {
                index = 0;
            }
            return index;
        }

        private int GetLBinCount(int index) {
            int count = 0;
            try {
                // Unlike GetSBinCount and GetDBinCount this does not check index >= 33 itself;
                // Classification does that before calling. Returns -1 only if the read throws.
                if (data[index] == LENGTH_BIN) {
                    count = data[index + 1];
                }
            }
            catch {
                count = -1;
            }
            return count;
        }

        private int GetSBinCount(int index) {
            int count = 0;
            try {
                if (index >= BEGIN_BIN_DATA && data[index] == SPEED_BIN) {
                    count = data[index + 1];
                }
            }
            catch {
                count = -1;
            }
            return count;
        }

        private int GetDBinCount(int index) {
            int count = 0;
            try {
                if (index >= BEGIN_BIN_DATA && data[index] == DIRECTION_BIN) {
                    count = data[index + 1];
                }
            }
            catch {
                count = -1;
            }
            return count;
        }

        public int GetLengthBin(int bin, int index) {
            if (!versionOneDotThree) {
                return 0;
            }

            try {
                int lengthIndex = index;
                
                // Point to the beginning of the length bin
                Byte what = data[lengthIndex];
                
                if (what != LENGTH_BIN) {
                    return 0;
                }
                
                // Mismatched type, a requested bin above the count, or any failed read gives 0
                // instead of an exception, unlike the speed and direction getters.
                int size = data[lengthIndex + 1];
                
                if (size < bin) {
                    return 0;
                }

                var fourBytes = new byte[BIN_SIZE];
                System.Array.Copy(data, lengthIndex + BIN_HEADER_SIZE + (bin * BIN_SIZE), fourBytes, 0, BIN_SIZE);
                return (int)ByteFormat.ByteArrayToLong(fourBytes);
            }
            catch (Exception)
            {
                return 0;
            }    
        }

        public int GetDirectionBin(int bin) {
            // Returns 0 for the older layout, whereas GetSpeedBin throws in the same case.
            if (!versionOneDotThree) {
                return 0;
            }

            try {
                int index = GetBinIndex(DIRECTION_BIN);

                if (index >= BEGIN_BIN_DATA) {
                    var fourBytes = new byte[BIN_SIZE];
                    System.Array.Copy(data, index + BIN_HEADER_SIZE + (bin * BIN_SIZE), fourBytes, 0, BIN_SIZE);
                    return (int)ByteFormat.ByteArrayToLong(fourBytes);
                }

                throw new SS125ProtocolException("No Direction Bins found for this sensor.");
            }
            catch (Exception)
            {
                throw new SS125ProtocolException("Direction bins not in proper format.");
            }
        }

        public void SetDirectionBins(Byte[] binData) {
            if (versionOneDotThree) {
                // Direction is the last block, so nothing is shifted: it is written after
                // whichever of the speed or length blocks ends later, or at 33 if neither has been
                // written.
                binData.CopyTo(data, Math.Max(Math.Max(speedEndIndex, classEndIndex), BEGIN_BIN_DATA));

                // MoveData reads directionEndIndex to know how much to shift when a speed or
                // length block is written later.
                directionEndIndex = Math.Max(Math.Max(speedEndIndex, classEndIndex), BEGIN_BIN_DATA) + binData.Length;    
            }
        }

        public void SetDirectionBins(int[] direction) {
            if (versionOneDotThree) {
                int bufferSize = (direction.Length * BIN_SIZE) + BIN_HEADER_SIZE;
                // Same block shape as the speed overload, with type 3; the local again hides the
                // data field.
                var data = new byte[bufferSize];

                data[0] = DIRECTION_BIN;
                data[1] = (byte)direction.Length;
                for (int i = 0; i < direction.Length; i++) {
                    var fourBytes = ByteFormat.LongToByteArray((ulong)direction[i], BIN_SIZE);
                    System.Array.Copy(fourBytes, 0, data, BIN_HEADER_SIZE + (BIN_SIZE * i), BIN_SIZE);
                }

                SetDirectionBins(data);
            }
        }
        
        
        // Unprotected helper fields---
        // *Needed because WX5 splits element into two separate parts
        // Byte 10
        public Byte PacketCount { 
            get { 
                // In the 1.3 layout the packet count shares data[14] with LaneConfiguredCount, so
                // setting one changes the other; the older layout keeps it at data[40], its last
                // byte.
                if (versionOneDotThree) {           
                    return LaneConfiguredCount;        
                }
                return data[40]; 
            } 
            set {
                if (versionOneDotThree) {
                    LaneConfiguredCount = value;
                }
                else {
                    data[40] = value;  
                }
            } 
        }
        
        
        /// <summary>
        /// Any exception from parsing the version string is swallowed and treated as the older
        /// layout.
        /// </summary>
        public static Boolean IsOneDotThreeOrGreater(string osVersion) {            
            try {
                    DspVersion dspVer = new DspVersion(osVersion);
                    return dspVer.IsOneDotThreeOrGreater;
            }
            catch {}                
            return false;
        }

        private void MoveData(Byte type, int binLength) {
            switch (type) { 
                case LENGTH_BIN: { 
                    // Everything from 33 up to the later of the speed and direction ends is copied
                    // binLength bytes to the right; with both ends 0 there is nothing to move.
                    // E.g. a speed block ending at 47 and a 14-byte length block move bytes 33..46
                    // to 47..60.
                    int lastEndIndex = Math.Max(speedEndIndex, directionEndIndex);
                    if (lastEndIndex == 0) {
                        return;
                    }
                    int length = lastEndIndex - BEGIN_BIN_DATA;
                    var bd = new byte[(length)];
                    System.Array.Copy(data, BEGIN_BIN_DATA, bd, 0, (length));
                    bd.CopyTo(data, BEGIN_BIN_DATA + binLength);
                } break;
                    
                case SPEED_BIN: {
                    // Only a direction block lies after the speed block, so the shift is skipped
                    // when none was written; the moved range starts at the class end or 33.
                    if (directionEndIndex == 0) {
                        return;
                    }
                    int length = directionEndIndex - Math.Max(classEndIndex, BEGIN_BIN_DATA);
                    var bd = new byte[(length)];
                    System.Array.Copy(data, Math.Max(classEndIndex, BEGIN_BIN_DATA), bd, 0, (length));
                    bd.CopyTo(data, Math.Max(classEndIndex, BEGIN_BIN_DATA) + binLength);
                    directionEndIndex += binLength;
                } break; 
            } 
        }

        public const Byte LENGTH_BIN = 0x01;
        public const Byte SPEED_BIN = 0x02;
        public const Byte DIRECTION_BIN = 0x03;
        
        /// <summary>
        /// First bin block offset; the 1.3 fixed fields end with Gap at data[30..32].
        /// </summary>
        private const int BEGIN_BIN_DATA = 33;
        private const int BIN_SIZE = 3;
        private const int BIN_HEADER_SIZE = 2;
        
        private readonly Boolean versionOneDotThree;

        /// <summary>
        /// Block end offsets within data, changed only by the bin setters and MoveData; zero means
        /// the block has not been written through this instance.
        /// </summary>
        private int classEndIndex; 
        private int speedEndIndex;
        private int directionEndIndex;

        /// <summary>
        /// Reported length for the older layout; the string constructor, and received 1.3 buffers,
        /// replace it.
        /// </summary>
        private int BUFFER_LENGTH = 45;
    }
}
