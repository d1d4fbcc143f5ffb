/*
 * Builds message 32, which logs in or out with a password. The password sits in the request
 * payload as one byte per character after a keyed shift cipher, and the Password getter undoes
 * that cipher on those same request bytes. LoggedIn reads the sensor's one-byte reply after
 * Communicate.
 */
using System;

namespace HDProtocol
{
    /**
     * This class is used to log in, log out and change password. <br>
     * <br>
     * Version 1.0.461.1. INitial version. <br> 
     * <br> 
     */
    public class SensorLoginMsg : HDMsg
    {
        /// <summary>
        /// Key characters are used in turn and wrap after PASSWORD_KEY_SIZE, so encode and decode
        /// line up only because both start at index 0.
        /// </summary>
        const string _passwordKey = "PASSWORD_KEY_PLACEHOLDER_32CHARS";
        const int PASSWORD_KEY_SIZE = 32;

        public SensorLoginMsg(AccessType access)
        {
            RequestPacket.Payload.MsgID = 32;
            RequestPacket.Payload.MsgSubID = 0xFF;
            RequestPacket.Payload.Access = access;
        }

        public SensorLoginMsg(AccessType access, bool logIn, string password)
        {
            RequestPacket.Payload.MsgID = 32;
            RequestPacket.Payload.MsgSubID = 0xFF;
            RequestPacket.Payload.Access = access;

            if (access == AccessType.write)
            {
                // On write, sub ID 1 logs in and 0 logs out; a read keeps 0xFF.
                byte sub = 0;
                if (logIn)
                    sub = 1;

                RequestPacket.Payload.MsgSubID = sub;
            }

            Password = password;
        }

        /// <summary>
        /// This returns 1 if the password is correct and 0 otherwise.
        /// </summary>
        public bool LoggedIn
        {
            get
            {
                // Any reply other than exactly one byte equal to 1 counts as not logged in.
                if (ResponsePacket.Payload.Data != null && ResponsePacket.Payload.Data.Length == 1 && ResponsePacket.Payload.Data[0] == 1)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// This property is used to set the password.
        /// </summary>
        public string Password
        {
            get
            {
                // Decodes the request bytes, not the response, so this returns the password that
                // will be sent.
                if (RequestPacket.Payload == null || RequestPacket.Payload.Data == null) return null;

                string encodedPassword = "";
                for (int i = 0; i < RequestPacket.Payload.Data.Length; i++)
                    encodedPassword += ((char)RequestPacket.Payload.Data[i]).ToString();

                return DecodePassword(encodedPassword);
            }

            set
            {
                string encodedPassword = EncodePassword(value);

                RequestPacket.Payload.Data = new byte[value.Length];
                for (int i = 0; i < value.Length; i++)
                    RequestPacket.Payload.Data[i] = (byte)encodedPassword[i];
            }
        }

        public string EncodePassword(string strToEncode)
        {
            string strEncoded = "";

            int keyIndex = 0;
            for (int i = 0; i < strToEncode.Length; i++)
            {
                // For printable ASCII the two offsets from 32 are added mod 95. A key character
                // 'B' (66) and 'A' (65) give 65+66-64 = 67, not over 94, plus 32 = 99 'c'.
                UInt32 ch = (UInt32)strToEncode[i] + (UInt32)_passwordKey[keyIndex];

                ch -= 64;
                if (ch > 94) 
                    ch -= 95;

                ch += 32;
                strEncoded += ((char)ch).ToString();

                keyIndex++;
                if (keyIndex >= PASSWORD_KEY_SIZE) 
                    keyIndex = 0;
            }

            return strEncoded;
        }

        public string DecodePassword(string strToDecode)
        {
            string strDecoded = "";

            int keyIndex = 0;
            for (int i = 0; i < strToDecode.Length; i++)
            {
                // Inverse of the encoder: 99-66 = 33, plus 32 gives 65 'A'. A negative difference
                // means the encoder wrapped, so 95 is added back.
                int ch = (int)strToDecode[i] - (int)_passwordKey[keyIndex];
                if (ch < 0) 
                    ch += 95;

                ch = ch + 32;
                strDecoded += ((char)ch).ToString();

                keyIndex++;
                if (keyIndex >= PASSWORD_KEY_SIZE) 
                    keyIndex = 0;
            }

            return strDecoded;
        }
    }
}
