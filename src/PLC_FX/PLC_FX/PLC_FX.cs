using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Threading;
using System.Timers;


namespace PLC_FX
{
    /// <summary>
    /// Drives one serial port with a polled request/reply exchange. Each get or set call builds a
    /// hex frame, writes it, blocks the caller until the reply is complete or 1000 ms pass, then
    /// parses the reply. Results come back as strings, and failures start with "Err=". All calls
    /// share one receive buffer and one set of flags, so only one exchange may be in progress at a
    /// time.
    /// </summary>
    public class FX3S
    {
        #region Serial Port Parameter
            SerialPort sp = new SerialPort();

            /// <summary>
            /// These flags are written by the DataReceived handler and the timer callbacks on other
            /// threads, and polled by the calling thread.
            /// </summary>
            bool readover = false;
            bool readstart = false;
            bool timeout = false;
            int p_SerialPortRecv = 0;
            private byte[] byteSerialPortRecv;
            private int rev_bytenum;
            private System.Timers.Timer SerialPortRecvTimer;
            private System.Timers.Timer SerialPortRecvTimeout;
        #endregion

        #region Protype parameter
            private string _port_name;
            private int _port_baudRate;
            private int _port_dataBits;
            private string _port_stopBits;
            private string _port_Parity;
            private string _requst_command;
            private string _adr;
            private int _number;
            private string _set_value;
            private string _password;

            public string Port_name
            {
                set { _port_name = value; }
                get { return _port_name; }
            }

            public int Port_baudRate
            {
                get { return _port_baudRate; }
                set { _port_baudRate = value; }
            }

            public int Port_dataBits
            {
                get { return _port_dataBits; }
                set { _port_dataBits = value; }
            }

            public string Port_stopBits
            {
                get { return _port_stopBits; }
                set { _port_stopBits = value; }
            }

            public string Port_Parity
            {
                get { return _port_Parity; }
                set { _port_Parity = value; }
            }

            public string Requst_command
            {
                get { return _requst_command; }
                set { _requst_command = value; }
            }

            public string Adr
            {
                get { return _adr; }
                set { _adr = value; }
            }

            public int Number
            {
                get { return _number; }
                set { _number = value; }
            }

            public string Set_value
            {
                get { return _set_value; }
                set { _set_value = value; }
            }
           
            public string Password
            {
                set { _password = value; }
                get { return _password; }
            }
        #endregion

        #region 
            /// <summary>
            /// Returns true only when the password matches and the port ends up open. The port
            /// properties must be set before calling. The DataReceived handler and the timers are
            /// set up even when Open fails.
            /// </summary>
            public bool Portini()  //select port
            {
                bool Portini_OK=false;
                // The password is checked before any setting is applied; a null or non-matching
                // Password returns false and leaves both the port and the timers untouched.
                if (this._password == null)
                { return Portini_OK; }
                if (!this._password.Equals("RC1"))
                {
                    return Portini_OK;
                }
                
                sp.BaudRate = this._port_baudRate;
                sp.DataBits = this._port_dataBits;
                sp.PortName = this._port_name;
                #region Stop Bit
                    // Any other value, null included, falls back to one stop bit.
                    switch (this._port_stopBits)
                    {
                        case "0":
                            sp.StopBits = StopBits.None;
                            break;
                        case "1":
                            sp.StopBits = StopBits.One;
                            break;
                        case "1.5":
                            sp.StopBits = StopBits.OnePointFive;
                            break;
                        case "2":
                            sp.StopBits = StopBits.Two;
                            break;
                        default:
                            sp.StopBits = StopBits.One;
                            break;
                    }
                #endregion

                #region Check Bit
                    // Names match case-sensitively; any other value, null included, falls back to
                    // no parity.
                    switch (this._port_Parity)
                    {
                        case "Even":
                            sp.Parity = Parity.Even;
                            break;
                        case "Mark":
                            sp.Parity = Parity.Mark;
                            break;
                        case "None":
                            sp.Parity = Parity.None;
                            break;
                        case "Odd":
                            sp.Parity = Parity.Odd;
                            break;
                        case "Space":
                            sp.Parity = Parity.Space;
                            break;
                        default:
                            sp.Parity = Parity.None;
                            break;
                    }
                #endregion

                #region try to open port
                    try
                    {
                        if (!sp.IsOpen)
                        {
                            sp.Open();
                        }
                        if (sp.IsOpen)
                        {
                            Portini_OK = true;
                        }
                    }
                    catch(Exception)
                    {
                        Portini_OK = false;
                    }
                #endregion

                sp.DataReceived += new SerialDataReceivedEventHandler(sp_DataReceived);
                SerialPortRecvTimer = new System.Timers.Timer();
                SerialPortRecvTimer.Interval = 10; //set timer 10MS between two bit
                // One-shot: each DataReceived call restarts it, and it fires once to set readover.
                SerialPortRecvTimer.AutoReset = false;
                SerialPortRecvTimer.Elapsed += new ElapsedEventHandler(SPRecvTimer_Tick);
                SerialPortRecvTimer.Enabled = false;
                SerialPortRecvTimeout = new System.Timers.Timer();
                // One 1000 ms budget covers both the wait for the first byte and the handler's
                // wait for the full reply.
                SerialPortRecvTimeout.Interval = 1000;
                SerialPortRecvTimeout.AutoReset = false;
                SerialPortRecvTimeout.Elapsed += new ElapsedEventHandler(SPRecvTimeout_Tick);
                SerialPortRecvTimeout.Enabled = false;
                return Portini_OK;
            }

            public bool PortClose()
            {
                bool Port_closeStatus=false;
                try
                {
                    sp.Close();
                }
                catch(Exception)
                {
                    throw;
                }
                return Port_closeStatus;
            }
        #endregion

        #region Get value from PLC
            #region Normal Mode
            /// <summary>
            /// Reads number consecutive points from start_adr and returns "name=value" pairs joined
            /// by ';', for example "D12=5;D13=-1".
            /// </summary>
            public string PLC_Getvalue(string start_adr, int number)
            {
                string res_command=string.Empty;
                string adr_num=string.Empty;
                string command=string.Empty;
                string send_hex_command=string.Empty;
                bool adr_num_valid = true;
                string result=string.Empty;
                #region judge adr 
                // start_adr must be non-empty, because Substring(0, 1) throws on an empty string
                // before any check here.
                if (start_adr.Substring(0, 1) != "M" && start_adr.Substring(0, 1) != "X" && start_adr.Substring(0, 1) != "Y" && start_adr.Substring(0, 1) != "D")
                {
                    res_command = "Err=Err01"; //ADDR Value is Err
                    return res_command;
                }
                else if (start_adr.Length < 2 || start_adr.Length > 5)
                {
                    res_command = "Err=Err02";//ADDR Length is Err
                    return res_command;
                }

                    // Address digits are normalized to four places, so "D12" becomes "D0012". If
                    // they don't parse, adr_num stays empty and the command builder rejects the
                    // one-character address by length. A negative number such as "D-12" becomes
                    // "D-0012" and is rejected the same way.
                    try
                    {
                        int.Parse(start_adr.Remove(0, 1));
                    }
                    catch (Exception)
                    {
                        adr_num_valid = false;
                    }

                    if (adr_num_valid)
                    {
                        adr_num = System.Convert.ToInt16(start_adr.Remove(0, 1)).ToString("D4");
                    }
                
                command = command + start_adr.Substring(0, 1) + adr_num;
                #endregion
                
                rev_bytenum = 0;
                switch (command.Substring(0, 1))
                {
                    case "X":
                    case "Y":
                    case "M":
                        send_hex_command = Readcoil_command("Readcoil", command, number);
                        // Expected reply length is one byte per coil plus 8 framing bytes, so
                        // number 3 expects 11 bytes. The receive handler waits for exactly this
                        // count.
                        rev_bytenum = number + 8;
                        break;
                    case "D":
                        send_hex_command = Read_OneD_command("ReadOneD", command, number);
                        // Expected reply length is four characters per register plus 8, so number
                        // 2 expects 16 bytes.
                        rev_bytenum = number * 4 + 8;
                        break;
                    default:
                        send_hex_command = "Err=Err10";
                        break;
                }

                // The handler copies into this array, so it must be sized before the port is
                // written to.
                byteSerialPortRecv = new byte[rev_bytenum];

                #region check whether Hex_Command contains Err
                if (send_hex_command.Contains("Err"))
                {
                    return send_hex_command;
                }
                #endregion

                #region check serial port is closing
                    // Checked before any timer is used. If Portini failed or returned early, the
                    // timers may not exist, and this early return avoids touching them.
                    if (!sp.IsOpen)
                    {
                        send_hex_command = "Err=The port is closing";
                        return send_hex_command;
                    }
                #endregion

                // Leftover input is discarded and the flags reset before the write, so stale bytes
                // or a flag left set by an earlier exchange cannot end this one.
                sp.DiscardInBuffer();
                sp.DiscardOutBuffer();
                readstart = false;
                readover = false;
                timeout = false;
                p_SerialPortRecv = 0;
                
                
                #region send message
                    try
                    {
                        byte[] data = GetBytes(send_hex_command);
                        sp.Write(data, 0, data.Length);
                    }
                    catch(Exception)
                    {
                        send_hex_command = "Err=The send message is fail";
                        return send_hex_command;
                    }
                    #region wait send message finish
                        // The timeout starts only after the request has left the output buffer, so
                        // the 1000 ms budget covers the reply rather than the sending.
                        while(sp.BytesToWrite!=0)
                        {
                            Thread.Sleep(2);
                        }
                    
                    #endregion
                    SerialPortRecvTimeout.Start();
                    // Ends on the first DataReceived event, or after 1000 ms with no reply.
                    while(!timeout && !readstart)
                    {
                        Thread.Sleep(2);
                    }

                    if (timeout)
                    {
                        result = "Err=The send message is timeout";
                        return result;
                    }
                    else
                    {
                        #region wait receive message finish, timeout 
                        // Needs no timeout of its own. Once readstart is set, the handler finishes
                        // within the running 1000 ms timeout and then restarts the 10 ms timer,
                        // which sets readover.
                        while (!readover)
                        {
                            Thread.Sleep(2);
                        }
                        #endregion

                            // Stopping both timers here keeps a late tick from setting timeout or
                            // readover during the next exchange.
                            SerialPortRecvTimeout.Stop();
                            SerialPortRecvTimer.Stop();

                            string rev_hex = ToHexString(byteSerialPortRecv);
                            switch (command.Substring(0, 1))
                            {
                                case "X":
                                case "Y":
                                case "M":
                                    result = Readcoil_rev_result(rev_hex, command, number);
                                break;
                                case "D":
                                    result = Read_OneD_rev_result(rev_hex, command, number);
                                break;
                                default:
                                    send_hex_command = "Err=XYMD_err";
                                break;
                            }
                        return result;
                    

                }
                    
                #endregion
                
                
            }

            public string PLC_Getvalue(string command)
            {
                int sample_number = 1;
                string result = PLC_Getvalue(command, sample_number);
                return result;
            }
            #endregion

            #region DoubleD Mode
            /// <summary>
            /// Reads number 32-bit values, each from a pair of consecutive D registers. start_adr
            /// must be a D address.
            /// </summary>
            public string PLC_Get_DoubleD_value(string start_adr,int number)
            {
                string res_command = string.Empty;
                string adr_num = string.Empty;
                string command = string.Empty;
                string send_hex_command = string.Empty;
                bool adr_num_valid = true;
                string result = string.Empty;
                #region judge adr 
                if ( start_adr.Substring(0, 1) != "D")
                {
                    res_command = "Err=Adr_Err1"; //ADDR Value is Err
                    return res_command;
                }
                else if (start_adr.Length < 2 || start_adr.Length > 5)
                {
                    res_command = "Err=Adr_Err2";//ADDR Length is Err
                    return res_command;
                }

                    try
                    {
                        int.Parse(start_adr.Remove(0, 1));
                    }
                    catch (Exception)
                    {
                        adr_num_valid = false;
                    }

                    if (adr_num_valid)
                    {
                        adr_num = System.Convert.ToInt16(start_adr.Remove(0, 1)).ToString("D4");
                    }
                
                command = command + start_adr.Substring(0, 1) + adr_num;
                #endregion
                
                rev_bytenum = 0;
                    send_hex_command = Read_DoubleD_command("ReadDoubleD", command, number);
                    // Expected reply length is eight characters per 32-bit value plus 8, so number
                    // 2 expects 24 bytes.
                    rev_bytenum = number * 8 + 8;
                    

                byteSerialPortRecv = new byte[rev_bytenum];

                #region check whether Hex_Command contains Err
                if (send_hex_command.Contains("Err"))
                {
                    return send_hex_command;
                }
                #endregion

                #region check serial port is closing
                    if (!sp.IsOpen)
                    {
                        send_hex_command = "Err=The port is closing";
                        return send_hex_command;
                    }
                #endregion

                sp.DiscardInBuffer();
                sp.DiscardOutBuffer();
                readstart = false;
                readover = false;
                timeout = false;
                p_SerialPortRecv = 0;
                
                
                #region send message
                    try
                    {
                        byte[] data = GetBytes(send_hex_command);
                        sp.Write(data, 0, data.Length);
                    }
                    catch(Exception)
                    {
                        send_hex_command = "Err=The send message is fail";
                        return send_hex_command;
                    }
                    #region wait send message finish
                        while(sp.BytesToWrite!=0)
                        {
                            Thread.Sleep(2);
                        }
                    
                    #endregion
                    SerialPortRecvTimeout.Start();
                    while(!timeout && !readstart)
                    {
                        Thread.Sleep(2);
                    }

                    if (timeout)
                    {
                        result = "Err=The send message is timeout";
                        return result;
                    }
                    else
                    {
                        #region wait receive message finish, timeout 
                        while (!readover)
                        {
                            Thread.Sleep(2);
                        }
                        #endregion

                            SerialPortRecvTimeout.Stop();
                            SerialPortRecvTimer.Stop();

                            string rev_hex = ToHexString(byteSerialPortRecv);
                            
                            result = Read_DoubleD_rev_Result(rev_hex, command, number);
                                  
                        return result;
                    

                }
                    
                #endregion
                
                
            }

            public string PLC_Get_DoubleD_value(string start_adr)
            {
                int sample_number = 1;
                string result = PLC_Get_DoubleD_value(start_adr, sample_number);
                return result;
            }            
            #endregion
        #endregion

        #region Set value to PLC
            #region Normal Mode
            /// <summary>
            /// Writes number points starting at start_adr. Write_value holds one character per coil
            /// for M and Y, or ';'-separated decimal values for D.
            /// </summary>
            public string PLC_Setvalue(string start_adr,int number,string Write_value)
            {
                string res_command=string.Empty;
                string adr_num=string.Empty;
                string command=string.Empty;
                string send_hex_command=string.Empty;
                bool adr_num_valid = true;
                string result = string.Empty; 
                #region judge addr
                    // Only M, Y and D are accepted for writes; X is rejected here.
                    if(start_adr.Substring(0,1)!="M" && start_adr.Substring(0,1)!="Y"  && start_adr.Substring(0,1)!="D")
                    {
                        res_command="Err=Soft_Device_Err1";
                        return res_command;
                    }
                    else  if (start_adr.Length<2 || start_adr.Length>5)
                    {
                        res_command = "Err=Soft_Device_Err2"; 
                        return res_command;
                    }
                    
                    try
                    {
                        int.Parse(start_adr.Remove(0, 1));
                    }
                    catch (Exception)
                    {
                        adr_num_valid = false;
                    }

                    if (adr_num_valid)
                    {
                        adr_num = System.Convert.ToInt16(start_adr.Remove(0, 1)).ToString("D4");
                    }
                #endregion
                
                command = command + start_adr.Substring(0, 1)+adr_num;
                
                rev_bytenum = 0;
                switch (command.Substring(0, 1))
                {
                    case "Y":
                    case "M":
                        send_hex_command = Writecoil_command("Writecoil", command, number, Write_value);
                        // Every write expects a fixed 5-byte reply, the same length as the
                        // constant the reply checkers compare against.
                        rev_bytenum = 5;
                        break;
                    case "D":
                        send_hex_command = Write_OneD_command("WriteOneD", command, number, Write_value);
                        rev_bytenum = 5;
                        break;
                    default:
                        send_hex_command = "Err=Soft_Device_Err3";
                        break;
                }
                
                byteSerialPortRecv = new byte[rev_bytenum];

                #region check whether Hex_Command contains Err
                    if (send_hex_command.Contains("Err"))
                    {
                        return send_hex_command;
                    }
                #endregion

                #region check serial port is closing
                    if (!sp.IsOpen)
                    {
                        send_hex_command = "Err=The port is closing";
                        return send_hex_command;
                    }
                #endregion

                    sp.DiscardInBuffer();
                    sp.DiscardOutBuffer();
                    readstart = false;
                    readover = false;
                    timeout = false;
                    p_SerialPortRecv = 0;                
                    
                #region send message
                    try
                    {
                        byte[] data = GetBytes(send_hex_command);
                        sp.Write(data, 0, data.Length);
                    }
                    catch(Exception)
                    {
                        send_hex_command = "Err=The send message is fail";
                        return send_hex_command;
                    }
                    #region wait send message finish
                        while(sp.BytesToWrite!=0)
                        {
                            Thread.Sleep(2);
                        }
                        
                    #endregion
                        SerialPortRecvTimeout.Start();
                        while(!timeout && !readstart)
                        {
                            Thread.Sleep(2);
                        }

                        if (timeout)
                        {
                            result = "Err=The send message is timeout";
                            return result;
                        }
                        else
                        {
                            #region wait receive message finish, timeout 
                                while (!readover)
                                {
                                    Thread.Sleep(2);
                                }
                            #endregion
                            SerialPortRecvTimeout.Stop();
                            SerialPortRecvTimer.Stop();
                            
                            string rev_hex = ToHexString(byteSerialPortRecv);
                            

                            switch (command.Substring(0, 1))
                            {
                                case "Y":
                                case "M":
                                    result = Writecoil_rev_result(rev_hex);
                                    break;
                                case "D":
                                    result = Write_OneD_rev_result(rev_hex);
                                    break;
                                default:
                                    send_hex_command = "Err=YMD_err";
                                    break;
                            }
                            return result;

                        }
                    #endregion                
            }

            public string PLC_Setvalue(string start_adr, string Write_value)
            {
                string result=string.Empty;
                int number = 1;
                result = PLC_Setvalue(start_adr, number, Write_value);
                return result;
            }
            
            #endregion

            #region DoubleD Mode
            /// <summary>
            /// Writes ';'-separated 32-bit decimal values to consecutive pairs of D registers.
            /// </summary>
            public string PLC_Set_DoubleD_value(string start_adr, int number, string Write_value)
            {
                string res_command = string.Empty;
                string adr_num = string.Empty;
                string command = string.Empty;
                string send_hex_command = string.Empty;
                bool adr_num_valid = true;
                string result = string.Empty; 
                #region judge addr
                    if(start_adr.Substring(0,1)!="D")
                    {
                        res_command="Err=Soft_Device_Err1";
                        return res_command;
                    }
                    else  if (start_adr.Length<2 || start_adr.Length>5)
                    {
                        res_command = "Err=Soft_Device_Err2"; 
                        return res_command;
                    }
                    
                    try
                    {
                        int.Parse(start_adr.Remove(0, 1));
                    }
                    catch (Exception)
                    {
                        adr_num_valid = false;
                    }

                    if (adr_num_valid)
                    {
                        adr_num = System.Convert.ToInt16(start_adr.Remove(0, 1)).ToString("D4");
                    }
                #endregion
                
                command = command + start_adr.Substring(0, 1)+adr_num;
                
                rev_bytenum = 0;
                    send_hex_command = Write_DoubleD_command("WriteDoubleD", command, number, Write_value);
                    rev_bytenum = 5;
                    

                byteSerialPortRecv = new byte[rev_bytenum];

                #region check whether Hex_Command contains Err
                    if (send_hex_command.Contains("Err"))
                    {
                        return send_hex_command;
                    }
                #endregion

                #region check serial port is closing
                    if (!sp.IsOpen)
                    {
                        send_hex_command = "Err=The port is closing";
                        return send_hex_command;
                    }
                #endregion

                    sp.DiscardInBuffer();
                    sp.DiscardOutBuffer();
                    readstart = false;
                    readover = false;
                    timeout = false;
                    p_SerialPortRecv = 0;                
                    
                #region send message
                    try
                    {
                        byte[] data = GetBytes(send_hex_command);
                        sp.Write(data, 0, data.Length);
                    }
                    catch(Exception)
                    {
                        send_hex_command = "Err=The send message is fail";
                        return send_hex_command;
                    }
                    #region wait send message finish
                        while(sp.BytesToWrite!=0)
                        {
                            Thread.Sleep(2);
                        }
                        
                    #endregion
                        SerialPortRecvTimeout.Start();
                        while(!timeout && !readstart)
                        {
                            Thread.Sleep(2);
                        }

                        if (timeout)
                        {
                            result = "Err=The send message is timeout";
                            return result;
                        }
                        else
                        {
                            #region wait receive message finish, timeout 
                                while (!readover)
                                {
                                    Thread.Sleep(2);
                                }
                            #endregion
                            SerialPortRecvTimeout.Stop();
                            SerialPortRecvTimer.Stop();
                            
                            string rev_hex = ToHexString(byteSerialPortRecv);
                            

                            result = Write_DoubleD_rev_result(rev_hex);
                            return result;

                        }
                    #endregion                
            }

            public string PLC_Set_DoubleD_value(string start_adr, string Write_value)
            {
                string result=string.Empty;
                int number = 1;
                result = PLC_Set_DoubleD_value(start_adr, number, Write_value);
                return result;
            }
            
            #endregion
        #endregion

        #region about serial port
            /// <summary>
            /// Runs on a serial-port event thread, not the caller's. It waits until the whole
            /// expected reply (rev_bytenum bytes) is buffered or the 1000 ms timeout flag is set.
            /// It copies bytes only when the count matches exactly, so a short or overlong reply
            /// leaves byteSerialPortRecv unfilled. Restarting the 10 ms one-shot timer at the end
            /// is what sets readover, so the caller's wait ends about 10 ms after the last handler
            /// call.
            /// </summary>
            private void sp_DataReceived(object sender, SerialDataReceivedEventArgs e)
            {
                try
                {
                    // Stopping the quiet timer first keeps readover from being raised between two
                    // handler calls for the same reply.
                    SerialPortRecvTimer.Stop();
                    readstart = true;
                    while (this.sp.BytesToRead < this.rev_bytenum && !this.timeout)
                    {
                        Thread.Sleep(2);
                    }
                    if (this.sp.BytesToRead == this.rev_bytenum)
                    {
                        byte[] tempBytes = new byte[this.sp.BytesToRead];
                        this.sp.Read(tempBytes, 0, tempBytes.Length);
                        tempBytes.CopyTo(this.byteSerialPortRecv, p_SerialPortRecv);
                        p_SerialPortRecv += tempBytes.Length;
                    }
                    SerialPortRecvTimer.Start();
                }
                catch(Exception)
                {
                    throw;
                }
            }

            private void SPRecvTimer_Tick(object sender, EventArgs e)
            {
                this.readover = true;
            }

            private void SPRecvTimeout_Tick(object sender, EventArgs e)
            {
                this.timeout = true;
            }
        #endregion

        #region Convert Method
            /// <summary>
            /// Sums all bytes and keeps the low 8 bits as two uppercase hex digits. For example,
            /// 0x30 and 0x31 sum to 0x61 and give "61", while 0x80 and 0x90 sum to 0x110 and give
            /// "10". An empty array gives "00".
            /// </summary>
            public string GetVerifyCodeByte(byte[] bytes)
            {
                int sum = 0;
                foreach (byte b in bytes)
                {
                    sum += b;
                }
                return (sum % 256).ToString("X2"); 
            }

            public static string ToHexString(byte[] bytes) // 0xae00cf => "AE00CF"
            {
                // A null array gives an empty string.
                string hexString = string.Empty;
                if (bytes != null)
                {
                    StringBuilder strB = new StringBuilder();

                    for (int i = 0; i < bytes.Length; i++)
                    {
                        strB.Append(bytes[i].ToString("X2"));
                    }
                    hexString = strB.ToString();
                }
                return hexString;
            }

            /// <summary>
            /// Takes two hex characters per byte, so "05AE" gives {0x05, 0xAE}. A final odd
            /// character is ignored, and a non-hex pair throws from byte.Parse.
            /// </summary>
            public static byte[] GetBytes(string hexString)
            {
                int num = hexString.Length / 2;
                byte[] returnBytes = new byte[num];
                #region 
                    string sub;
                    for (int i = 0, j = 0; i < returnBytes.Length; i++, j += 2)
                    {
                        sub = new string(new char[] { hexString[j], hexString[j + 1] });
                        returnBytes[i] = HexToByte(sub);
                    }
                #endregion
                return returnBytes;
            }

            private static byte HexToByte(string hex)
            {
                byte data = byte.Parse(hex, System.Globalization.NumberStyles.HexNumber);
                return data;
            }
        #endregion

        #region Commands Handler
            private string Readcoil_command(string command_name,string adr,int number)
            {
                string err=string.Empty;
                #region Check Error
                    if (command_name != "Readcoil")
                    {
                        err = "Command_err";
                        return "Err=" + err;
                    }
                    if (adr.Length != 5)
                    {
                        err = "commandLength_err";
                        return "Err=" + err;
                    }
                    // Keeps number within the two hex digits of the count field; 255 is sent as
                    // "FF".
                    if (number > 0xff)
                    {
                        err = "requstLength_err";
                        return "Err=" + err;
                    }
                #endregion

                string send_Char_command = string.Empty;
                #region Dealing Command Message By Rules
                    
                    #region Send Command
                    string message = string.Empty;

                    byte[] message_byte = new byte[2];
                    // The request text is the fixed fields, the five-character address and the
                    // count as two hex digits, so M0010 with number 16 ends in "M001010".
                    message = "00" + "FF" + "BR" + "A" + adr + number.ToString("X2");

                    byte[] message_char = new byte[message.Length];
                    message_char = System.Text.Encoding.Default.GetBytes(message);
                    // The checksum is sent as its two ASCII hex characters, so "61" becomes bytes
                    // 0x36 0x31, hex "3631". The leading 05 byte is added after the sum is taken
                    // and is not part of it.
                    message_byte = System.Text.Encoding.Default.GetBytes(GetVerifyCodeByte(message_char));
 
                    // The whole frame is returned as a hex string; GetBytes turns it back into raw
                    // bytes just before the write.
                    send_Char_command = "05" + ToHexString(message_char) + ToHexString(message_byte);

                    #endregion
                #endregion
                return send_Char_command;
            }

            private string Readcoil_rev_result(string rev_hex,string adr,int number)
            {
                string res_rev_result = string.Empty;
                string OKMessageData = string.Empty;

                byte[] tempLRC = new byte[2];

                string rec_list=rev_hex.Replace(" ","");
                // Drops the first byte (two hex characters) and the last two bytes, which hold the
                // checksum as ASCII hex; the checksum covers only what lies between. An unfilled,
                // all-zero buffer always fails this check, since a zero sum gives "3030" and never
                // "0000".
                string rec_messageData = rec_list.Substring(0, rec_list.Length-4).Remove(0,2);
                string rec_checkNum = rec_list.Substring(rec_list.Length - 4, 4);

                byte[] rec_Bytes = new byte[rec_messageData.Length/2];
                for(int k=0;k< (rec_messageData.Length/2);k++)
                {
                    rec_Bytes[k] = Convert.ToByte(rec_messageData.Substring(k*2,2), 16);
                }
                tempLRC = System.Text.Encoding.Default.GetBytes(GetVerifyCodeByte(rec_Bytes));
                if (ToHexString(tempLRC) != rec_checkNum)
                {
                    res_rev_result = "rev_LRC_err";
                    return "Err=" + res_rev_result;
                }
                // Data starts at index 4 of the decoded text, one character per coil at 4 + i. Of
                // the number + 8 bytes received, 3 are stripped above and 4 come before the data,
                // which leaves one byte after it.
                string messageData=System.Text.Encoding.ASCII.GetString(rec_Bytes);
                // M addresses are decimal and lose their leading zeros: M0010 with number 2
                // reports M10 and M11.
                if (adr.Substring(0,1) == "M")
                {
                    for (int i = 0; i < number; i++)
                    {
                        if (i < number - 1)
                        {

                            OKMessageData = OKMessageData + adr.Substring(0, 1) + (Convert.ToInt32(adr.Substring(1, 4)) + i) + "=" + messageData.Substring(4 + i, 1) + ";";
                        }
                        else
                        {
                            OKMessageData = OKMessageData + adr.Substring(0, 1) + (Convert.ToInt32(adr.Substring(1, 4)) + i) + "=" + messageData.Substring(4 + i, 1);
                        }
                    }
                }

                // X and Y addresses are octal in both directions: X0007 with number 2 reports X7
                // and X10. Address digits 8 or 9 make Convert.ToInt32(..., 8) throw, and this
                // happens after the exchange has already run.
                if (adr.Substring(0, 1) == "X" || adr.Substring(0, 1) =="Y")
                {
                    for (int i = 0; i < number; i++)
                    {
                        if (i < number - 1)
                        {

                            OKMessageData = OKMessageData + adr.Substring(0, 1) + Convert.ToString(Convert.ToInt32(adr.Substring(1, 4), 8) + i,8) + "=" + messageData.Substring(4 + i, 1) + ";";
                        }
                        else
                        {
                            OKMessageData = OKMessageData + adr.Substring(0, 1) + Convert.ToString(Convert.ToInt32(adr.Substring(1, 4), 8) + i,8) + "=" + messageData.Substring(4 + i, 1);
                        }
                    }
                }

                return OKMessageData;
            }

            private string Writecoil_command(string command_name, string adr, int number, string Write_value)
            {
                string err = string.Empty;
                #region Check Error
                if (command_name != "Writecoil")
                {
                    err = "Command_Err";
                    return "Err=" + err;
                }
                if (adr.Length != 5)
                {
                    err = "Adr_Err1";
                    return "Err=" + err;
                }
                if (!adr.Contains("Y") && !adr.Contains("M"))
                {
                    err = "Adr_Err1";
                    return "Err=" + err;
                }
                // Limits a single write to 0xA0 (160) coils.
                if (number > 0xa0)
                {
                    err = "Number_Err";
                    return "Err=" + err;
                }
                // Write_value carries one character per coil, sent as given, so its length must
                // equal number; for example, number 3 takes "101".
                if (number !=Write_value.Length)
                {
                    err = "number of value is not equal ";
                    return "Err=" + err;
                }
                #endregion

                string send_Char_command = string.Empty;
                #region Dealing Command Message By Rules

                #region Send Command

                string message = string.Empty;

                byte[] message_byte = new byte[2];
                message = "00" + "FF" + "BW" + "A" + adr + number.ToString("X2")+Write_value;

                byte[] message_char = new byte[message.Length];
                message_char = System.Text.Encoding.Default.GetBytes(message);
                message_byte = System.Text.Encoding.Default.GetBytes(GetVerifyCodeByte(message_char));

                send_Char_command = "05" + ToHexString(message_char) + ToHexString(message_byte);

                #endregion
                #endregion
                return send_Char_command;
            }

            private string Writecoil_rev_result(string rev_hex)
            {
                string res_rev_result = rev_hex.Replace(" ", "");

                string pass_rev_result = string.Empty;
                // A write succeeds only on an exact match of the whole 5-byte reply. Any other
                // reply, including an unfilled buffer, reports Set_Err.
                if (!res_rev_result.Equals("0630304646"))
                {
                    pass_rev_result = "Set_Err";
                    return "Err=" + pass_rev_result;
                }
                else
                {
                    pass_rev_result = "Write_OK";
                    return pass_rev_result;
                }
            }

            private string Read_OneD_command(string command_name, string adr, int number)
            {
                string err = string.Empty;
                #region Check Error
                if (command_name != "ReadOneD")
                {
                    err = "Err01";
                    return "Err=" + err;
                }
                if (adr.Length != 5)
                {
                    err = "Err02";
                    return "Err=" + err;
                }
                if (!adr.Contains("D"))
                {
                    err = "Err04";
                    return "Err=" + err;
                }
                // Allows 1 to 64 registers; the count goes out as two hex digits, so 64 is sent as
                // "40".
                if ((number > 64) || (number < 1))
                {
                    err = "Err05";
                    return "Err=" + err;
                }
                #endregion

                string send_Char_command = string.Empty;
                string message = string.Empty;

                byte[] message_byte = new byte[2];
                message = "00" + "FF" + "WR" + "A" + adr + number.ToString("X2");

                byte[] message_char = new byte[message.Length];
                message_char = System.Text.Encoding.Default.GetBytes(message);
                message_byte = System.Text.Encoding.Default.GetBytes(GetVerifyCodeByte(message_char));

                send_Char_command = "05" + ToHexString(message_char) + ToHexString(message_byte);



                return send_Char_command;
            }

            private string Read_OneD_rev_result(string rev_hex, string adr, int number)
            {
                string res_rev_result = string.Empty;
                string OKMessageData = string.Empty;

                byte[] tempLRC = new byte[2];

                string rec_list = rev_hex.Replace(" ", "");
                string rec_messageData = rec_list.Substring(0, rec_list.Length - 4).Remove(0, 2);
                string rec_checkNum = rec_list.Substring(rec_list.Length - 4, 4);

                byte[] rec_Bytes = new byte[rec_messageData.Length / 2];
                for (int k = 0; k < (rec_messageData.Length / 2); k++)
                {
                    rec_Bytes[k] = Convert.ToByte(rec_messageData.Substring(k * 2, 2), 16);
                }
                tempLRC = System.Text.Encoding.Default.GetBytes(GetVerifyCodeByte(rec_Bytes));
                if (ToHexString(tempLRC) != rec_checkNum)
                {
                    res_rev_result = "Err01";
                    return "Err=" + res_rev_result;
                }
                // Each register is four hex characters, starting at index 4. ToInt16 reads them as
                // signed, so FFFF reports -1 and 0064 reports 100.
                string messageData = System.Text.Encoding.ASCII.GetString(rec_Bytes);
                if (adr.Substring(0, 1) == "D")
                {
                    for (int i = 0; i < number; i++)
                    {
                        if (i < number - 1)
                        {
                            OKMessageData = OKMessageData + adr.Substring(0, 1) + (Convert.ToInt32(adr.Substring(1, 4)) + i) +
                                "=" + Convert.ToInt16(messageData.Substring(4 + i * 4, 4),16) + ";";
                        }
                        else
                        {
                            OKMessageData = OKMessageData + adr.Substring(0, 1) + (Convert.ToInt32(adr.Substring(1, 4)) + i) +
                                "=" + Convert.ToInt16(messageData.Substring(4 + i * 4, 4),16);
                        }
                    }
                }
                


                return OKMessageData;
            }

            private string Read_DoubleD_command(string command_name, string adr, int number)
            {
                string err = string.Empty;
                #region Check Error
                if (command_name != "ReadDoubleD")
                {
                    err = "Command_Err";
                    return "Err=" + err;
                }
                if (adr.Length != 5)
                {
                    err = "Adr_type_Err";
                    return "Err=" + err;
                }
                if (!adr.Contains("D"))
                {
                    err = "Adr_Soft_Device_Err";
                    return "Err=" + err;
                }
                if ((number > 32) || (number < 1))
                {
                    err = "number Err";
                    return "Err=" + err;
                }
                #endregion

                string send_Char_command = string.Empty;
                string message = string.Empty;

                byte[] message_byte = new byte[2];
                // Requests two words per 32-bit value, so number 32 asks for 64 words, sent as
                // "40".
                int word_number = number * 2;
                message = "00" + "FF" + "WR" + "A" + adr + word_number.ToString("X2");

                byte[] message_char = new byte[message.Length];
                message_char = System.Text.Encoding.Default.GetBytes(message);
                message_byte = System.Text.Encoding.Default.GetBytes(GetVerifyCodeByte(message_char));

                send_Char_command = "05" + ToHexString(message_char) + ToHexString(message_byte);



                return send_Char_command;
            }

            private string Read_DoubleD_rev_Result(string rev_hex, string adr, int number)
            {
                string res_rev_result = string.Empty;
                string OKMessageData = string.Empty;

                byte[] tempLRC = new byte[2];

                string rec_list = rev_hex.Replace(" ", "");
                string rec_messageData = rec_list.Substring(0, rec_list.Length - 4).Remove(0, 2);
                string rec_checkNum = rec_list.Substring(rec_list.Length - 4, 4);

                byte[] rec_Bytes = new byte[rec_messageData.Length / 2];
                for (int k = 0; k < (rec_messageData.Length / 2); k++)
                {
                    rec_Bytes[k] = Convert.ToByte(rec_messageData.Substring(k * 2, 2), 16);
                }
                tempLRC = System.Text.Encoding.Default.GetBytes(GetVerifyCodeByte(rec_Bytes));
                if (ToHexString(tempLRC) != rec_checkNum)
                {
                    res_rev_result = "LCR_Err";
                    return "Err=" + res_rev_result;
                }
                string messageData = System.Text.Encoding.ASCII.GetString(rec_Bytes);
                if (adr.Substring(0, 1) == "D")
                {
                    for (int i = 0; i < number; i++)
                    {
                        if (i < number - 1)
                        {
                            
                            // Each 32-bit value spans two words, low word first: the low word is
                            // at 4 + i*8 and the high word at 8 + i*8. Both parse as non-negative,
                            // and high*65536 wraps in the default unchecked context, so high FFFF
                            // with low FFFF gives -65536 + 65535 = -1, the signed 32-bit value.
                            // Addresses advance by 2, so D0100 with number 2 reports D100 and
                            // D102.
                            OKMessageData = OKMessageData + adr.Substring(0, 1) + (Convert.ToInt32(adr.Substring(1, 4)) + i*2) +
                                "=" + (Convert.ToInt32(messageData.Substring(8 + i * 8, 4), 16)*65536+Convert.ToInt32(messageData.Substring(4 + i * 8, 4), 16)) + ";";
                        }
                        else
                        {
                            
                            OKMessageData = OKMessageData + adr.Substring(0, 1) + (Convert.ToInt32(adr.Substring(1, 4)) + i * 2) +
                                "=" + (Convert.ToInt32(messageData.Substring(8 + i * 8, 4), 16) * 65536 + Convert.ToInt32(messageData.Substring(4 + i * 8, 4), 16));
                        }
                    }
                }



                return OKMessageData;
            }

            private string Write_OneD_command(string command_name, string adr, int number, string Write_value)
            {
                string err = string.Empty;
                #region Check Error
                if (command_name != "WriteOneD")
                {
                    err = "Command_Err";
                    return "Err=" + err;
                }
                if (adr.Length != 5)
                {
                    err = "Soft_Device_Err1";
                    return "Err=" + err;
                }
                if (!adr.Contains("D"))
                {
                    err = "Soft_Device_Err1";
                    return "Err=" + err;
                }
                if ((number > 64) || (number < 1))
                {
                    err = "number of value is Err";
                    return "Err=" + err;
                }
                // Values are separated by ';' and their count must equal number, so "1;2;3" needs
                // number 3. A trailing ';' adds an empty element, which fails either the count
                // check or the parse.
                string[] Set_Signle = Write_value.Split(';');
                if (number != Set_Signle.Length)
                {
                    err = "number of value is bot equal";
                    return "Err=" + err;
                }
                // Each value must fit a signed 16-bit integer (-32768 to 32767). This is checked
                // before any frame is built, so Convert.ToInt16 below cannot fail.
                foreach(string temp in Set_Signle)
                {
                    short d_value;
                    if (!short.TryParse(temp, out d_value))
                    {
                        err = "D_value is over";
                        return "Err=" + err;
                    }
                }
                #endregion

                string send_Char_command = string.Empty;
                #region Dealing Command Message By Rules

                #region Send Command

                    string message = string.Empty;

                    byte[] message_byte = new byte[2];
                    message = "00" + "FF" + "WW" + "A" + adr + number.ToString("X2");
                    foreach (string temp in Set_Signle)
                    {
                        // X4 of a short gives its two's-complement digits: -1 becomes FFFF and 100
                        // becomes 0064.
                        message = message + Convert.ToInt16(temp).ToString("X4");
                    }

                    byte[] message_char = new byte[message.Length];
                    message_char = System.Text.Encoding.Default.GetBytes(message);
                    message_byte = System.Text.Encoding.Default.GetBytes(GetVerifyCodeByte(message_char));

                    send_Char_command = "05" + ToHexString(message_char) + ToHexString(message_byte);

                #endregion
                #endregion
                return send_Char_command;
            }

            private string Write_OneD_rev_result(string rev_hex)
            {
                string res_rev_result = rev_hex.Replace(" ", "");

                string pass_rev_result = string.Empty;
                // Uses the same exact-match test as Writecoil_rev_result.
                if (!res_rev_result.Equals("0630304646"))
                {
                    pass_rev_result = "Set_Err";
                    return "Err=" + pass_rev_result;
                }
                else
                {
                    pass_rev_result = "Write_OK";
                    return pass_rev_result;
                }
            }

            private string Write_DoubleD_command(string command_name, string adr, int number, string Write_value)
            {
                string err = string.Empty;
                #region Check Error
                if (command_name != "WriteDoubleD")
                {
                    err = "Command_Err";
                    return "Err=" + err;
                }
                if (adr.Length != 5)
                {
                    err = "Adr_Err1";
                    return "Err=" + err;
                }
                if (!adr.Contains("D"))
                {
                    err = "Adr_Err2";
                    return "Err=" + err;
                }
                if ((number > 32) || (number < 1))
                {
                    err = "number Err";
                    return "Err=" + err;
                }
                string[] Set_Signle = Write_value.Split(';');
                if (number != Set_Signle.Length)
                {
                    err = "number of value is not equal";
                    return "Err=" + err;
                }
                // Each value must fit a signed 32-bit int. This is checked up front, so the
                // Convert.ToInt32 calls below cannot fail.
                foreach (string temp in Set_Signle)
                {
                    int d_value;
                    if (!int.TryParse(temp, out d_value))
                    {
                        err = "Value_Err";
                        return "Err=" + err;
                    }
                }
                #endregion

                string send_Char_command = string.Empty;
                #region Dealing Command Message By Rules

                #region Send Command

                    string message = string.Empty;

                    byte[] message_byte = new byte[2];
                    // The count field carries twice number, the word count, as in
                    // Read_DoubleD_command.
                    int word_number = number * 2;
                    message = "00" + "FF" + "WW" + "A" + adr + word_number.ToString("X2");
                    foreach (string temp in Set_Signle)
                    {
                        string temp_front = string.Empty;
                        string temp_back = string.Empty;
                        // X8 of a negative int gives its two's-complement digits, so -1 becomes
                        // FFFFFFFF and 70000 becomes 00011170. The low four digits are sent before
                        // the high four, so 70000 goes out as 1170 then 0001, the same word order
                        // Read_DoubleD_rev_Result reads back.
                        temp_front = Convert.ToInt32(temp).ToString("X8").Substring(0,4);
                        temp_back = Convert.ToInt32(temp).ToString("X8").Substring(4, 4);
                        message = message + temp_back;
                        message = message + temp_front;
                    }

                    byte[] message_char = new byte[message.Length];
                    message_char = System.Text.Encoding.Default.GetBytes(message);
                    message_byte = System.Text.Encoding.Default.GetBytes(GetVerifyCodeByte(message_char));

                    send_Char_command = "05" + ToHexString(message_char) + ToHexString(message_byte);

                #endregion
                #endregion
                return send_Char_command;
            }

            private string Write_DoubleD_rev_result(string rev_hex)
            {
                string res_rev_result = rev_hex.Replace(" ", "");

                string pass_rev_result = string.Empty;
                // Uses the same exact-match test as Writecoil_rev_result, but reports Err01 on
                // failure.
                if (!res_rev_result.Equals("0630304646"))
                {
                    pass_rev_result = "Err01";
                    return "Err=" + pass_rev_result;
                }
                else
                {
                    pass_rev_result = "Write_OK";
                    return pass_rev_result;
                }
            }


        #endregion
    }
}
