/*
 * Runs each FX3S read and write end to end over the socat pairs from StandInPlcFixture, whose far
 * ends run the FX3S_PLC console program with X0 and X11 preset. The PLC programs keep their memory
 * across tests, so each test uses its own devices.
 */
using PLC_FX;

namespace PLC_FX.Tests;

// Each job of FX3S end to end, against the stand-in PLC on a socat serial pair.
public class FX3SPlcTests : IClassFixture<StandInPlcFixture>
{
    readonly StandInPlcFixture plcs;

    public FX3SPlcTests(StandInPlcFixture plcs) => this.plcs = plcs;

    [Fact]
    public void Writes_Y_and_M_bits_and_reads_them_back()
    {
        var plc = plcs.Connect(plcs.PlcPort);
        // Bit values go one character per device, so "1011" sets M0=1, M1=0, M2=1, M3=1.
        Assert.Equal("Write_OK", plc.PLC_Setvalue("M0", 4, "1011"));
        Assert.Equal("Write_OK", plc.PLC_Setvalue("Y1", "1"));
        Assert.Equal("M0=1;M1=0;M2=1;M3=1", plc.PLC_Getvalue("M0", 4));
        Assert.Equal("Y0=0;Y1=1;Y2=0", plc.PLC_Getvalue("Y0", 3));
        plc.PortClose();
    }

    [Fact]
    public void Writes_16_bit_D_words_and_reads_them_back()
    {
        var plc = plcs.Connect(plcs.PlcPort);
        // Several values are separated by semicolons, and -5 reads back signed, so the 16-bit word
        // is taken as two's complement.
        Assert.Equal("Write_OK", plc.PLC_Setvalue("D100", 2, "1234;-5"));
        Assert.Equal("D100=1234;D101=-5", plc.PLC_Getvalue("D100", 2));
        plc.PortClose();
    }

    [Fact]
    public void Writes_32_bit_D_pairs_and_reads_them_back()
    {
        var plc = plcs.Connect(plcs.PlcPort);
        // Each 32-bit value takes two D words, so the second value lands at D202, not D201.
        Assert.Equal("Write_OK", plc.PLC_Set_DoubleD_value("D200", 2, "100000;-70000"));
        Assert.Equal("D200=100000;D202=-70000", plc.PLC_Get_DoubleD_value("D200", 2));
        plc.PortClose();
    }

    [Fact]
    public void Reads_X_inputs_preset_at_the_stand_in()
    {
        var plc = plcs.Connect(plcs.PlcPort);
        // X numbers are octal, so ten inputs from X0 run X0 to X7, then X10 and X11.
        Assert.Equal("X0=1;X1=0;X2=0;X3=0;X4=0;X5=0;X6=0;X7=0;X10=0;X11=1", plc.PLC_Getvalue("X0", 10));
        Assert.Equal("X10=0;X11=1", plc.PLC_Getvalue("X10", 2));
        plc.PortClose();
    }

    [Fact]
    public async Task Two_instances_read_their_own_PLCs_at_the_same_time()
    {
        var first = plcs.Connect(plcs.PlcPort);
        var second = plcs.Connect(plcs.SecondPlcPort);
        Assert.Equal("Write_OK", first.PLC_Setvalue("D300", "11"));
        Assert.Equal("Write_OK", second.PLC_Setvalue("D300", 2, "22;23"));
        // The first instance reads on a worker thread while the second reads on this one, so
        // answers crossed between the two ports would show up as wrong values.
        var firstReads = Task.Run(() => Enumerable.Range(0, 20).Select(_ => first.PLC_Getvalue("D300")).ToList());
        var secondReads = Enumerable.Range(0, 20).Select(_ => second.PLC_Getvalue("D300", 2)).ToList();
        Assert.All(await firstReads, answer => Assert.Equal("D300=11", answer));
        Assert.All(secondReads, answer => Assert.Equal("D300=22;D301=23", answer));
        first.PortClose();
        second.PortClose();
    }

    [Fact]
    public void A_read_after_PortClose_answers_that_the_port_is_closing()
    {
        var plc = plcs.Connect(plcs.PlcPort);
        plc.PortClose();
        Assert.Equal("Err=The port is closing", plc.PLC_Getvalue("D0"));
    }

    [Fact]
    public void A_read_that_nothing_answers_times_out()
    {
        var plc = plcs.Connect(plcs.IdlePort);
        Assert.Equal("Err=The send message is timeout", plc.PLC_Getvalue("D0"));
        plc.PortClose();
    }
}
