/*
 * Builds and reads framed text messages. Outgoing commands are assembled as Latin-1 text, wrapped
 * between STX and ETX, followed by a two-character hex XOR checksum and EOT, and returned as new
 * byte arrays. Incoming frames are checked by DecapsulateMessage. ParseDplusCommand does not
 * repeat that check: it strips the header and trailer and hands the middle text to a per-family
 * parser. The iot parser splits replies on the GS character, fills one EventArgs object per
 * recognised reply and raises the matching event, in most branches with result false when the
 * token count is not one it accepts. Both frame builders share one 1500-byte scratch buffer held
 * by the instance, and separate helpers pull a MAC, a name and a plant kind out of pipe-separated
 * UDP discovery replies.
 */
using System;
using System.Collections.Generic;

namespace GarnoBex
{
    /// <summary>
    /// Holds only the encoding name and the scratch output buffer, so one instance both builds
    /// outgoing commands and parses replies. Handlers attached to its events run synchronously
    /// inside the ParseDplusCommand call that triggered them.
    /// </summary>
    public class GarreRexPlus
    {


        /// <summary>
        /// Size of the scratch buffer that EncapsulateMessage and CreateMessage write into. An iot
        /// frame spends 9 bytes on fixed parts (STX, "IOT", GS, ETX, two checksum characters, EOT),
        /// so its parameter text may be at most 1491 bytes; anything longer runs past the end and
        /// throws IndexOutOfRangeException before a frame is returned.
        /// </summary>
        public const int DPLUS_BUFF_SIZE = 1500;

        /// <summary>
        /// ASCII control codes used as frame delimiters. STX opens every frame, ETX closes the
        /// checksummed part, and EOT ends the frame after the two checksum characters.
        /// </summary>
        public const byte STX = (0x02);
        public const byte ETX = (0x03);
        public const byte EOT = (0x04);
        /// <summary>
        /// GS separates fields inside a frame, both when commands are built and when replies are
        /// split in ParseIotMessage. A field value that itself contains this character is read as
        /// two fields.
        /// </summary>
        public const byte GS = (0x1D);
        /// <summary>
        /// RS comes only from CreateMessage, where it separates the first part from a non-empty
        /// second part. The iot builders always pass an empty second part, so their frames never
        /// contain it.
        /// </summary>
        public const byte RS = (0x1E);


        /// <summary>
        /// Number of routine name slots. The RO/G reply parser expects RO, G and then this many
        /// names, 18 tokens in all, and that 18 is written as a literal, so changing this value
        /// alone leaves the parser rejecting every reply.
        /// </summary>
        public const int NUM_ROUTINE = 16;
        public const int ROUTINE_NAME_LEN = 20;

        /// <summary>
        /// Number of room slots. The RT/L reply parser accepts only 2 + 16 = 18 tokens, with the 18
        /// written as a literal there as well.
        /// </summary>
        public const int NUM_ROOMS = 16;
        public const int ROOM_NAME_LEN = 20;


        // DOMINA-PLUS DEVICE TYPE DEFINITIONS
        public enum MeshDevice
        {
            /// <summary>
            /// Implicit values run from NODE = 0 through TEMP_RC = 5, with UNDEFINED = 255. The
            /// device-list parser casts a received number straight into this enum, so reordering
            /// members changes how replies are read.
            /// </summary>
            NODE, ROOT_NODE, TEMP_ROOT_NODE, ACCESS_POINT, TEMP_ACCESS_POINT, TEMP_RC, UNDEFINED = 0xFF
        }

        /// <summary>
        /// Kind of plant reported by a UDP discovery reply. UNDEFINED is returned when the reply
        /// does not split into three fields.
        /// </summary>
        public enum IotPlant
        {
            ACCESS_POINT = 0,
            ROUTER = 1,
            UNDEFINED = 0xFF
        }

        /// <summary>
        /// Maps a mesh role to the one-letter code used in iot commands: ACCESS_POINT gives "A",
        /// ROOT_NODE "R" and NODE "N". Every other value, including the TEMP_ roles and UNDEFINED,
        /// gives an empty string, so the command still carries the separator but with an empty role
        /// field.
        /// </summary>
        string GetMeshDeviceString(MeshDevice dest)
        {
            switch (dest)
            {
                case MeshDevice.ACCESS_POINT:
                    return "A";
                case MeshDevice.ROOT_NODE:
                    return "R";
                case MeshDevice.NODE:
                    return "N";
                default:
                    return "";
            }
        }



        // Handling of ElreTra DOMINA-Plus message format -----------------------------------
        string encoding = "ISO-8859-1";
        /// <summary>
        /// Each call overwrites this buffer from index 0 and reads back only the k bytes it wrote.
        /// The returned array comes from Encoding.GetBytes, so a later call does not alter an array
        /// that was already returned.
        /// </summary>
        byte[] output = new byte[DPLUS_BUFF_SIZE];


        /// <summary>
        /// Turns a nibble into an uppercase hex character. Values 0-9 add 0x30 ('0'); values 10-15
        /// add 0x37, so 10 becomes 0x41 ('A'). For example, 0xB gives 0x42 ('B'). Callers pass
        /// values already masked to 0-15.
        /// </summary>
        byte Bin2Ascii(byte value)
        {
            return ((byte)(value + ((value > 9) ? 0x37 : 0x30)));
        }
        /// <summary>
        /// Inverse of Bin2Ascii for '0'-'9' and 'A'-'F'. Characters above 0x39 lose 0x37, so 'F'
        /// (0x46) gives 15; the others lose 0x30, so '7' gives 7.
        /// </summary>
        byte Ascii2Bin(byte asc)
        {
            return ((byte)(asc - ((asc > 0x39) ? 0x37 : 0x30)));
        }

        // CalculateCRC: Calcola il byte di CRC di un buffer di cui e' noto il valore (lunghezza) len
        byte CalculateCRC(byte[] data, int len)
        {
            // crc calculation -----------
            int i = 0;
            int crc = 0;

            // XORs together each of the first len bytes. The order of bytes does not matter, and
            // len 0 leaves crc at 0.
            for (i = 0; i < len; i++)
            {
                crc ^= data[i] & 0xFF;
            }

            // The XOR stays within 0-255, so subtracting it from 0xFF flips all eight bits. For
            // the bytes 02 41 03 the XOR is 0x40 and the checksum is 0xBF; len 0 gives 0xFF.
            crc = 0xFF - crc;
            return ((byte)crc);
        }

        /// <summary>
        /// Frames a command code and an optional payload in this order: STX, the code bytes, then
        /// GS and the payload only when the payload is non-empty, then ETX, two hex checksum
        /// characters and EOT. The checksum covers STX through ETX. EncapsulateMessage("A", "")
        /// yields the six bytes 02 41 03 42 46 04, where 42 46 is "BF" for checksum 0xBF.
        /// </summary>
        public byte[] EncapsulateMessage(string ElreTraAsciiCmd, string payload)
        {
            int k = 0;
            int i = 0;
            // Latin-1 maps each character 0-255 to one byte of the same value, so control
            // characters such as GS embedded in the strings reach the frame unchanged. Characters
            // above 255 are replaced by the encoder's fallback.
            byte[] elretra_code = System.Text.Encoding.GetEncoding(encoding).GetBytes(ElreTraAsciiCmd);
            byte[] udpPayload = System.Text.Encoding.GetEncoding(encoding).GetBytes(payload);

            output[k++] = STX;
            for (i = 0; i < elretra_code.Length; i++)
                output[k++] = elretra_code[i];
            // An empty payload also omits the GS, so the frame ends its text with the code itself
            // rather than an empty field.
            if (udpPayload.Length != 0)
            {
                output[k++] = GS;
                for (i = 0; i < udpPayload.Length; i++)
                    output[k++] = udpPayload[i];
            }

            output[k++] = ETX;
            // The checksum is taken over the k bytes written so far, which include STX and ETX but
            // not the checksum characters or EOT. DecapsulateMessage recomputes it over that same
            // span.
            int mycrc = CalculateCRC(output, k);
            // The high nibble is written first, then the low one, each as an uppercase hex
            // character; checksum 0xB9 goes out as 'B' then '9'.
            output[k++] = Bin2Ascii((byte)((mycrc & 0xf0) >> 4));
            output[k++] = Bin2Ascii((byte)(mycrc & 0x0f));

            output[k++] = EOT;
            // Decoding and re-encoding with Latin-1 gives back the same k bytes in a newly
            // allocated array, independent of the scratch buffer that the next call overwrites.
            string outStr = System.Text.Encoding.GetEncoding(encoding).GetString(output, 0, k);
            return System.Text.Encoding.GetEncoding(encoding).GetBytes(outStr);
        }

        /// <summary>
        /// Returns true only when the frame starts with STX, ends with EOT and its two checksum
        /// characters match the checksum recomputed over everything before them. It does not look
        /// for ETX and does not return the contents. On failure it writes a console message and
        /// returns false. An empty buffer throws at the first index.
        /// </summary>
        public bool DecapsulateMessage(byte[] buffer)
        {
            bool ret = false;

            byte crcByte = 0;
            byte crcCalc = 0;

            // Every position checked below is counted back from this length, so the frame must end
            // exactly at EOT with no trailing bytes.
            int buffer_len = buffer.Length;

            // Verifica che il messaggio ricevuto sia ben formato e corrisponda alla richiesta inviata
            if ((buffer[0] == STX) && (buffer[buffer_len - 1] == EOT))
            {
                // Verifica CRC ------------------------------------------------
                crcCalc = Ascii2Bin(buffer[buffer_len - 2]);
                // crcCalc briefly holds the low nibble read from buffer_len - 2. The high nibble
                // from buffer_len - 3 is shifted left by four and added, so 'B' and 'F' give 0xB0
                // + 0x0F = 0xBF.
                crcByte = (byte)((Ascii2Bin(buffer[buffer_len - 3]) << 4) + crcCalc);
                // Recomputes the checksum over the first buffer_len - 3 bytes, STX through ETX,
                // the span the builders checksummed. For the frame 02 41 03 42 46 04 that span is
                // the first three bytes, which gives 0xBF and a match.
                crcCalc = CalculateCRC(buffer, (buffer_len - 3));

                if (crcByte == crcCalc)
                {
                    ret = true;
                }
                else
                {
                    // The delimiters were correct but the checksum differs, so ret stays false.
                    Console.WriteLine("Errore di CRC");
                }
            }
            else
            {
                // Reached when the first byte is not STX or the last is not EOT; the checksum is
                // not examined at all.
                Console.WriteLine("Errore nella formattazione del pacchetto DominaPlus");
            }

            return ret;
        }

        /// <summary>
        /// Same framing as EncapsulateMessage, except that RS rather than GS precedes the optional
        /// second part, and the first part is written with no separator before it.
        /// CreateMessage("IOT" + GS + "DL", "") produces the 11 bytes STX I O T GS D L ETX 'B' '9'
        /// EOT. The XOR of the eight bytes up to ETX is 0x46, and 0xFF - 0x46 = 0xB9.
        /// </summary>
        byte[] CreateMessage(string commParRecord, string lastRecords)
        {
            int k = 0;
            int i = 0;

            byte[] firstPart = System.Text.Encoding.GetEncoding(encoding).GetBytes(commParRecord);
            byte[] lastPart = System.Text.Encoding.GetEncoding(encoding).GetBytes(lastRecords);

            output[k++] = STX;

            // An empty first part writes nothing here, leaving STX followed directly by RS or ETX.
            if (firstPart.Length != 0)
            {
                for (i = 0; i < firstPart.Length; i++)
                    output[k++] = firstPart[i];
            }

            // RS is added only when there is a second part, so an empty lastRecords adds no
            // separator.
            if (lastPart.Length != 0)
            {
                output[k++] = RS;
                for (i = 0; i < lastPart.Length; i++)
                    output[k++] = lastPart[i];
            }

            // From here the steps match EncapsulateMessage: checksum over STX through ETX, two hex
            // characters, EOT, then a new array holding the k bytes.
            output[k++] = ETX;
            int mycrc = CalculateCRC(output, k);
            output[k++] = Bin2Ascii((byte)((mycrc & 0xf0) >> 4));
            output[k++] = Bin2Ascii((byte)(mycrc & 0x0f));

            output[k++] = EOT;
            string outStr = System.Text.Encoding.GetEncoding(encoding).GetString(output, 0, k);
            return System.Text.Encoding.GetEncoding(encoding).GetBytes(outStr);
        }

        /// <summary>
        /// Prefixes every iot request with the command code "IOT" and a GS, then frames it through
        /// CreateMessage with an empty second part. Each CreateMessage_IOT_* method below only
        /// builds the parameters string and passes it here.
        /// </summary>
        byte[] BuildCommand_IOT(string parameters)
        {
            string part1 = "IOT" + (char)GS + parameters;
            string part2 = "";

            return CreateMessage(part1, part2);
        }

        /// <summary>
        /// The text inside the frame is IOT&lt;GS&gt;DV&lt;GS&gt; followed by the role letter, for
        /// example "R" for ROOT_NODE. The reply is read by the DV branch of ParseIotMessage.
        /// </summary>
        public byte[] CreateMessage_IOT_VerifyPresenceOf(MeshDevice dest)
        {
            string parameters = "DV" + (char)GS + GetMeshDeviceString(dest);
            return BuildCommand_IOT(parameters);
        }

        /// <summary>
        /// Requests the device list. ParseIotMessage reports the answer as DL pieces (start, one
        /// per device, end) through MessageReceived_iot_GetDeviceListPartialAnswer.
        /// </summary>
        public byte[] CreateMessage_IOT_GetDeviceList()
        {
            string parameters = "DL";
            return BuildCommand_IOT(parameters);
        }

        /// <summary>
        /// Field order is SD, the role letter, then the MAC for NODE only, then ssid, pwd, meshId,
        /// name, address and uid. Values are inserted verbatim, so a GS inside any of them adds a
        /// field.
        /// </summary>
        public byte[] CreateMessage_IOT_ConfirmDevice(MeshDevice dest, string mac, string ssid, string pwd, string meshId, string name, string address, string uid)
        {
            string parameters;
            // Only NODE carries the MAC; for every other role the mac argument is ignored.
            if (dest == MeshDevice.NODE)
            {
                parameters = "SD" + (char)GS + GetMeshDeviceString(dest) + (char)GS + mac + (char)GS + ssid + (char)GS + pwd + (char)GS + meshId + (char)GS + name + (char)GS + address + (char)GS + uid;
            }
            else
            {
                parameters = "SD" + (char)GS + GetMeshDeviceString(dest) + (char)GS + ssid + (char)GS + pwd + (char)GS + meshId + (char)GS + name + (char)GS + address + (char)GS + uid;
            }
            return BuildCommand_IOT(parameters);
        }

        /// <summary>
        /// Asks the device to take the given role. A reply of FX, the letter and OK sets result
        /// true in the FX parser.
        /// </summary>
        public byte[] CreateMessage_IOT_FixDeviceAs(MeshDevice dest)
        {
            string parameters = "FX" + (char)GS + GetMeshDeviceString(dest);
            return BuildCommand_IOT(parameters);
        }

        /// <summary>
        /// No arguments are sent. The GP parser takes the reply's second token as the password.
        /// </summary>
        public byte[] CreateMessage_IOT_GetSettingsPassword()
        {
            string parameters = "GP";
            return BuildCommand_IOT(parameters);
        }

        /// <summary>
        /// The text inside the frame is IOT&lt;GS&gt;SP&lt;GS&gt; followed by the password exactly
        /// as given.
        /// </summary>
        public byte[] CreateMessage_IOT_SetSettingsPassword(string password)
        {
            string parameters = "SP" + (char)GS + password;
            return BuildCommand_IOT(parameters);
        }

        public byte[] CreateMessage_IOT_GetCloudParameters()
        {
            string parameters = "GC";
            return BuildCommand_IOT(parameters);
        }

        /// <summary>
        /// Encodes enable as "1" or "0", followed by ipAddr, plantCode and password in that order.
        /// The GC reply is read back from six tokens.
        /// </summary>
        public byte[] CreateMessage_IOT_SetCloudParameters(bool enable, string ipAddr, string plantCode, string password)
        {
            string parameters = "SC" + (char)GS + (enable ? "1" : "0") + (char)GS + ipAddr + (char)GS + plantCode + (char)GS + password;
            return BuildCommand_IOT(parameters);
        }

        public byte[] CreateMessage_IOT_GetSupervisorParameters()
        {
            string parameters = "GS";
            return BuildCommand_IOT(parameters);
        }

        /// <summary>
        /// Same pattern as the cloud setter: enable as "1" or "0", then ipAddr and port. Port is
        /// already a string, so no number formatting happens here.
        /// </summary>
        public byte[] CreateMessage_IOT_SetSupervisorParameters(bool enable, string ipAddr, string port)
        {
            string parameters = "SS" + (char)GS + (enable ? "1" : "0") + (char)GS + ipAddr + (char)GS + port;
            return BuildCommand_IOT(parameters);
        }

        /// <summary>
        /// Targets one device by its MAC string, which is passed through unchanged.
        /// </summary>
        public byte[] CreateMessage_IOT_DeviceReset(string macAddr)
        {
            //------    >>		IOT#DR#mac_addr				<<
            string parameters = "DR" + (char)GS + macAddr;
            return BuildCommand_IOT(parameters);
        }

        /// <summary>
        /// NP replies are parsed into the same EventArgs type as NQ replies, so both raise
        /// MessageReceived_iot_GetNetworkConfigurationParameters.
        /// </summary>
        public byte[] CreateMessage_IOT_GetNetworkConfigurationParameters()
        {
            string parameters = "NP";
            return BuildCommand_IOT(parameters);
        }

        /// <summary>
        /// ParseIotMessage reads the DB reply for this MAC using one of three layouts, chosen by
        /// token count: 21, 29 or 33.
        /// </summary>
        public byte[] CreateMessage_IOT_GetDebugInfo(string macAddr)
        {
            string parameters = "DB" + (char)GS + macAddr;
            return BuildCommand_IOT(parameters);
        }

        /// <summary>
        /// Built like DR and DB, with the MAC as the only field after the sub-command.
        /// </summary>
        public byte[] CreateMessage_IOT_IdentifyDevice(string macAddr)
        {
            string parameters = "ID" + (char)GS + macAddr;
            return BuildCommand_IOT(parameters);
        }

        /// <summary>
        /// Two fields follow DN: the MAC, then the new name, both copied verbatim.
        /// </summary>
        public byte[] CreateMessage_IOT_ChangeDeviceName(string macAddr, string name)
        {
            string parameters = "DN" + (char)GS + macAddr + (char)GS + name;
            return BuildCommand_IOT(parameters);
        }

        /// <summary>
        /// The parser separates this table reply from other RO replies by checking that the
        /// character at index 3 is 'G'.
        /// </summary>
        public byte[] CreateMessage_IOT_GetAllRoutineNames()
        {
            string parameters = "RO" + (char)GS + "G";
            return BuildCommand_IOT(parameters);
        }

        /// <summary>
        /// num is appended through string concatenation, so it goes out as decimal text:
        /// SetRoutineName(3, "X") gives RO&lt;GS&gt;S&lt;GS&gt;3&lt;GS&gt;X. No check against
        /// NUM_ROUTINE is made here.
        /// </summary>
        public byte[] CreateMessage_IOT_SetRoutineName(int num, string name)
        {
            string parameters = "RO" + (char)GS + "S" + (char)GS + num + (char)GS + name;
            return BuildCommand_IOT(parameters);
        }

        /// <summary>
        /// Clears a routine by number only, using sub-command C, with num sent in decimal.
        /// </summary>
        public byte[] CreateMessage_IOT_ClearRoutineName(int num)
        {
            string parameters = "RO" + (char)GS + "C" + (char)GS + num;
            return BuildCommand_IOT(parameters);
        }

        /// <summary>
        /// Sub-command L. The reply is recognised by 'L' at index 3 and must split into exactly 18
        /// tokens.
        /// </summary>
        public byte[] CreateMessage_IOT_GetRoomsTable()
        {
            string parameters = "RT" + (char)GS + "L";
            return BuildCommand_IOT(parameters);
        }

        /// <summary>
        /// Creates a room from its name alone; no id is sent.
        /// </summary>
        public byte[] CreateMessage_IOT_CreateNewRoom(string name)
        {
            string parameters = "RT" + (char)GS + "C" + (char)GS + name;
            return BuildCommand_IOT(parameters);
        }

        /// <summary>
        /// The id is written in decimal after sub-command M, followed by the new name.
        /// </summary>
        public byte[] CreateMessage_IOT_ModifyRoomName(int id, string name)
        {
            string parameters = "RT" + (char)GS + "M" + (char)GS + id + (char)GS + name;
            return BuildCommand_IOT(parameters);
        }

        /// <summary>
        /// Deletes a room by its decimal id, using sub-command D.
        /// </summary>
        public byte[] CreateMessage_IOT_DeleteRoom(int id)
        {
            string parameters = "RT" + (char)GS + "D" + (char)GS + id;
            return BuildCommand_IOT(parameters);
        }

        /// <summary>
        /// The MAC comes first, then the room id written in decimal.
        /// </summary>
        public byte[] CreateMessage_IOT_AssociateRoom(string macAddr, int id)
        {
            //-------    << rt#A#mac_addr#5>> : 5 = room id
            string parameters = "RT" + (char)GS + "A" + (char)GS + macAddr + (char)GS + id;
            return BuildCommand_IOT(parameters);
        }

        /// <summary>
        /// No arguments are sent. The GN branch reads the reply from exactly two tokens.
        /// </summary>
        public byte[] CreateMessage_IOT_GetPlantName()
        {
            //-------    >>		GN					<<
            string parameters = "GN";
            return BuildCommand_IOT(parameters);
        }

        /// <summary>
        /// The name is sent as a single field, so a GS inside it would split it into two.
        /// </summary>
        public byte[] CreateMessage_IOT_SetPlantName(string name)
        {
            //-------    >>		SN # Lorem Ipsum	<<
            string parameters = "SN" + (char)GS + name;
            return BuildCommand_IOT(parameters);
        }

        /// <summary>
        /// The NM reply's count is read with Convert.ToUInt32, so a negative or non-numeric value
        /// throws out of ParseIotMessage.
        /// </summary>
        public byte[] CreateMessage_IOT_GetMeshNodesNumber()
        {
            string parameters = "NM";
            return BuildCommand_IOT(parameters);
        }

        public byte[] CreateMessage_IOT_GetMeasurementsPower()
        {
            string parameters = "GM" + (char)GS + "P";
            return BuildCommand_IOT(parameters);
        }

        /// <summary>
        /// The WI reply is read from six tokens: address, netmask and gateway as text, then channel
        /// and rssi as decimal integers.
        /// </summary>
        public byte[] CreateMessage_IOT_GetWifiInfo()
        {
            string parameters = "WI";
            return BuildCommand_IOT(parameters);
        }

        /// <summary>
        /// The PIN goes out as given. A FAIL reply leaves result false, while a four-token reply
        /// fills ssid, password and meshId.
        /// </summary>
        public byte[] CreateMessage_IOT_GetSecureNetworkConfigurationParameters(string pin)
        {
            //-------    >>		NQ#12345678			<<
            string parameters = "NQ" + (char)GS + pin;
            return BuildCommand_IOT(parameters);
        }

        /// <summary>
        /// Same role rule as ConfirmDevice: NODE sends MAC, ssid and pwd, while other roles send
        /// ssid and pwd only, ignoring mac.
        /// </summary>
        public byte[] CreateMessage_IOT_SetRouterChangeParameters(MeshDevice dest, string mac, string ssid, string pwd)
        {
            string parameters;
            if (dest == MeshDevice.NODE)
            {
                parameters = "RC" + (char)GS + GetMeshDeviceString(dest) + (char)GS + mac + (char)GS + ssid + (char)GS + pwd;
            }
            else
            {
                parameters = "RC" + (char)GS + GetMeshDeviceString(dest) + (char)GS + ssid + (char)GS + pwd;
            }

            return BuildCommand_IOT(parameters);
        }




        /// <summary>
        /// Splits a received frame into a command family and a payload, then dispatches it. Bytes
        /// 1-3 hold the family code, and the header length decides where the payload starts. Only
        /// the lowercase codes "iot", "abm" and "ota" are dispatched; other codes are dropped
        /// silently. The method reads buffer[4] and, when that is GS, buffer[6], so a shorter
        /// buffer throws IndexOutOfRangeException.
        /// </summary>
        public void ParseDplusCommand(byte[] buffer)
        {
            byte[] elretra_code = new byte[5];
            int headerLen = 0;

            elretra_code[0] = buffer[1];
            elretra_code[1] = buffer[2];
            elretra_code[2] = buffer[3];
            // A fourth code character (anything but GS at index 4) makes the header five bytes
            // long, so the payload begins at index 5.
            if (buffer[4] != GS)
            {
                elretra_code[3] = buffer[4];
                elretra_code[4] = 0;
                headerLen = 5;
            }
            else
            {
                elretra_code[3] = 0;
                // With GS at index 4, a second GS at index 6 means a one-character field at index
                // 5, which a 7-byte header skips; otherwise the payload starts at index 5.
                // Example: 02 i o t GS D L GS S 03 c c 04 has 'L' at index 6, so headerLen is 5
                // and the payload is DL<GS>S.
                if (buffer[6] == GS)
                    headerLen = 7;
                else
                    headerLen = 5;
            }

            //---------------------------------------------------

            // Verifica che il codice di comando nel messaggio ricevuto sia quello atteso
            if (elretra_code[0] == 'i' && elretra_code[1] == 'o' && elretra_code[2] == 't')
            {
                // The payload length removes the header and the four trailing bytes (ETX, two
                // checksum characters, EOT). For the 13-byte example above, 13 - 5 - 4 = 4
                // characters.
                ParseIotMessage(System.Text.Encoding.GetEncoding(encoding).GetString(buffer, headerLen, buffer.Length - headerLen - 4));
            }
            else if (elretra_code[0] == 'a' && elretra_code[1] == 'b' && elretra_code[2] == 'm')
            {
                // abm and ota payloads are cut out with the same header and trailer arithmetic as
                // iot.
                ParseAbmMessage(System.Text.Encoding.GetEncoding(encoding).GetString(buffer, headerLen, buffer.Length - headerLen - 4));
            }
            else if (elretra_code[0] == 'o' && elretra_code[1] == 't' && elretra_code[2] == 'a')
            {
                ParseOtaMessage(System.Text.Encoding.GetEncoding(encoding).GetString(buffer, headerLen, buffer.Length - headerLen - 4));
            }
        }


        /// <summary>
        /// Discovery replies are split on '|' and must have exactly three fields; the MAC is the
        /// middle one. Any other field count returns an empty string. For "x|m|Casa-A" the result
        /// is "m".
        /// </summary>
        public string UDPListener_getMacAddressFromUdpReply(string udpReply)
        {
            string[] toks = udpReply.Split('|');
            if (toks.Length == 3)
            {
                return toks[1];
            }
            return "";
        }
        /// <summary>
        /// Returns the third field with a trailing two-character suffix removed when its
        /// second-to-last character is '-'. "Casa-A" becomes "Casa" and "Casa" stays as it is. "-A"
        /// alone is kept, because its length must exceed 2 for the suffix to be removed.
        /// </summary>
        public string UDPListener_getPlantNameFromUdpReply(string udpReply)
        {
            string plantName;

            string[] toks = udpReply.Split('|');
            if (toks.Length == 3)
            {
                plantName = toks[2];
                if (plantName.Length > 2 && plantName[plantName.Length - 2] == '-')
                {
                    return plantName.Substring(0, plantName.Length - 2);
                }
                return plantName;
            }
            return "";
        }
        /// <summary>
        /// Reads the role from the suffix that UDPListener_getPlantNameFromUdpReply strips. "-A"
        /// gives ACCESS_POINT; any other letter after the dash, or no suffix, gives ROUTER. A reply
        /// that does not split into three fields gives UNDEFINED.
        /// </summary>
        public GarreRexPlus.IotPlant UDPListener_getMeshDeviceFromUdpReply(string udpReply)
        {
            // ROUTER is the default whenever the reply has three fields, so a plant name without a
            // suffix is reported as a router.
            GarreRexPlus.IotPlant type = GarreRexPlus.IotPlant.ROUTER;


            string[] toks = udpReply.Split('|');
            if (toks.Length == 3)
            {
                string plantName = toks[2];
                if (plantName.Length > 2)
                {
                    if (plantName[plantName.Length - 2] == '-')
                    {
                        type = plantName[plantName.Length - 1] == 'A' ? IotPlant.ACCESS_POINT : IotPlant.ROUTER;
                    }
                }
            }
            else
            {
                type = GarreRexPlus.IotPlant.UNDEFINED;
            }
            return type;
        }


        #region IotGetDeviceListPartialAnswer
        /// <summary>
        /// Result of a DV reply. n and macAddr are filled for access points, including on a FAIL
        /// reply, which keeps result false. ipAddr is filled only for root nodes, and only n for
        /// nodes.
        /// </summary>
        public class EventArgs_MessageReceived_iot_VerifyPresenceOf : EventArgs
        {
            public bool result;
            public MeshDevice dest;
            public int n;
            public string macAddr;
            public string ipAddr;

            public EventArgs_MessageReceived_iot_VerifyPresenceOf()
            {
                result = false;
                dest = MeshDevice.UNDEFINED;
                n = 0;
                macAddr = "";
                ipAddr = "";
            }
        };

        /// <summary>
        /// Filled from an SD reply. macAddr is set only when the reply concerns a NODE, and result
        /// is true only when the token count fits the role.
        /// </summary>
        public class EventArgs_MessageReceived_iot_ConfirmDevice : EventArgs
        {
            public bool result;
            public MeshDevice dest;
            public string macAddr;
            public string ssid;
            public string pwd;
            public string mesh_id;
            public string name;
            public string addr;
            public string uid;

            public EventArgs_MessageReceived_iot_ConfirmDevice()
            {
                result = false;
                dest = MeshDevice.UNDEFINED;
                ssid = "";
                pwd = "";
                mesh_id = "";
                name = "";
                addr = "";
                uid = "";
            }
        };

        /// <summary>
        /// dest comes from the role letter whatever the token count; result reflects only the OK
        /// token.
        /// </summary>
        public class EventArgs_MessageReceived_iot_FixDeviceAs : EventArgs
        {
            public bool result;
            public MeshDevice dest;

            public EventArgs_MessageReceived_iot_FixDeviceAs()
            {
                result = false;
                dest = MeshDevice.UNDEFINED;
            }
        };

        // Restituisce una lista di dispositivi
        public enum DeviceListStatus
        {
            IDLE,
            STARTED,
            RECEIVING,
            FINISHED
        }
        /// <summary>
        /// One piece of a device-list answer. Only RECEIVING pieces carry device fields, and roomId
        /// stays 0 unless the entry had a 13th token.
        /// </summary>
        public class EventArgs_MessageReceived_iot_GetDeviceListPartialAnswer : EventArgs
        {
            public bool result;
            public DeviceListStatus status;
            public string index;
            public string macAddr;
            public MeshDevice meshType;
            public string name;
            public string devType;
            public string address;
            public string uid;
            public string uabc;
            public bool alive;
            public string fwVer;
            public string devStatus;
            public int roomId;

            public EventArgs_MessageReceived_iot_GetDeviceListPartialAnswer()
            {
                result = false;
                status = DeviceListStatus.IDLE;
                index = "";
                macAddr = "";
                meshType = MeshDevice.UNDEFINED;
                name = "";
                devType = "";
                address = "";
                uid = "";
                uabc = "";
                alive = false;
                fwVer = "";
                devStatus = "";
                roomId = 0;
            }
        };
        #endregion
        #region IotGet SupervisorParameter
        /// <summary>
        /// enable is true only when the first field reads 1. status holds the last field's text
        /// exactly as received.
        /// </summary>
        public class EventArgs_MessageReceived_iot_GetSupervisorParameters : EventArgs
        {
            public bool result;
            public bool enable;
            public string ipAddr;
            public string port;
            public string status;

            public EventArgs_MessageReceived_iot_GetSupervisorParameters()
            {
                result = false;
                enable = false;
                ipAddr = "";
                port = "";
                status = "";
            }
        };
        #endregion
        #region IotGet CloudParameters

        /// <summary>
        /// Same layout as the supervisor arguments, plus plantCode and pwd. It is filled only from
        /// a six-token GC reply.
        /// </summary>
        public class EventArgs_MessageReceived_iot_GetCloudParameters : EventArgs
        {
            public bool result;
            public bool enable;
            public string ipAddr;
            public string plantCode;
            public string pwd;
            public string status;

            public EventArgs_MessageReceived_iot_GetCloudParameters()
            {
                result = false;
                enable = false;
                ipAddr = "";
                plantCode = "";
                pwd = "";
                status = "";
            }
        };
        #endregion
        #region IotSettingsPassword
        /// <summary>
        /// Unlike the other argument types, its constructor sets nothing, so result starts false
        /// and password null until a two-token GP reply fills them.
        /// </summary>
        public class EventArgs_MessageReceived_iot_GetSettingsPassword : EventArgs
        {
            public bool result;
            public string password;

            public EventArgs_MessageReceived_iot_GetSettingsPassword()
            {
            }
        };
        #endregion
        #region IotGetNetworkConfigurationParameters

        /// <summary>
        /// Shared by NP and NQ replies, so nothing in the arguments tells a subscriber which
        /// request produced them.
        /// </summary>
        public class EventArgs_MessageReceived_iot_GetNetworkConfigurationParameters : EventArgs
        {
            public bool result;
            public string ssid;
            public string password;
            public string meshId;

            public EventArgs_MessageReceived_iot_GetNetworkConfigurationParameters()
            {
                result = false;
                ssid = "";
                password = "";
                meshId = "";
            }
        };

        #endregion
        #region IotGetDebugInfo
        /// <summary>
        /// Every value is kept as received text. The 21-token layout leaves minHeap, the counters,
        /// parentMacAddr, powerFactor, fwVer and chipTemp empty. The 29-token layout leaves only
        /// the last four of those empty.
        /// </summary>
        public class EventArgs_MessageReceived_iot_GetDebugInfo : EventArgs
        {
            public bool result;
            public string macAddr;
            public string devType;
            public string address;
            public string uid;
            public string ota;
            public string days;
            public string hours;
            public string min;
            public string sec;
            public string heap;
            public string WSSrvConn;
            public string TCPSrvConn;
            public string supervStatus;
            public string cloudStatus;
            public string volt;
            public string curr;
            public string pwr;
            public string rssi;
            public string layer;
            public string minHeap;
            public string parentDisconnectionCounter;
            public string supervClosedByPeerDisconnectionCounter;
            public string supervKeepaliveDisconnectionCounter;
            public string supervRecvErrorDisconnectionCounter;
            public string cloudClosedByPeerDisconnectionCounter;
            public string cloudKeepaliveDisconnectionCounter;
            public string cloudRecvErrorDisconnectionCounter;
            public string parentMacAddr;
            public string powerFactor;
            public string fwVer;
            public string chipTemp;
            public string execTask;

            public EventArgs_MessageReceived_iot_GetDebugInfo()
            {
                result = false;
                macAddr = "";
                devType = "";
                address = "";
                uid = "";
                ota = "";
                days = "";
                hours = "";
                min = "";
                sec = "";
                heap = "";
                WSSrvConn = "";
                TCPSrvConn = "";
                supervStatus = "";
                cloudStatus = "";
                volt = "";
                curr = "";
                pwr = "";
                rssi = "";
                layer = "";
                minHeap = "";
                parentDisconnectionCounter = "";
                supervClosedByPeerDisconnectionCounter = "";
                supervKeepaliveDisconnectionCounter = "";
                supervRecvErrorDisconnectionCounter = "";
                cloudClosedByPeerDisconnectionCounter = "";
                cloudKeepaliveDisconnectionCounter = "";
                cloudRecvErrorDisconnectionCounter = "";
                parentMacAddr = "";
                powerFactor = "";
                fwVer = "";
                chipTemp = "";
                execTask = "";
            }
        };
        #endregion

        #region IotGetAllRoutineNames
        /// <summary>
        /// The array is sized by NUM_ROUTINE and pre-filled with empty strings, so a failed reply
        /// still gives 16 non-null names.
        /// </summary>
        public class EventArgs_MessageReceived_iot_GetAllRoutineNames : EventArgs
        {
            public bool result;
            public string[] name = new string[NUM_ROUTINE];

            public EventArgs_MessageReceived_iot_GetAllRoutineNames()
            {
                result = false;
                for (int i = 0; i < NUM_ROUTINE; i++)
                    name[i] = "";
            }
        };
        #endregion

        #region IotGetRoomsTable

        /// <summary>
        /// Same shape as the routine table, with NUM_ROOMS entries pre-filled with empty strings.
        /// </summary>
        public class EventArgs_MessageReceived_iot_GetRoomsTable : EventArgs
        {
            public bool result;
            public string[] name = new string[NUM_ROOMS];

            public EventArgs_MessageReceived_iot_GetRoomsTable()
            {
                result = false;
                for (int i = 0; i < NUM_ROOMS; i++)
                    name[i] = "";
            }
        };

        #endregion
        #region IotGetMeshNodesNumber
        /// <summary>
        /// nodesNumber stays 0 unless the reply has exactly two tokens.
        /// </summary>
        public class EventArgs_MessageReceived_iot_GetMeshNodesNumber : EventArgs
        {
            public bool result;
            public int nodesNumber;

            public EventArgs_MessageReceived_iot_GetMeshNodesNumber()
            {
                result = false;
                nodesNumber = 0;
            }
        };
        #endregion
        #region IotGetPlantName
        public class EventArgs_MessageReceived_iot_GetPlantName : EventArgs
        {
            public bool result;
            public string plantName;
            public EventArgs_MessageReceived_iot_GetPlantName()
            {
                result = false;
                plantName = "";
            }
        };
        #endregion
        #region IotNotifyStatus
        /// <summary>
        /// uid, fw and onOffStatus are parsed as hexadecimal. onOffStatus stays 0 unless the reply
        /// has a sixth field.
        /// </summary>
        public class EventArgs_MessageReceived_iot_NotifyStatus : EventArgs
        {
            public bool result;
            public string macAddr;
            public bool alive;
            public int uid;
            public int fw;
            public int onOffStatus;

            public EventArgs_MessageReceived_iot_NotifyStatus()
            {
                result = false;
                macAddr = "";
                alive = false;
                uid = 0;
                fw = 0;
                onOffStatus = 0;
            }
        };
        #endregion
        #region IotNotifyConnNotAvailable
        /// <summary>
        /// ip_addresses is never null. The constructor creates an empty list, which is replaced by
        /// a filled one when the reply carries at least one address.
        /// </summary>
        public class EventArgs_MessageReceived_iot_NotifyConnNotAvailable : EventArgs
        {
            public bool result;
            public List<string> ip_addresses;

            public EventArgs_MessageReceived_iot_NotifyConnNotAvailable()
            {
                result = false;
                ip_addresses = new List<string>();
            }
        };
        #endregion
        #region IotGetWifiInfo
        /// <summary>
        /// channel and rssi are decimal integers; rssi may be negative, since Convert.ToInt32
        /// accepts a leading minus sign.
        /// </summary>
        public class EventArgs_MessageReceived_iot_GetWifiInfo : EventArgs
        {
            public bool result;
            public string ipAddr;
            public string netmask;
            public string gateway;
            public int channel;
            public int rssi;

            public EventArgs_MessageReceived_iot_GetWifiInfo()
            {
                result = false;
                ipAddr = "";
                netmask = "";
                gateway = "";
                channel = 0;
                rssi = 0;
            }
        };
        #endregion

        #region IotRouterChange
        /// <summary>
        /// macAddr is set only for NODE replies.
        /// </summary>
        public class EventArgs_MessageReceived_iot_RouterChange : EventArgs
        {
            public bool result;
            public MeshDevice dest;
            public string macAddr;
            public string ssid;
            public string pwd;

            public EventArgs_MessageReceived_iot_RouterChange()
            {
                result = false;
                dest = MeshDevice.UNDEFINED;
                ssid = "";
                pwd = "";
            }
        };
        #endregion


        /// <summary>
        /// One event per reply kind, raised only from ParseIotMessage. Most are raised even when
        /// the shape did not match, with result false, so handlers must check result before reading
        /// the other fields.
        /// </summary>
        public event EventHandler<EventArgs_MessageReceived_iot_VerifyPresenceOf> MessageReceived_iot_VerifyPresenceOf;
        public event EventHandler<EventArgs_MessageReceived_iot_ConfirmDevice> MessageReceived_iot_ConfirmDevice;
        public event EventHandler<EventArgs_MessageReceived_iot_FixDeviceAs> MessageReceived_iot_FixDeviceAs;
        public event EventHandler<EventArgs_MessageReceived_iot_GetDeviceListPartialAnswer> MessageReceived_iot_GetDeviceListPartialAnswer;
        public event EventHandler<EventArgs_MessageReceived_iot_GetSupervisorParameters> MessageReceived_iot_GetSupervisorParameters;
        public event EventHandler<EventArgs_MessageReceived_iot_GetCloudParameters> MessageReceived_iot_GetCloudParameters;
        public event EventHandler<EventArgs_MessageReceived_iot_GetSettingsPassword> MessageReceived_iot_GetSettingsPassword;
        public event EventHandler<EventArgs_MessageReceived_iot_GetNetworkConfigurationParameters> MessageReceived_iot_GetNetworkConfigurationParameters;
        public event EventHandler<EventArgs_MessageReceived_iot_GetDebugInfo> MessageReceived_iot_GetDebugInfo;
        public event EventHandler<EventArgs_MessageReceived_iot_GetAllRoutineNames> MessageReceived_iot_GetAllRoutineNames;
        public event EventHandler<EventArgs_MessageReceived_iot_GetRoomsTable> MessageReceived_iot_GetRoomsTable;
        public event EventHandler<EventArgs_MessageReceived_iot_GetMeshNodesNumber> MessageReceived_iot_GetMeshNodesNumber;
        public event EventHandler<EventArgs_MessageReceived_iot_GetPlantName> MessageReceived_iot_GetPlantName;
        public event EventHandler<EventArgs_MessageReceived_iot_NotifyStatus> MessageReceived_iot_NotifyStatus;
        public event EventHandler<EventArgs_MessageReceived_iot_NotifyConnNotAvailable> MessageReceived_iot_NotifyConnNotAvailable;
        public event EventHandler<EventArgs_MessageReceived_iot_GetWifiInfo> MessageReceived_iot_GetWifiInfo;
        public event EventHandler<EventArgs_MessageReceived_iot_RouterChange> MessageReceived_iot_RouterChange;

        /// <summary>
        /// Dispatches an iot payload by its leading characters through a chain of independent
        /// if-blocks. Each recognised prefix splits the text on GS, fills a new EventArgs object
        /// and raises its event. Text with an unknown prefix raises nothing. An empty payload
        /// throws IndexOutOfRangeException at the first check. Numeric fields go through Convert
        /// and throw FormatException or OverflowException on unsuitable text.
        /// </summary>
        private void ParseIotMessage(string buffer)
        {
            // Branches on the role letter at index 3, the first character after "DV" and its
            // separator.
            if (buffer[0] == 'D' && buffer[1] == 'V')
            {
                EventArgs_MessageReceived_iot_VerifyPresenceOf e = new EventArgs_MessageReceived_iot_VerifyPresenceOf();

                if (buffer[3] == 'A')   // Access Point
                {
                    e.dest = MeshDevice.ACCESS_POINT;

                    // Tokens are DV, the role letter, then the fields. Four tokens means a
                    // successful access-point reply, with the count at index 2 and the MAC at
                    // index 3.
                    string[] toks = buffer.Split((char)GS);
                    if (toks.Length == 4)   // Ack (dv#A#macAddress)
                    {
                        e.n = Convert.ToInt32(toks[2]);
                        e.macAddr = toks[3];
                        e.result = true;
                    }
                    else if (toks.Length == 5)  // Ack (dv#A#FAIL#0#00:00:00:00:00:00)
                    {
                        // A five-token reply counts only with FAIL in the third position. n and
                        // macAddr are copied, but result stays false so handlers can see the
                        // failure.
                        if (toks[2] == "FAIL")
                        {
                            e.n = Convert.ToInt32(toks[3]);
                            e.macAddr = toks[4];
                        }
                    }
                }
                else if (buffer[3] == 'R') // Root Node
                {
                    string[] toks = buffer.Split((char)GS);

                    e.dest = MeshDevice.ROOT_NODE;
                    // A root-node reply needs five tokens: index, MAC and IP address after the
                    // role letter.
                    if (toks.Length == 5)   // Ack (dv#R#idx#macAddress#ipAddr)
                    {
                        e.n = Convert.ToInt32(toks[2]);
                        e.macAddr = toks[3];
                        e.ipAddr = toks[4];
                        e.result = true;
                    }
                }
                else if (buffer[3] == 'N') // Node
                {
                    e.dest = MeshDevice.NODE;

                    string[] toks = buffer.Split((char)GS);
                    // Node replies also need five tokens, but only the index at position 2 is
                    // kept.
                    if (toks.Length == 5)   // Ack (dv#N#idx)
                    {
                        e.n = Convert.ToInt32(toks[2]);
                        e.result = true;
                    }
                }

                // Raised for every DV reply. An unknown role letter leaves dest UNDEFINED and
                // result false.
                if (MessageReceived_iot_VerifyPresenceOf != null)
                    MessageReceived_iot_VerifyPresenceOf(this, e);
            }





            // Parse iot sd message --------------------------------------------------------------
            //
            // Ack #iot#SD#A#ssid#pswd#mesh_id#name#address      (Setup as Access Point)
            //
            //	Ack #iot#SD#R#ssid#pswd#mesh_id#name#address      (Setup as Root Node)
            //	Ack #iot#SD#N#mac#ssid#pswd#mesh_id#name#address  (Setup as Mesh Node)
            //
            if (buffer[0] == 'S' && buffer[1] == 'D')
            {
                // The three role checks are separate ifs on the same character, so at most one of
                // them matches. An access point or root node needs eight tokens; a node needs
                // nine, because the MAC comes first.
                EventArgs_MessageReceived_iot_ConfirmDevice e = new EventArgs_MessageReceived_iot_ConfirmDevice();
                if (buffer[3] == 'A')  // Access Point
                {
                    e.dest = MeshDevice.ACCESS_POINT;
                    string[] toks = buffer.Split((char)GS);
                    if (toks.Length == 8)
                    {
                        e.ssid = toks[2];
                        e.pwd = toks[3];
                        e.mesh_id = toks[4];
                        e.name = toks[5];
                        e.addr = toks[6];
                        e.uid = toks[7];
                        e.result = true;
                    }
                }
                if (buffer[3] == 'R')     // Root Node
                {
                    e.dest = MeshDevice.ROOT_NODE;
                    string[] toks = buffer.Split((char)GS);
                    if (toks.Length == 8)
                    {
                        e.ssid = toks[2];
                        e.pwd = toks[3];
                        e.mesh_id = toks[4];
                        e.name = toks[5];
                        e.addr = toks[6];
                        e.uid = toks[7];
                        e.result = true;
                    }
                }
                if (buffer[3] == 'N')     // Node
                {
                    e.dest = MeshDevice.NODE;
                    string[] toks = buffer.Split((char)GS);
                    // The extra MAC token shifts every later field one place to the right compared
                    // with the A and R layouts.
                    if (toks.Length == 9)
                    {
                        e.macAddr = toks[2];
                        e.ssid = toks[3];
                        e.pwd = toks[4];
                        e.mesh_id = toks[5];
                        e.name = toks[6];
                        e.addr = toks[7];
                        e.uid = toks[8];
                        e.result = true;
                    }
                }

                if (MessageReceived_iot_ConfirmDevice != null)
                    MessageReceived_iot_ConfirmDevice(this, e);
            }






            // Parse iot fx message --------------------------------------------------------------
            //	Ack #iot#FX#A#OK           Access Point
            //	Ack #iot#FX#R#OK           Root Node
            //	Ack #iot#FX#N#OK           Node
            //
            if (buffer[0] == 'F' && buffer[1] == 'X')
            {
                EventArgs_MessageReceived_iot_FixDeviceAs e = new EventArgs_MessageReceived_iot_FixDeviceAs();

                string[] toks = buffer.Split((char)GS);
                // result is true only for exactly three tokens ending in OK. Any other reply still
                // raises the event, with result false.
                if (toks.Length == 3)
                {
                    if (toks[2] == "OK")
                        e.result = true;
                }

                // The role is read from the letter independently of the token check, so a failed
                // reply still reports which role it concerned.
                if (buffer[3] == 'A')
                    e.dest = MeshDevice.ACCESS_POINT;
                else if (buffer[3] == 'R')
                    e.dest = MeshDevice.ROOT_NODE;
                else if (buffer[3] == 'N')
                    e.dest = MeshDevice.NODE;

                if (MessageReceived_iot_FixDeviceAs != null)
                    MessageReceived_iot_FixDeviceAs(this, e);
            }


            // Parse iot dl message --------------------------------------------------------------
            //
            // Ack #iot#DL#S            Ack "S" := START (Require Device-List)
            // Ack #iot#DL#E            Ack "E" := END   (Require Device-List)
            //
            if (buffer[0] == 'D' && buffer[1] == 'L')
            {
                EventArgs_MessageReceived_iot_GetDeviceListPartialAnswer e = new EventArgs_MessageReceived_iot_GetDeviceListPartialAnswer();

                // DL pieces count as successful by default; only the letter decides the status. An
                // unrecognised letter leaves status IDLE with result still true.
                e.result = true;
                if (buffer[3] == 'S')
                {
                    e.status = DeviceListStatus.STARTED;
                }
                else if (buffer[3] == 'I')
                {
                    e.status = DeviceListStatus.RECEIVING;
                    string[] toks = buffer.Split((char)GS);
                    // Fields are taken by position from toks[1] to toks[11] with no count check,
                    // so an entry with fewer than twelve tokens throws IndexOutOfRangeException.
                    e.index = toks[1];
                    e.macAddr = toks[2];
                    // The numeric role is cast straight into MeshDevice: "1" gives ROOT_NODE and
                    // "3" gives ACCESS_POINT. Numbers outside the declared members pass through as
                    // unnamed values.
                    e.meshType = (MeshDevice)Convert.ToUInt32(toks[3]);
                    e.name = toks[4];
                    e.devType = toks[5];
                    e.address = toks[6];
                    e.uid = toks[7];
                    e.uabc = toks[8];
                    e.alive = toks[9] == "1";
                    e.fwVer = toks[10];
                    e.devStatus = toks[11];
                    // The room id is optional and hexadecimal; a 13th token "0A" gives 10.
                    if (toks.Length == 13)
                        e.roomId = (int)Convert.ToUInt32(toks[12], 16);
                }
                else if (buffer[3] == 'E')
                {
                    e.status = DeviceListStatus.FINISHED;
                }

                if (MessageReceived_iot_GetDeviceListPartialAnswer != null)
                    MessageReceived_iot_GetDeviceListPartialAnswer(this, e);
            }



            // Parse iot gs message --------------------------------------------------------------
            //	Ack #iot#GS#[ENABLE(=0/1)]#[SUPERV_IP_ADDRESS]#[PORT]#[<OK>|<ERR>]
            if (buffer[0] == 'G' && buffer[1] == 'S')
            {
                EventArgs_MessageReceived_iot_GetSupervisorParameters e = new EventArgs_MessageReceived_iot_GetSupervisorParameters();

                string[] toks = buffer.Split((char)GS);
                // Needs five tokens: GS, enable, IP address, port and status text.
                if (toks.Length == 5)
                {
                    e.result = true;
                    // Convert.ToInt16 accepts only numeric text, so an empty or non-numeric enable
                    // field throws rather than reading as false. 1 maps to true and any other
                    // number to false.
                    int _enable = Convert.ToInt16(toks[1]);
                    e.enable = _enable == 1;
                    e.ipAddr = toks[2];
                    e.port = toks[3];
                    e.status = toks[4];
                }

                if (MessageReceived_iot_GetSupervisorParameters != null)
                    MessageReceived_iot_GetSupervisorParameters(this, e);
            }

            /* ---------------------------------------------------------------------------------- */

            if (buffer[0] == 'G' && buffer[1] == 'C')
            {
                EventArgs_MessageReceived_iot_GetCloudParameters e = new EventArgs_MessageReceived_iot_GetCloudParameters();

                string[] toks = buffer.Split((char)GS);
                // Needs six tokens: GC, enable, IP address, plant code, password and status.
                // enable is decoded the same way as the supervisor flag.
                if (toks.Length == 6)
                {
                    e.result = true;
                    int _enable = Convert.ToInt16(toks[1]);
                    e.enable = _enable == 1;
                    e.ipAddr = toks[2];
                    e.plantCode = toks[3];
                    e.pwd = toks[4];
                    e.status = toks[5];
                }

                if (MessageReceived_iot_GetCloudParameters != null)
                    MessageReceived_iot_GetCloudParameters(this, e);
            }



            /* -------------------------------------------------------------------------------- */
            // Ack for getSettingsPassword
            if (buffer[0] == 'G' && buffer[1] == 'P')
            {
                EventArgs_MessageReceived_iot_GetSettingsPassword e = new EventArgs_MessageReceived_iot_GetSettingsPassword();

                string[] toks = buffer.Split((char)GS);
                // Needs exactly two tokens, the prefix and the password; an empty password still
                // counts as success.
                if (toks.Length == 2)
                {
                    e.result = true;
                    e.password = toks[1];
                }

                if (MessageReceived_iot_GetSettingsPassword != null)
                    MessageReceived_iot_GetSettingsPassword(this, e);
            }





            // getNetworkConfigurationParameters() Ack
            if (buffer[0] == 'N' && buffer[1] == 'P')
            {
                EventArgs_MessageReceived_iot_GetNetworkConfigurationParameters e = new EventArgs_MessageReceived_iot_GetNetworkConfigurationParameters();

                string[] toks = buffer.Split((char)GS);
                // Needs four tokens, for ssid, password and meshId. The NQ branch below accepts
                // the same layout.
                if (toks.Length == 4)
                {
                    e.result = true;
                    e.ssid = toks[1];
                    e.password = toks[2];
                    e.meshId = toks[3];
                }

                if (MessageReceived_iot_GetNetworkConfigurationParameters != null)
                    MessageReceived_iot_GetNetworkConfigurationParameters(this, e);
            }





            /* IOT DB Response message -------------------------------------------------------- */
            //  >>  DB#mac#devType#address#uid#ota#days#hours#min#sec#heap#wssrvconn#tcpsrvconn#supervstatus#cloudstatus#v#i#p#rssi#layer#minHeap#totalDisconnectionCounter#
            //              0   1       2       3   4   5   6    7     8   9    10       11         12            13           14       15 16 17  18   19    20
            //        #supparentDisconnectionCounter#supSupervStatusChangedCounter#supSupervKeepaSentErrorCounter#supSupervRecvErrorCounter#
            //       21               22                           23                        24
            //         #supCloudStatusChangeCounter#supCloudKeepaSentErrorCounter#supCloudRecvErrorCounter#execTask
            //       25                 26                     27                    28

            if (buffer[0] == 'D' && buffer[1] == 'B')
            {
                EventArgs_MessageReceived_iot_GetDebugInfo e = new EventArgs_MessageReceived_iot_GetDebugInfo();

                string[] toks = buffer.Split((char)GS);

                // Three layouts are accepted, chosen only by token count. The 21-token layout ends
                // with execTask at index 20. The 29-token layout adds minHeap and seven counters,
                // with execTask at 28. The 33-token layout puts parentMacAddr, powerFactor, fwVer
                // and chipTemp before execTask at 32. Any other count raises the event with result
                // false and every field empty.
                if (toks.Length == 21)
                {
                    e.result = true;
                    e.macAddr = toks[1];
                    e.devType = toks[2];
                    e.address = toks[3];
                    e.uid = toks[4];
                    e.ota = toks[5];
                    e.days = toks[6];
                    e.hours = toks[7];
                    e.min = toks[8];
                    e.sec = toks[9];
                    e.heap = toks[10];
                    e.WSSrvConn = toks[11];
                    e.TCPSrvConn = toks[12];
                    e.supervStatus = toks[13];
                    e.cloudStatus = toks[14];
                    e.volt = toks[15];
                    e.curr = toks[16];
                    e.pwr = toks[17];
                    e.rssi = toks[18];
                    e.layer = toks[19];
                    // In the short layout index 20 is execTask, not minHeap, so the same index
                    // means different things across layouts.
                    e.execTask = toks[20];
                }
                else if (toks.Length == 29)
                {
                    e.result = true;
                    e.macAddr = toks[1];
                    e.devType = toks[2];
                    e.address = toks[3];
                    e.uid = toks[4];
                    e.ota = toks[5];
                    e.days = toks[6];
                    e.hours = toks[7];
                    e.min = toks[8];
                    e.sec = toks[9];
                    e.heap = toks[10];
                    e.WSSrvConn = toks[11];
                    e.TCPSrvConn = toks[12];
                    e.supervStatus = toks[13];
                    e.cloudStatus = toks[14];
                    e.volt = toks[15];
                    e.curr = toks[16];
                    e.pwr = toks[17];
                    e.rssi = toks[18];
                    e.layer = toks[19];
                    e.minHeap = toks[20];
                    e.parentDisconnectionCounter = toks[21];
                    e.supervClosedByPeerDisconnectionCounter = toks[22];
                    e.supervKeepaliveDisconnectionCounter = toks[23];
                    e.supervRecvErrorDisconnectionCounter = toks[24];
                    e.cloudClosedByPeerDisconnectionCounter = toks[25];
                    e.cloudKeepaliveDisconnectionCounter = toks[26];
                    e.cloudRecvErrorDisconnectionCounter = toks[27];
                    e.execTask = toks[28];
                }
                else if (toks.Length == 33)  // ESTESO PER POTER LEGGERE CHIP TEMPERATURE E IL MAC ADDRESS DEL PARENT
                {
                e.result = true;
                e.macAddr = toks[1];
                e.devType = toks[2];
                e.address = toks[3];
                e.uid = toks[4];
                e.ota = toks[5];
                e.days = toks[6];
                e.hours = toks[7];
                e.min = toks[8];
                e.sec = toks[9];
                e.heap = toks[10];
                e.WSSrvConn = toks[11];
                e.TCPSrvConn = toks[12];
                e.supervStatus = toks[13];
                e.cloudStatus = toks[14];
                e.volt = toks[15];
                e.curr = toks[16];
                e.pwr = toks[17];
                e.rssi = toks[18];
                e.layer = toks[19];
                e.minHeap = toks[20];
                e.parentDisconnectionCounter = toks[21];
                e.supervClosedByPeerDisconnectionCounter = toks[22];
                e.supervKeepaliveDisconnectionCounter = toks[23];
                e.supervRecvErrorDisconnectionCounter = toks[24];
                e.cloudClosedByPeerDisconnectionCounter = toks[25];
                e.cloudKeepaliveDisconnectionCounter = toks[26];
                e.cloudRecvErrorDisconnectionCounter = toks[27];
                // From index 28 on, the 33-token layout differs from the 29-token one, and
                // execTask moves from 28 to 32.
                e.parentMacAddr = toks[28];
                e.powerFactor = toks[29];
                e.fwVer = toks[30];
                e.chipTemp = toks[31];
                e.execTask = toks[32];
            }

            // Raised for every DB reply, after whichever layout matched, if any.
            if (MessageReceived_iot_GetDebugInfo != null)
                MessageReceived_iot_GetDebugInfo(this, e);
            }




            // getAllRoutineNames() Ack ----------------------------------
            if (buffer[0] == 'R' && buffer[1] == 'O' && buffer[3] == 'G')
            {
                EventArgs_MessageReceived_iot_GetAllRoutineNames e = new EventArgs_MessageReceived_iot_GetAllRoutineNames();

                string[] toks = buffer.Split((char)GS);
                // The reply is RO, G and then exactly NUM_ROUTINE names, so 2 + 16 = 18 tokens.
                // Name i comes from token i + 2.
                if (toks.Length == 18)
                {
                    e.result = true;
                    for (int i = 0; i < NUM_ROUTINE; i++)
                    {
                        e.name[i] = toks[i + 2];
                    }
                }

                if (MessageReceived_iot_GetAllRoutineNames != null)
                    MessageReceived_iot_GetAllRoutineNames(this, e);
            }





            // getRoomsTable() Ack ----------------------------------------------
            if (buffer[0] == 'R' && buffer[1] == 'T' && buffer[3] == 'L')
            {
                EventArgs_MessageReceived_iot_GetRoomsTable e = new EventArgs_MessageReceived_iot_GetRoomsTable();

                string[] toks = buffer.Split((char)GS);
                // Same 18-token rule with NUM_ROOMS names: room i is token i + 2, so toks[2] fills
                // index 0.
                if (toks.Length == 18)
                {
                    e.result = true;
                    for (int i = 0; i < NUM_ROOMS; i++)
                    {
                        e.name[i] = toks[i + 2];
                    }
                }

                if (MessageReceived_iot_GetRoomsTable != null)
                    MessageReceived_iot_GetRoomsTable(this, e);
            }








            // getMeshNodesNumber() Ack ----
            if (buffer[0] == 'N' && buffer[1] == 'M')
            {
                EventArgs_MessageReceived_iot_GetMeshNodesNumber e = new EventArgs_MessageReceived_iot_GetMeshNodesNumber();

                string[] toks = buffer.Split((char)GS);
                if (toks.Length == 2)
                {
                    e.result = true;
                    // The count is read in decimal with ToUInt32: "12" gives 12, while "-1" throws
                    // OverflowException.
                    e.nodesNumber = (int)Convert.ToUInt32(toks[1]);
                }

                if (MessageReceived_iot_GetMeshNodesNumber != null)
                    MessageReceived_iot_GetMeshNodesNumber(this, e);
            }





            // getPlantName() Ack --
            if (buffer[0] == 'G' && buffer[1] == 'N')
            {
                EventArgs_MessageReceived_iot_GetPlantName e = new EventArgs_MessageReceived_iot_GetPlantName();

                string[] toks = buffer.Split((char)GS);
                // Needs exactly two tokens; the plant name is the second one, copied verbatim.
                if (toks.Length == 2)
                {
                    e.result = true;
                    e.plantName = toks[1];
                }

                if (MessageReceived_iot_GetPlantName != null)
                    MessageReceived_iot_GetPlantName(this, e);
            }



            // Parse iot ns message
            if (buffer[0] == 'N' && buffer[1] == 'S')
            {
                EventArgs_MessageReceived_iot_NotifyStatus e = new EventArgs_MessageReceived_iot_NotifyStatus();

                string[] toks = buffer.Split((char)GS);

                // Five tokens carry the MAC, the alive flag, uid and firmware; a sixth adds the
                // on/off status. uid and fw are hexadecimal, so "1F" becomes 31.
                if (toks.Length == 5)
                {
                    e.result = true;
                    e.macAddr = toks[1];                     // Mac
                    e.alive = toks[2] == "1";    // Alive
                    e.uid = Convert.ToInt32(toks[3], 16);          // UABC
                    e.fw = Convert.ToInt32(toks[4], 16);           // Firmware
                }
                else if (toks.Length == 6)
                {
                    e.result = true;
                    e.macAddr = toks[1];                     // Mac
                    e.alive = toks[2] == "1";    // Alive
                    e.uid = Convert.ToInt32(toks[3], 16);          // UABC
                    e.fw = Convert.ToInt32(toks[4], 16);           // Firmware
                    // Only the six-token form sets onOffStatus; the five-token form leaves it at
                    // 0.
                    e.onOffStatus = Convert.ToInt32(toks[5], 16);     // Status Iluminazione
                }

                if (MessageReceived_iot_NotifyStatus != null)
                    MessageReceived_iot_NotifyStatus(this, e);
            }











            // Parse iot nac message
            if ((buffer[0] == 'N') && (buffer[1] == 'A') && (buffer[2] == 'C'))
            {
                EventArgs_MessageReceived_iot_NotifyConnNotAvailable e = new EventArgs_MessageReceived_iot_NotifyConnNotAvailable();

                string[] toks = buffer.Split((char)GS);
                // The prefix is three characters, NAC, checked up to buffer[2], and every token
                // after it is taken as an address. String.Split always returns at least one token,
                // so a bare NAC gives result false and an empty list.
                if (toks.Length > 1)
                {
                    e.result = true;
                    e.ip_addresses = new List<string>();
                    for (int i = 1; i < toks.Length; i++)
                    {
                        e.ip_addresses.Add(toks[i]);
                    }
                }

                if (MessageReceived_iot_NotifyConnNotAvailable != null)
                    MessageReceived_iot_NotifyConnNotAvailable(this, e);
            }





            // Parse iot wi message
            if ((buffer[0] == 'W') && (buffer[1] == 'I'))
            {
                EventArgs_MessageReceived_iot_GetWifiInfo e = new EventArgs_MessageReceived_iot_GetWifiInfo();

                string[] toks = buffer.Split((char)GS);
                if (toks.Length == 6)
                {
                    e.result = true;
                    e.ipAddr = toks[1];
                    e.netmask = toks[2];
                    e.gateway = toks[3];
                    // channel and rssi are parsed in decimal; the other fields are kept as text.
                    e.channel = Convert.ToInt32(toks[4]);
                    e.rssi = Convert.ToInt32(toks[5]);
                }

                if (MessageReceived_iot_GetWifiInfo != null)
                    MessageReceived_iot_GetWifiInfo(this, e);
            }






            // Parse iot nq message
            if ((buffer[0] == 'N') && (buffer[1] == 'Q'))
            {
                EventArgs_MessageReceived_iot_GetNetworkConfigurationParameters e = new EventArgs_MessageReceived_iot_GetNetworkConfigurationParameters();

                string[] toks = buffer.Split((char)GS);

                // A two-token FAIL reply leaves result false, which is already the constructor
                // default. Four tokens fill the same fields as an NP reply and raise the same
                // event.
                if (toks.Length == 2)
                {
                    if (toks[1] == "FAIL")
                        e.result = false;
                }
                else if (toks.Length == 4)
                {
                    e.result = true;
                    e.ssid = toks[1];
                    e.password = toks[2];
                    e.meshId = toks[3];
                }

                if (MessageReceived_iot_GetNetworkConfigurationParameters != null)
                    MessageReceived_iot_GetNetworkConfigurationParameters(this, e);
            }








            // Parse iot rc message
            if ((buffer[0] == 'R') && (buffer[1] == 'C'))
            {
                // The role letter at index 3 selects the layout. An access point or root node
                // needs four tokens (ssid, pwd); a node needs five, with its MAC before ssid and
                // pwd.
                EventArgs_MessageReceived_iot_RouterChange e = new EventArgs_MessageReceived_iot_RouterChange();

                if (buffer[3] == 'A')   // Access Point
                {
                    e.dest = MeshDevice.ACCESS_POINT;
                    string[] toks = buffer.Split((char)GS);
                    if (toks.Length == 4)
                    {
                        e.ssid = toks[2];
                        e.pwd = toks[3];
                        e.result = true;
                    }
                }

                if (buffer[3] == 'R')   // Root Node
                {
                    e.dest = MeshDevice.ROOT_NODE;
                    string[] toks = buffer.Split((char)GS);
                    if (toks.Length == 4)
                    {
                        e.ssid = toks[2];
                        e.pwd = toks[3];
                        e.result = true;
                    }
                }

                if (buffer[3] == 'N')   // Node
                {
                    e.dest = MeshDevice.NODE;
                    string[] toks = buffer.Split((char)GS);
                    if (toks.Length == 5)
                    {
                        e.macAddr = toks[2];
                        e.ssid = toks[3];
                        e.pwd = toks[4];
                        e.result = true;
                    }
                }

                // Raised even when no role letter or token count matched, leaving dest UNDEFINED
                // or result false.
                if (MessageReceived_iot_RouterChange != null)
                    MessageReceived_iot_RouterChange(this, e);
            }




        }



        private void ParseAbmMessage(string buffer)
        {

        }

        private void ParseOtaMessage(string buffer)
        {

        }


    }
}
