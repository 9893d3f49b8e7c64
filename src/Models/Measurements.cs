/*
 * Groups four readings: temperature, velocity, signal quality and supply voltage. Each reading is
 * a float value with unit and format strings; floats start at 0 and strings at null until set.
 */
namespace Manager.Models
{
    public class Measurements
    {
        public string TemperatureUnit { get; set; }
        public string TemperatureFormat { get; set; }
        public float TemperatureValue { get; set; }
        public string VelocityUnit { get; set; }
        public string VelocityFormat { get; set; }
        public float VelocityValue { get; set; }
        public string SignalQualityUnit { get; set; }
        public string SignalQualityFormat { get; set; }
        public float SignalQualityValue { get; set; }
        public string SupplyVoltageUnit { get; set; }
        public string SupplyVoltageFormat { get; set; }
        public float SupplyVoltageValue { get; set; }
    }
}
