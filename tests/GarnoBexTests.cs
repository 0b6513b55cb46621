/*
 * Tests GarreRexPlus frame building, frame checking and reply parsing, plus two ElreTra calls. The
 * constructor uses reflection to subscribe Capture to every public event of GarreRexPlus. Any
 * reply sent through Parse therefore stores the short event name in raised and its arguments in
 * args. Field then reads a public field of those arguments by name, joining list fields with
 * commas. Payload tokens are joined with the GS character.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Text;
using GarnoBex;
using Xunit;

public class GarnoBexTests
{
    /// <summary>
    /// ISO-8859-1 maps each byte from 0x00 to 0xFF to one char, so frames turn into strings with
    /// control bytes and è kept one-to-one.
    /// </summary>
    static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");
    /// <summary>
    /// Group separator 0x1D, the byte that splits header, command and parameters in the frames
    /// below.
    /// </summary>
    const string GS = "\u001d";

    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own parser and captured
    /// event.
    /// </summary>
    readonly GarreRexPlus dplus = new GarreRexPlus();
    string raised;
    EventArgs args;

    public GarnoBexTests()
    {
        // CreateDelegate accepts Capture when the event's handler type takes an object and an
        // EventArgs-derived argument, and throws otherwise. A throw here fails the constructor and
        // so every test.
        foreach (EventInfo ev in typeof(GarreRexPlus).GetEvents())
            ev.AddEventHandler(dplus, Delegate.CreateDelegate(ev.EventHandlerType, this, GetType().GetMethod(nameof(Capture), BindingFlags.NonPublic | BindingFlags.Instance)));
    }

    void Capture(object sender, EventArgs e)
    {
        // Keeps only the event suffix. For example, a type named
        // EventArgs_MessageReceived_iot_GetPlantName gives GetPlantName.
        raised = e.GetType().Name.Replace("EventArgs_MessageReceived_iot_", "");
        args = e;
    }

    object Field(string name)
    {
        object value = args.GetType().GetField(name).GetValue(args);
        return value is IEnumerable list && !(value is string) ? string.Join(",", list.Cast<object>()) : value;
    }

    void Parse(string code, string payload)
    {
        // Cleared first, so a frame that raises no event leaves raised null, as the uppercase
        // header case expects.
        raised = null;
        dplus.ParseDplusCommand(dplus.EncapsulateMessage(code, payload));
    }

    /// <summary>
    /// Tokens(3) gives t1, t2 and t3 joined by GS, for payloads where only the token count and
    /// positions matter.
    /// </summary>
    static string Tokens(int count) => string.Join(GS, Enumerable.Range(1, count).Select(i => "t" + i));

    [Fact]
    public void IotCommandFrameHasHeaderParametersCrcAndEot()
    {
        // Expected layout: 0x02, IOT, GS, the command GN, 0x03, two CRC characters, then 0x04.
        Assert.Equal(new byte[] { 0x02, (byte)'I', (byte)'O', (byte)'T', 0x1D, (byte)'G', (byte)'N', 0x03, (byte)'B', (byte)'8', 0x04 },
            dplus.CreateMessage_IOT_GetPlantName());
        // [..^3] cuts the two CRC characters and the final 0x04, so only the header, the
        // separators and the Latin-1 parameter are compared.
        Assert.Equal("\u0002IOT" + GS + "SN" + GS + "Caffè\u0003", Latin1.GetString(dplus.CreateMessage_IOT_SetPlantName("Caffè"))[..^3]);
    }

    [Fact]
    public void DecapsulateAcceptsGoodFramesAndRejectsWrongCrcOrFraming()
    {
        byte[] frame = dplus.EncapsulateMessage("iot", "GN" + GS + "Casa");
        Assert.True(dplus.DecapsulateMessage(frame));
        Assert.True(dplus.DecapsulateMessage(dplus.CreateMessage_IOT_GetDeviceList()));

        byte[] wrongCrc = (byte[])frame.Clone();
        // Replaces the last CRC character with '1' if it was '0' and with '0' otherwise, so it
        // always differs from the original.
        wrongCrc[^2] = (byte)(wrongCrc[^2] == (byte)'0' ? '1' : '0');
        Assert.False(dplus.DecapsulateMessage(wrongCrc));
        // Dropping the leading 0x02 or the trailing byte must also fail.
        Assert.False(dplus.DecapsulateMessage(frame[1..]));
        Assert.False(dplus.DecapsulateMessage(frame[..^1]));
    }

    /// <summary>
    /// Each reply raises its event with result true. R after FX gives ROOT_NODE, and fw 1F is read
    /// as hex, giving 31. NotifyStatus takes an optional extra token for onOffStatus, and the NQ
    /// reply raises the same event as NP. The sixteen routine or room names come back joined with
    /// commas.
    /// </summary>
    [Theory]
    [InlineData("DV" + GS + "A" + GS + "3" + GS + "AA:BB", "VerifyPresenceOf", "macAddr", "AA:BB")]
    [InlineData("DV" + GS + "R" + GS + "1" + GS + "AA:BB" + GS + "127.0.0.1", "VerifyPresenceOf", "ipAddr", "127.0.0.1")]
    [InlineData("FX" + GS + "R" + GS + "OK", "FixDeviceAs", "dest", "ROOT_NODE")]
    [InlineData("DL" + GS + "S", "GetDeviceListPartialAnswer", "status", "STARTED")]
    [InlineData("DL" + GS + "I" + GS + "AA:BB" + GS + "1" + GS + "Lamp" + GS + "4" + GS + "12" + GS + "7" + GS + "0" + GS + "1" + GS + "1.2" + GS + "on" + GS + "A", "GetDeviceListPartialAnswer", "roomId", "10")]
    [InlineData("GS" + GS + "1" + GS + "127.0.0.1" + GS + "8080" + GS + "OK", "GetSupervisorParameters", "port", "8080")]
    [InlineData("GC" + GS + "1" + GS + "cloud.local" + GS + "P01" + GS + "pw" + GS + "OK", "GetCloudParameters", "plantCode", "P01")]
    [InlineData("GP" + GS + "secret", "GetSettingsPassword", "password", "secret")]
    [InlineData("NP" + GS + "wifi" + GS + "pw" + GS + "mesh1", "GetNetworkConfigurationParameters", "meshId", "mesh1")]
    [InlineData("RO" + GS + "G" + GS + "a" + GS + "b" + GS + "c" + GS + "d" + GS + "e" + GS + "f" + GS + "g" + GS + "h" + GS + "i" + GS + "j" + GS + "k" + GS + "l" + GS + "m" + GS + "n" + GS + "o" + GS + "p", "GetAllRoutineNames", "name", "a,b,c,d,e,f,g,h,i,j,k,l,m,n,o,p")]
    [InlineData("RT" + GS + "L" + GS + "a" + GS + "b" + GS + "c" + GS + "d" + GS + "e" + GS + "f" + GS + "g" + GS + "h" + GS + "i" + GS + "j" + GS + "k" + GS + "l" + GS + "m" + GS + "n" + GS + "o" + GS + "p", "GetRoomsTable", "name", "a,b,c,d,e,f,g,h,i,j,k,l,m,n,o,p")]
    [InlineData("NM" + GS + "5", "GetMeshNodesNumber", "nodesNumber", "5")]
    [InlineData("GN" + GS + "Casa", "GetPlantName", "plantName", "Casa")]
    [InlineData("NS" + GS + "AA:BB" + GS + "1" + GS + "A" + GS + "1F", "NotifyStatus", "fw", "31")]
    [InlineData("NS" + GS + "AA:BB" + GS + "1" + GS + "A" + GS + "1F" + GS + "2", "NotifyStatus", "onOffStatus", "2")]
    [InlineData("NAC" + GS + "127.0.0.1" + GS + "127.0.0.2", "NotifyConnNotAvailable", "ip_addresses", "127.0.0.1,127.0.0.2")]
    [InlineData("WI" + GS + "127.0.0.1" + GS + "255.0.0.0" + GS + "127.0.0.1" + GS + "6" + GS + "-60", "GetWifiInfo", "rssi", "-60")]
    [InlineData("NQ" + GS + "wifi" + GS + "pw" + GS + "mesh2", "GetNetworkConfigurationParameters", "meshId", "mesh2")]
    public void ReplyRaisesItsEventWithFieldsFromThePayload(string payload, string eventName, string field, string expected)
    {
        Parse("iot", payload);

        Assert.Equal(eventName, raised);
        // Field returns the boxed bool, so it is compared with the object true.
        Assert.Equal(true, Field("result"));
        Assert.Equal(expected, Field(field).ToString());
    }

    /// <summary>
    /// Each payload has a token count the parser rejects: GN with two names, WI with four values
    /// instead of five, NQ with one token, SD with N but no MAC, and DB with one token. The event
    /// still fires, with result false.
    /// </summary>
    [Theory]
    [InlineData("GN" + GS + "a" + GS + "b", "GetPlantName")]
    [InlineData("WI" + GS + "127.0.0.1" + GS + "255.0.0.0" + GS + "6" + GS + "-60", "GetWifiInfo")]
    [InlineData("NQ" + GS + "FAIL", "GetNetworkConfigurationParameters")]
    [InlineData("SD" + GS + "N" + GS + "wifi" + GS + "pw" + GS + "m" + GS + "n" + GS + "1" + GS + "u", "ConfirmDevice")]
    [InlineData("DB" + GS + "t1", "GetDebugInfo")]
    public void TokenCountMismatchLeavesResultFalse(string payload, string eventName)
    {
        Parse("iot", payload);

        Assert.Equal(eventName, raised);
        Assert.Equal(false, Field("result"));
    }

    [Fact]
    public void ConfirmDeviceAndRouterChangeCarryTheMacOnlyForNodes()
    {
        // For NODE the MAC follows the type letter. For ACCESS_POINT and ROOT_NODE it is left out
        // and the SSID follows directly.
        string node = Latin1.GetString(dplus.CreateMessage_IOT_ConfirmDevice(GarreRexPlus.MeshDevice.NODE, "AA:BB", "wifi", "pw", "m", "n", "1", "u"));
        string ap = Latin1.GetString(dplus.CreateMessage_IOT_ConfirmDevice(GarreRexPlus.MeshDevice.ACCESS_POINT, "AA:BB", "wifi", "pw", "m", "n", "1", "u"));
        Assert.Contains("SD" + GS + "N" + GS + "AA:BB" + GS + "wifi" + GS, node);
        Assert.Contains("SD" + GS + "A" + GS + "wifi" + GS, ap);
        Assert.Contains("RC" + GS + "N" + GS + "AA:BB" + GS + "wifi" + GS + "pw\u0003", Latin1.GetString(dplus.CreateMessage_IOT_SetRouterChangeParameters(GarreRexPlus.MeshDevice.NODE, "AA:BB", "wifi", "pw")));
        Assert.Contains("RC" + GS + "R" + GS + "wifi" + GS + "pw\u0003", Latin1.GetString(dplus.CreateMessage_IOT_SetRouterChangeParameters(GarreRexPlus.MeshDevice.ROOT_NODE, "AA:BB", "wifi", "pw")));

        // Parsing mirrors the builders: after N the MAC is read from the next token, and after A
        // or R the SSID is.
        Parse("iot", "SD" + GS + "N" + GS + "AA:BB" + GS + "wifi" + GS + "pw" + GS + "m" + GS + "n" + GS + "1" + GS + "u");
        Assert.Equal(("NODE", "AA:BB", "wifi", "u"), (Field("dest").ToString(), Field("macAddr"), Field("ssid"), Field("uid")));
        Parse("iot", "SD" + GS + "A" + GS + "wifi" + GS + "pw" + GS + "m" + GS + "n" + GS + "1" + GS + "u");
        Assert.Equal(("ACCESS_POINT", "wifi", "u"), (Field("dest").ToString(), Field("ssid"), Field("uid")));
        Parse("iot", "RC" + GS + "N" + GS + "AA:BB" + GS + "wifi" + GS + "pw");
        Assert.Equal(("NODE", "AA:BB", "pw"), (Field("dest").ToString(), Field("macAddr"), Field("pwd")));
        Parse("iot", "RC" + GS + "R" + GS + "wifi" + GS + "pw");
        Assert.Equal(("ROOT_NODE", "wifi", "pw", true), (Field("dest").ToString(), Field("ssid"), Field("pwd"), Field("result")));
    }

    [Theory]
    [InlineData(20, "execTask", "t20")]
    [InlineData(28, "cloudRecvErrorDisconnectionCounter", "t27")]
    [InlineData(32, "chipTemp", "t31")]
    public void DebugInfoReadsEachOfItsThreeLengths(int count, string field, string expected)
    {
        // DB replies of 20, 28 and 32 tokens are accepted. The first token is the MAC and execTask
        // is always the last token. In the two longer forms, the named field is the token just
        // before it.
        Parse("iot", "DB" + GS + Tokens(count));

        Assert.Equal(true, Field("result"));
        Assert.Equal("t1", Field("macAddr"));
        Assert.Equal(expected, Field(field));
        Assert.Equal("t" + count, Field("execTask"));
    }

    [Fact]
    public void ParserFindsThePayloadAfterThreeOrFourLetterHeaders()
    {
        // The payload is found after a three-letter lowercase header, after an extra leading
        // token, and after a four-letter header joined to the command. An uppercase header raises
        // nothing.
        Parse("iot", "GN" + GS + "Three");
        Assert.Equal("Three", Field("plantName"));
        Parse("iot", "x" + GS + "GN" + GS + "Flagged");
        Assert.Equal("Flagged", Field("plantName"));
        Parse("iotp" + "GN" + GS + "Four", "");
        Assert.Equal("Four", Field("plantName"));
        Parse("IOT", "GN" + GS + "Upper");
        Assert.Null(raised);
    }

    [Fact]
    public void UdpReplyGivesMacPlantAndMeshType()
    {
        // Replies split on '|': the second field is the MAC, and the third is the plant name with
        // an optional -A or -R suffix giving the mesh type. With no third field, the MAC comes
        // back empty and the type UNDEFINED.
        Assert.Equal("AA:BB", dplus.UDPListener_getMacAddressFromUdpReply("x|AA:BB|Home-A"));
        Assert.Equal("Home", dplus.UDPListener_getPlantNameFromUdpReply("x|AA:BB|Home-A"));
        Assert.Equal(GarreRexPlus.IotPlant.ACCESS_POINT, dplus.UDPListener_getMeshDeviceFromUdpReply("x|AA:BB|Home-A"));
        Assert.Equal(GarreRexPlus.IotPlant.ROUTER, dplus.UDPListener_getMeshDeviceFromUdpReply("x|AA:BB|Home-R"));
        Assert.Equal("Home", dplus.UDPListener_getPlantNameFromUdpReply("x|AA:BB|Home"));
        Assert.Equal(GarreRexPlus.IotPlant.UNDEFINED, dplus.UDPListener_getMeshDeviceFromUdpReply("x|AA:BB"));
        Assert.Equal("", dplus.UDPListener_getMacAddressFromUdpReply("x|AA:BB"));
    }

    [Fact]
    public void ElreTraCrcAndVersion()
    {
        ElreTra elretra = new ElreTra();
        // The expected CRC has two terms although three bytes are passed, matching the count
        // argument 2.
        Assert.Equal(~(0xFE + 0xFD), elretra.CalculateCRC(new byte[] { 0x01, 0x02, 0x03 }, 2));
        Assert.Equal("1.0.0.0", elretra.GetLibraryVersion());
    }
}
