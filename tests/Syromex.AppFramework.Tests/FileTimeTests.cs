/*
 * Checks FileTime's parsing of Unix seconds and compact sortable strings, its fallback for text it
 * cannot parse, and the Unix-time round trip.
 */
using System;
using MiroLio.com.IO;
using Xunit;

namespace Syromex.AppFramework.Tests
{
    public class FileTimeTests
    {
        [Fact]
        public void ParsesUnixAndSortableStringsAndRoundTrips()
        {
            DateTime expected = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            DateTime fallback = new DateTime(2001, 1, 1);

            // 1577934245 = 1577836800 (2020-01-01 00:00 UTC) + 86400 + 3*3600 + 4*60 + 5. Parsed
            // values go through ToUniversalTime, so the parser may return the instant as local
            // time.
            Assert.Equal(expected, FileTime.ParseDateTime("1577934245", fallback).ToUniversalTime());
            Assert.Equal(expected, FileTime.ParseDateTime("20200102T030405Z", fallback).ToUniversalTime());
            Assert.Equal(expected, FileTime.ParseDateTime(FileTime.ToSortableString(expected), fallback).ToUniversalTime());
            // Unparsable text and null both return the fallback.
            Assert.Equal(fallback, FileTime.ParseDateTime("not a date", fallback));
            Assert.Equal(fallback, FileTime.ParseDateTime(null, fallback));

            Assert.Equal(1577934245L, FileTime.ToUnixTime(expected));
            // FromUnixTime is compared without ToUniversalTime. DateTime equality ignores Kind, so
            // its ticks must be the UTC ones.
            Assert.Equal(expected, FileTime.FromUnixTime(FileTime.ToUnixTime(expected)));
        }
    }
}
