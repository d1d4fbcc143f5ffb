/*
 * Reads a sensor's serial number through an HDProtocol configuration message. If that serial
 * matches an entry in a fixed list, it rewrites the "SS125 U" prefix to "SS125 A", reads the value
 * back to confirm the change, and then asks the sensor to save to flash. Do200MhzConversion is the
 * only public entry point and runs the private steps in order, stopping at the first one that
 * returns false. The steps share state through fields: the query step fills _serialNumber and
 * _configMsg, which the list check and the rewrite step then read, so those two must only run
 * after a successful query.
 */
using System;
using System.Windows.Forms;
using HDProtocol;

namespace SSMHDCommunication
{
    /// <summary>
    /// Holds the state of one conversion attempt. An instance can be reused, since each query
    /// resets the success flag and replaces the message field.
    /// </summary>
    public class UK200MhzSensors
    {
        /// <summary>
        /// Serial strings that qualify for conversion, matched whole and case-sensitively, so any
        /// difference in spacing or letter case means no match. Every entry begins with "SS125 U",
        /// which is why the rewrite step always produces a changed value for a listed serial.
        /// </summary>
        private string[] _sensorSerialNumbersInQuestion;
        /// <summary>
        /// Serial read from the sensor. It is null until a query succeeds and keeps its previous
        /// value if a later query fails.
        /// </summary>
        private string _serialNumber;
        /// <summary>
        /// Set false at the start of each query and set true only after the sensor answers.
        /// </summary>
        private bool _SNQuerySuccess;
        /// <summary>
        /// The Get message from the last query. The rewrite step reuses it, including its response
        /// payload, to build the Set request.
        /// </summary>
        private GeneralConfigurationMsg _configMsg;

        /// <summary>
        /// Builds only the lookup list; no communication happens until Do200MhzConversion is
        /// called.
        /// </summary>
        public UK200MhzSensors()
        {
            // Entries are compared as whole strings, so a new serial must be added with the full
            // text, including the "SS125 U" prefix and the space.
            _sensorSerialNumbersInQuestion = new string[]{
                "SS125 U100001733",
                "SS125 U100001801",
                "SS125 U100001809",
                "SS125 U100001844",
                "SS125 U100003112",
                "SS125 U100003255",
                "SS125 U100003259",
                "SS125 U100003263",
                "SS125 U100003268",
                "SS125 U100003298",
                "SS125 U100003307",
                "SS125 U100003308",
                "SS125 U100003319",
                "SS125 U100003326",
                "SS125 U100003328",
                "SS125 U100003370",
                "SS125 U100003373",
                "SS125 U100003389",
                "SS125 U100003427",
                "SS125 U100003436",
                "SS125 U100003444",
                "SS125 U100003456",
                "SS125 U100003458",
                "SS125 U100003464",
                "SS125 U100003474",
                "SS125 U100003476",
                "SS125 U100003477",
                "SS125 U100003480",
                "SS125 U100003481",
                "SS125 U100003482",
                "SS125 U100003483",
                "SS125 U100003484",
                "SS125 U100003485",
                "SS125 U100003486",
                "SS125 U100003487",
                "SS125 U100003488",
                "SS125 U100003491",
                "SS125 U100003553",
                "SS125 U100003616",
                "SS125 U100003617",
                "SS125 U100003619",
                "SS125 U100003681",
                "SS125 U100003685",
                "SS125 U100003699",
                "SS125 U100003703",
                "SS125 U100003707",
                "SS125 U100004182",
                "SS125 U100004344",
                "SS125 U100004349",
                "SS125 U100004365",
                "SS125 U100004369",
                "SS125 U100005092",
                "SS125 U100005095",
                "SS125 U100005115",
                "SS125 U100008018",
                "SS125 U100008586",
                "SS125 U100009261",
                "SS125 U100009267",
                "SS125 U100009293",
                "SS125 U100009313",
                "SS125 U100009355",
                "SS125 U100009356",
                "SS125 U100009363",
                "SS125 U100009364",
                "SS125 U100009365",
                "SS125 U100009366",
                "SS125 U100009369",
                "SS125 U100009372",
                "SS125 U100009407",
                "SS125 U100009414",
                "SS125 U100009433",
                "SS125 U100012891",
                "SS125 U100015930",
                "SS125 U100015931",
                "SS125 U100015932",
                "SS125 U100015933",
                "SS125 U100015934",
                "SS125 U100015935",
                "SS125 U100015936",
                "SS125 U100015937",
                "SS125 U100015938",
                "SS125 U100015939",
                "SS125 U100015941",
                "SS125 U100015942",
                "SS125 U100015943",
                "SS125 U100015944",
                "SS125 U100015945",
                "SS125 U100015946",
                "SS125 U100015947",
                "SS125 U100015948",
                "SS125 U100015949",
                "SS125 U100015950",
                "SS125 U100015951",
                "SS125 U100015952",
                "SS125 U100015953",
                "SS125 U100015954",
                "SS125 U100015955",
                "SS125 U100015956",
                "SS125 U100015957",
                "SS125 U100015958",
                "SS125 U100015959",
                "SS125 U100017677",
                "SS125 U100017759",
                "SS125 U100017769",
                "SS125 U100017772",
                "SS125 U100017813",
                "SS125 U100017814",
                "SS125 U100017815",
                "SS125 U100017816",
                "SS125 U100017828",
                "SS125 U100017838",
                "SS125 U100017846",
                "SS125 U100017849",
                "SS125 U100017851",
                "SS125 U100017852",
                "SS125 U100017857",
                "SS125 U100017858",
                "SS125 U100017859",
                "SS125 U100017860",
                "SS125 U100017861",
                "SS125 U100017862",
                "SS125 U100017863",
                "SS125 U100017864",
                "SS125 U100017882",
                "SS125 U100017968",
                "SS125 U100017977",
                "SS125 U100017979",
                "SS125 U100017981",
                "SS125 U100017982",
                "SS125 U100017983",
                "SS125 U100017986",
                "SS125 U100017987",
                "SS125 U100017989",
                "SS125 U100017990",
                "SS125 U100017991",
                "SS125 U100017997",
                "SS125 U100018005",
                "SS125 U100018009",
                "SS125 U100018010",
                "SS125 U100018011",
                "SS125 U100018012",
                "SS125 U100018013",
                "SS125 U100018014",
                "SS125 U100018015",
                "SS125 U100018016",
                "SS125 U100018019",
                "SS125 U100018020",
                "SS125 U100018022",
                "SS125 U100018023",
                "SS125 U100018024",
                "SS125 U100018025",
                "SS125 U100018026",
                "SS125 U100018027",
                "SS125 U100018121",
                "SS125 U100018127",
                "SS125 U100018128",
                "SS125 U100018132",
                "SS125 U100018133",
                "SS125 U100018134",
                "SS125 U100018135",
                "SS125 U100018136",
                "SS125 U100018137",
                "SS125 U100018138",
                "SS125 U100018139",
                "SS125 U100018141",
                "SS125 U100018142",
                "SS125 U100018143",
                "SS125 U100018144",
                "SS125 U100018145",
                "SS125 U100018146",
                "SS125 U100018147",
                "SS125 U100018148",
                "SS125 U100018152",
                "SS125 U100018165",
                "SS125 U100018166",
                "SS125 U100018169",
                "SS125 U100018171",
                "SS125 U100018172",
                "SS125 U100018173",
                "SS125 U100018174",
                "SS125 U100018175",
                "SS125 U100018177",
                "SS125 U100018179",
                "SS125 U100018180",
                "SS125 U100018181",
                "SS125 U100018184",
                "SS125 U100018185",
                "SS125 U100018186",
                "SS125 U100018187",
                "SS125 U100018188",
                "SS125 U100018191",
                "SS125 U100018192",
                "SS125 U100018193",
                "SS125 U100018217",
                "SS125 U100018218",
                "SS125 U100018221",
                "SS125 U100018234",
                "SS125 U100018236",
                "SS125 U100018244",
                "SS125 U100018253",
                "SS125 U100018254",
                "SS125 U100018255",
                "SS125 U100018260",
                "SS125 U100018533",
                "SS125 U100018565",
                "SS125 U100018579",
                "SS125 U100018605",
                "SS125 U100018616",
                "SS125 U100018629",
                "SS125 U100018740",
                "SS125 U100018745",
                "SS125 U100018770",
                "SS125 U100018771",
                "SS125 U100018775",
                "SS125 U100018777",
                "SS125 U100018778",
                "SS125 U100018782",
                "SS125 U100018783",
                "SS125 U100018784",
                "SS125 U100018785",
                "SS125 U100018787",
                "SS125 U100018788",
                "SS125 U100018794",
                "SS125 U100018796",
                "SS125 U100018797",
                "SS125 U100018798",
                "SS125 U100018799",
                "SS125 U100018800",
                "SS125 U100018801",
                "SS125 U100018804",
                "SS125 U100018805",
                "SS125 U100018809",
                "SS125 U100018832",
                "SS125 U100018866",
                "SS125 U100018868",
                "SS125 U100018871",
                "SS125 U100018872",
                "SS125 U100018873",
                "SS125 U100018979",
                "SS125 U100018980",
                "SS125 U100018982",
                "SS125 U100018989",
                "SS125 U100018991",
                "SS125 U100018992",
                "SS125 U100018993",
                "SS125 U100018994",
                "SS125 U100018995",
                "SS125 U100018996",
                "SS125 U100018997",
                "SS125 U100019030",
                "SS125 U100019037",
                "SS125 U100019038",
                "SS125 U100019039",
                "SS125 U100019041",
                "SS125 U100019042",
                "SS125 U100019043",
                "SS125 U100019044",
                "SS125 U100019046",
                "SS125 U100019072",
                "SS125 U100019073",
                "SS125 U100019074",
                "SS125 U100019076",
                "SS125 U100019078",
                "SS125 U100019079",
                "SS125 U100019080",
                "SS125 U100019081",
                "SS125 U100019082",
                "SS125 U100019084",
                "SS125 U100019087",
                "SS125 U100019088",
                "SS125 U100019089",
                "SS125 U100019090",
                "SS125 U100019092",
                "SS125 U100019093",
                "SS125 U100019095",
                "SS125 U100019098",
                "SS125 U100019099",
                "SS125 U100019100",
                "SS125 U100019101",
                "SS125 U100019102",
                "SS125 U100019105",
                "SS125 U100019106",
                "SS125 U100019107",
                "SS125 U100019109",
                "SS125 U100019110",
                "SS125 U100019113",
                "SS125 U100019129",
                "SS125 U100019155",
                "SS125 U100019156",
                "SS125 U100019157",
                "SS125 U100019158",
                "SS125 U100019159",
                "SS125 U100019160",
                "SS125 U100019161",
                "SS125 U100019163",
                "SS125 U100019164",
                "SS125 U100019165",
                "SS125 U100019166",
                "SS125 U100019167",
                "SS125 U100019168",
                "SS125 U100019169",
                "SS125 U100019170",
                "SS125 U100019171",
                "SS125 U100019172",
                "SS125 U100019173",
                "SS125 U100019174",
                "SS125 U100019175",
                "SS125 U100019176",
                "SS125 U100019177",
                "SS125 U100019178",
                "SS125 U100019179",
                "SS125 U100019180",
                "SS125 U100019181",
                "SS125 U100019182",
                "SS125 U100019183",
                "SS125 U100019184",
                "SS125 U100019185",
                "SS125 U100019186",
                "SS125 U1000X2690",
            };
        }

        /// <summary>
        /// Gate checked before any communication. As written it returns true, so the conversion
        /// always proceeds past it.
        /// </summary>
        private bool CheckExpiration()
        {
            bool returnVal = true;

            return returnVal;
        }

        /// <summary>
        /// Sends a Get configuration request and keeps the returned serial for the later steps.
        /// Returns false when Communicate fails, and the caller then stops before any field is
        /// used.
        /// </summary>
        private bool QuerySensorSerialNumber()
        {
            _SNQuerySuccess = false;
            // A new Get message is created on each call, so the rewrite step works from this
            // query's response rather than an earlier one.
            _configMsg = new GeneralConfigurationMsg(HDMsg.AccessType.Get);

            if (_configMsg.Communicate())
            {
                // Read only after Communicate succeeds, so the serial comes from this response.
                _serialNumber = _configMsg.SerialNumber;
                _SNQuerySuccess = true;
            }
            return _SNQuerySuccess;
        }

        /// <summary>
        /// Linear search of the list that returns true at the first exact match and false if
        /// nothing matches. Equals is called on _serialNumber, so this relies on a successful query
        /// having set it.
        /// </summary>
        private bool IsSerialNumberFoundInList()
        {
            for (int threadCount = 0; threadCount < _sensorSerialNumbersInQuestion.Length; threadCount++)
                {
                    // String.Equals here is ordinal: "SS125 U100001733" matches only that exact
                    // text, not "ss125 u100001733".
                    if (_serialNumber.Equals(_sensorSerialNumbersInQuestion[threadCount]))
                    {
                        return true;
                    }
                }
                return false;
        }

        /// <summary>
        /// Turns the queried serial into its "A" form and sends it back in a Set request built from
        /// the last Get response. It then reads the configuration again to confirm the sensor now
        /// reports the new value. Returns false if the Set, the re-read or the comparison fails.
        /// </summary>
        private bool ConvertUSerialToASerial()
        {
            // Replace swaps every occurrence of the prefix, so "SS125 U100001733" becomes "SS125
            // A100001733". A listed serial always contains the prefix, so the result always
            // differs from the original.
            string replStr = _serialNumber.Replace("SS125 U", "SS125 A");
            _configMsg.SerialNumber = replStr;
            // The request is given the payload from the Get response, so the Set carries the
            // fields the sensor just reported, with the serial set here.
            _configMsg.RequestPacket.Payload = _configMsg.ResponsePacket.Payload;
            // The sub-ID and access type are then changed on that payload to turn it into a Set
            // request.
            _configMsg.RequestPacket.Payload.MsgSubID = 165;
            _configMsg.RequestPacket.Payload.Access = HDMsg.AccessType.Set;
            // The serial is assigned again after the payload swap, so it is set on the message as
            // it stands just before sending.
            _configMsg.SerialNumber = replStr;
            if (_configMsg.Communicate())
            {
                // A separate Get message is used for the check, so the comparison is made against
                // what the sensor now returns, not against the request just sent.
                GeneralConfigurationMsg msg = new GeneralConfigurationMsg(HDMsg.AccessType.Get);
                if (msg.Communicate())
                {
                    // Check that the serial number has changed.
                    if (msg.SerialNumber == replStr)
                    {
                        return true;
                    }
                }
            }

            // Every failure in the Set, the re-read or the comparison ends here. The sensor may
            // already hold the new serial if only the re-read or the comparison failed.
            return false;
        }

        /// <summary>
        /// Sends a save-to-flash message and reports whether Communicate succeeded.
        /// </summary>
        private bool SaveToFlash()
        {
            bool returnVal = false;

            SaveToFlashMsg msg = new SaveToFlashMsg();
            if (msg.Communicate())
            {
                returnVal = true;
            }

            return returnVal;
        }

        /// <summary>
        /// Runs the steps in dependency order: the gate, the query that fills the shared fields,
        /// the list check, the rewrite with read-back, and the save. Each step runs only if the
        /// previous one returned true.
        /// </summary>
        public bool Do200MhzConversion()
        {
            // Check the time bomb on this app.
            if (CheckExpiration())
            {
                if (QuerySensorSerialNumber())
                {
                    // A sensor that is not in the list returns false here, and no Set request is
                    // sent.
                    if (IsSerialNumberFoundInList())
                    {
                        if (ConvertUSerialToASerial())
                        {
                            // The save is attempted only after the read-back has confirmed the new
                            // serial, so this method never persists an unverified value.
                            if (SaveToFlash())
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            // A single false covers every failure, so a caller cannot tell whether the sensor was
            // unreachable, was not in the list, or failed during the rewrite or the save.
            return false;
        }
    }
}
