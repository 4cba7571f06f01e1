/*
 * Builds and parses fixed 16-byte command frames for a device that reports illuminance (Lx/Fc) and
 * temperature readings. Each request starts with 0x43, a command code, then 0x52 for reads or 0x57
 * for writes, then payload, padded with 0x23 to sixteen bytes. The header-checking parsers accept
 * a reply only when its first byte is 0x43 or 0x54, its second byte matches the command and its
 * third is 0x57; otherwise they return a default object. Multi-byte numbers are big-endian, and
 * decimals travel as an integer plus a byte giving the power of ten to divide by. Nothing is
 * stored between calls; builders and parsers pair up by command code.
 */
using System;
using System.Collections.Generic;

namespace GT1050_ProtocolDll
{
    public class Protocol
    {
        /// <summary>
        /// Chooses the second frame byte in ReadPoint: real sends 0x32, memory sends 0x33.
        /// </summary>
        public enum _FromWhere
        {
            real,
            memory
        }
        /// <summary>
        /// Selects byte 3 of the USB frame: connect sends 0x01, disconnect 0x00.
        /// </summary>
        public enum _LinkState
        {
            connect,
            disconnect
        }
        /// <summary>
        /// One reading as display strings. AnalysePoint leaves Time and Date null, AnalyseRecords
        /// sets them to empty strings, and neither parser sets NO.
        /// </summary>
        public class _Member
        {
            public int NO
            {
                get;set;
            }
            public string Main_Value
            {
                get;set;
            }
            public string Main_Unit
            {
                get;set;
            }
            public string Main_Mode
            {
                get;set;
            }
            public string Tem_Value
            {
                get;set;
            }
            public string Tem_Unit
            {
                get;set;
            }
            public string Time
            {
                get;set;
            }
            public string Date
            {
                get;set;
            }
        }
        /// <summary>
        /// Mirrors frame bytes 3 to 9: total_records at 3-4 and interval at 5-6 as big-endian
        /// pairs, then one byte for each flag.
        /// </summary>
        public class _Settings
        {
            public UInt16 total_records;
            public UInt16 interval;
            public byte enable_records;
            public byte auto_shut;
            public byte shut_enable;
        }
        /// <summary>
        /// Each limit travels as a 24-bit integer plus a decimal-count byte; enable_alarm goes out
        /// as-is.
        /// </summary>
        public class _Alarm
        {
            public double alarmH;
            public double alarmL;
            public byte enable_alarm;
        }
        /// <summary>
        /// Any byte other than 0x00 maps to Fc, so the starting value is always overwritten.
        /// </summary>
        static string GetIllu_Units(byte x)
        {
            string y="Fc";
            if (x == 0x00)
                y = "Lx";
            else
                y = "Fc";
            return y;
        }
        /// <summary>
        /// Codes 0x00 to 0x05 have labels; any other code returns the empty string.
        /// </summary>
        static string GetIllu_Mode(byte x)
        {
            string y="";
            switch(x)
            {
                case 0x00:y="Normal";break;
                case 0x01:y="∆";break;
                case 0x02:y="Max";break;
                case 0x03:y="Min";break;
                case 0x04:y="∑";break;
                case 0x05:y="∑Avg";break;
            }
            return y;
        }
        /// <summary>
        /// Only 0x00 and 0x01 are mapped; other codes return empty.
        /// </summary>
        static string GetTem_Unit(byte x)
        {
            string y="";
            switch(x)
            {
                case 0x00:y="℃";break;
                case 0x01:y="℉";break;
            }
            return y;   
        }
        /// <summary>
        /// Request with no payload: header, then thirteen 0x23 bytes for sixteen in all.
        /// </summary>
        public static List<byte> ReadSettings()
        {
            List<byte>send=new List<byte>();
            send.Add(0x43);
            send.Add(0x31);
            send.Add(0x52);
            for (int i = 3; i < 16; i++)
                send.Add(0x23);
            return send;
        }
        /// <summary>
        /// Payload fills bytes 3 to 9 high byte first; for example interval 300 (0x012C) is sent as
        /// 0x01, 0x2C. Padding covers 10 to 15.
        /// </summary>
        public static List<byte> WriteSettings(_Settings set)
        {
            List<byte> send = new List<byte>();
            send.Add(0x43);
            send.Add(0x31);
            send.Add(0x57);
            send.Add((byte)(set.total_records>>8));
            send.Add((byte)(set.total_records & 0xFF));
            send.Add((byte)(set.interval>>8));
            send.Add((byte)(set.interval & 0xFF));
            send.Add(set.enable_records);
            send.Add(set.auto_shut);
            send.Add(set.shut_enable);
            for (int i = 10; i < 16; i++)
                send.Add(0x23);
            return send;
        }
        /// <summary>
        /// Reads indexes 0 to 9, so a shorter array throws IndexOutOfRangeException. A reply
        /// failing the header checks yields all-zero settings, which looks the same as a device
        /// reporting zeros.
        /// </summary>
        public static _Settings AnalyseSettings(byte[]receive)
        {
            _Settings set=new _Settings();
            if (receive[0] == 0x43 || receive[0] == 0x54)
            {
                if (receive[1] == 0x31)
                {
                    if (receive[2] == 0x57)
                    {
                        UInt16 t = receive[3];
                        t = (UInt16)(t << 8);
                        t += receive[4];
                        set.total_records = t;

                        t = receive[5];
                        t = (UInt16)(t << 8);
                        t += receive[6];
                        set.interval = t;

                        set.enable_records = receive[7];
                        set.auto_shut = receive[8];
                        set.shut_enable = receive[9];
                    }
                }
            }
            return set;
        }
        /// <summary>
        /// Both sources share one layout and differ only in the code byte; a 0x33 reply is parsed
        /// by AnalyseTotalRecords, not AnalysePoint.
        /// </summary>
        public static List<byte> ReadPoint(_FromWhere x)
        {
            List<byte> send = new List<byte>();
            send.Add(0x43);
            if (x == _FromWhere.real)
                send.Add(0x32);
            else
                send.Add(0x33);
            send.Add(0x52);
            for (int i = 3; i < 16; i++)
                send.Add(0x23);
            return send;
        }
        /// <summary>
        /// Reads indexes up to 12. A reply failing the header checks returns a _Member whose fields
        /// are all null.
        /// </summary>
        public static _Member AnalysePoint(byte[] receive)
        {
            _Member member = new _Member();
            if (receive[0] == 0x43 || receive[0] == 0x54)
            {
                if (receive[1] == 0x32)
                {
                    if (receive[2] == 0x57)
                    {
                        // Bytes 3 to 5 form an unsigned 24-bit value: 0x00, 0x04, 0xD2 gives 1234.
                        UInt32 t = receive[3];
                        t = t << 16;
                        UInt16 r = receive[4];
                        r = (UInt16)(r << 8);
                        t = (t+r + receive[5]);
                        // Byte 6 is the decimal count. Zero prints a whole number; any larger
                        // count prints one decimal, so 1234 gives "123.4" with 1 and "12.3" with
                        // 2, since F1 rounds 12.34.
                        double dot = receive[6];
                        if(dot<1)
                            member.Main_Value = (t / Math.Pow(10, dot)).ToString("F0");
                        else
                            member.Main_Value = (t / Math.Pow(10, dot)).ToString("F1");
                        member.Main_Unit = GetIllu_Units(receive[7]);
                        member.Main_Mode = GetIllu_Mode(receive[8]);
                        // The temperature pair is read as signed through the short cast: 0xFF,
                        // 0x38 is 65336, which is -200 as short, and with count 1 prints "-20.0".
                        r = receive[9];
                        r = (UInt16)(r << 8);
                        r += receive[10];
                        dot = receive[11];
                        member.Tem_Value = ((short)r / Math.Pow(10, dot)).ToString("F1");
                        member.Tem_Unit = GetTem_Unit(receive[12]);
                    }
                }
            }
            return member;
        }
        /// <summary>
        /// Returns 0 both for a reported count of zero and for a reply failing the header checks.
        /// </summary>
        public static UInt16 AnalyseTotalRecords(byte[] receive)
        {
            UInt16 total = 0;
            if (receive[0] == 0x43 || receive[0] == 0x54)
            {
                if (receive[1] == 0x33)
                {
                    if (receive[2] == 0x57)
                    {
                        total = receive[3];
                        total = (UInt16)(total << 8);
                        total += receive[4];
                    }
                }
            }
            return total;
        }
        /// <summary>
        /// Decodes one stored record from bytes 0 to 3 of the array it is given, with no header
        /// check, so the array must begin at the record. Byte 3 packs a decimal flag in bit 7, mode
        /// in bits 6-4 and unit in bit 3.
        /// </summary>
        public static _Member AnalyseRecords(byte[] receive)
        {
            _Member member = new _Member();
            UInt32 t = receive[0];
            t = t << 16;
            UInt32 r = receive[1];
            r = r << 8;
            t = t + r + receive[2];
            // For byte 3 = 0x98 (1001 1000): decimal flag 1, mode 1 (∆), unit 1 (Fc), so a value
            // of 1234 reads "123.4" Fc in ∆ mode.
            double dot = (receive[3] & 0x80) >> 7;
            if(dot<1)
                member.Main_Value = (t / Math.Pow(10, dot)).ToString("F0");
            else
                member.Main_Value = (t / Math.Pow(10, dot)).ToString("F1");
            // The three mode bits allow 6 and 7, which GetIllu_Mode turns into an empty label.
            member.Main_Mode = GetIllu_Mode((byte)((receive[3] & 0x70) >> 4));
            member.Main_Unit = GetIllu_Units((byte)((receive[3] & 0x08) >> 3));
            // Records carry no temperature or timestamp; these fields become empty strings rather
            // than null.
            member.Tem_Value = "";
            member.Tem_Unit = "";
            member.Time = "";
            member.Date = "";
            return member;
        }
        /// <summary>
        /// Command 0x34 with zero bytes at 3 and 4, padding from 5 to 15.
        /// </summary>
        public static List<byte> DeleteMemory()
        {
            List<byte> send = new List<byte>();
            send.Add(0x43);
            send.Add(0x34);
            send.Add(0x57);
            send.Add(0x00);
            send.Add(0x00);
            for (int i = 5; i < 16; i++)
                send.Add(0x23);
            return send;
        }
        /// <summary>
        /// Alarm read request: code 0x37, header, then thirteen padding bytes.
        /// </summary>
        public static List<byte> ReadAlarm()
        {
            List<byte> send = new List<byte>();
            send.Add(0x43);
            send.Add(0x37);
            send.Add(0x52);
            for (int i = 3; i < 16; i++)
                send.Add(0x23);
            return send;
        }
        /// <summary>
        /// High limit fills bytes 3-6 and low limit 7-10, each as three value bytes high first then
        /// the decimal byte; enable sits at 11 and padding at 12-15.
        /// </summary>
        public static List<byte> WriteAlarm(_Alarm alarm)
        {
            List<byte> send = new List<byte>();

            send.Add(0x43);
            send.Add(0x37);
            send.Add(0x57);



                //高
            UInt32 value = (UInt32)Math.Round(alarm.alarmH * 10, MidpointRounding.AwayFromZero);//去1位小数
            byte dot = 0;
            if (value % 10 == 0)
                dot = 0x00;
            else
                dot = 0x01;//0.1的精度
            // Whole limits go out with dot 0; others with dot 1. 25.0 sends 25 with dot 0, 25.5
            // sends 255 with dot 1; only one decimal place survives, rounded as the window shows
            // it.
            value = (UInt32)Math.Round(alarm.alarmH * Math.Pow(10, dot), MidpointRounding.AwayFromZero);
            // Continuing the 25.5 case, 255 is sent as 0x00, 0x00, 0xFF followed by dot 0x01.
            send.Add((byte)(value >> 16));
            send.Add((byte)((value >> 8) & 0xFF));
            send.Add((byte)(value & 0xFF));
            send.Add(dot);
            //低
            value = (UInt32)Math.Round(alarm.alarmL * 10, MidpointRounding.AwayFromZero);
            if (value % 10 == 0)
                dot = 0x00;
            else
                dot = 0x01;
            value = (UInt32)Math.Round(alarm.alarmL * Math.Pow(10, dot), MidpointRounding.AwayFromZero);
            send.Add((byte)(value >> 16));
            send.Add((byte)((value >> 8) & 0xFF));
            send.Add((byte)(value & 0xFF));
            send.Add(dot);

            send.Add(alarm.enable_alarm);
            for (int i = 12; i < 16; i++)
                send.Add(0x23);
            return send;
        }
        /// <summary>
        /// Reverses WriteAlarm and needs at least twelve bytes: three value bytes divided by ten to
        /// the power of the next byte, so 255 with 1 gives 25.5. A reply failing the header checks
        /// yields zeros.
        /// </summary>
        public static _Alarm AnalyseAlarm(byte[]receive)
        {
            _Alarm alarm = new _Alarm();
            if (receive[0] == 0x43 || receive[0] == 0x54)
            {
                if (receive[1] == 0x37)
                {
                    if (receive[2] == 0x57)
                    {
                        UInt32 t = receive[3];
                        t = t << 16;
                        UInt32 r = receive[4];
                        r = r << 8;
                        t = t + r + receive[5];
                        // The decimal byte is used as any power of ten, not only 0 or 1.
                        alarm.alarmH=t/Math.Pow(10,receive[6]);
                        t = receive[7];
                        t = t << 16;
                        r = receive[8];
                        r = r << 8;
                        t = t + r + receive[9];
                        alarm.alarmL = t / Math.Pow(10, receive[10]);
                        alarm.enable_alarm = receive[11];
                    }
                }
            }
            return alarm;


        }
        /// <summary>
        /// Command 0x36; byte 3 carries the link state and 4 to 15 are padding.
        /// </summary>
        public static List<byte> USB(_LinkState state)
        {
            List<byte> send = new List<byte>();
            send.Add(0x43);
            send.Add(0x36);
            send.Add(0x57);
            if (state == _LinkState.connect)
                send.Add(0x01);
            else
                send.Add(0x00);
            for (int i = 4; i < 16; i++)
                send.Add(0x23);
            return send;
        }
        /// <summary>
        /// Command 0x35 with no payload, padded from byte 3.
        /// </summary>
        public static List<byte> BlueToothDisconnect()
        {
            List<byte> send = new List<byte>();
            send.Add(0x43);
            send.Add(0x35);
            send.Add(0x57);
            for (int i = 3; i < 16; i++)
                send.Add(0x23);
            return send;
        }
    }
}
