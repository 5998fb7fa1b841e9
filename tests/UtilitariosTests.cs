/*
 * These tests check how Utilitarios packs dates into yyyymmdd integers and times into hhmmss
 * integers, and how it turns a day mask into seven y/n flags.
 */
using System;
using Xunit;

namespace GarsaNix.Tests
{
    /// <summary>Dates, times and day masks packed as integers.</summary>
    public class UtilitariosTests
    {
        readonly Utilitarios u = new Utilitarios();

        [Fact]
        public void Dates_and_times_pack_and_unpack()
        {
            DateTime moment = new DateTime(2026, 3, 9, 9, 5, 7);

            Assert.Equal(20260309, u.retornaData(moment));
            Assert.Equal(90507, u.retornaTime(moment));
            Assert.Equal(moment, u.parseData(20260309, 90507));
            // A time of -1 gives midnight of the packed date.
            Assert.Equal(moment.Date, u.parseData(20260309, -1));
            Assert.Equal(new DateTime(2026, 12, 31), u.parseDataSemTime(20261231));
        }

        [Fact]
        public void Day_masks_become_seven_flags_from_Sunday()
        {
            // 5 has bits 0 and 2 set, which gives Sunday and Tuesday, "ynynnnn".
            Assert.Equal("ynynnnn", u.retornaStrBits(5));
            Assert.Equal("nynynnn", u.retornaStrBits(10));
            Assert.Equal("nnnnnny", u.retornaStrBits(64));
        }
    }
}
