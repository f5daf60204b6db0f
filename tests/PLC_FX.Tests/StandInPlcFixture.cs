using System.Diagnostics;
using System.IO.Ports;
using PLC_FX;

namespace PLC_FX.Tests;

// Starts three socat pseudo-terminal pairs in a fresh temp folder: two with a stand-in FX3S PLC
// (stubs/FX3S_PLC) on their far end, with X0 and X11 preset, and one with nothing on its far end.
public sealed class StandInPlcFixture : IDisposable
{
    /// <summary>
    /// A fresh folder per run keeps the pty link names from clashing with those of another run.
    /// </summary>
    readonly string folder = Directory.CreateTempSubdirectory("fx3s-").FullName;
    readonly List<Process> processes = new();

    public string PlcPort => Path.Combine(folder, "pc");
    public string SecondPlcPort => Path.Combine(folder, "second-pc");
    public string IdlePort => Path.Combine(folder, "idle-pc");

    public StandInPlcFixture()
    {
        Socat("plc", "pc");
        Socat("second-plc", "second-pc");
        Socat("idle-plc", "idle-pc");
        foreach (string plcEnd in new[] { "plc", "second-plc" })
            Start("dotnet", $"{Path.Combine(AppContext.BaseDirectory, "FX3S_PLC.dll")} {Path.Combine(folder, plcEnd)} X0=1 X11=1")
                .StandardOutput.ReadLine(); // it says so once its port is open
    }

    // Opens the port as a caller does: 9600 baud, 7 data bits, 1 stop bit, even parity.
    public FX3S Connect(string port)
    {
        // A pty keeps its line settings, and the C library refuses 7 data bits and even parity
        // (a pty has neither) when nothing else changes, so the line is first set to another speed.
        using (var line = new SerialPort(port, 38400)) line.Open();
        var plc = new FX3S { Port_name = port, Port_baudRate = 9600, Port_dataBits = 7, Port_stopBits = "1", Port_Parity = "Even", Password = "RC1" };
        Assert.True(plc.Portini());
        return plc;
    }

    void Socat(string plcEnd, string pcEnd)
    {
        // raw,echo=0 passes bytes unchanged and keeps a written frame from being echoed back as an
        // answer.
        Start("socat", $"pty,raw,echo=0,link={Path.Combine(folder, plcEnd)} pty,raw,echo=0,link={Path.Combine(folder, pcEnd)}");
        while (!File.Exists(Path.Combine(folder, pcEnd))) Thread.Sleep(10);
    }

    Process Start(string program, string arguments)
    {
        var process = Process.Start(new ProcessStartInfo(program, arguments) { RedirectStandardOutput = true })!;
        processes.Add(process);
        return process;
    }

    public void Dispose()
    {
        // Kill(true) also ends child processes before the folder holding the links is deleted.
        foreach (var process in processes) process.Kill(true);
        Directory.Delete(folder, true);
    }
}
