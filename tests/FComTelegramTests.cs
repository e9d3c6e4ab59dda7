/*
 * Checks the telegram builders and list helpers of CFComComKomu from the outside. A built telegram
 * is read as a nine-byte head, a run of five-byte groups and two closing bytes. AssertFrame checks
 * that frame, and Scratch turns the groups back into the flat buffer the builder filled, so the
 * tests can assert single offsets of it. The constructor sets two static fields that the builders
 * read, and it runs again before every test; this matters because NovaVPortTests sets
 * novanetGruppenadresse291 to another value. The later tests build lists of CTelDataLQ and
 * CTelDataRandom from stations, data items and an XML file.
 */
using System;
using System.Collections;
using System.IO;
using FCom;
using Xunit;

public class FComTelegramTests
{
    // The scratch bytes that a builder encoded (each 5-byte group from offset 9 carries four reversed bytes).
    internal static byte[] Scratch(byte[] tel)
    {
        // Groups start right after the nine-byte head, and group n fills scratch bytes 4n to 4n+3
        // in reverse order. For the group at offset 9 with bytes a b c d, s[0..3] becomes d c b a.
        // The 1024-byte buffer stays zero past the last group.
        byte[] s = new byte[1024];
        for (int pos = 9, n = 0; pos + 5 <= tel.Length; pos += 5, n += 4)
        {
            s[n] = tel[pos + 3]; s[n + 1] = tel[pos + 2]; s[n + 2] = tel[pos + 1]; s[n + 3] = tel[pos];
            // Bit 7 of a group's fifth byte marks the last group, which AssertFrame checks, so the
            // closing bytes after it are not read as data. A telegram without that bit stops when
            // fewer than five bytes remain.
            if ((tel[pos + 4] & 0x80) != 0) break;
        }
        return s;
    }

    /// <summary>
    /// Copies a[start] up to but not including a[end], so Part(tel, 0, 9) gives the nine head
    /// bytes.
    /// </summary>
    static T[] Part<T>(T[] a, int start, int end)
    {
        T[] part = new T[end - start];
        Array.Copy(a, start, part, 0, part.Length);
        return part;
    }

    static void AssertFrame(byte[] tel, int job, int groups)
    {
        // The head is four 0x55 bytes, then 0xF0, 0x00, the job number, 0x00 and 0x01, which puts
        // the job at offset 6.
        Assert.Equal(new byte[] { 0x55, 0x55, 0x55, 0x55, 0xF0, 0x00, (byte)job, 0x00, 0x01 }, Part(tel, 0, 9));
        // The fifth byte of group g counts up from 2 in its low six bits, and only the last group
        // adds 0x80. With 20 groups, the last one reads 21 | 0x80 = 0x95.
        for (int g = 0; g < groups; g++)
            Assert.Equal((g + 2) & 0x3F | (g == groups - 1 ? 0x80 : 0), tel[9 + 5 * g + 4]);
        // The first closing byte is the next job number, wrapping from 63 to 2.
        Assert.Equal(job == 63 ? 2 : job + 1, tel[9 + 5 * groups]);
        // The second closing byte is 0xC0 with groups + 2 in its low six bits, so 20 groups end in
        // 0xD6.
        Assert.Equal(0xC0 | ((groups + 2) & 0x3F), tel[9 + 5 * groups + 1]);
    }

    public FComTelegramTests()
    {
        // The built telegrams carry these two values back at scratch offsets 64–65 and 25, where
        // the tests below expect 0x7C, 0x05 and 9.
        CFComComKomu.novanetGruppenadresse291 = 0x7C05;
        CFComComKomu.m_Sendeprioritaet = 9;
    }

    [Fact]
    public void WriteTelLQ_EncodesHeadRangeAndWords()
    {
        CTelDataLQ lq = new CTelDataLQ { AS_Gra = 0x0123, MFA_Start = 60, MFA_End = 60, DW_Start = 8, AnzahlDW = 1 };
        lq.Data[0] = 0x11223344;
        // Job 63 is accepted here, and the null checks at the end show that 64 is refused.
        byte[] tel = CFComComKomu.bArrayWriteTelLQ(lq, 63);
        // Nine head bytes, 20 groups of five and two closing bytes give 9 + 100 + 2 = 111.
        Assert.Equal(111, tel.Length);   // the one data word that the length byte declares
        AssertFrame(tel, 63, 20);
        // The data word fills group 19, the last group, low byte first in the telegram. After
        // Scratch it reads 0x11 0x22 0x33 0x44 at offsets 76–79.
        Assert.Equal(new byte[] { 0x44, 0x33, 0x22, 0x11 }, Part(tel, (9 + 5 * 19), (9 + 5 * 19 + 4)));
        byte[] s = Scratch(tel);
        // Offsets 3 and 11 hold 0xFF and 4, and 25 holds the send priority 9. Offsets 64–65 hold
        // the group address, and 68 holds zero for a single MFA. Offsets 72–73 hold AS_Gra 0x0123,
        // high byte first, then 74 holds MFA_Start and 75 holds DW_Start.
        Assert.Equal(new byte[] { 0xFF, 4, 9, 0x7C, 0x05, 0x00, 0x01, 0x23, 60, 8 }, new[] { s[3], s[11], s[25], s[64], s[65], s[68], s[72], s[73], s[74], s[75] });
        lq.MFA_End = 61;
        // A range from MFA 60 to 61 turns offset 68 into 0x01. Job 2, the wrap target of 63, is
        // accepted.
        Assert.Equal(0x01, Scratch(CFComComKomu.bArrayWriteTelLQ(lq, 2))[68]);
        // Jobs 1 and 64 give null instead of a telegram.
        Assert.Null(CFComComKomu.bArrayWriteTelLQ(lq, 1));
        Assert.Null(CFComComKomu.bArrayWriteTelLQ(lq, 64));
    }

    [Theory]
    [InlineData(60, 60, 5, 5, 0x40, 1)]
    [InlineData(60, 60, 0, 3, 0x40, 4)]
    [InlineData(60, 60, 5, 8, 0x40, 3)]
    [InlineData(60, 62, 5, 5, 0x41, 2)]
    public void ReadTelLQ_CountsTheRange(int mfaStart, int mfaEnd, int dwStart, int dwEnd, int kind, int count)
    {
        // DW_End is set here, not AnzahlDW: the read builder writes lq.AnzahlDW itself, and the
        // same count lands at scratch offset 69.
        CTelDataLQ lq = new CTelDataLQ { AS_Gra = 7, MFA_Start = mfaStart, MFA_End = mfaEnd, DW_Start = dwStart, DW_End = dwEnd };
        byte[] tel = CFComComKomu.bArrayReadTelLQ(lq, 10);
        Assert.Equal(107, tel.Length);
        AssertFrame(tel, 10, 19);
        Assert.Equal(count, lq.AnzahlDW);
        byte[] s = Scratch(tel);
        // Offset 68 holds the kind: 0x41 in the one row whose MFA range spans more than one MFA,
        // and 0x40 otherwise. Offset 69 holds the count and 70–72 are zero. AS_Gra, MFA_Start and
        // DW_Start follow at 73–75.
        Assert.Equal(new byte[] { (byte)kind, (byte)count, 0, 0, 0, 7, (byte)mfaStart, (byte)dwStart }, Part(s, 68, 76));
        // Job 0 is refused as well.
        Assert.Null(CFComComKomu.bArrayReadTelLQ(lq, 0));
    }

    [Fact]
    public void RandomTelegrams_EncodeEachEntry()
    {
        // Writes two random entries, each with its own station, MFA, DW and data word.
        CTelDataRandom w = new CTelDataRandom { AnzahlDW = 2 };
        w.AS_Gra[0] = w.AS_Gra[1] = 5;
        w.MFA[0] = 60; w.DW[0] = 1; w.Data[0] = 0x01020304;
        w.MFA[1] = 61; w.DW[1] = 2; w.Data[1] = 0x0A0B0C0D;
        byte[] s = Scratch(CFComComKomu.bArrayWriteTelRandom(w, 4));
        // Offset 11 reads 7 here, against 4 for the LQ write, and offset 68 holds the entry count
        // 2.
        Assert.Equal(7, s[11]);
        Assert.Equal(0x02, s[68]);
        // From offset 72, each entry takes eight bytes: 0x80, AS_Gra, MFA, DW, then the data word
        // high byte first. So 0x01020304 becomes 1 2 3 4.
        Assert.Equal(new byte[] { 0x80, 5, 60, 1, 1, 2, 3, 4, 0x80, 5, 61, 2, 10, 11, 12, 13 }, Part(s, 72, 88));
        Assert.Null(CFComComKomu.bArrayWriteTelRandom(w, 70));

        CTelDataRandom r = new CTelDataRandom();
        // AS_AbfrageType with 9 returns 0 and fills r with 17 entries to read.
        Assert.Equal(0, CFComComKomu.AS_AbfrageType(9, r));
        Assert.Equal(17, r.AnzahlDW);
        byte[] tel = CFComComKomu.bArrayReadTelRandom(r, 5);
        // The job number sits at head offset 6, as in AssertFrame.
        Assert.Equal((byte)5, tel[6]);
        s = Scratch(tel);
        // Offset 68 holds 0x43 and AS 9 sits at 73. From 74 on, each entry takes two bytes, the
        // MFA and then the DW with 0x80 set: 60/40, 60/41 and so on.
        Assert.Equal(new byte[] { 0x43, 0, 0, 0, 0, 9, 60, 40 | 0x80, 60, 41 | 0x80 }, Part(s, 68, 78));
        // The 17th pair, at 74 + 2·16 = 106, asks for MFA 60, DW 6.
        Assert.Equal(new byte[] { 60, 6 | 0x80 }, Part(s, (74 + 2 * 16), (76 + 2 * 16)));
        Assert.Null(CFComComKomu.bArrayReadTelRandom(r, 64));
    }

    [Fact]
    public void StationHelpers_DescribeInitLockAndTime()
    {
        // Station 3 starts with its init error flag set, and AS_Init clears it.
        StationsParameter[] stations = { new StationsParameter { AS_Stationsnummer = 3, AS_Init_Error = true }, new StationsParameter { AS_Stationsnummer = 4 } };
        // Builds one init telegram per station. The first uses the given job 63 and the second the
        // wrapped job 2.
        ArrayList init = CFComComKomu.AS_Init(stations, 63);
        Assert.Equal(2, init.Count);
        Assert.False(stations[0].AS_Init_Error);
        byte[] first = (byte[])init[0], second = (byte[])init[1];
        Assert.Equal(new[] { 63, 2 }, new int[] { first[6], second[6] });
        byte[] s = Scratch(first);
        // Init telegrams differ at offset 25 (0x0F instead of 9) and at 68 (0x90). Offsets 72–73
        // carry station 3, high byte first.
        Assert.Equal(new byte[] { 0x0F, 0x90, 0, 3 }, new[] { s[25], s[68], s[72], s[73] });

        // With true, there is one LQ per station in the list, each writing 1 << 24 into MFA 60, DW
        // 8. With false, 7 and no list, the first entry writes 0.
        ArrayList lockList = CFComComKomu.AS_FreigebenSperren(true, 0, new ArrayList { 3, 4 });
        Assert.Equal(2, lockList.Count);
        CTelDataLQ lq = (CTelDataLQ)lockList[1];
        Assert.Equal(new long[] { 4, 60, 8, 1 << 24, 1 }, new long[] { lq.AS_Gra, lq.MFA_Start, lq.DW_Start, lq.Data[0], lq.AnzahlDW });
        Assert.Equal(0, ((CTelDataLQ)CFComComKomu.AS_FreigebenSperren(false, 7, null)[0]).Data[0]);

        // The time goes into MFA 60, DW 6 of station 7, packed into one word. Seconds 30 take bits
        // 0–5, minutes 45 bits 6–11, the hour 13 starts at bit 12, and day 17 and month 5 sit
        // above it.
        CTelDataLQ time = (CTelDataLQ)CFComComKomu.AS_SetTime(new DateTime(2024, 5, 17, 13, 45, 30), 7, null)[0];
        Assert.Equal(new long[] { 7, 60, 6 }, new long[] { time.AS_Gra, time.MFA_Start, time.DW_Start });
        Assert.Equal(((((((((2012L & 0x1F) << 4) + 5) << 5) + 17) << 5) + 13) << 12) + (45 << 6) + 30, time.Data[0]);
    }

    [Fact]
    public void GetHausadresse_DecodesSixWords()
    {
        // Each word gives four characters, high byte first, and a zero byte comes out as a space.
        // So words[0] gives "AB C", words[1] gives "Haus", and the zero words 2 to 5 give the
        // sixteen spaces; words 6 to 13 add nothing.
        int[] words = new int[14];
        words[0] = 0x41420043;
        words[1] = 0x48617573;
        Assert.Equal("AB CHaus" + new string(' ', 16), CFComComKomu.GetHausadresse(words));
    }

    [Fact]
    public void DataItems_BecomeBlocksAndRanges()
    {
        // Two equal single-DW items, then one item running along DW within MFA 61 (true) with
        // three values, and one running across MFAs from 62 at DW 4 (false).
        ArrayList items = new ArrayList
        {
            new CFComDataSingleDW(60, 1, 11),
            new CFComDataSingleDW(60, 1, 11),
            new CFComDataMultipleDW(61, 10, 96, true, new ArrayList { 1, 2, -1 }),
            new CFComDataMultipleDW(62, 4, 64, false, new ArrayList { 7, 8 }),
        };
        CTelDataRandom up = (CTelDataRandom)CFComComKomu.AS_UploadData(items, 5)[0];
        // The upload keeps the two equal single items as one entry: 1 + 3 + 2 = 6.
        Assert.Equal(6, up.AnzahlDW);
        Assert.Equal(new[] { 60, 61, 61, 61, 62, 62 }, Part(up.MFA, 0, 6));
        Assert.Equal(new[] { 1, 10, 11, 12, 4, 5 }, Part(up.DW, 0, 6));

        CTelDataRandom down = (CTelDataRandom)CFComComKomu.AS_BlockDownloadData(items, 5)[0];
        // The block download keeps both equal items and every data value, 7 in all. The value -1
        // goes out as the 32-bit pattern 0xFFFFFFFF, and the last entry carries station 5 too.
        Assert.Equal(7, down.AnzahlDW);
        Assert.Equal(new long[] { 11, 11, 1, 2, 0xFFFFFFFF, 7, 8 }, Part(down.Data, 0, 7));
        Assert.Equal(5, down.AS_Gra[6]);

        // Builds one LQ per item, duplicates included, so the two range items sit at indices 2 and
        // 3.
        ArrayList reads = CFComComKomu.AS_ReadBlockData(items, 5);
        CTelDataLQ along = (CTelDataLQ)reads[2], across = (CTelDataLQ)reads[3];
        Assert.Equal(new[] { 61, 61, 10, 13 }, new[] { along.MFA_Start, along.MFA_End, along.DW_Start, along.DW_End });
        Assert.Equal(new[] { 62, 64, 4, 4 }, new[] { across.MFA_Start, across.MFA_End, across.DW_Start, across.DW_End });

        // The write LQ of the third item carries its values as given, -1 included, with AnzahlDW
        // 3.
        CTelDataLQ write = (CTelDataLQ)CFComComKomu.AS_WriteBlockData(items, 5)[2];
        Assert.Equal(new long[] { 1, 2, -1 }, Part(write.Data, 0, 3));
        Assert.Equal(3, write.AnzahlDW);
    }

    [Fact]
    public void DownloadFile_GivesOneRangePerRow()
    {
        // Each Tel element becomes one CTelDataLQ. AS, MS/ME and DS/DE give the station, MFA range
        // and DW range, and the comma list in Tg_Text, with or without spaces, gives Data and
        // AnzahlDW.
        string path = Path.GetTempFileName();
        File.WriteAllText(path, "<DataForTel><Tel><AS>5</AS><MS>60</MS><ME>60</ME><DS>2</DS><DE>4</DE><Tg_Text>10, 20,30</Tg_Text></Tel>"
            + "<Tel><AS>6</AS><MS>61</MS><ME>62</ME><DS>1</DS><DE>1</DE><Tg_Text>7</Tg_Text></Tel></DataForTel>");
        ArrayList list = CFComComKomu.TelegrammeAusDownloadFile(path);
        File.Delete(path);
        Assert.Equal(2, list.Count);
        CTelDataLQ first = (CTelDataLQ)list[0];
        Assert.Equal(new long[] { 5, 60, 60, 2, 4, 3, 10, 20, 30 }, new long[] { first.AS_Gra, first.MFA_Start, first.MFA_End, first.DW_Start, first.DW_End, first.AnzahlDW, first.Data[0], first.Data[1], first.Data[2] });
        Assert.Equal(6, ((CTelDataLQ)list[1]).AS_Gra);
        // Once the file is gone, the reader throws instead of returning an empty list.
        Assert.Throws<FileNotFoundException>(() => CFComComKomu.TelegrammeAusDownloadFile(path));
    }
}
