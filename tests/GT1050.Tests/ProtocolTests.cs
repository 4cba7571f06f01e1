/*
 * Builds and parses Protocol frames and checks them against fixed bytes. Settings and alarm frames
 * must survive a write-then-analyse round trip, and replies must parse into readings. Request
 * frames must carry their command padded to 16 bytes, and a reply with a non-matching header must
 * leave each result at its defaults.
 */
using System.Collections.Generic;
using System.Linq;
using GT1050_ProtocolDll;
using Xunit;

namespace GT1050.Tests
{
    public class ProtocolTests
    {
        /// <summary>
        /// Pads a header to a 16-byte frame with 0x23; a head longer than 16 gives Repeat a
        /// negative count, which throws.
        /// </summary>
        static byte[] Reply(params byte[] head)
        {
            return head.Concat(Enumerable.Repeat((byte)0x23, 16 - head.Length)).ToArray();
        }

        [Fact]
        public void SettingsFrameIsReadBack()
        {
            Protocol._Settings set = new Protocol._Settings { total_records = 8188, interval = 300, enable_records = 1, auto_shut = 10, shut_enable = 1 };
            List<byte> frame = Protocol.WriteSettings(set);
            // 8188 is 0x1FFC and 300 is 0x012C, so these counts are expected high byte first after
            // the three command bytes.
            Assert.Equal(new byte[] { 0x43, 0x31, 0x57, 0x1F, 0xFC, 0x01, 0x2C }, frame.Take(7));

            // The written frame starts with the same three bytes a settings reply has, so it can
            // be fed straight back to AnalyseSettings.
            Protocol._Settings read = Protocol.AnalyseSettings(frame.ToArray());
            Assert.Equal(8188, read.total_records);
            Assert.Equal(300, read.interval);
            Assert.Equal(1, read.enable_records);
            Assert.Equal(10, read.auto_shut);
            Assert.Equal(1, read.shut_enable);
        }

        [Fact]
        public void LiveReadingIsParsed()
        {
            // Value bytes 0x04D2 are 1234 and come back as 123.4, one decimal place; 0xFF9C is
            // -100 as a signed 16-bit number and comes back as "-10.0".
            Protocol._Member m = Protocol.AnalysePoint(Reply(0x43, 0x32, 0x57, 0x00, 0x04, 0xD2, 0x01, 0x00, 0x00, 0xFF, 0x9C, 0x01, 0x00));
            Assert.Equal("123.4", m.Main_Value);
            Assert.Equal("Lx", m.Main_Unit);
            Assert.Equal("Normal", m.Main_Mode);
            Assert.Equal("-10.0", m.Tem_Value);
            Assert.Equal("℃", m.Tem_Unit);
        }

        [Fact]
        public void DownloadHeaderAndRecordsAreParsed()
        {
            // 0x000A after the three-byte header gives the expected total of 10.
            Assert.Equal(10, Protocol.AnalyseTotalRecords(Reply(0x54, 0x33, 0x57, 0x00, 0x0A)));

            // Flag byte: decimal bit, mode 2 (Max), unit bit (Fc).
            Protocol._Member m = Protocol.AnalyseRecords(new byte[] { 0x00, 0x04, 0xD2, 0xA8 });
            Assert.Equal("123.4", m.Main_Value);
            Assert.Equal("Max", m.Main_Mode);
            Assert.Equal("Fc", m.Main_Unit);
            // A record carries no temperature or date, so those fields read as empty strings.
            Assert.Equal("", m.Tem_Value);
            Assert.Equal("", m.Date);

            // No decimal bit: the count prints whole.
            m = Protocol.AnalyseRecords(new byte[] { 0x00, 0x04, 0xD2, 0x50 });
            Assert.Equal("1234", m.Main_Value);
            // Unlike flag 0xA8, flag 0x50 gives the Lx unit and the ∑Avg mode.
            Assert.Equal("∑Avg", m.Main_Mode);
            Assert.Equal("Lx", m.Main_Unit);
        }

        [Fact]
        public void AlarmFrameIsReadBack()
        {
            Protocol._Alarm alarm = new Protocol._Alarm { alarmH = 250, alarmL = 25.5, enable_alarm = 1 };
            List<byte> frame = Protocol.WriteAlarm(alarm);
            // Only the first 12 bytes are fixed here; 250 appears as 0x00FA, and 25.5 must still
            // read back exactly.
            Assert.Equal(new byte[] { 0x43, 0x37, 0x57, 0x00, 0x00, 0xFA, 0x00, 0x00, 0x00, 0xFF, 0x01, 0x01 }, frame.Take(12));

            Protocol._Alarm read = Protocol.AnalyseAlarm(frame.ToArray());
            Assert.Equal(250, read.alarmH);
            Assert.Equal(25.5, read.alarmL);
            Assert.Equal(1, read.enable_alarm);
        }

        [Fact]
        public void RequestFramesCarryTheirCommandAndPadding()
        {
            var frames = new (List<byte> frame, byte[] command)[]
            {
                (Protocol.ReadSettings(), new byte[] { 0x43, 0x31, 0x52 }),
                (Protocol.ReadPoint(Protocol._FromWhere.real), new byte[] { 0x43, 0x32, 0x52 }),
                (Protocol.ReadPoint(Protocol._FromWhere.memory), new byte[] { 0x43, 0x33, 0x52 }),
                (Protocol.ReadAlarm(), new byte[] { 0x43, 0x37, 0x52 }),
                (Protocol.DeleteMemory(), new byte[] { 0x43, 0x34, 0x57, 0x00, 0x00 }),
                (Protocol.USB(Protocol._LinkState.connect), new byte[] { 0x43, 0x36, 0x57, 0x01 }),
                (Protocol.USB(Protocol._LinkState.disconnect), new byte[] { 0x43, 0x36, 0x57, 0x00 }),
                (Protocol.BlueToothDisconnect(), new byte[] { 0x43, 0x35, 0x57 }),
            };
            // The whole 16-byte frame is compared, padding included.
            foreach (var f in frames)
                Assert.Equal(Reply(f.command), f.frame);
        }

        [Fact]
        public void MismatchedHeaderLeavesFieldsEmpty()
        {
            // Header bytes 0x43 0x38 match none of the commands the analysers accept, so none may
            // parse this payload.
            byte[] other = Reply(0x43, 0x38, 0x57, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0A);

            Protocol._Settings set = Protocol.AnalyseSettings(other);
            Assert.Equal(0, set.total_records + set.interval + set.enable_records + set.auto_shut + set.shut_enable);
            Protocol._Member m = Protocol.AnalysePoint(other);
            // On a mismatch the string fields stay null rather than the "" a parsed record gets.
            Assert.Null(m.Main_Value);
            Assert.Null(m.Tem_Value);
            Assert.Equal(0, Protocol.AnalyseTotalRecords(other));
            Protocol._Alarm alarm = Protocol.AnalyseAlarm(other);
            Assert.Equal(0, alarm.alarmH + alarm.alarmL + alarm.enable_alarm);
        }
    }
}
