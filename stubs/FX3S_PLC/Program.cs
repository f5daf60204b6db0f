// Stand-in for a Mitsubishi FX3S PLC: the device is not rebuilt here. This console program lets PLC_FX run
// without one, answering computer-link format-1 frames (BR, BW, WR, WW) on a serial port from its own
// device memory, which starts at 0. X and Y numbers are octal, M and D decimal.
// Usage: FX3S_PLC PORT [DEVICE=VALUE ...]   e.g. FX3S_PLC /tmp/fx3s-plc X0=1 X11=1 D10=7
// Inputs X are set only by these presets, as field wiring would.
using System.IO.Ports;

var memory = new Dictionary<string, int>();
int Base(char device) => device == 'X' || device == 'Y' ? 8 : 10;
string Key(char device, int number) => device + number.ToString();
string Sum(string text) => (text.Sum(c => c) % 256).ToString("X2");

foreach (string preset in args.Skip(1))
{
    string[] parts = preset.Split('=');
    memory[Key(parts[0][0], Convert.ToInt32(parts[0].Substring(1), Base(parts[0][0])))] = int.Parse(parts[1]) & 0xFFFF;
}

var port = new SerialPort(args[0], 9600, Parity.Even, 7, StopBits.One);
port.Open();
Console.WriteLine("FX3S stand-in answering on " + args[0]);
string Read(int length) => string.Concat(Enumerable.Range(0, length).Select(_ => (char)port.ReadByte()));

while (true)
{
    if (port.ReadByte() != 0x05) continue; // ENQ
    string head = Read(14); // station, PC number, command, wait, head device, count
    string station = head.Substring(0, 4);
    string command = head.Substring(4, 2);
    char device = head[7];
    int start = Convert.ToInt32(head.Substring(8, 4), Base(device));
    int count = Convert.ToInt32(head.Substring(12, 2), 16);
    int width = command[0] == 'B' ? 1 : 4; // one character a bit, four hex characters a word
    string data = command[1] == 'W' ? Read(count * width) : "";
    if (Read(2) != Sum(head + data))
    {
        port.Write("\x15" + station + "02"); // NAK, sum check error
    }
    else if (command[1] == 'W')
    {
        for (int i = 0; i < count; i++)
            memory[Key(device, start + i)] = Convert.ToInt32(data.Substring(i * width, width), 16);
        port.Write("\x06" + station); // ACK
    }
    else
    {
        string body = station + string.Concat(Enumerable.Range(0, count)
            .Select(i => memory.GetValueOrDefault(Key(device, start + i)).ToString("X" + width))) + "\x03";
        port.Write("\x02" + body + Sum(body)); // STX ... ETX sum check
    }
}
