/*
 * An immutable location reading: latitude and longitude as doubles, accuracy kept as raw text, and
 * a timestamp, built by TriggerLocationParser.
 */
using System;

namespace Telvonex.BodyWornCameraService.Swift.Metadata
{
    public class SwiftLocationData
    {
        public SwiftLocationData(double latitude, double longitude, string accuracy, DateTime time)
        {
            Latitude = latitude;
            Longitude = longitude;
            Accuracy = accuracy;
            Time = time;
        }

        public double Latitude { get; }
        
        public double Longitude { get; }

        public string Accuracy { get; }

        public DateTime Time { get; }
    }
}
