/*
 * Calls FX3S objects that never opened a port and checks their answer strings: Portini fails on a
 * null or wrong password, reads and writes report a closed port, and bad addresses, counts or
 * values return "Err=" codes without reaching the port.
 */
using PLC_FX;

namespace PLC_FX.Tests;

// What FX3S answers without a PLC: the password, the closed port and the address and count checks.
public class FX3SChecksTests
{
    [Theory]
    [InlineData(null)]
    [InlineData("rc1")]
    public void Portini_refuses_a_missing_or_wrong_password(string password)
    {
        var plc = new FX3S { Password = password };
        Assert.False(plc.Portini());
    }

    [Fact]
    public void Read_and_write_on_a_port_never_opened_answer_that_it_is_closing()
    {
        var plc = new FX3S();
        Assert.Equal("Err=The port is closing", plc.PLC_Getvalue("D100"));
        Assert.Equal("Err=The port is closing", plc.PLC_Setvalue("M0", "1"));
    }

    /// <summary>
    /// Each entry pairs one call with the exact error text it must return, compared character for
    /// character, a trailing space included.
    /// </summary>
    public static TheoryData<Func<FX3S, string>, string> RefusedCalls => new()
    {
        { plc => plc.PLC_Getvalue("A100"), "Err=Err01" },
        { plc => plc.PLC_Setvalue("X0", "1"), "Err=Soft_Device_Err1" },
        { plc => plc.PLC_Getvalue("D12345"), "Err=Err02" },
        { plc => plc.PLC_Getvalue("D0", 65), "Err=Err05" },
        { plc => plc.PLC_Setvalue("D100", 2, "5"), "Err=number of value is bot equal" },
        { plc => plc.PLC_Setvalue("M0", 3, "10"), "Err=number of value is not equal " },
        { plc => plc.PLC_Setvalue("D100", "40000"), "Err=D_value is over" },
        { plc => plc.PLC_Get_DoubleD_value("M0"), "Err=Adr_Err1" },
        { plc => plc.PLC_Set_DoubleD_value("M0", "1"), "Err=Soft_Device_Err1" },
    };

    [Theory]
    [MemberData(nameof(RefusedCalls))]
    public void Address_and_count_checks_answer_before_the_port_is_touched(Func<FX3S, string> call, string answer)
    {
        Assert.Equal(answer, call(new FX3S()));
    }
}
