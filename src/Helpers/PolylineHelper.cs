/*
 * Encodes and decodes position lists in the encoded polyline text format. Each coordinate is
 * scaled by 100000 and stored as a difference from the previous point. Its sign is folded into the
 * low bit, and it is written as 5-bit chunks, lowest first, each plus 63, with 0x20 marking that
 * more chunks follow.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Xamarin.Forms.GoogleMaps;

namespace ZenteTo.Helpers
{
    public static class PolylineHelper
    {
        public static IEnumerable<Position> Decode(string encodedPoints)
        {
            // Decode is an iterator, so this exception is raised on the first enumeration, not at
            // the call.
            if (string.IsNullOrEmpty(encodedPoints))
            {
                throw new ArgumentNullException(nameof(encodedPoints));
            }
            char[] polylineChars = encodedPoints.ToCharArray();
            var index = 0;

            var currentLat = 0;
            var currentLng = 0;
            int bits;
            while (index < polylineChars.Length)
            {
                var sum = 0;
                var shifter = 0;
                do
                {
                    bits = polylineChars[index++] - 63;
                    sum |= (bits & 0b11111) << shifter;
                    shifter += 5;
                } while (bits >= 32 && index < polylineChars.Length);

                // A latitude running to the end of the text has no longitude, so decoding stops
                // without yielding it.
                if (index >= polylineChars.Length)
                {
                    break;
                }

                // Odd sums are negative: '@' gives sum 1, and ~(1 >> 1) is -1.
                currentLat += (sum & 1) == 1 ? ~(sum >> 1) : (sum >> 1);

                sum = 0;
                shifter = 0;
                do
                {
                    bits = polylineChars[index++] - 63;
                    sum |= (bits & 0b11111) << shifter;
                    shifter += 5;
                } while (bits >= 32 && index < polylineChars.Length);

                // Here only a cut-off longitude stops decoding; one ending on the last char still
                // yields a point.
                if (index >= polylineChars.Length && bits >= 32)
                {
                    break;
                }

                currentLng += (sum & 1) == 1 ? ~(sum >> 1) : (sum >> 1);

                yield return new Position(Convert.ToDouble(currentLat) / 100000.0, Convert.ToDouble(currentLng) / 100000.0);
            }
        }
        public static string Encode(IEnumerable<Position> points)
        {
            var str = new StringBuilder();

            Action<int> encode = (diff) =>
            {
                // Negatives are inverted after doubling, so -1 becomes 1 and 17 becomes 34.
                int shifted = diff << 1;
                if (diff < 0)
                    shifted = ~shifted;

                var rem = shifted;

                // For 34 this writes 'a' (chunk 2 with the flag, plus 63), then '@' for the
                // remaining 1.
                while (rem >= 0x20)
                {
                    str.Append((char)((0x20 | (rem & 0x1f)) + 63));

                    rem >>= 5;
                }
                str.Append((char)(rem + 63));
            };

            int lastLat = 0, lastLong = 0;

            foreach (Position point in points)
            {
                var lat = (int)Math.Round(point.Latitude * 1E5);
                var lng = (int)Math.Round(point.Longitude * 1E5);

                encode(lat - lastLat);
                encode(lng - lastLong);

                lastLat = lat;
                lastLong = lng;
            }

            return str.ToString();
        }
    }
}
