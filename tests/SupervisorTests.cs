/*
 * Tests the modbus conflict check, which asks a supervisor HTTP service for the keypad status. A
 * python stub is started per test, reports its port on the first output line and then prints one
 * line per request, which a background task collects under a lock. Dispose kills the stub after
 * each test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using db2xml2db;
using Xunit;

public class SupervisorTests : IDisposable
{
    Process supervisor;
    readonly List<string> requests = new List<string>();

    // Starts stubs/supervisor.py on a free port of this machine and points the library at it.
    void StartSupervisor(string status)
    {
        // Walks up from the build folder until a parent holds stubs/supervisor.py. Port argument 0
        // lets the stub take any free port.
        string dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "stubs", "supervisor.py"))) dir = Path.GetDirectoryName(dir);
        supervisor = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(dir, "stubs", "supervisor.py") + "\" 0 " + status) { RedirectStandardOutput = true });
        int port = int.Parse(supervisor.StandardOutput.ReadLine());
        // Reading continues on a background task, so later request lines are captured while the
        // test runs.
        Task.Run(() => { string line; while ((line = supervisor.StandardOutput.ReadLine()) != null) lock (requests) requests.Add(line); });
        DB2XML.setSupervisorIP("127.0.0.1:" + port);
    }

    int RequestsSeen()
    {
        // Waits up to 50 × 20 ms, one second, for a first request. If none arrives it returns 0
        // after the wait.
        for (int i = 0; i < 50 && requests.Count == 0; i++) Thread.Sleep(20);
        lock (requests) return requests.Count;
    }

    static int Check(bool useModbus, byte seasons)
    {
        // Values 2 and 4 are registered as conflicting with the keypad before each check.
        DB2XML.setHVACValuesInConflictWithKeypad(new[] { 2, 4 });
        Plant.modbusConf = new ABModbusInterfaceConfig { useModbus = useModbus, seasons = seasons };
        return DB2XML.checkPotentialModbusConflictSupervisorSettings();
    }

    public void Dispose()
    {
        if (supervisor != null) { supervisor.Kill(); supervisor.WaitForExit(); }
    }

    [Theory]
    [InlineData("0", DB2XML.KEYPAD_OFF_AND_AVAILABLE)]
    [InlineData("1", DB2XML.KEYPAD_ALREADY_ON)]
    [InlineData("2", DB2XML.KEYPAD_NOT_ENABLED_AND_FORBIDDEN)]
    [InlineData("3", DB2XML.KEYPAD_DISCARDED_BY_SERVER)]
    public void ConflictCheckReadsTheSupervisorsKeypadStatus(string status, int expected)
    {
        StartSupervisor(status);

        Assert.Equal(expected, Check(true, 12));
        Assert.Equal(1, RequestsSeen());
        Assert.StartsWith("GET /getModbusConfigurationStatus.php?rnd=", requests[0]);
    }

    [Fact]
    public void NoSupervisorListeningOrABlankAnswerMeansKeypadAvailable()
    {
        // Binding port 0 and then stopping yields a port with nothing listening, which the check
        // treats as keypad available.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        DB2XML.setSupervisorIP("127.0.0.1:" + port);

        Assert.Equal(DB2XML.KEYPAD_OFF_AND_AVAILABLE, Check(true, 12));

        TcpListener blank = new TcpListener(IPAddress.Loopback, 0);
        blank.Start();
        DB2XML.setSupervisorIP("127.0.0.1:" + ((IPEndPoint)blank.LocalEndpoint).Port);
        // Answers one request with a 200 response whose body is only whitespace.
        Task.Run(() =>
        {
            using TcpClient client = blank.AcceptTcpClient();
            using NetworkStream stream = client.GetStream();
            stream.Read(new byte[4096]);
            stream.Write(Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: 2\r\n\r\n \n"));
        });
        Assert.Equal(DB2XML.KEYPAD_OFF_AND_AVAILABLE, Check(true, 12));
        blank.Stop();
    }

    /// <summary>
    /// With seasons 22, or with modbus off, the check returns available without contacting the
    /// supervisor.
    /// </summary>
    [Fact]
    public void NoRequestForBrandsWithoutConflictOrModbusOff()
    {
        StartSupervisor("1");

        Assert.Equal(DB2XML.KEYPAD_OFF_AND_AVAILABLE, Check(true, 22));
        Assert.Equal(DB2XML.KEYPAD_OFF_AND_AVAILABLE, Check(false, 12));
        Assert.Equal(0, RequestsSeen());
    }
}
