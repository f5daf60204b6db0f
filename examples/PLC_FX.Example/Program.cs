// The README's example: opens the port, makes one call, prints its answer and closes the port.
using System;
using PLC_FX;

FX3S plc = new FX3S();
plc.Port_name = args[0];
plc.Port_baudRate = 9600;
plc.Port_dataBits = 7;
plc.Port_stopBits = "1";
plc.Port_Parity = "Even";
plc.Password = args[1];
if (!plc.Portini())
{
    Console.WriteLine("The port did not open");
    return 1;
}

string address = args[3];
// Five arguments mean PORT PASSWORD get|getd ADDRESS NUMBER, but for set|setd the fifth is VALUE,
// and six or more carry both, so "set D100 5" writes 5 to D100 while "get D100 5" reads five
// devices.
bool withNumber = args.Length > 5 || (args.Length == 5 && args[2].StartsWith("get"));
int number = withNumber ? int.Parse(args[4]) : 1;
// The last argument is the value to write; get and getd calls ignore it.
string value = args[^1];
string answer = args[2] switch
{
    "get" => withNumber ? plc.PLC_Getvalue(address, number) : plc.PLC_Getvalue(address),
    "set" => withNumber ? plc.PLC_Setvalue(address, number, value) : plc.PLC_Setvalue(address, value),
    "getd" => withNumber ? plc.PLC_Get_DoubleD_value(address, number) : plc.PLC_Get_DoubleD_value(address),
    "setd" => withNumber ? plc.PLC_Set_DoubleD_value(address, number, value) : plc.PLC_Set_DoubleD_value(address, value),
    _ => "Usage: PLC_FX.Example PORT PASSWORD get|set|getd|setd ADDRESS [NUMBER] [VALUE]"
};
Console.WriteLine(answer);
plc.PortClose();
return 0;
